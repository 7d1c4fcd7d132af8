/*
 * Handles WebDAV CHECKOUT by asking the implementor to check out the entry at the request's
 * relative path. It replies 201 Created with the returned location in a Location header and
 * caching disabled. A cancellation seen after the check-out call yields FuncResponse.Canceled, and
 * exceptions become responses through FuncResponse.FromException.
 */
using Obroren.WebDAV.Abstractions;
using static Obroren.WebDAV.Base.WebDavHelper;
using Obroren.WebDAV.Base;
using System.Net;
using Properties = Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public class CheckOutHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "CHECKOUT";

    public CheckOutHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var path = new DavEntryPath(context.GetRelativePath());
            var resourceLocation = await implementor.CheckOutResource(context.User, path, cancellationToken);

            // The token is tested only here, after the check-out call has returned, so a
            // cancellation noticed at that point gives the canceled response instead of 201.
            if(cancellationToken.IsCancellationRequested)
            {
                return FuncResponse.Canceled();
            }

            var headers = new Dictionary<string, string>
                      {
                                   {"Cache-Control", "no-cache" },
                                   {"Location", resourceLocation}
                      }
            ;

            var successResponse = new FuncResponse(HttpStatusCode.Created,
                                                   Properties.Resources.CheckOutSuccess, "", "", headers);
            return successResponse;
        }
        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

}
