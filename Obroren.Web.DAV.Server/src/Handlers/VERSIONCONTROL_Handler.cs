/*
 * Enables version control for the entry named by the request path. The backend is chosen by the
 * path's root, with "*" as the default; the entry is loaded and then passed to
 * EnableVersionControlOperation. Success returns 200 with an empty body, and an ObrorenException
 * becomes its own response.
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
    public class VERSIONCONTROL_Handler : IDavHandler
    {
        /// <summary>
        /// This string is matched against the request method, so only a request sent with exactly
        /// this method name reaches the handler.
        /// </summary>
        public string HttpMethod => "VERSIONCONTROL";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                EntryPath entryPath = new EntryPath(WebDavHelper.GetRelativePath(context));

                string rootName = entryPath.GetRoot().Value.ToLowerInvariant();
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];

                // The lookup runs before enabling, so a missing entry raises an error before any
                // version-control change is made.
                IEntry entry = services.GetResourceOperation.Run(currentUser, entryPath);
                services.EnableVersionControlOperation.Run(currentUser, entry);

                return new FuncResponse(HttpStatusCode.OK, Resources.VersionControlEnabledAutomatically, "", ""); // Success
            }
            catch (ObrorenException de)
            {
                return FuncResponse.FromException(de);
            }
        }
    }
}
