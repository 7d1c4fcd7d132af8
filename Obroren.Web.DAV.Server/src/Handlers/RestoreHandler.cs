/*
 * Restores a resource named by the request path, treating a path shaped like a collection as a
 * container and any other path as an entry. The backend is picked by the path's root, with "*" as
 * the default, and the resource is looked up first and then passed to RestoreOperation. A backend
 * ObrorenException becomes the response; success gives 200 with an empty body.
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
    public class RestoreHandler : IDavHandler
    {
        public string HttpMethod => "RESTORE";

        public FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            try
            {
                ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));
                string rootName = resourcePath.GetRoot().Value.ToLowerInvariant();
                IDCServices services = serviceList.ContainsKey(rootName) ? serviceList[rootName] : serviceList["*"];

                // Collection and entry paths build different path types, so each branch calls a
                // different GetResourceOperation overload; neither call is given the current user.
                if (resourcePath.IsCollectionPath())
                {
                    services.RestoreOperation.Run(currentUser, services.GetResourceOperation.Run(new ContainerPath(resourcePath.Value)));
                }
                else
                {
                    services.RestoreOperation.Run(currentUser, services.GetResourceOperation.Run(new EntryPath(resourcePath.Value)));
                }

                return new FuncResponse(HttpStatusCode.OK, Obroren.Base.Properties.Resources.RestoreSuccess, "", "");
            }
            catch (ObrorenException de)
            {
                return FuncResponse.FromException(de);
            }
        }
    }
}
