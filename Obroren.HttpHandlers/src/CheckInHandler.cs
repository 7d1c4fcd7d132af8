/*
 * Handles the WebDAV CHECKIN method by passing the caller and the request's relative path to an
 * injected check-in delegate. It then answers 201 Created, using the string the delegate returns
 * as the Location header. Any exception thrown along the way is turned into a response by
 * FuncResponse.FromException instead of propagating.
 */
using System.Security.Claims;
using Obroren.WebDAV.Abstractions;
using static Obroren.WebDAV.Base.WebDavHelper;
using Obroren.WebDAV.Base;
using System.Net;
using Properties = Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public class CheckInHandler : IDavHandler
{
    /// <summary>
    /// Delegate supplied at construction. It receives the user, the entry path and the token, and
    /// its returned string becomes the Location header.
    /// </summary>
    private readonly Func<ClaimsPrincipal, DavEntryPath, CancellationToken, Task<string>> checkInResource;

    public string HttpMethod => "CHECKIN";

    public CheckInHandler(
        Func<ClaimsPrincipal, DavEntryPath, CancellationToken, Task<string>> checkInResource
        )
    {
        this.checkInResource=checkInResource;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var path = new DavEntryPath(context.GetRelativePath());
            var resourceLocation = await checkInResource(context.User, path, cancellationToken);
            var headers = new Dictionary<string, string>
                      {
                                   {"Location", resourceLocation},
                                   {"Cache-Control", "no-cache"}
                      }
            ;
            // Sets the reason phrase on the response feature directly, in addition to the message
            // carried by the returned FuncResponse.
            context.Response.HttpContext.Features.
                                Get<IHttpResponseFeature>().ReasonPhrase = Properties.Resources.CheckInSuccess;

            var successResponse = new FuncResponse(HttpStatusCode.Created,
                                                   Properties.Resources.CheckInSuccess, "", "", headers);
            return successResponse;
        }
        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }


}
