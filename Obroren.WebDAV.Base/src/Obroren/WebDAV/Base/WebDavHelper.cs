using System.Text;
using System.Buffers;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Obroren.WebDAV.Abstractions;
using Obroren.HelperLibrary;
using Obroren.WebDAV.Base.Properties;


namespace Obroren.WebDAV.Base;

/**
 * Helper class for working with the WebDAV protocol and underlying resource paths
 */
public static class WebDavHelper
{
    public static GetRequestParameters GetRequest(HttpContext context) => new GetRequestParameters(context);

    /**
     * Returns the passed resource path trim N end path tokens 
     * 
     * @param path - origin resource path
     * @param removeEndTokenCount - tokens count fot trimming
     * @return new resource path with no trimmed tokens
     */
    public static string GetParentResourcePath(string path, int removeEndTokenCount)
    {
        // A zero count returns the path unchanged, without splitting it.
        if (removeEndTokenCount == 0)
        {
            return path;
        }
        else if (!path.Contains("/"))
        {
            // A path with no "/" has no parent, so any non-zero count gives an empty string.
            return "";
        }
        else
        {
            StringBuilder newPath = new StringBuilder();
            string[] segments = path.Split('/');
            // Example: "a/b/c" with count 1 keeps "a" and "b" and gives "a/b". "/a/b" with count 1
            // gives "/a", because the leading "/" yields an empty first segment. A count at or
            // above the segment count gives an empty string.
            for (int i = 0; i < segments.Length - removeEndTokenCount; i++)
            {
                newPath.Append(segments[i] + "/");
            }
            string result = newPath.ToString();
            
            // Drops the separator appended after the last kept segment.
            if (result.EndsWith("/"))
            {
                return result[..^1];
            }
            return result;
        }
    }
    
    /**
     * Returns the final path token from the passed path 
     * 
     * @param urlPath - origin resource path
     * @return final resource path token
     */
    public static string GetResourceName(string urlPath)
    {
        // Whitespace is trimmed first, then one trailing "/" is removed, so "/docs/a.txt/ " gives
        // "a.txt".
        string path = urlPath.Trim();
        //remove end path
        if (path.EndsWith("/"))
        {
            path = path[..^1];
        }
        if (!path.Contains("/"))
        {
            return path;
        }
        string[] pathParts = path.Split('/');
        return pathParts[pathParts.Length - 1];
    }

    
    /**
     * Returns the request's body content length  
     * 
     * @param context - System request context
     * @return request body length
     */
    public static long GetRequestLength(HttpContext context)
    {
        // Stream.Length is supported only when the request body stream is seekable.
        return context.Request.Body.Length;
    }
    
    /**
     * Returns the request's body content from raw request content 
     * 
     * @param context - System request context
     * @return request body
     */
    public static async Task<string> GetRequestBodyAsync(this HttpContext context) 
    {
        // Non-empty body content takes priority over any X-INPUT value.
        var result = await GetListOfStringsFromStream(context.Request.Body);
        if (result.Length > 0)
        {
            return result;
        }

        // Если попали сюда, значит в RequestBody данных нет (возможно, body потоковое).
        // Попробуем взять X-INPUT из Query для GET-запросов:
        if (context.Request.Method.Equals("GET", StringComparison.OrdinalIgnoreCase))
        {
            // For GET requests with an empty body, the X-INPUT query value is used as the body.
            var getParam = (string)context.Request.Query["X-INPUT"];
            if (getParam != null)
            {
                return getParam; // Вернём строку целиком, если есть
            }
        }

        // Попробуем взять X-INPUT из Форм для POST-запросов:
        if (context.Request.Method.Equals("POST", StringComparison.OrdinalIgnoreCase) && context.Request.HasFormContentType)
        {
            var postParam = (string)context.Request.Form["X-INPUT"];
            if (postParam != null)
            {
                return postParam; // Вернём строку целиком, если есть
            }
        }

        // Если X-INPUT нет, значит тела нет
        return string.Empty;
    }

