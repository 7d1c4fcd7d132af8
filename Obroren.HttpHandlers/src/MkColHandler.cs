/*
 * Handles MKCOL by turning the request's relative path into a collection path and asking the
 * implementor to create that collection. It replies 201 Created on success, and exceptions become
 * responses via FuncResponse.FromException.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using System.Net;
using Properties = Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public class MkColHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "MKCOL";

    public MkColHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var requestPath = WebDavHelper.GetRelativePath(context);
            // A trailing slash is appended when missing, e.g. "reports" becomes "reports/", so
            // DavCollectionPath always receives a path ending in "/".
            if(!requestPath.EndsWith("/", StringComparison.Ordinal))
            {
                requestPath+="/";
            }
            var path = new DavCollectionPath(requestPath);
            await implementor.CreateCollectionAsync(context.User, path);
            return new FuncResponse(HttpStatusCode.Created, Properties.Resources.CreateFolderSuccess, "", "");
        }
        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

}
