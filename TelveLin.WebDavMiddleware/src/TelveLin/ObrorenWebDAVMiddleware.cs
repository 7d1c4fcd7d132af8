/*
 * ASP.NET Core middleware that sends WebDAV requests to a handler chosen by HTTP method, and
 * passes every other request on to the rest of the pipeline. Invoke first parses the relative path
 * and asks the implementor which repositories the current user can see. Some GET requests are
 * rewritten to the UI index page. Of the rest, a request goes to a handler only if a handler
 * exists for its method and the path falls under a known repository. The handler's response, a
 * DAVException or any other exception is then written out as the HTTP response.
 */
using System.Linq;
using System.Text;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Abstractions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace TelveLin
{
    public class ObrorenWebDavMiddleware
    {

        private readonly RequestDelegate _next;
        private readonly ILogger<IDavHandler> _logger;
        private readonly Dictionary<string, IDavHandler> _davHandlers;
        private readonly IDAVImplementor implementor;

        /// <summary>
        /// The handler map is the method-keyed dictionary that AddObrorenDavMiddleware builds from
        /// every registered IDavHandler. The start message is logged once, when the middleware
        /// instance is built.
        /// </summary>
        public ObrorenWebDavMiddleware(RequestDelegate next, ILogger<IDavHandler> logger, IDAVImplementor implementor, Dictionary<string, IDavHandler> davHandlers)
        {
            _next = next;
            _logger = logger;
            this.implementor = implementor;
            _davHandlers = davHandlers;
            _logger.LogInformation("Obroren WebDAV middleware started.");

        }

        /// <summary>
        /// Only GET can qualify. A "/cms/" path, compared case-insensitively, or any non-empty
        /// uaction query value qualifies at once, before repositories are checked. Otherwise a root
        /// other than "/" must appear in repoPaths, and the path must then be a collection. When
        /// the root is "/", a null repoPaths is never touched.
        /// </summary>
        private bool IsIndexHtml(HttpContext context, IEnumerable<string> repoPaths, string repoRoot, string httpMethod, DavResourcePath resourcePath)
        {
            if (httpMethod != "GET")
                return false;
            if (resourcePath.Value.Equals("/cms/", System.StringComparison.OrdinalIgnoreCase))
                return true;
            if (!string.IsNullOrEmpty(context.Request.Query["uaction"]))
                return true;
            if (repoRoot != "/" && (repoPaths == null || !repoPaths.Contains(repoRoot.ToLowerInvariant())))
                return false;
            if (resourcePath.IsCollectionPath)
                return true;
            return false;
        }
        /// <summary>
        /// MKCOL is accepted on any path. With root "/", the bare path "/" qualifies, as does a
        /// path whose lowercased value plus "/" is a repository. For example, "/Docs" matches the
        /// entry "/docs/". A non-root path qualifies when its root is a repository. The caller has
        /// already ruled out a null repoPaths.
        /// </summary>
        private bool IsDAVRequest(IEnumerable<string> repoPaths, string repoRoot, string httpMethod, DavResourcePath resourcePath)
        {
            if (httpMethod == "MKCOL")
                return true;

            if (repoRoot == "/" && resourcePath.Value.Length == 1)
                return true;
            if (repoRoot == "/" && repoPaths.Contains(resourcePath.Value.ToLowerInvariant() + "/"))
                return true;
            if (repoRoot != "/" && repoPaths.Contains(repoRoot.ToLowerInvariant()))
                return true;
            return false;
        }
        public async Task Invoke(HttpContext context)
        {
            string httpMethod = context.GetHttpMethod();
            DavResourcePath resourcePath;
            // An invalid path becomes an error response built from the raw request path. Such a
            // request is never passed to later middleware.
            try { resourcePath = DavResourcePath.Create(context.GetRelativePath()); }
            catch (DAVException dex)
            {
                await ProduceObrorenErrorResultAsync(context, dex, httpMethod, context.Request.Path);
                return;
            }
            // The root is lowercased once here, so every check against repoPaths assumes the
            // entries are lowercase.
            string repoRoot = resourcePath.GetRoot().Value.ToLowerInvariant();
            var repoPaths = implementor.ExistingRepos(context.User);
            if (IsIndexHtml(context, repoPaths, repoRoot, httpMethod, resourcePath))
            {
                // Later middleware in the pipeline sees the UI page path instead of the requested
                // one.
                context.Request.Path = "/ui/index.html";
                await _next(context);
                return;
            }
            // A GET on a collection is served as a PROPFIND listing. Collection GETs that
            // qualified for the index page never reach this point.
            if (httpMethod == "GET" && resourcePath.IsCollectionPath)
                httpMethod = "PROPFIND";
            IDavHandler? davHandler = SelectDavHandler(httpMethod);
            // Any of these cases leaves the request to the next middleware: no repository list, no
            // handler for the method, or a path outside the repositories.
            if (repoPaths == null || davHandler == null || !IsDAVRequest(repoPaths, repoRoot, httpMethod, resourcePath))
            {
                await _next(context);
                return;
            }
            // Handlers receive the client-abort token, so they can stop work when the connection
            // drops.
            var requestToken = context.RequestAborted;

            try
            {
                // A null response means nothing further is written here.
                IFuncResponse funcResponse = await davHandler.RunAsync(context, requestToken);
                if (funcResponse != null)
                {
                    await WriteContentResultAsync(context, funcResponse);
                }
                _logger.LogDebug(davHandler.HttpMethod + ":" + resourcePath.Value);
            }
            catch (DAVException dex)
            {
                // The handler's own method is used for the log, so a rewritten collection GET is
                // logged as PROPFIND.
                await ProduceObrorenErrorResultAsync(context, dex, davHandler.HttpMethod, resourcePath.Value);
            }
            catch (Exception ex)
            {
                LogException(context, ex);
                // Once headers are sent, the status can no longer change, so the failure is only
                // logged.
                if (context.Response.HasStarted)
                    return;
                context.Response.Headers.Clear();
                context.Response.StatusCode = 500;
                // Reason phrases carry URL-encoded text. For example, "dosya bulunamadı" becomes
                // "dosya+bulunamad%C4%B1".
                context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = GetAsciiEncodedText(ex.Message);
                return;
            }
        }

        private async Task ProduceObrorenErrorResultAsync(HttpContext context, DAVException dex,
    string httpMethod, string resourcePath)
        {
            _logger.LogDebug(httpMethod + " : " + resourcePath);

            if (context.Response.HasStarted)
                return;
            context.Response.Headers.Clear();
            context.Response.StatusCode = (int)dex.HttpStatusCode;
            context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = GetAsciiEncodedText(dex.Message);
            context.Response.ContentType = "application/json";
            // For a status below 400, ComposeErrorPage returns an empty string, so the body stays
            // empty.
            await context.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(ComposeErrorPage(dex.HttpStatusCode, dex.Message)), default(CancellationToken));
            await context.Response.Body.FlushAsync();
        }

        /// <summary>
        /// The log starts with the method and path. If the response had already started, the sent
        /// headers, status and reason phrase are added too, to show what the client received.
        /// </summary>
        private void LogException(HttpContext context, Exception ex)
        {
            var sb = new StringBuilder();

            sb.AppendFormat(context.Request.Method + " " + context.Request.Path.Value);
            if (context.Response.HasStarted)
            {
                foreach (var header in context.Response.Headers)
                {
                    sb.AppendLine("\nHeader :[" + header.Key + "]: " + header.Value);
                }
                sb.AppendLine("\n Http Status :" + context.Response.StatusCode.ToString() + " " + context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase);
            }
            _logger.LogCritical(ex, $"{sb.ToString()}");
        }
        /// <summary>
        /// The lookup uses the dictionary's exact, case-sensitive keys. An unknown method yields
        /// null.
        /// </summary>
        private IDavHandler SelectDavHandler(string httpMethod)
        {
            if (_davHandlers.ContainsKey(httpMethod))
            {
                var selectedType = _davHandlers[httpMethod];
                return selectedType as IDavHandler;
            }
            return null;
        }
        /// <summary>
        /// The status, headers and reason phrase are set before any early exit. 304 and 204
        /// responses therefore carry headers but no body.
        /// </summary>
        internal static async Task WriteContentResultAsync(HttpContext context, IFuncResponse funcResponse)
        {
            try
            {
                if (context.Response.HasStarted)
                    return;
                context.Response.StatusCode = (int)funcResponse.HttpStatusCode;
                foreach (var headerKey in funcResponse.Headers.Keys)
                    context.Response.Headers.Append(headerKey, funcResponse.Headers[headerKey]);
                context.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = GetAsciiEncodedText(funcResponse.Message);
                //done with http result code 304 , 204 their all headers
                if (funcResponse.HttpStatusCode == HttpStatusCode.NotModified || funcResponse.HttpStatusCode == HttpStatusCode.NoContent)
                    return;
                //check for redirect 301 
                if (funcResponse.HttpStatusCode == HttpStatusCode.Moved)
                {
                    // The response message serves as the redirect target.
                    context.Response.Redirect(funcResponse.Message);
                    return;
                }
                //check for error code
                if (funcResponse.HttpStatusCode >= HttpStatusCode.BadRequest && funcResponse.Content.Length == 0)
                {
                    // An error status with no content gets a JSON error body. An error that has
                    // content falls through and sends that content unchanged.
                    string jsonError = ObrorenWebDavMiddleware.ComposeErrorPage(funcResponse.HttpStatusCode, funcResponse.Message);
                    context.Response.ContentType = "application/json";
                    await context.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(jsonError), default(CancellationToken));
                    await context.Response.Body.FlushAsync();
                    return;
                }
                if (!string.IsNullOrEmpty(funcResponse.ContentType))
                    context.Response.ContentType = funcResponse.ContentType;
                // The length comes from the content itself; empty content sends an empty body with
                // length 0. A handler's own Content-Length (HEAD) is kept.
                if (!funcResponse.Headers.ContainsKey("Content-Length"))
                    context.Response.ContentLength = funcResponse.Content.Length;
                // The whole content array is written, after the optional Content-Type and
                // Content-Length.
                await context.Response.Body.WriteAsync(funcResponse.Content, 0, funcResponse.Content.Length);
                await context.Response.Body.FlushAsync();
            }
            catch (System.Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// For example, status 404 with the message "Not found" gives { errorNumber:404
        /// errorText:"Not found"}. The message is inserted exactly as given.
        /// </summary>
        internal static string ComposeErrorPage(System.Net.HttpStatusCode httpStatusCode, string message)
        {
            if (httpStatusCode >= System.Net.HttpStatusCode.BadRequest)
                return "{ errorNumber:" + ((int)httpStatusCode).ToString() + " errorText:\"" + message + "\"}";
            return string.Empty;
        }
        private static readonly char[] trChars = new char[]
        {
            'ç',
            'Ç',
            'ş',
            'Ş',
            'ö',
            'Ö',
            'ğ',
            'Ğ',
            'ı',
            'İ',
            'Ü',
            'ü'
        };
        private static readonly char[] repChars = new char[]
        {
            'c',
            'C',
            's',
            'S',
            'o',
            'O',
            'g',
            'G',
            'i',
            'I',
            'U',
            'u'
        };
        internal static string GetAsciiEncodedText(string message)
        {

            return WebUtility.UrlEncode(message);
        }
    }
    public static class MiddlewareConstructor
    {
        /// <summary>
        /// The middleware's constructor arguments are resolved from the container. These include
        /// the method-keyed handler map that AddObrorenDavMiddleware registers and an
        /// IDAVImplementor.
        /// </summary>
        public static IApplicationBuilder UseObrorenWebDAVMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<ObrorenWebDavMiddleware>();
        }
    }

}