    /**
     * Create a string from the passed stream data
     * Reads data from the requestBody using the ArrayPool class
     */
    private static async Task<string> GetListOfStringsFromStream(Stream requestBody)
    {
        // The body is decoded as UTF-8 regardless of any request charset.
        StringBuilder builder = new StringBuilder();
        byte[] buffer = ArrayPool<byte>.Shared.Rent(4096);
        Decoder decoder = Encoding.UTF8.GetDecoder();
                    
        while (true)
        {
            // Rent may return an array larger than 4096 bytes, so each read can fill the whole
            // rented buffer.
            int bytesRead = await requestBody.ReadAsync(new Memory<byte>(buffer));
            char[] chunk = new char[decoder.GetCharCount(buffer, 0, bytesRead, bytesRead == 0)];
            decoder.GetChars(buffer, 0, bytesRead, chunk, 0, bytesRead == 0);
            builder.Append(chunk);
            if (bytesRead == 0)
                break;
        }

        ArrayPool<byte>.Shared.Return(buffer);
        return builder.ToString();
    }
    
    /**
     * Get a request parameter value
     */
    public static string? GetParam(HttpContext context, string paramName, string defaultvalue)
    {
        // Headers take priority. The query fallback uses an "X-" prefix, so a "Depth" header can
        // also be sent as "X-Depth" in the query. Casting StringValues gives null when the value
        // is absent and joins multiple values with commas.
        var result = (string)context.Request.Headers[paramName];
        if (result == null)
        {
            result = (string)context.Request.Query["X-" + paramName];
        }
        if (result != null)
        {
            return result;
        }
        return defaultvalue;
    }
    
    /**
    * Get header bool value, behavior supports only true like (T, 1, TRUE, Y, YES)
    * @param context with request headers for search header with name headerName
    * @param headerName of header for checking, header value is True
    * @return true if header founded and hedaer value contains true like value
    */
    public static bool GetRequestBoolHeader(HttpContext context, string headerName, bool defaultValue)
    {
        // The default becomes "T" or "F", so a missing parameter goes through the same comparison
        // and yields defaultValue. Any other value, such as "no", yields false.
        return (GetParam(context, headerName,  defaultValue ? "T" : "F") ?? string.Empty).EqualsAny(new string[] {"T", "1", "TRUE", "Y", "YES"}, StringComparison.OrdinalIgnoreCase);
    }

    /**
     * Get a request DepthType value
     */
    public static DepthType GetRequestDepth(HttpContext context)
    {
        // "0", a missing value and any unknown value all give ResourceOnly. "1" and "1,noroot" must match
        // exactly, with case. The "infinite" forms ignore case.
        var result = GetParam(context, "Depth", "");
        if (!string.IsNullOrEmpty(result))
        {
            if (result.Equals("1", StringComparison.Ordinal))
            {
                return DepthType.ResourceChildren;
            }

            if (result.IsStringInArray(new string[] { "2", "infinite", "infinity" }, StringComparison.OrdinalIgnoreCase))
            {
                return DepthType.Infinity;
            }
            
            if (result.Equals("1,noroot", StringComparison.Ordinal))
            {
                return DepthType.ResourceChildrenNoRoot;
            }
            
            if (result.IsStringInArray(new string[] { "2,noroot", "infinite,noroot", "infinity,noroot" }, StringComparison.OrdinalIgnoreCase))
            {
                return DepthType.InfinityNoRoot;
            }
        }

        return DepthType.ResourceOnly;
    }

    /**
     * Get a request depth value as a string
     */
    public static string? GetRequestDepthString(HttpContext context)
    {
        // Null when the value is in neither the Depth header nor the X-Depth query value.
        return GetParam(context, "Depth", null);
    }
    
    /**
     * Get the overWrite request parameter value
     */
    public static bool GetOverWriteParameter(HttpContext context)
    {
        string value = GetParam(context, "Overwrite", "");
        // True only for "T", "TRUE" or "1", compared with case. "t", "yes" and a missing value all
        // give false.
        return !string.IsNullOrEmpty(value) && value.IsStringInArray(BoolTrueValues, StringComparison.Ordinal);
    }

    /**
     * Check the passed path validity
     */
    public static void CheckPath(string path)
    {
        // Any ArgumentException from the check is rethrown as 400 Bad Request, with its message
        // appended.
        try
        {
            // check valid path
            System.IO.Path.GetExtension(path);
            // A trailing dot, as in "/docs/file.", is rejected as an invalid resource name.
            if (path.EndsWith(".", StringComparison.Ordinal))
            {
                throw new DAVException(HttpStatusCode.BadRequest, Resources.InvalidResourceName);
            }
        }
        catch (ArgumentException ex)
        {
            throw new DAVException(HttpStatusCode.BadRequest, Resources.InvalidResourceName + " " + ex.Message);
        }
    }

