/*
 * Cancels a checkout on the entry named by the request path. It marks the response as not
 * cacheable, picks the backend from the path's root with "*" as the default, loads the entry and
 * passes it to UncheckoutOperation. Success returns 204 with the UnlockSuccess text, and an
 * ObrorenException is turned into its own response.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;

using Microsoft.AspNetCore.Http;

using System;
using System.Collections.Generic;
using System.Net;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class UNCHECKOUT_Handler : IDavHandler
    {
        public string HttpMethod => "UNCHECKOUT";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                EntryPath entryPath = new EntryPath(WebDavHelper.GetRelativePath(context));

                // Appended before the lookup, so the header is set even when a later step throws.
                context.Response.Headers.Append("Cache-Control", "no-cache");

                string rootName = entryPath.GetRoot().Value.ToLowerInvariant();
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];

                // The path is always treated as an entry, so the entry must exist before
                // UncheckoutOperation runs.
                IEntry entry = services.GetResourceOperation.Run(currentUser, entryPath);
                services.UncheckoutOperation.Run(currentUser, entry);

                return new FuncResponse(HttpStatusCode.NoContent, Resources.UnlockSuccess, "", ""); // Success
            }
            catch (ObrorenException de)
            {
                return FuncResponse.FromException(de);
            }
        }
    }
}
