/*
 * Handles WebDAV COPY by splitting the Destination header into a parent folder and a new name, and
 * building copy options from the Depth header and three boolean headers. It then calls the
 * implementor's directory or file copy, depending on whether the request path is a collection
 * path. Success gives 201 Created, a destination with no parent gives 412, and exceptions become
 * responses via FuncResponse.FromException.
 */
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using static Obroren.WebDAV.Base.WebDavHelper;
using Microsoft.AspNetCore.Http;
using System.Net;
using Properties = Obroren.WebDAV.Base.Properties;

namespace Obroren.HttpHandlers;

public class CopyHandler : IDavHandler
{
    private readonly IDAVImplementor implementor;

    public string HttpMethod => "COPY";

    public CopyHandler(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
    {
        try
        {
            var destination = DavResourcePath.Create(GetDestinationParameter(context));
            var parentFolder = destination.ParentPath();

            // A destination whose ParentPath is null has no folder to copy into, so the request
            // stops with 412 Precondition Failed before anything is copied.
            if(parentFolder==null)
            {
                return new FuncResponse(HttpStatusCode.PreconditionFailed, "cannot copy to root", string.Empty, string.Empty);
            }

            var newName = destination.ResourceName();

            var overWrite = GetOverWriteParameter(context);
            var depth = GetRequestDepth(context);

            // Sub-items are copied only when Depth is Infinity. Metadata, ACEs and versions are
            // included unless their headers say otherwise, since each defaults to true.
            var copyOptions = new ResourceCopyOptions
                              {
                                              IncludeSubItems = depth == DepthType.Infinity,
                                              IncludeMetas = GetRequestBoolHeader(context, "IncludeMetas", true),
                                              IncludeAces = GetRequestBoolHeader(context, "IncludeAces", true),
                                              IncludeVersions = GetRequestBoolHeader(context, "IncludeVersions", true)
                              }
            ;


            var requestPath = DavResourcePath.Create(context.GetRelativePath());

            // The directory-or-file choice comes from the request path's IsCollectionPath flag
            // alone, without asking the implementor whether the resource exists.
            if(requestPath.IsCollectionPath)
            {
                await implementor.CopyDirectoryAsync(context.User, new DavCollectionPath(requestPath.Value),
                                                     parentFolder, newName, copyOptions);
                return new FuncResponse(HttpStatusCode.Created, Properties.Resources.FolderCopySuccess, "", "");
            }

            await implementor.CopyFileAsync(context.User, new DavEntryPath(requestPath.Value), parentFolder, newName,
                                            copyOptions);
            return new FuncResponse(HttpStatusCode.Created, Properties.Resources.DocumentCopySuccess, "", "");
        }
        catch(Exception ex)
        {
            return FuncResponse.FromException(ex);
        }
    }

}