    /// <summary>
    /// Compared with case by GetOverWriteParameter.
    /// </summary>
    private static readonly string[] BoolTrueValues = { "T", "TRUE", "1" };
    
    /**
     * Get the destination parameter from the request header
     */
    public static string GetDestinationParameter(HttpContext context)
    {
        // The value may be an absolute URL or a path. Slashes are trimmed at both ends and the
        // value is reduced to a URL-decoded server-relative path. A missing value
        // gives "".
        var destinationOne = GetParam(context, "Destination", "");

        if (!string.IsNullOrEmpty(destinationOne))
        {
            // strip off / at both ends
            destinationOne = destinationOne.Trim('/');

            return GetRelativePath(context, destinationOne);
        }

        return "";
    }

    /**
     * Get a Boolean parameter value from a request form.
     * Returns false by default
     */
    public static bool GetBoolParamValue(HttpContext context, string parameterName)
    {
        // Returns false when the key is missing, its value is null, or ParseBool cannot parse it.
        if (!context.Request.Form.ContainsKey(parameterName))
        {
            return false;
        }
        var paramValue = (string)context.Request.Form[parameterName];
        if (paramValue == null)
        {
            return false;
        }
        if (paramValue.ParseBool(out var result))
        {
            return result;
        }
        return false;
    }

    /**
     * Get the If-None-Match parameter value from the Http request header
     */
    public static string GetETag(HttpContext context)
    {
        // Reads the raw header only. Unlike GetIfNonMatchParam, there is no X- query fallback, and
        // "" means absent.
        var eTag = (string)context.Request.Headers["If-None-Match"];
        if (eTag != null)
        {
            return eTag;
        }
        return "";
    }

    /**
     * Get description parameter value
     */
    public static string GetDescription(HttpContext context)
    {
        return GetParam(context, "description", null) ?? string.Empty;
    }

    /**
     * Get comment parameter value
     */
    public static string GetComment(HttpContext context)
    {
        return GetParam(context, "comment", null) ?? string.Empty;
    }

