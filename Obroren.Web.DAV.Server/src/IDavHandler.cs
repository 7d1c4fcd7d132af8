/*
 * A handler for one HTTP method. HttpMethod names the method, and Run serves a request using the
 * user, the named services and a MIME lookup.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Obroren.Common;
using Obroren.Base;
using Obroren.Base.Interfaces;

namespace Obroren.Web.DAV.Server
{
    public interface IDavHandler
    {
        string HttpMethod { get; }
        FuncResponse Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, System.Func<ResourcePath, string> mimeLookup);
    }

}
