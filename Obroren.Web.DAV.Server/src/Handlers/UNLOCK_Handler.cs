/*
 * Releases a lock on the resource named by the request path. The lock token comes from the request
 * body when one is sent, and otherwise from the raw lock-token value in the request headers. The
 * backend is chosen by the path's root, with "*" as the default, and UnlockOperation gets the
 * parsed token. Success gives 204 and an ObrorenException becomes its own response.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;

using Microsoft.AspNetCore.Http;

namespace Obroren.Web.DAV.Server.Handlers
{
    public class UNLOCK_Handler : IDavHandler
    {
        public string HttpMethod => "UNLOCK";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                EnumAcceptType fileFormat = WebDavHelper.GetAcceptType(context);
                string requestBody = WebDavHelper.GetRequestBody(context);
                UnlockRequest ur = new UnlockRequest();
                // An empty body is valid here; parsing is skipped and the token must then come
                // from the header below.
                if (requestBody.Length > 0)
                {
                    ur.Deserialize(fileFormat, requestBody);
                }

                // A token found in the body takes precedence, and the header is read only when the
                // body gave none.
                if (ur.unlockRequestData.LockToken == null)
                {
                    ur.unlockRequestData.LockToken = WebDavHelper.GetLockTokenRaw(context);
                }

                // The path is not forced to be an entry, so both collections and entries can be
                // unlocked.
                ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));

                string rootName = resourcePath.GetRoot().Value.ToLowerInvariant();
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];

                services.UnlockOperation.Run(currentUser, resourcePath, ur.ParsedLockToken);

                return new FuncResponse(HttpStatusCode.NoContent, Resources.UnlockSuccess, "", ""); // Success
            }
            catch (ObrorenException de)
            {
                return FuncResponse.FromException(de);
            }
        }
    }
}
