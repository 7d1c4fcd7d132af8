/*
 * Handles the WebDAV CHECKIN method. It resolves the target service from the path's lowercased
 * root with the same "*" fallback as the ACL handler, loads the entry at the path, and passes that
 * entry to the service's check-in operation. The path the check-in returns is sent back as the
 * Location header of a 201 Created response, marked no-cache. An ObrorenException from lookup or
 * check-in becomes an error response.
 */
using Obroren.Abstractions;

using Obroren.Base;

using Obroren.Base.Interfaces;
using Obroren.Base.Properties;

using Obroren.Common;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

using System;
using System.Collections.Generic;
using System.Net;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class CHECKIN_Handler : IDavHandler
    {
        public string HttpMethod => "CHECKIN";
        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                var entryPath = new EntryPath(WebDavHelper.GetRelativePath(context));
                var rootKey = entryPath.GetRoot().Value.ToLowerInvariant();

                var service = serviceList.ContainsKey(rootKey) ? serviceList[rootKey] : serviceList["*"];

                // The check-in operation takes an entry, not a path, so the resource has to be
                // fetched first. A lookup failure ends the request before check-in runs.
                IEntry sourceEntry = service.GetResourceOperation.Run(currentUser, entryPath);

                var destinationPath = service.CheckInOperation.Run(currentUser, sourceEntry);

                Dictionary<string, string> respHeaders = new Dictionary<string, string>
                {
                    { "Location", destinationPath },
                    { "Cache-Control", "no-cache" }
                };

                // The reason phrase is set on the response feature directly, besides being passed
                // in the FuncResponse. The null-forgiving operator means a missing feature throws
                // NullReferenceException, which the catch below does not handle.
                context.Response.HttpContext.Features.Get<IHttpResponseFeature>()!.ReasonPhrase = Resources.CheckInSuccess;
                return new FuncResponse(HttpStatusCode.Created, AppErrorCode.None, Resources.CheckInSuccess, "", "", respHeaders);
            }
            catch (ObrorenException ex)
            {
                return FuncResponse.FromException(ex);
            }
        }
    }
}
