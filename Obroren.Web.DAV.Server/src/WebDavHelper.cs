/*
 * Static helpers that turn an ASP.NET Core HttpContext into WebDAV request values and write some
 * error responses. Most header readers go through GetParam, which tries the named header first and
 * then a query parameter with an X- prefix, so the same value can also be passed in the URL.
 * GetRelativePath turns the display URL or a Destination value into an unescaped server-relative
 * path, which CheckPath then validates. GetHttpMethod lets GET and POST be overridden by an
 * X-HTTP-Method header, query value or multipart form field. SetHttpResponse maps an
 * ObrorenException onto the response status.
 */
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.HelperLibrary;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;

namespace Obroren.Web.DAV.Server
{
    public static class WebDavHelper
    {
        /// <summary>
        /// Drops the last removeEndTokenCount slash-separated segments and joins the rest. Example:
        /// "a/b/c" with 1 splits into a, b and c, appends "a/" and "b/", then trims the final slash
        /// to give "a/b". A count of 0 returns the path unchanged, a path with no slash returns "",
        /// and a count at or above the number of tokens also gives "".
        /// </summary>
        public static string GetParentResourcePath(string path, int removeEndTokenCount)
        {
            if (removeEndTokenCount == 0)
                return path;

            if (!path.Contains(@"/"))
                return "";

            var sb = new StringBuilder();
            var tokens = path.Split('/');
            for (var i = 0; i < tokens.Length - removeEndTokenCount; i++)
            {
                sb.Append(tokens[i] + @"/");
            }

            var pathString = sb.ToString();
            if (pathString.EndsWith(@"/"))
                return pathString.Substring(0, pathString.Length - 1);

            return pathString;
        }

        /// <summary>
        /// Returns the last segment after trimming whitespace and one trailing slash. For example,
        /// " a/b/c/ " becomes "a/b/c" and then "c". A name without a slash is returned whole.
        /// </summary>
        public static string GetResourceName(string urlPath)
        {
            var trimmedStart = urlPath.Trim();

            if (trimmedStart.EndsWith(@"/"))
                trimmedStart = trimmedStart.Substring(0, trimmedStart.Length - 1);

            if (!trimmedStart.Contains(@"/"))
                return trimmedStart;

            var tokens = trimmedStart.Split('/');
            return tokens[tokens.Length - 1];
        }

        public static long GetRequestLength(HttpContext context) => context.Request.Body.Length;

        /// <summary>
        /// Reads the whole body first and blocks until that read finishes. Only an empty body falls
        /// back to an X-INPUT value, taken from the query string for GET or from the form fields
        /// for a POST with a form content type. Returns "" when none of these gives a value.
        /// </summary>
        public static string GetRequestBody(HttpContext context)
        {
            var rqBody = string.Empty;
            Task.Run(async () => rqBody = await GetListOfStringsFromStream(context.Request.Body)).Wait();
            if (rqBody.Length > 0)
                return rqBody;

            if (context.Request.Method.Equals("GET", StringComparison.OrdinalIgnoreCase))
            {
                string x_input = (string)context.Request.Query["X-INPUT"];
                if (x_input != null)
                    return x_input;
            }

            if (context.Request.Method.Equals("POST", StringComparison.OrdinalIgnoreCase) && context.Request.HasFormContentType)
            {
                string x_input = (string)context.Request.Form["X-INPUT"];
                if (x_input != null)
                    return x_input;
            }

            return string.Empty;
        }

        /// <summary>
        /// Decodes the stream as UTF-8 in chunks the size of the rented buffer. The Decoder keeps
        /// state between reads, so a multi-byte character split across two chunks is completed on
        /// the next read instead of being broken. Rent may return an array larger than 4096 bytes,
        /// and its whole length is used.
        /// </summary>
        static async Task<string> GetListOfStringsFromStream(Stream requestBody)
        {
            var sb = new StringBuilder();

            byte[] bytes = ArrayPool<byte>.Shared.Rent(4096);
            var decoder = Encoding.UTF8.GetDecoder();
            while (true)
            {
                var numOfBytesRead = await requestBody.ReadAsync(bytes, 0, bytes.Length);
                if (numOfBytesRead == 0)
                    break;
                var chars = new char[decoder.GetCharCount(bytes, 0, numOfBytesRead)];
                var charCount = decoder.GetChars(bytes, 0, numOfBytesRead, chars, 0);
                sb.Append(chars, 0, charCount);
            }

            ArrayPool<byte>.Shared.Return(bytes);

            return sb.ToString();
        }

