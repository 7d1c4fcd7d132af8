/*
 * Handles a WebDAV UNLOCK request: it takes the lock token from the body, decoded in the format
 * WebDavHelper.GetAcceptType picks, or else from the Lock-Token parameter, asks the implementor to
 * release that lock on the request's relative path for the current user, and answers 204 No
 * Content.
 */
using System.Net;
using Obroren.Web.DAV.Server;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public class UnlockHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "UNLOCK";

    public UnlockHandler(IDAVImplementor implementor)
    {
        this.implementor = implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var fileFormat = WebDavHelper.GetAcceptType(context);
            var requestBody = await WebDavHelper.GetRequestBodyAsync(context);
            var ur = new UnlockRequest();
            if (requestBody.Length > 0)
            {
                ur.Deserialize(fileFormat, requestBody);
            }

            // A token from the body takes precedence, and the parameter is read only when the body
            // gave none.
            if (ur.unlockRequestData.LockToken == null)
            {
                ur.unlockRequestData.LockToken = WebDavHelper.GetParam(context, "Lock-Token", null);
            }

            var resourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
            await implementor.UnLockAsync(context.User, resourcePath, ur.ParsedLockToken, cancellationToken);

            return new FuncResponse(HttpStatusCode.NoContent, Resources.UnlockSuccess, "", "");
        }
        catch (DAVException de)
        {
            // Only a DAVException is turned into an error response; any other exception propagates
            // to the caller.
            return FuncResponse.FromException(de);
        }
    }
}
