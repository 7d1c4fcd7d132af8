/*
 * Stores an uploaded temporary file at an entry path, choosing between a new version and a new
 * resource by what already exists there. A container at the path gives 412, and an existing entry
 * gets a new version with the version comment. Otherwise a new resource is stored with the
 * overwrite flag and description. Both success paths set a reason phrase on the response feature
 * and return 201 with a small JSON body, and exceptions become responses via
 * FuncResponse.FromExceptionAsJson.
 */
using Obroren.WebDAV.Abstractions;
using static Obroren.WebDAV.Base.WebDavHelper;
using Obroren.WebDAV.Base;
using System.Net;
using System.Security.Claims;
using Properties = Obroren.WebDAV.Base.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Obroren.HttpHandlers;

public class UploadBase
{
    private readonly IDAVImplementor implementor;

    public UploadBase(IDAVImplementor implementor)
    {
        this.implementor=implementor;
    }

    public async Task<IFuncResponse> StoreResourceAsync(HttpContext context, ClaimsPrincipal claimsPrincipal, IDavEntryPath entryPath,
                                                        string tempFilePath, bool overWrite, string description,
                                                        string versionComment)
    {
        try
        {
            var fileProps = await implementor.ResourceExistsAsync(entryPath);
            if(fileProps == ExistResult.Container)
            {
                return new FuncResponse(HttpStatusCode.PreconditionFailed,
                                        Properties.Resources.FolderExistsInSpecifiedPath, "", "");
            }

            if(fileProps == ExistResult.Entry)
            {
                // For an existing entry only StoreResourceVersionAsync is called, so overWrite and
                // description take effect only on the new-resource path below.
                await implementor.StoreResourceVersionAsync(claimsPrincipal, entryPath, tempFilePath, versionComment);
                context.Response.HttpContext.Features.
                        Get<IHttpResponseFeature>().ReasonPhrase = Properties.Resources.VersionCreateSuccess;
                return new FuncResponse(HttpStatusCode.Created, "success", "{\"success\":true}", "text/plain");
            }

            await implementor.StoreNewResourceAsync(claimsPrincipal, entryPath, tempFilePath, overWrite,
                                                    description, versionComment);
            context.Response.HttpContext.Features.
                    Get<IHttpResponseFeature>().ReasonPhrase = Properties.Resources.CreateSuccess;
            return new FuncResponse(HttpStatusCode.Created, "success", "{\"success\":true}", "text/plain");
        }
        catch(Exception ex)
        {
            return FuncResponse.FromExceptionAsJson(ex);
        }
    }

}