    /**
     * Get the RangeHeader parameter from request header 
     */
    public static (long? start, long? end) GetContentRangeHeader(HttpContext context)
    {
        // Only the first range of a "bytes=" list is used. "bytes=100-199,300-" gives (100,199),
        // "bytes=100-" gives (100,null), "bytes=-500" gives (null,500), and a non-numeric part
        // gives null. Other units give (null,null).
        string rangeHeader = (string)context.Request.Headers["Range"];
        if (string.IsNullOrWhiteSpace(rangeHeader))
        {
            
            return (null, null);
        }
        rangeHeader = rangeHeader.TrimStart();
        if (!rangeHeader.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
        {
            return (null, null);
        }
        string[] parts = rangeHeader[6..].Split(',')[0].Split('-');
        long? start = null;
        long? end = null;
        if (parts[0].Length > 0 && long.TryParse(parts[0], out var numStart))
        {
            start = numStart;
        }
        if (parts.Length > 1 && parts[1].Length > 0 && long.TryParse(parts[1], out var numEnd))
        {
            end = numEnd;
        }
        return (start, end);
    }

    /**
     * Check that the request contains the isType encoding
     */
    public static bool IsAcceptEncoding(HttpContext context, string isType)
    {
        // Each comma-separated part must equal isType exactly, apart from case. Parts are not
        // trimmed and ";q=" parameters are not stripped, so "gzip, deflate" matches "gzip" but not
        // "deflate".
        string appEncoding = (string)context.Request.Headers["Accept-Encoding"];
        if (appEncoding != null)
        {
            foreach (var part in appEncoding.Split(",".ToCharArray()))
            {
                if (isType.Equals(part, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /**
     * Check for the absence of the If-None-Match parameter in the request header  
     */
    public static bool GetIfNonMatchParamMissing(HttpContext context)
    {
        // Returns true only when If-None-Match is absent from both the header and the
        // X-If-None-Match query value.
        if (GetIfNonMatchParam(context) != null)
        {
            return false;
        }
            
        return true;
    }
    
    /**
     * Returns the value of the If-None-Match parameter from the request header
     */
    public static string? GetIfNonMatchParam(HttpContext context)
    {
        return GetParam(context, "If-None-Match", null);
    }

    /**
     * Get the resource path from the URI address
     */
    public static string GetRelativePath(this HttpContext context)
    {
        // The display URL includes scheme, host, path and query. The overload below reduces it to
        // a decoded path relative to PathBase.
        return GetRelativePath(context, context.Request.GetDisplayUrl());
    }

    /**
     * Get the resource path from the URI address
     */
    private static string GetRelativePath(HttpContext context, string uriPath)
    {
        string fullPath;
        // For absolute URLs, Uri.AbsolutePath already drops the scheme, authority and query.
        if (uriPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uriPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            var uri = new Uri(uriPath);
            fullPath = uri.AbsolutePath;
        }
        else
        {
            string NonPathPart = GetNonPathPart(context.Request);
            if (NonPathPart.Length > 0 && uriPath.StartsWith(NonPathPart.ToLower(), StringComparison.OrdinalIgnoreCase))
            {
                fullPath = uriPath.Remove(0, NonPathPart.Length );
            }
            else
            {
                fullPath = uriPath;
            }
        }
        // Removing PathBase, ignoring case, turns "/dav/docs/a.txt" into "/docs/a.txt" for an app
        // mounted at "/dav".
        var pathBase = context.Request.PathBase.Value;
        if (fullPath.StartsWith(pathBase, StringComparison.OrdinalIgnoreCase))
        {
            fullPath = fullPath.Remove(0, pathBase.Length);
        }
        // The result always starts with "/".
        if (!fullPath.StartsWith("/", StringComparison.Ordinal))
        {
            fullPath = "/" + fullPath;
        }
        // strip off any query parameters
        var queryIndex = fullPath.IndexOf('?', 0);
        // Unescaped as a URI path, so a '+' stays a '+' and does not become a space.
        string relPath = Uri.UnescapeDataString(queryIndex > -1 ? fullPath.Substring(0, queryIndex) : fullPath);
        // Throws DAVException 400 for invalid names, which callers such as GetRequestParameters
        // pass on.
        CheckPath(relPath);
        return relPath;
    }

    /**
     * Return the first media type of the Accept header as a string
     */
    public static string GetAcceptTypeAsString(HttpContext context)
    {
        // Returns the first entry verbatim, with any parameters or spaces. "text/html,
        // application/json" gives "text/html".
        string appAccept = (string)context.Request.Headers["Accept"];
        if (appAccept != null)
        {
            // Get only the first media type.
            string[] acceptTypes = appAccept.Split(",".ToCharArray());
            for (int i = 0; i < acceptTypes.Length; i++)
            {
                return acceptTypes[i];
            }
        }

        // X-Accept is consulted only when there is no Accept header. "json" is checked before
        // "xml" as a substring, ignoring case.
        var acceptType = (string)context.Request.Query["X-Accept"];
        if (acceptType != null)
        {
            if (acceptType.IndexOf("json", 0, StringComparison.OrdinalIgnoreCase) > -1)
            {
                return "application/json";
            }

            if (acceptType.IndexOf("xml", 0, StringComparison.OrdinalIgnoreCase) > -1)
            {
                return "text/xml";
            }
        }
        return string.Empty;
    }
    
    /*
     * get client user agent name
     */
    public static string GetUserAgent(HttpContext context)
    {
        var userAgentHeaders = context.Request.Headers["User-Agent"];
        // The first User-Agent value, or empty when the header is missing.
        return userAgentHeaders.Count > 0 ? userAgentHeaders[0] ?? string.Empty : string.Empty;

    }
    
    /**
     * Return the acceptType enum value from the Accept header
     */
    public static EnumAcceptType GetAcceptType(this HttpContext context)
    {
        // Only an exact "application/json", ignoring case, gives JSON. "application/json;
        // charset=utf-8" and all other values give XML.
        string acceptType = GetAcceptTypeAsString(context);
        if (acceptType.Equals("application/json", StringComparison.OrdinalIgnoreCase))
        {
            return EnumAcceptType.JSON;
        }

        if (acceptType.Equals("text/xml", StringComparison.OrdinalIgnoreCase))
        {
            // It may be "text/xml; charset=utf8"?
            return EnumAcceptType.XML;
        }

        return EnumAcceptType.XML;
    }

    /**
     * Return the Content-Type header value as a string
     */
    public static string GetRequestContentTypeAsString(HttpContext context)
    {
        string contentType = (string)context.Request.Headers["Content-Type"];
        if (contentType != null)
        {
            return contentType;
        }

        return "";
    }

    /**
     * Return the ContentType enum value from the Content-Type header
     */
    public static EnumContentType GetRequestContentType(HttpContext context)
    {
        // Exact match only. A Content-Type with parameters, such as "application/json;
        // charset=utf-8", falls through to XML.
        var contentType = GetRequestContentTypeAsString(context);
        if (contentType.Equals("application/json", StringComparison.OrdinalIgnoreCase))
        {
            return EnumContentType.JSON;
        }

        if (contentType.Equals("text/xml", StringComparison.OrdinalIgnoreCase))
        {
            return EnumContentType.XML;
        }

        return EnumContentType.XML;
    }

    /**
     * Return Encoding from the request charset header
     */
    public static Encoding GetRequestEncoding(HttpContext context)
    {
        // Reads a header literally named "charset", not the charset parameter of Content-Type.
        // Unknown names fall back to UTF-8.
        var charset = (string)context.Request.Headers["charset"];
        if (charset != null)
        {
            try
            {
                return Encoding.GetEncoding(charset);
            }
            catch
            {
            }
        }

        return Encoding.UTF8;
    }

    /**
     * Return ContentType enum value from a request header 
     */
    public static EnumContentType GetAPIRequestType(HttpContext context)
    {
        // Only an exact "application/json" Content-Type, ignoring case, gives JSON. A missing
        // header or any other value gives XML.
        string contentType = (string)context.Request.Headers["Content-Type"];
        if (contentType != null && contentType.Equals("application/json", StringComparison.OrdinalIgnoreCase))
        {
            return EnumContentType.JSON;
        }
        return EnumContentType.XML;
    }

    /**
     * Get the X-HTTP-Method request header value
     */
    public static string GetHttpMethodFromHeader(HttpContext context)
    {
        var overrideMethod = (string)context.Request.Headers["X-HTTP-Method"];
        if (!string.IsNullOrWhiteSpace(overrideMethod))
        {
            // Trimmed and upper-cased, so " propfind " gives "PROPFIND".
            return overrideMethod.Trim().ToUpperInvariant();
        }

        return string.Empty;
    }

    /**
     * Get the X-HTTP-Method request param value from the query string
     */
    public static string GetHttpMethodFromQuery(HttpContext context)
    {
        var overrideMethod = (string)context.Request.Query["X-HTTP-Method"];
        if (!string.IsNullOrWhiteSpace(overrideMethod))
        {
            return overrideMethod.Trim().ToUpperInvariant();
        }
        // A bare "preview" query key maps to PREVIEW, but only when no X-HTTP-Method query value
        // is given.
        if (context.Request.Query.ContainsKey("preview"))
        {
            return "PREVIEW";
        }
        return string.Empty;
    }

    /**
     * Get the X-HTTP-Method request param value from the form
     */
    public static string GetHttpMethodFromForm(HttpContext context)
    {
        if (context.Request.ContentType == null)
        {
            return string.Empty;
        }

        // The form is read only for multipart/form-data, so other content types never trigger form
        // parsing.
        if (context.Request.ContentType.Contains("multipart/form-data"))
        {
            var overrideMethod = (string)context.Request.Form["X-HTTP-Method"];
            if (!string.IsNullOrWhiteSpace(overrideMethod))
            {
                return overrideMethod.Trim().ToUpperInvariant();
            }
        }

        return string.Empty;
    }

    /**
     * Get the http request method
     *
     * Default is GET|POST
     * Supports X-HTTP-Method from the request header, query string or form.
     */
    public static string GetHttpMethod(this HttpContext context)
    {
        // Only GET and POST can be overridden, in this order of precedence: header, then query
        // (including "preview"), then form for POST only. Other methods are returned upper-cased.
        string result = context.Request.Method.ToUpperInvariant();
        if ((result == "POST") || (result == "GET"))
        {
            // check the X-HTTP-Method in header
            var overrideMethod = GetHttpMethodFromHeader(context);
            if (string.IsNullOrEmpty(overrideMethod))
            {
                overrideMethod = GetHttpMethodFromQuery(context);
                if (string.IsNullOrEmpty(overrideMethod))
                {
                    if (result == "POST")
                    {
                        var formMethod = GetHttpMethodFromForm(context);
                        if (!string.IsNullOrEmpty(formMethod))
                        {
                            return formMethod;
                        }
                        return result;
                    }

                    return result;
                }

                return overrideMethod;
            }

            return overrideMethod;
        }

        return result;
    }

    /**
     * Return the uri error message as a valid http response in a html page
     */
    public static string GetHtmlErrorMsg(string msg)
    {
        string result =
        "<HTML><HEAD>" +
        "<TITLE>Resource Error</TITLE>\r\n" +
        "\r\n" +
        "<STYLE>.Error{font-size:9pt;font-family:'trebuchet ms',helvetica,sans-serif;}</STYLE>\r\n" +
        "</HEAD>\r\n" +
        "<BODY>\r\n" +
        "<H3 class=\"Error\">" + msg + "</h3>\r\n" +
        "</BODY></HTML>";

        return result;
    }

    /**
     * Return the uri message as a valid http response in a html page
     */
    public static string GetHtmlFolderMsg()
    {
        // The page shown when a folder is requested with a plain GET.
        string msg = "This is a WEBDAV server, please connect using a WEBDAV client, such as Windows Explorer, that understand how to issue a http PROPFIND method<BR/>Directory browsing via http GET is not allowed";

        string result =
        "<HTML><HEAD>" +
        "<TITLE>WebDav Server</TITLE>\r\n" +
        "\r\n" +
        "<STYLE>.Error{font-size:9pt;font-family:'trebuchet ms',helvetica,sans-serif;}</STYLE>\r\n" +
        "</HEAD>\r\n" +
        "<BODY>\r\n" +
        "<H3 class=\"Error\">" + msg + "</h3>\r\n" +
        "</BODY></HTML>";

        return result;
    }

    /**
     * Check the enumeration type for validation
     */
    public static bool ValidateEnumType(Enum value)
    {
        // Only int-backed enums are accepted. Any other underlying type throws.
        if (Enum.GetUnderlyingType(value.GetType()) != typeof(int))
        {
            throw new Exception("Invalid Enum Type");
        }

        return true;
    }

    /**
     * Get the enumeration type parameter value
     */
    public static int GetEnumValue(Enum statusCode)
    {
        int result = 0;
        if (WebDavHelper.ValidateEnumType(statusCode))
        {
            // The numeric value of the enum member, so HttpStatusCode.NotFound gives 404.
            result = (int)Enum.Parse(statusCode.GetType(), statusCode.ToString(), true);
        }

        return result;
    }

    /**
     * Returns the parameter value of the passed enumeration type structure
     */
    public static string AcceptTypeAsString(this EnumAcceptType acceptType)
    {
        if (acceptType == EnumAcceptType.JSON)
        {
            return "application/json";
        }

        // Any non-JSON type is answered as XML with a quoted utf-8 charset.
        return "text/xml; charset=\"utf-8\"";
    }
    
    /**
     * Set the http status code from the exception throws by the driver and add a response error message
     */
    public static void SetHttpResponse(HttpResponse response, Exception ex)
    {
        // Non-DAV exceptions map to 500. A 401 also gets a Basic challenge and an HTML body. Other
        // codes get only the status and a reason phrase taken from the message.
        HttpStatusCode httpStatusCode = HttpStatusCode.InternalServerError;
        if (ex is DAVException exception)
        {
            httpStatusCode = exception.HttpStatusCode;
        }
        if (httpStatusCode == HttpStatusCode.Unauthorized)
        {
            DeniedResponse(response, ex.Message, "OBROREN");
        }
        else
        {
            response.StatusCode = (int)httpStatusCode;
            response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>()!.ReasonPhrase = ex.Message;
        }
    }
    
    /**
     * Add Access denied to a requested resource header to the request header
     */
    static void DeniedResponse(HttpResponse response, string message, string realm)
    {
        // The headers are appended before the status and body are written, since headers cannot
        // change once the response has started.
        response.Headers.Append("WWW-Authenticate", " Basic realm=\"" + realm + "\"");
        response.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>()!.ReasonPhrase = message;

        string msg = "<html><body>" + message + "</body></html>";

        // Content-Length is the UTF-8 byte count of msg, so it matches the bytes written.
        response.Headers.Append("Content-Length", Encoding.UTF8.GetByteCount(msg)
            .ToString(System.Globalization.CultureInfo.InvariantCulture));
        response.StatusCode = (int)HttpStatusCode.Unauthorized;
        response.WriteAsync(msg);
    }

    /**
     * Get the non-path part (scheme and authority) of the address
     */
    static string GetNonPathPart(HttpRequest request)
    {
        string templatePath = request.GetDisplayUrl();
        // An empty URL gives an empty prefix, so the caller strips nothing.
        if (string.IsNullOrEmpty(templatePath))
        {
            return string.Empty;
        }
        var uri = new Uri(templatePath);
        return uri.GetLeftPart(UriPartial.Authority);
    }

}
