/*
 * Handles UNCHECKOUT by asking the implementor to undo the caller's checkout of the file at the
 * request path. It answers 204 with no body on success, and failures become responses through
 * FromException.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Obroren.HttpHandlers
{

    public class UnCheckoutHandler : IDavHandler
    {
        private readonly IDAVImplementor implementor;


        public string HttpMethod => "UNCHECKOUT";


        public UnCheckoutHandler(IDAVImplementor implementor)
        {
            this.implementor = implementor;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {

            try
            {

                DavEntryPath itemPath = new DavEntryPath(WebDavHelper.GetRelativePath(context));
                // Cache-Control: no-cache is written straight onto the HTTP response rather than
                // into the returned FuncResponse, so clients revalidate instead of reusing the
                // answer.
                context.Response.Headers.Append("Cache-Control", new StringValues("no-cache"));


                await implementor.UnCheckoutAsync(context.User, itemPath);
                return FuncResponse.MessageOnly(HttpStatusCode.NoContent, Resources.UnlockSuccess);
            }
            catch (Exception e)
            {
                return FuncResponse.FromException(e);
            }
        }
    }
}
