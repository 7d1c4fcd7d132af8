/*
 * ASP.NET Core middleware that serves DAV requests. Invoke builds a UserInfo from the request's
 * claims and looks up a handler for the HTTP method in DavServerOptions.DavHandlers. If one
 * exists, it runs the handler and writes the resulting FuncResponse; otherwise it passes the
 * request to the next middleware. Exceptions are written to the console and the options' error
 * writer, then turned into an error response if nothing has been sent yet. WriteContentResultAsync
 * maps a FuncResponse onto the HTTP response, using GetAsciiText and ComposeErrorPage for its
 * reason phrase and error body.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Web.DAV.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace TelveLin
{
    public class TelveLin
    {
        private DavServerOptions _davOptions;
        private readonly RequestDelegate _next;
        public TelveLin(RequestDelegate next, DavServerOptions options)
        {
            _next = next;
            _davOptions = options;
        }

        public async Task Invoke(HttpContext context)
        {
            UserInfo currentUser;
            try
            {
                // Created inside the try, so a failure while building the user also ends in an
                // error response.
                currentUser = UserFactory.CreateUserInfo(context.User, context.User.Claims);
                var davHandler = SelectDavHandler(context, currentUser);
                if (davHandler != null)
                {
                    this._davOptions.WriteInfo(davHandler.HttpMethod);
                    var funcResponse = davHandler.Run(context, currentUser, this._davOptions.Services, this._davOptions.mimeLookup);

                    await WriteContentResultAsync(context, funcResponse);
                    return;
                }
                // Requests whose method has no handler continue down the pipeline unchanged.
                await this._next(context);
                return;
            }
            catch (ObrorenException ex)
            {
                // ObrorenException carries its own status code, which is used as the response
                // status below.
                Console.WriteLine("----OBROREN ERROR-----");
                Console.WriteLine(context.Request.Method + ":" + context.Request.Path.Value);
                Console.WriteLine(ex.Message + ":\n" + ex.StackTrace);
                Console.WriteLine("----*****-----");
                // Once headers are sent they are only printed for diagnosis. The status and body
                // can no longer be changed, which is why the method returns early below.
                if (context.Response.HasStarted)
                {
                    foreach (var key in context.Response.Headers.Keys)
                    {
                        Console.WriteLine("response header [" + key + "]:" + context.Response.Headers[key]);
                    }
                    Console.WriteLine("response status :" + context.Response.StatusCode.ToString() + " " + context.Response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>().ReasonPhrase);
                }
                this._davOptions.WriteError(ex.Message + " ");
                if (context.Response.HasStarted)
                {
                    return;
                }
                context.Response.StatusCode = (int)ex.HttpStatusCode;
                // The exception message becomes both the reason phrase and the plain response
                // body.
                context.Response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>().ReasonPhrase = ex.Message;
                await context.Response.WriteAsync(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("----Error-----");
                Console.WriteLine(context.Request.Method + ":" + context.Request.Path.Value);
                if (context.Response.HasStarted)
                {
                    foreach (var key in context.Response.Headers.Keys)
                    {
                        Console.WriteLine("response header [" + key + "]:" + context.Response.Headers[key]);
                    }
                    Console.WriteLine("response status :" + context.Response.StatusCode.ToString() + " " + context.Response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>().ReasonPhrase);
                }

                Console.WriteLine(ex.Message + ":\n" + ex.StackTrace);
                Console.WriteLine("----*****-----");
                // Every exception other than ObrorenException ends up as a 500.
                this._davOptions.WriteError(ex.Message + ":\n" + ex.StackTrace);
                if (context.Response.HasStarted)
                {
                    return;
                }
                context.Response.StatusCode = (int)500;
                // The reason phrase goes through GetAsciiText, so "Dosya bulunamadı" becomes
                // "Dosya bulunamadi".
                context.Response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>().ReasonPhrase = GetAsciiText(ex.Message);
                var errorPage = "<html><body>" + ex.Message + "</body></html>";
                // Content-Length is the UTF-8 byte count of the page, which matches what
                // WriteAsync sends even when the message has non-ASCII characters.
                context.Response.Headers.Append("Content-Length", Encoding.UTF8.GetByteCount(errorPage).ToString());
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync(errorPage);
            }

        }

        /// <summary>
        /// Looks up the method name as a string. Returns null when DavHandlers has no entry, which
        /// Invoke treats as a request for the next middleware.
        /// </summary>
        private IDavHandler SelectDavHandler(HttpContext context, UserInfo currentUser)
        {
            var httpMethod = context.GetHttpMethod().ToString();
            if (this._davOptions.DavHandlers.ContainsKey(httpMethod))
            {
                return this._davOptions.DavHandlers[httpMethod];
            }
            return null;
        }

        /// <summary>
        /// Replaces each listed letter with the character at the same index in repChars, so the two
        /// arrays must keep the same length and order. Every other character passes through
        /// unchanged, including other non-ASCII ones. For example, "Şifre değişti" gives "Sifre
        /// degisti".
        /// </summary>
        internal static string GetAsciiText(string message)
        {
            char[] trChars = new char[] { 'ç', 'Ç', 'ş', 'Ş', 'ö', 'Ö', 'ğ', 'Ğ', 'ı', 'İ', 'Ü', 'ü' };
            char[] repChars = new char[] { 'c', 'C', 's', 'S', 'o', 'O', 'g', 'G', 'i', 'I', 'U', 'u' };
            return new String((from c in message.ToCharArray() let index = Array.IndexOf(trChars, c) select index > -1 ? repChars[index] : c).ToArray());
        }

        internal static async Task WriteContentResultAsync(HttpContext context, FuncResponse funcResponse)
        {

            try
            {
                // Headers and the reason phrase can only be set before the response starts, so
                // they are skipped once it has.
                if (!context.Response.HasStarted)
                {
                    foreach (var key in funcResponse.Headers.Keys)
                    {
                        try
                        {
                            context.Response.Headers.Append(key, funcResponse.Headers[key]);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                    context.Response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>().ReasonPhrase = GetAsciiText(funcResponse.Message);
                }

                switch (funcResponse.HttpStatusCode)
                {
                    // 204 and 304 get only the status, and no body is written.
                    case HttpStatusCode.NoContent:
                        context.Response.StatusCode = (int)funcResponse.HttpStatusCode;
                        break;
                    case HttpStatusCode.Moved:
                        context.Response.StatusCode = (int)301;
                        // For Moved, the Message field carries the redirect target rather than
                        // text for the user.
                        context.Response.Redirect(funcResponse.Message);
                        break;
                    case HttpStatusCode.NotModified:
                        context.Response.StatusCode = (int)funcResponse.HttpStatusCode;
                        break;
                    default:
                        context.Response.StatusCode = (int)funcResponse.HttpStatusCode;
                        if (context.Response.HasStarted)
                        {
                            Console.WriteLine(" -- has already started -> " + context.Request.Path.Value);
                        }
                        // Only codes above 400 get a generated page, and only when the handler
                        // supplied no content. For example, 404 with empty Content and Message
                        // "a<b" writes "<html><body>404 a&lt;b</body></html>". A 400 with empty
                        // content falls through and writes zero bytes.
                        if ((int)funcResponse.HttpStatusCode > 400 && funcResponse.Content.Length == 0)
                        {
                            context.Response.StatusCode = (int)funcResponse.HttpStatusCode;
                            context.Response.ContentType = "text/html";
                            await context.Response.WriteAsync(ComposeErrorPage(funcResponse.HttpStatusCode, funcResponse.Message));
                            break;
                        }
                        context.Response.StatusCode = (int)funcResponse.HttpStatusCode;
                        if (!string.IsNullOrEmpty(funcResponse.ContentType))
                        {
                            context.Response.ContentType = funcResponse.ContentType;
                        }

                        // Content is written as raw bytes. An empty ContentType leaves the
                        // response's existing content type as it is.
                        await context.Response.Body.WriteAsync(funcResponse.Content, 0, funcResponse.Content.Length);
                        break;

                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns an empty string for codes below 400. The message is HTML-encoded, so characters
        /// such as &lt; and &amp; appear as text in the page.
        /// </summary>
        internal static string ComposeErrorPage(HttpStatusCode httpStatusCode, string message)
        {
            if (((int)httpStatusCode) >= 400)
            {
                return "<html><body>" + ((int)httpStatusCode).ToString() + " " + WebUtility.HtmlEncode(message) + "</body></html>";
            }
            return String.Empty;
        }
    }
}
