/*
 * Handles the ACL HTTP method. It reads the request body, parses it into access control entries
 * and passes them, together with the caller's identity and the target path, to the delegate
 * supplied at construction, which does the storing.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Microsoft.AspNetCore.Http;
using System;
using System.Net;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using static Obroren.WebDAV.Abstractions.DavResourcePath;

namespace Obroren.HttpHandlers
{
    public class AccessListHandler : IDavHandler
    {
        private readonly Func<ClaimsPrincipal, DavResourcePath, IACEData[], Task> setAccessControlListAsync;

        public string HttpMethod => "ACL";

        public AccessListHandler(Func<ClaimsPrincipal, DavResourcePath, IACEData[], Task> setAccessControlListAsync)
        {
            this.setAccessControlListAsync = setAccessControlListAsync;
        }

        public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
        {
            try
            {
                var resourcePath = Create(WebDavHelper.GetRelativePath(context));

                var rq = await WebDavHelper.GetRequestBodyAsync(context);

                // The body format is chosen from the accept type, not from a content type. Aces
                // may still be null when the body has no ace entries, and the delegate then
                // receives that null.
                var aclRequest = ACLHandler.ACLRequest.Deserialize(WebDavHelper.GetAcceptType(context), rq);

                await setAccessControlListAsync(context.User, resourcePath, aclRequest?.ACLRequestData?.Aces);

                return new FuncResponse(HttpStatusCode.OK, Obroren.WebDAV.Base.Properties.Resources.ACLWriteSuccess, string.Empty, string.Empty);
            }
            catch (DAVException ex)
            {
                return FuncResponse.FromException(ex);
            }
        }
    }
}