        /// <summary>
        /// Looks up the header first and only then the query parameter named X- plus paramName. An
        /// absent header casts to null, which is what triggers the fallback. When neither is
        /// present the method returns defaultvalue, so callers pass null or "" to detect a missing
        /// value.
        /// </summary>
        static string GetParam(HttpContext context, string paramName, string defaultvalue)
        {
            string xtext = (string)context.Request.Headers[paramName];
            if (xtext == null)
                xtext = (string)context.Request.Query["X-" + paramName];

            if (xtext != null)
                return xtext;

            return defaultvalue;
        }

        /// <summary>
        /// The default is turned into "T" or "F" so that a missing value goes through the same
        /// comparison: "T" is in the true list and "F" is not. Any value outside T, 1, TRUE, Y and
        /// YES, compared ignoring case, reads as false.
        /// </summary>
        public static bool GetRequestBoolHeader(HttpContext context, string headerName, bool defaultValue) =>
          GetParam(context, headerName, defaultValue ? "T" : "F")
            .EqualsAny(
                new string[] { "T", "1", "TRUE", "Y", "YES" },
                StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Used by GetOverWriteParameter, which passes StringComparison.Ordinal to the lookup. This
        /// list has no Y or YES, unlike the list in GetRequestBoolHeader.
        /// </summary>
        static string[] BoolTrueValues = new string[] { "T", "TRUE", "1" };
        /// <summary>
        /// Maps Depth to DepthType. "1" gives One, and "2" or "infinite" in any case gives
        /// Infinite. The same values followed by ",noroot" give OneNoRoot and InfiniteNoRoot; "1"
        /// and "1,noroot" must match exactly. A missing, empty or unlisted value such as "0"
        /// returns DepthType.Cero.
        /// </summary>
        public static DepthType GetRequestDepth(HttpContext context)
        {
            string depth = GetParam(context, "Depth", "");
            if (!string.IsNullOrEmpty(depth))
            {
                if (depth.Equals(@"1", StringComparison.Ordinal))
                    return DepthType.One;
                else if (StringOperations.IsStringInArray(depth, new string[] { @"2", @"infinite" }, StringComparison.OrdinalIgnoreCase))
                    return DepthType.Infinite;
                else if (depth.Equals(@"1,noroot", StringComparison.Ordinal))
                    return DepthType.OneNoRoot;
                else if (StringOperations.IsStringInArray(depth, new string[] { @"2,noroot", @"infinite,noroot" }, StringComparison.OrdinalIgnoreCase))
                    return DepthType.InfiniteNoRoot;
            }
            return DepthType.Cero;
        }

        /// <summary>
        /// Returns the raw Depth value, or null when neither the header nor the X-Depth query
        /// parameter is present.
        /// </summary>
        public static string GetRequestDepthString(HttpContext context) => GetParam(context, "Depth", null);

        /// <summary>
        /// True only for an Overwrite value found in BoolTrueValues. A missing value, or "F", gives
        /// false.
        /// </summary>
        public static bool GetOverWriteParameter(HttpContext context)
        {
            string xtext = GetParam(context, "Overwrite", "");
            return !string.IsNullOrEmpty(xtext) && StringOperations.IsStringInArray(xtext, BoolTrueValues, StringComparison.Ordinal);
        }

        /// <summary>
        /// Path.GetExtension is called only for the ArgumentException it may raise on a bad path.
        /// That exception is rethrown as a BadRequest ObrorenException with its message prefixed. A
        /// name ending in "." is rejected with the same status.
        /// </summary>
        public static void CheckPath(string path)
        {
            try
            {
                _ = Path.GetExtension(path);
                if (path.EndsWith(".", StringComparison.Ordinal))
                {
                    throw new ObrorenException(HttpStatusCode.BadRequest,
                        Resources.InvalidResourceName);
                }
            }
            catch (ArgumentException e)
            {
                throw new ObrorenException(HttpStatusCode.BadRequest,
                    e.Message + " " + Resources.InvalidResourceName);
            }
        }

        /// <summary>
        /// The Destination value may be a full URL. Its outer slashes are trimmed, then it goes
        /// through the same GetRelativePath steps as the request URL, so the host and PathBase are
        /// stripped and the result is checked. Returns "" when no destination is given.
        /// </summary>
        public static string GetDestinationParameter(HttpContext context)
        {
            var destination = GetParam(context, "Destination", "");
            if (!string.IsNullOrEmpty(destination))
            {
                destination = destination.Trim('/');
                return GetRelativePath(context, destination);
            }

            return "";
        }

        /// <summary>
        /// Reads only the If-None-Match header. GetIfNonMatchParam also accepts the X-If-None-Match
        /// query parameter.
        /// </summary>
        public static string GetETag(HttpContext context)
        {
            string etag = (string)context.Request.Headers["If-None-Match"];
            if (etag != null)
                return etag;

            return "";
        }

        /// <summary>
        /// Parses only the first range of a bytes= header. Example: "bytes=100-199,300-" is split
        /// at the comma, "100-199" is kept, and the result is (100, 199). "bytes=500-" returns
        /// (500, null) and "bytes=-500" returns (null, 500). A missing header, a different unit, or
        /// a part that does not parse as a long leaves that bound null.
        /// </summary>
        public static (long? StartByte, long? EndByte) GetContentRangeHeader(HttpContext context)
        {
            long? startByte = null;
            long? endByte = null;

            string range = (string)context.Request.Headers["Range"];
            if (string.IsNullOrWhiteSpace(range))
                return (startByte, endByte);

            range = range.TrimStart();

            if (!range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
                return (startByte, endByte);

            var tokens = range.Substring(6).Split(',')[0].Split('-');

            if (tokens[0].Length > 0 && long.TryParse(tokens[0], out long start1))
                startByte = start1;

            if (tokens[1].Length > 0 && long.TryParse(tokens[1], out long end1))
                endByte = end1;

            return (startByte, endByte);
        }

        /// <summary>
        /// Splits Accept-Encoding on commas and returns true when any item equals isType, ignoring
        /// case. The items are not trimmed, and a missing header gives false.
        /// </summary>
        public static bool IsAcceptEncoding(HttpContext context, string isType)
        {
            string acceptEncoding = (string)context.Request.Headers["Accept-Encoding"];

            if (acceptEncoding != null)
            {
                foreach (var encType in acceptEncoding.Split(",".ToCharArray()))
                {
                    if (isType.Equals(encType, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when neither the If-None-Match header nor the X-If-None-Match query parameter is
        /// present.
        /// </summary>
        public static bool GetIfNonMatchParamMissing(HttpContext context)
        {
            if (GetIfNonMatchParam(context) != null)
                return false;
            else return true;
        }

        public static string GetIfNonMatchParam(HttpContext context) => GetParam(context, "If-None-Match", null);

        public static string IfLockTokenParam(HttpContext context) => GetParam(context, "If", null);

        /// <summary>
        /// Returns "" when no If value is given; otherwise LockRequest.ParseOpaqueLockToken
        /// extracts the token. GetLockTokenParsed does the same for Lock-Token.
        /// </summary>
        public static string IfLockTokenParsed(HttpContext context)
        {
            var iflock = IfLockTokenParam(context);
            if (iflock == null)
                return "";

            return LockRequest.ParseOpaqueLockToken(iflock);
        }

        public static string GetLockTokenRaw(HttpContext context) => GetParam(context, "Lock-Token", null);

        public static string GetLockTokenParsed(HttpContext context)
        {
            var locktoken = GetLockTokenRaw(context);
            if (locktoken == null)
                return "";

            return LockRequest.ParseOpaqueLockToken(locktoken);
        }

        public static string GetTimeoutRaw(HttpContext context) => GetParam(context, "Timeout", null);

        /// <summary>
        /// The raw Timeout value may be null. It is passed together with defaulttimeout to
        /// LockRequest.ParseTimeOut.
        /// </summary>
        public static int GetTimeoutParsed(HttpContext context, int defaulttimeout) =>
            LockRequest.ParseTimeOut(GetTimeoutRaw(context), defaulttimeout);

        public static string GetRelativePath(HttpContext context) => GetRelativePath(context, context.Request.GetDisplayUrl());
        static string GetRelativePath(HttpContext context, string uriPath)
        {
            string AbsolutePath;
            if (uriPath.StartsWith(
                @"http://",
                StringComparison.OrdinalIgnoreCase)
                || uriPath.StartsWith(
                    @"https://",
                    StringComparison.OrdinalIgnoreCase))
            {
                var uri = new Uri(uriPath);
                AbsolutePath = uri.AbsolutePath;
            }
            else
            {
                // in some webserver configuration the servers path and host information is send in the url
                var nonPathPart = RqHelper.GetNonPathPart(context.Request);
                if (nonPathPart.Length > 0 && uriPath.StartsWith(nonPathPart.ToLower(), StringComparison.OrdinalIgnoreCase))
                {
                    AbsolutePath = uriPath.Remove(0, nonPathPart.Length);
                }
                else
                {
                    AbsolutePath = uriPath;
                }
            }

            // The PathBase match ignores case, and an empty PathBase removes nothing.
            var basePath = context.Request.PathBase.Value;
            if (AbsolutePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                AbsolutePath = AbsolutePath.Remove(0, basePath.Length);
            }

            // This also restores the leading slash that GetDestinationParameter trims off.
            if (!AbsolutePath.StartsWith(@"/", StringComparison.Ordinal))
            {
                AbsolutePath = @"/" + AbsolutePath;
            }

            //Strip away QueryString if one is present
            int pos = AbsolutePath.IndexOf('?', 0);
            var finalBrowseString = "";
            if (pos > -1)
                finalBrowseString = AbsolutePath.Substring(0, pos);
            else
                finalBrowseString = AbsolutePath;

            var finalPath = Uri.UnescapeDataString(finalBrowseString);
            CheckPath(finalPath);

            return finalPath;
        }

        /// <summary>
        /// Returns the first comma-separated entry of the Accept-Type header, untrimmed; for
        /// example, "application/json, text/xml" gives "application/json". Without that header, the
        /// X-AcceptType query value is searched for "json" before "xml", so a value containing both
        /// counts as JSON. Returns "" otherwise.
        /// </summary>
        public static string GetAcceptTypeAsString(HttpContext context)
        {
            string accept = (string)context.Request.Headers["Accept-Type"];
            if (accept != null)
            {
                var dataTypes = accept.Split(",".ToCharArray());
                for (int i = 0; i < dataTypes.Length; i++)
                {
                    return dataTypes[i];
                }
            }

            string x_accept = (string)context.Request.Query["X-AcceptType"];
            if (x_accept != null)
            {
                if (x_accept.IndexOf("json", 0, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return @"application/json";
                }
                else if (x_accept.IndexOf("xml", 0, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return @"text/xml";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Only an exact application/json, compared ignoring case, gives JSON. An empty value,
        /// text/xml, or any other value, including one with parameters, falls back to XML.
        /// </summary>
        public static EnumAcceptType GetAcceptType(HttpContext context)
        {
            var acceptType = GetAcceptTypeAsString(context);

            if (acceptType.Equals(@"application/json", StringComparison.OrdinalIgnoreCase))
                return EnumAcceptType.JSON;

            if (acceptType.Equals(@"text/xml", StringComparison.OrdinalIgnoreCase))
                return EnumAcceptType.XML;

            //default
            return EnumAcceptType.XML;
        }

        public static string GetRequestContentType(HttpContext context)
        {
            string contentType = (string)context.Request.Headers["Content-Type"];
            if (contentType != null)
                return contentType;

            return "";
        }

        /// <summary>
        /// Reads a request header literally named charset. A missing header, or a name that
        /// Encoding.GetEncoding rejects, gives UTF-8.
        /// </summary>
        public static Encoding GetRequestEncoding(HttpContext context)
        {
            string type = (string)context.Request.Headers["charset"];
            if (type != null)
            {
                try
                {
                    return Encoding.GetEncoding(type);
                }
                catch
                {
                    // Not a valid encoding name. Use UTF8 as fallback
                }
            }

            //Use UTF8 as fallback
            return Encoding.UTF8;
        }

        /// <summary>
        /// Compares the whole Content-Type to application/json, ignoring case, so
        /// "application/json; charset=utf-8" is treated as XML.
        /// </summary>
        public static EnumContentType GetAPIRequestType(HttpContext context)
        {
            string type = (string)context.Request.Headers["Content-Type"];
            if (type != null)
            {
                if (type.Equals(@"application/json", StringComparison.OrdinalIgnoreCase))
                {
                    return EnumContentType.JSON;
                }
            }

            return EnumContentType.XML;
        }

        public static string GetHttpMethodFromHeader(HttpContext context)
        {
            string xMethod = (string)context.Request.Headers["X-HTTP-Method"];
            if (!string.IsNullOrWhiteSpace(xMethod))
                return xMethod.Trim().ToUpperInvariant();
            return string.Empty;
        }

        /// <summary>
        /// A preview query key, with any value, reports the PREVIEW method when no X-HTTP-Method
        /// query value is set.
        /// </summary>
        public static string GetHttpMethodFromQuery(HttpContext context)
        {
            string xMethod = (string)context.Request.Query["X-HTTP-Method"];
            if (!string.IsNullOrWhiteSpace(xMethod))
                return xMethod.Trim().ToUpperInvariant();

            // Nature of Obroren, it is easier to preview the document by doing a post
            // than a get.  This will help the server to record a preview with this one instead
            // of an actual get. It will require the user to do one less click.
            if (context.Request.Query.ContainsKey("preview"))
            {
                return "PREVIEW";
            }

            return string.Empty;
        }

        /// <summary>
        /// Form fields are read only when the content type contains multipart/form-data. Any other
        /// content type, or none, returns "".
        /// </summary>
        public static string GetHttpMethodFromForm(HttpContext context)
        {
            if (context.Request.ContentType is null) return string.Empty;

            if (context.Request.ContentType.Contains("multipart/form-data"))
            {
                string xMethod = (string)context.Request.Form["X-HTTP-Method"];
                if (!string.IsNullOrWhiteSpace(xMethod))
                    return xMethod.Trim().ToUpperInvariant();
            }

            return string.Empty;
        }

        /// <summary>
        /// Overrides apply only to GET and POST and are checked in this order: header, then query,
        /// then form (form for POST only). The first non-empty one wins and is returned trimmed and
        /// upper-cased. Example: a POST with query X-HTTP-Method=propfind and no header returns
        /// "PROPFIND". Any other method is returned upper-cased as sent.
        /// </summary>
        public static string GetHttpMethod(HttpContext context)
        {
            var method = context.Request.Method.ToUpperInvariant();
            if (method == "POST" || method == "GET")
            {
                string xOverrideHeader = GetHttpMethodFromHeader(context);
                if (string.IsNullOrEmpty(xOverrideHeader))
                {
                    string xOverrideQuery = GetHttpMethodFromQuery(context);
                    if (string.IsNullOrEmpty(xOverrideQuery))
                    {
                        if (method == "POST")
                        {
                            string xOverrideForm = GetHttpMethodFromForm(context);
                            if (!string.IsNullOrEmpty(xOverrideForm))
                            {
                                return xOverrideForm;
                            }

                            return method;
                        }
                        return method;
                    }
                    return xOverrideQuery;
                }
                return xOverrideHeader;
            }
            return method;
        }

        /// <summary>
        /// Builds an HTTP/1.1 status line for codes 200, 404, 423, 424 and 507. Any other code
        /// returns "".
        /// </summary>
        public static string GetEnumHttpResponse(Enum statusCode)
        {
            string strCode = "";
            int code = GetEnumValue(statusCode);
            switch (code)
            {
                case 200:
                    strCode = @"HTTP/1.1 200 OK";
                    break;

                case 404:
                    strCode = @"HTTP/1.1 404 Not Found";
                    break;

                case 424:
                    strCode = @"HTTP/1.1 424 Failed Dependency";
                    break;

                case 423:
                    strCode = @"HTTP/1.1 423 Locked";
                    break;

                case 507:
                    strCode = @"HTTP/1.1 507 Insufficient Storage";
                    break;
            }
            return strCode;
        }

        public static string GetHtmlErrorMsg(Enum statusCode)
            => GetHtmlErrorMsg(GetEnumHttpResponse(statusCode));

        public static string GetHtmlErrorMsg(string msg) =>
            "<HTML><HEAD>" +
            "<TITLE>Resource Error</TITLE>\r\n" +
            "\r\n<STYLE>.Error{font-size:9pt;font-family:'trebuchet ms',helvetica,sans-serif;}</STYLE>\r\n" +
            "</HEAD>\r\n<BODY>\r\n<H3 class=\"Error\">" +
            msg + "</h3>\r\n" +
            "</BODY></HTML>";

        public static string GetHtmlFolderMsg()
        {
            var message = "This is a WEBDAV server, please connect using a WEBDAV client, such as Windows Explorer, that understand how to issue a http PROPFIND method<BR/>Directory browsing via http GET is not allowed";
            var result = "<HTML><HEAD>"
                + "<TITLE>WebDav Server</TITLE>\r\n"
                + "\r\n<STYLE>.Error{font-size:9pt;font-family:'trebuchet ms',helvetica,sans-serif;}</STYLE>\r\n"
                + "</HEAD>\r\n<BODY>\r\n<H3 class=\"Error\">"
                + message
                + "</h3>\r\n"
                + "</BODY></HTML>";

            return result;
        }

        /// <summary>
        /// Returns true or throws. An enum whose underlying type is not int is rejected before
        /// GetEnumValue casts it.
        /// </summary>
        public static bool ValidateEnumType(Enum value)
        {
            //Check if the enum base type is an integer
            if (Enum.GetUnderlyingType(value.GetType()) != typeof(int))
                throw new Exception("Invalid Enum Type");
            return true;
        }

        /// <summary>
        /// Parses the enum's own name back to its value and casts it to int, so
        /// HttpStatusCode.NotFound gives 404.
        /// </summary>
        public static int GetEnumValue(Enum statusCode)
        {
            int code = 0;
            if (ValidateEnumType(statusCode))
                code = (int)(Enum.Parse(statusCode.GetType(), statusCode.ToString(), true));
            return code;
        }

        /// <summary>
        /// The inverse of GetAcceptType: JSON gives application/json, and every other value gives
        /// text/xml.
        /// </summary>
        public static string AcceptTypeAsString(EnumAcceptType acceptType)
        {
            if (acceptType == EnumAcceptType.JSON)
                return @"application/json";
            else
                return @"text/xml";
        }

        /// <summary>
        /// A 401 becomes a Basic challenge with realm "OBROREN". Every other status is copied onto
        /// the response, with the exception message used as the reason phrase.
        /// </summary>
        public static void SetHttpResponse(
            HttpResponse response,
            ObrorenException dex)
        {
            if (dex.HttpStatusCode == HttpStatusCode.Unauthorized)
                DeniedResponse(response, dex.Message, @"OBROREN");
            else
            {
                response.StatusCode = (int)dex.HttpStatusCode;
                response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = dex.Message;
            }
        }

        /// <summary>
        /// Adds a Basic WWW-Authenticate challenge for the realm and puts the message in the reason
        /// phrase and in a small HTML body. It sets Content-Length from the length of that content
        /// string, sets status 401, and then starts writing the body.
        /// </summary>
        static void DeniedResponse(HttpResponse response, string message, string realm)
        {
            //https://tools.ietf.org/html/rfc7617
            response.Headers.Append("WWW-Authenticate", " Basic realm=\"" + realm + "\"");
            response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = message;

            //https://github.com/aspnet/AspNetCore/blob/master/src/Security/Authentication/Core/src/AuthenticationHandler.cs
            var content = "<html><body>" + message + "</body></html>";
            response.Headers.Append("Content-Length", content.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            response.StatusCode = 401;
            _ = response.WriteAsync(content);

        }
    }
}
