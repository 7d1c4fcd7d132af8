/*
 * Handles WebDAV MOVE: the source must exist (else 404), and the Destination header must be
 * non-blank and have a parent (else 412). The implementor then moves either a collection or an
 * entry to the destination's parent under the destination's resource name, passing the Overwrite
 * flag. Success gives 200 with the move-success message, and exceptions become responses via
 * FuncResponse.FromException.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using static Obroren.WebDAV.Base.WebDavHelper;
using Microsoft.AspNetCore.Http;
using Properties = Obroren.WebDAV.Base.Properties;

namespace Obroren.HttpHandlers;

public class MoveHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "MOVE";

    public MoveHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var requestPath = DavResourcePath.Create(context.GetRelativePath());
            var resourceExistCheck = await implementor.ResourceExistsAsync(requestPath);
            if(resourceExistCheck == ExistResult.None)
            {
                return FuncResponse.NotFound();
            }
            // As in DeleteHandler, an existing container addressed without a trailing slash gets
            // "/" appended.
            if(!requestPath.IsCollectionPath && resourceExistCheck == ExistResult.Container)
            {
                requestPath = new DavCollectionPath(requestPath.Value + "/");
            }

            var destination = GetDestinationParameter(context);
            var overWrite = GetOverWriteParameter(context);

            if(string.IsNullOrWhiteSpace(destination))
            {
                return FuncResponse.MessageOnly(System.Net.HttpStatusCode.PreconditionFailed,
                                                Properties.Resources.TargetPathCannotbeBlank);
            }
            var destinationPath = DavResourcePath.Create(destination);

            // ParentPath is null for the root, which cannot be a move target, so that case is
            // answered with 412 before anything is moved.
            var newParent = destinationPath.ParentPath();
            if(newParent==null)
            {
                return FuncResponse.MessageOnly(System.Net.HttpStatusCode.PreconditionFailed,
                                                "cannot move over root");
            }

            var newName = destinationPath.ResourceName();
            // The branch tests the possibly rewritten request path, so a container found under an
            // entry-style path still goes to MoveCollectionAsync.
            if(requestPath.IsCollectionPath)
            {
                await implementor.MoveCollectionAsync(context.User, new DavCollectionPath(requestPath.Value),
                                                      newParent, newName, overWrite);
            }
            else
            {
                await implementor.MoveEntryAsync(context.User, new DavEntryPath(requestPath.Value), newParent, newName,
                                                 overWrite);
            }

            return FuncResponse.MessageOnly(System.Net.HttpStatusCode.OK, Properties.Resources.MoveSuccess);
        }
        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

}
