/*
 * Handles RESTORE by asking the implementor to restore the resource at the request path for the
 * current user, and answers 200 when that succeeds. Any exception from the implementor is turned
 * into a response by FromException.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers
{
    public class RestoreHandler : IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "RESTORE";


        public RestoreHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {

            try
            {
                // A trailing separator is not refused here, so collection paths also reach the
                // implementor.
                DavResourcePath dest = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
                await implementor.RestoreAsync(context.User, dest);
                return new FuncResponse(HttpStatusCode.OK, Resources.RestoreSuccess);

            }
            catch (Exception e)
            {
                return FuncResponse.FromException(e);
            }
        }
    }
}
