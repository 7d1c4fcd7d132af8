/*
 * Collects what a GET handler needs from one request: query parameters, the resource path, the
 * If-None-Match value, a version label and the first byte range. All of it lands in GetParams as
 * strings, with Version stored as VersionLabel and the range split into StartByte and EndByte.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Obroren.WebDAV.Abstractions;


namespace Obroren.WebDAV.Base;

/**
 * GET method parameters.
 */
public class GetRequestParameters
{
    /*
     * GET method filter parameters string key/value
     */
    public Dictionary<string, string> GetParams { get; }
    
    /*
     * resource object path
     */
    public DavResourcePath ResourcePath { get; }
    
    /*
     * entity tag http header
     */
    public string ETag { get; }

    public GetRequestParameters(HttpContext context)
    {
        GetParams = new Dictionary<string, string>();
        foreach (KeyValuePair<string, StringValues> kvp in context.Request.Query)
        {
            // The key check is case-sensitive, so only a key spelled exactly Version is skipped
            // here.
            if (!kvp.Key.Equals("Version"))
            {
                GetParams.Add(kvp.Key, kvp.Value.ToString());
            }
        }
        ResourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
        ETag = WebDavHelper.GetETag(context);

        string? version = context.Request.Query["Version"].FirstOrDefault() ?? string.Empty;
        
        if (version.Length > 0)
        {
            GetParams.Add("VersionLabel", version);
        }

        // A Range of bytes=0-499 adds StartByte 0 and EndByte 499, while bytes=-500 adds only
        // EndByte 500. Add throws if the query already held that key.
        var (startByte, endByte) = WebDavHelper.GetContentRangeHeader(context);

        if (startByte.HasValue) 
        {
            GetParams.Add("StartByte", startByte.ToString() ?? string.Empty);
        }
        if (endByte.HasValue)
        {
            GetParams.Add("EndByte", endByte.ToString() ?? string.Empty);
        }

    }

}
