/*
 * Handles WebDAV DELETE by checking that the resource at the request path exists and answering 404
 * if it does not. Otherwise it asks the implementor to delete it and replies 204 No Content.
 * Exceptions become responses via FuncResponse.FromException.
 */
using Obroren.WebDAV.Abstractions;
using static Obroren.WebDAV.Base.WebDavHelper;
using Obroren.WebDAV.Base;
using System.Net;
using Properties = Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;

namespace Obroren.HttpHandlers;

public class DeleteHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "DELETE";

    public DeleteHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var resourcePath = DavResourcePath.Create(context.GetRelativePath());
            var existInfo = await implementor.ResourceExistsAsync(resourcePath);
            if(existInfo == ExistResult.None)
            {
                return new FuncResponse(HttpStatusCode.NotFound, "", "", "");
            }
            // A path without a trailing slash that names an existing container is rewritten as a
            // collection path with "/" appended, e.g. "docs" becomes "docs/", so the delete is
            // issued against the collection form.
            if(!resourcePath.IsCollectionPath && existInfo==ExistResult.Container)
            {
                resourcePath=new DavCollectionPath(resourcePath.Value+"/");
            }
            await implementor.DeleteResourceAsync(context.User, resourcePath, cancellationToken);

            return new FuncResponse(HttpStatusCode.NoContent, Properties.Resources.DeleteSuccess, "", "");
        }
        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

}
