/*
 * Handles HEAD by asking the implementor whether the request path names an entry, a container or
 * nothing. An entry gets 200 with CheckSum and Content-Length headers taken from its resource
 * info, a container gets a bare 200, and anything else gets 404. Exceptions from the info lookup
 * and thrown exceptions both become responses via FuncResponse.FromException.
 */
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using static Obroren.WebDAV.Base.WebDavHelper;
using Obroren.WebDAV.Base;
using System.Net;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public class HeadHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "HEAD";

    public HeadHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var resourcePath = DavResourcePath.Create(context.GetRelativePath());
            // Unlike DeleteHandler and MoveHandler, this existence check passes the user as well
            // as the path.
            switch(await implementor.ResourceExistsAsync(context.User, resourcePath))
            {
            case ExistResult.Entry:
                    return (await implementor.
                                            GetResourceInfoAsync(context.User,
                                                                    new DavEntryPath(resourcePath.Value))).
                    Match(resourceInfo =>
                           {
                               var headers = new Dictionary<string, string>
                                             {
                                                             {"CheckSum", resourceInfo.ContentCheckSum},
                                                             {"Content-Length", resourceInfo.ContentLength.
                                                                    ToString()}
                                             }
                               ;
                               return new FuncResponse(HttpStatusCode.OK, "", "", "", headers);
                           }, dex =>
                               {
                                   return FuncResponse.FromException(dex);
                               });
            case ExistResult.Container:
                return FuncResponse.OK("", "");
            case ExistResult.None:
            // Any ExistResult value not handled above falls to 404 together with None.
            default:
                return new FuncResponse(HttpStatusCode.NotFound, "", "", "", new Dictionary<string, string>());
            }
        }

        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

}
