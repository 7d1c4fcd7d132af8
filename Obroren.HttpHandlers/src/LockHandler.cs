/*
 * Turns a LOCK request into a call on the implementor and writes the result back in the client's
 * accept type. RunAsync first reads the body and headers and then chooses a refresh or a new lock.
 * After that, LockResponseAsync reads the lock info again, so the reply shows the state after the
 * lock call. The implementor is the only state the handler keeps.
 */
using System.Net;
using System.Security.Claims;
using Obroren.Web.DAV.Server;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.Base.Properties;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Serilizaition;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

/// <summary>
/// Handles LOCK. A body asks for a new lock; no body with an If token refreshes that lock. Both
/// answer with the lockdiscovery of the resource, a new lock also with its Lock-Token header.
/// Timeout and If may also come in the body.
/// </summary>
public class LockHandler : IDavHandler
{
    private const int DefaultTimeOut = 3600;
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "LOCK";

    public LockHandler(IDAVImplementor implementor)
    {
        this.implementor = implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var acceptType = WebDavHelper.GetAcceptType(context);
            var resourcePath = DavResourcePath.Create(WebDavHelper.GetRelativePath(context));
            var requestBody = await WebDavHelper.GetRequestBodyAsync(context);
            var lockRequest = new LockRequest();
            // An empty body skips deserialization, so every field of lockRequest stays unset and
            // the header values are used instead. A body that fails to parse gets a 400 with the
            // parser's message.
            if (requestBody.Length > 0)
            {
                try
                {
                    lockRequest.Deserialize(acceptType, requestBody);
                }
                catch (Exception ex)
                {
                    return new FuncResponse(HttpStatusCode.BadRequest, Resources.BadRequest + " " + ex.Message, "", "");
                }
            }

            // Values from the body win over the Timeout and If headers through the ?? operators.
            // DefaultTimeOut is used only when neither source yields a timeout.
            var timeOut = LockRequest.ParseTimeOut(lockRequest.Timeout ?? WebDavHelper.GetParam(context, "Timeout", null), DefaultTimeOut);
            var ifLockToken = LockRequest.ParseOpaqueLockToken(lockRequest.IfLockToken ?? WebDavHelper.GetParam(context, "If", null));
            // A body that also carries an If token still takes the new-lock path, because a
            // refresh needs both an empty body and a parsed token.
            if (requestBody.Length == 0 && ifLockToken.Length > 0)
            {
                await implementor.RefreshLockAsync(context.User, resourcePath, timeOut, ifLockToken);
                return await LockResponseAsync(context.User, resourcePath, acceptType, false);
            }

            // The body's depth is used only when its raw depth field was set. Otherwise the Depth
            // header decides.
            var depth = lockRequest.lockRequestData.depth != null ? lockRequest.Depth : WebDavHelper.GetRequestDepth(context);
            await implementor.LockResourceAsync(context.User, resourcePath, timeOut, depth, cancellationToken);
            return await LockResponseAsync(context.User, resourcePath, acceptType, true);
        }
        catch (Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

    private async Task<IFuncResponse> LockResponseAsync(ClaimsPrincipal user, IDavResourcePath resourcePath, EnumAcceptType acceptType, bool newLock)
    {
        var lockInfo = await implementor.GetLockInfoAsync(user, resourcePath);
        // Missing lock info after a successful lock or refresh call gives a 409, not an error from
        // the implementor.
        if (lockInfo == null)
        {
            return new FuncResponse(HttpStatusCode.Conflict, "cannot retrieve lock info", "", "");
        }

        var headers = new Dictionary<string, string>();
        if (newLock)
        {
            // The header wraps the token in angle brackets with the opaquelocktoken scheme, so
            // "abc" becomes "<opaquelocktoken:abc>".
            headers.Add("Lock-Token", "<opaquelocktoken:" + lockInfo.Locktoken + ">");
        }

        using var ww = WebWriters.GetWriter(acceptType);
        await ww.WriteStartDocumentAsync(string.Empty);
        await ww.WriteStartObjectAsync("prop", false, "D", "DAV:", true);
        await ActiveLockSerilization.SerializeAsync(ww, new PropFindRequest(string.Empty, resourcePath, PropertyRqType.AllProperties), resourcePath, lockInfo);
        await ww.WriteEndObjectAsync();
        await ww.WriteEndDocumentAsync();
        return new FuncResponse(HttpStatusCode.OK, newLock ? Resources.LockSuccess : Resources.LockRefreshSuccess, ww.ToString(),
            WebDavHelper.AcceptTypeAsString(acceptType), headers);
    }
}
