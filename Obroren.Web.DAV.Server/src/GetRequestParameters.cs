/*
 * Collects the parameters of a GET request for a resource into one dictionary. It copies every
 * query pair except Version and preview, adds the Version value as VersionLabel when it is
 * non-empty, and adds the bounds of the first Range entry as StartByte and EndByte. It also
 * resolves the request path into a ResourcePath, which throws the BadRequest ObrorenException from
 * WebDavHelper.CheckPath for invalid names. The If-None-Match header is recorded as ETag.
 */
using System.Collections.Generic;
using Obroren.Base.Properties;
using Obroren.Common;
using Microsoft.AspNetCore.Http;

namespace Obroren.Web.DAV.Server
{
    public class GetRequestParameters
    {
        public ResourcePath ResourcePath { get; }
        public string ETag { get; }
        public Dictionary<string, string> GetParams { get; }

        public GetRequestParameters(HttpContext context)
        {
            GetParams = new Dictionary<string, string>();
            foreach (var kvp in context.Request.Query)
            {
                // These key checks are case-sensitive, so a key written "version" is copied like
                // any other pair.
                if (!kvp.Key.Equals("Version") &&
                    !kvp.Key.Equals("preview"))
                {
                    GetParams.Add(kvp.Key, kvp.Value.ToString());
                }
            }

            ResourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));
            ETag = WebDavHelper.GetETag(context);

            string version = (string)context.Request.Query["Version"] ?? string.Empty;
            if (version.Length > 0)
            {
                GetParams.Add("VersionLabel", version);
            }

            _ = WebDavHelper.IsAcceptEncoding(context, "gzip");

            // For Range "bytes=0-99" this adds StartByte "0" and EndByte "99"; "bytes=500-" adds
            // only StartByte.
            var (startByte, endByte) = WebDavHelper.GetContentRangeHeader(context);
            if (startByte.HasValue)
            {
                GetParams.Add("StartByte", startByte.ToString());
            }
            if (endByte.HasValue)
            {
                GetParams.Add("EndByte", endByte.ToString());
            }
        }
    }
}
