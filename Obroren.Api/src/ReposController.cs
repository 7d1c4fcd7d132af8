using Obroren.API.Models;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Obroren.API;

/// <summary>
/// Every action builds the caller from the request's claims and resolves the repository service
/// from the root of the target path. Any failure becomes a uniform error response through
/// RenderError.
/// </summary>
[ApiController]
[Route("dapi/[controller]")]
[Produces("application/json")]
public class ReposController : DapiController {
    /// <summary>
    /// This resolves the per-repository service for a path's root, and each action uses it to reach
    /// the repository's operations.
    /// </summary>
    private readonly IRepoServiceContainer _repoServiceContainer;
    private readonly ISettingStore _settingStore;

    public ReposController(ISettingStore settingStore, IRepoServiceContainer repoServiceContainer, ILogger logger) : base(logger) {
        _settingStore = settingStore;
        _repoServiceContainer = repoServiceContainer;
    }

    /// <summary>
    /// List all the roots in the repo system
    /// </summary>
    /// <returns> A list of all the roots in the repo system </returns>
    [HttpGet]
    public async Task<ActionResult<IEnumerable<IResourceInfo>>> List() {
        try {
            List<IResourceInfo> repoList = new();
            ResourcePath rootPath = ResourcePath.Create("/");
            // Every repository's info is read through the root's service, using the repository's
            // own path from ExistingRepos, such as /docs/.
            IDCServices rootService = _repoServiceContainer.GetRepoService(rootPath.GetRoot());
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // A repository whose info lookup yields nothing is left out rather than failing the
            // call, so the result can be shorter than the list of existing repositories.
            foreach (string repoName in _repoServiceContainer.ExistingRepos()) {
                (await rootService.GetResourceInfoOperation.RunAsync(user, new ContainerPath(repoName))).IfSome(repoInfo => repoList.Add(repoInfo));
            }

            return repoList;
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }

    /// <summary>
    /// List all the children of a given container in a certain repository
    /// </summary>
    /// <param name="containerPath"> The path to the container whose children we want to list </param>
    /// <param name="cancellationToken"> Cancellation token for the operation </param>
    /// <returns> A list of the children of the given container </returns>
    [HttpGet("List/{*containerPath}")]
    public async Task<ActionResult<IEnumerable<IResourceInfo>>> GetResources([FromRoute] string containerPath, CancellationToken cancellationToken) {
        try {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // The route value may still hold percent-escapes, so it is unescaped here before being
            // parsed as a path.
            ContainerPath directoryPath = new(Uri.UnescapeDataString(containerPath));
            IDCServices repoService = _repoServiceContainer.GetRepoService(directoryPath.GetRoot());
            IAsyncEnumerable<ResourcePath> enumerableResourcePaths = repoService.GetSubResourcesOperation.GetSubResourcesAsync(user, directoryPath, cancellationToken);

            List<IResourceInfo> resourceList = new();
            // Children stream in from the repository and each one's info is fetched in turn, so
            // response time grows with the number of children. The token reaches the enumeration
            // but not the info lookups.
            await foreach (ResourcePath resourcePath in enumerableResourcePaths) {
                (await repoService.GetResourceInfoOperation.RunAsync(user, resourcePath)).IfSome(repoInfo => resourceList.Add(repoInfo));
            }

            return resourceList;
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }

    /// <summary>
    /// Get the information about a resource at a certain path in some repository
    /// </summary>
    /// <param name="resourcePath"> The path to the file whose info to get </param>
    /// <returns> The information about a resource at a certain path in some repository </returns>
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    [HttpGet("GetInfo/{*resourcePath}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "It has to be in the \"List/Resource/path\" format")]
    public async Task<ActionResult<IResourceInfo>> GetInfo([FromRoute] string resourcePath) {
        try {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            ResourcePath fullResourcePath = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
            // The failure branch goes through RenderError, so an error carried in the result gives
            // the same response shape as a thrown one.
            return (await _repoServiceContainer.GetRepoService(fullResourcePath.GetRoot())
                .GetResourceInfoOperation.RunAsync(user, fullResourcePath))
                    .Match<IResourceInfo, ObjectResult>(resourceInfo => new OkObjectResult(resourceInfo),
                        ex => RenderError(ex));
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }

    /// <summary>
    /// Get the information about a resource at a certain path in some repository
    /// </summary>
    /// <param name="resourcePath"> The path to the file whose info to get </param>
    /// <returns> The information about a resource at a certain path in some repository </returns>
    [ProducesResponseType(typeof(CutOffProperty), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.BadRequest)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Forbidden)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.NotFound)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.InternalServerError)]
    [HttpGet("CutOffInfo/{*resourcePath}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "It has to be in the \"List/Resource/path\" format")]
    public async Task<ActionResult<CutOffProperty>> GetCutOffInformation([FromRoute] string resourcePath) {
        try {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            ResourcePath fullResourcePath = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
            // A null result means no cut-off is set, which is answered with 204 rather than
            // treated as an error.
            CutOffProperty? cutOffInformation = await _repoServiceContainer.GetRepoService(fullResourcePath.GetRoot())
                .CutOffOperations.GetCutOffAsync(user, fullResourcePath);
            // This is the only case answered with 204. Any failure in the lookup throws and is
            // turned into an error response instead.
            if (cutOffInformation is null) {
                // The reason phrase is the only place this text appears, because a 204 has no
                // body. HTTP/2 carries no reason phrase, so clients on HTTP/2 see only the bare
                // 204.
                HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>()!.ReasonPhrase = "No cut-off information found.";
                return new NoContentResult();
            }

            return new OkObjectResult(cutOffInformation);
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }

    /// <summary>
    /// Set the cut-off property for a given resource path
    /// </summary>
    /// <param name="resourcePath"> The path to the file whose info to get </param>
    /// <param name="cutOffModel"> The new cut-off model </param>
    /// <param name="cancellationToken"> The cancellation token for the operation </param>
    /// <returns> The information about that resource path </returns>
    [ProducesResponseType(typeof(IResourceInfo), (int)HttpStatusCode.OK)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.BadRequest)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Forbidden)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.NotFound)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Conflict)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.InternalServerError)]
    [HttpPut("CutOffInfo/{*resourcePath}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "It has to be in the \"List/Resource/path\" format")]
    public async Task<ActionResult<IResourceInfo>> SetCutOffInformation([FromRoute] string resourcePath, [FromBody] SetCutOffModel cutOffModel, CancellationToken cancellationToken) {
        try {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            ResourcePath fullResourcePath = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
            IDCServices repoService = _repoServiceContainer.GetRepoService(fullResourcePath.GetRoot());
            // The caller supplies only the date. The setter's id and the server's local time, not
            // UTC, are recorded alongside it.
            CutOffProperty cutOffProperty = new(cutOffModel.CutOffDate, user.UserId(), DateTime.Now);
            IResourceInfo resourceInfo = await repoService.CutOffOperations.SetCutOffAsync(user, fullResourcePath, cutOffProperty, cancellationToken);
            return new OkObjectResult(resourceInfo);
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }

    /// <summary>
    /// Remove the cut-off property for a given resource path
    /// </summary>
    /// <param name="resourcePath"> The path to the file whose cut-off information we want to remove </param>
    /// <param name="cancellationToken"> The cancellation token for the operation </param>
    /// <returns> The information about that resource path </returns>
    [ProducesResponseType(typeof(IResourceInfo), (int)HttpStatusCode.OK)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.BadRequest)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Forbidden)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.NotFound)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.Conflict)]
    [ProducesResponseType(typeof(ErrorModel), (int)HttpStatusCode.InternalServerError)]
    [HttpDelete("CutOffInfo/{*resourcePath}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "It has to be in the \"List/Resource/path\" format")]
    public async Task<ActionResult<IResourceInfo>> RemoveCutOffInformation([FromRoute] string resourcePath, CancellationToken cancellationToken) {
        try {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            ResourcePath fullResourcePath = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
            IResourceInfo resourceInfo = await _repoServiceContainer.GetRepoService(fullResourcePath.GetRoot())
                .CutOffOperations.RemoveCutOffAsync(user, fullResourcePath, cancellationToken);
            return new OkObjectResult(resourceInfo);
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }



    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    [HttpGet("GetLogs/{*resourcePath}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "It has to be in the \"List/Resource/path\" format")]
    /// <summary>
    /// Get the log actions at a particular resource path
    /// </summary>
    /// <param name="resourcePath"> The path to the resource whose log we want to get </param>
    /// <param name="actionType"> The type of action to list </param>
    /// <returns> The information about a resource at a certain path in some repository </returns>
    public async Task<ActionResult> GetLogs([FromRoute] string resourcePath, [FromQuery] string? actionType) {
        try {
            // This is parsed before any path or repository work. If parsing throws, the catches
            // below turn it into an error response.
            UserAction action = ReposHelper.ParseUserAction(actionType);
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            ResourcePath fullResourcePath = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
            return new OkObjectResult(await _repoServiceContainer.GetRepoService(fullResourcePath.GetRoot())
                .ActivityListener.ReadActivity(user, fullResourcePath, action));
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }

    /// <summary>
    /// Create a new repository
    /// </summary>
    /// <param name="repoName">The name of the repository to create</param>
    /// <param name="repoCreationOptions">The template information to copy</param>
    /// <returns>A created status code once the repo has been created</returns>
    [HttpPut("{repoName}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "The controller routing handles the URI")]
    public async Task<IActionResult> Put([FromRoute] string repoName, [FromBody] RepoCreationOptions repoCreationOptions) {
        try {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // A missing body is treated like an empty TemplateFolder, and both create a plain
            // empty repository under the root.
            if (string.IsNullOrEmpty(repoCreationOptions?.TemplateFolder)) {
                ContainerPath rootPath = new("/");
                // The new repository is created as a collection named repoName inside the root
                // container.
                await _repoServiceContainer.GetRepoService(rootPath)
                    .CreateCollectionOperation.RunAsync(user, rootPath, repoName);
            }
            else {
                ContainerPath rootPath = new("/");
                ContainerPath templatePath = new(repoCreationOptions.TemplateFolder);
                // The copy runs through the service of the template's repository, not the root's,
                // because that is where the source lives.
                IDCServices templateService = _repoServiceContainer.GetRepoService(templatePath);
                // Each flag is passed through unchanged, so the caller decides which parts of the
                // template are copied.
                CopyOptions copyOptions = new() {
                    IncludeSubItems = repoCreationOptions.IncludeSubItems,
                    IncludeMetas = repoCreationOptions.IncludeMetas,
                    IncludeVersions = repoCreationOptions.IncludeVersions,
                    IncludeAces = repoCreationOptions.IncludeAces,
                };

                // The staging directory for the copy comes from startup settings, not from the
                // request.
                await templateService.CopyOperation.RunAsync(user, templatePath, rootPath, repoName, copyOptions, _settingStore.StartupSettings.TempLocation);
            }
            // Success returns 201 with a plain text body and no Location header.
            return StatusCode(201, "created");
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }
    /// <summary>
    /// Delete a new repository
    /// </summary>
    /// <param name="repoName">The name of the repository to delete</param>
    /// <returns>A 204 status code once the repo has been deleted</returns>
    [HttpDelete("{repoName}")]
    [SuppressMessage("Major Code Smell", "S1075:URIs should not be hardcoded", Justification = "The controller routing handles the URI")]
    public async Task<IActionResult> Delete([FromRoute] string repoName) {
        try {
            ContainerPath rootPath = new("/");
            // The repository is addressed as the container /name/ directly under the root, and the
            // root's service performs the delete.
            ContainerPath repoToDeletePath = new($"/{repoName}/");
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // No request token is passed, so the delete runs to completion even if the client
            // disconnects or aborts the request.
            await _repoServiceContainer.GetRepoService(rootPath).DeleteOperation.RunAsync(user, repoToDeletePath, CancellationToken.None);
            return StatusCode(204, "deleted");
        }
        catch (ObrorenException docEx) {
            return RenderError(docEx);
        }
        catch (Exception ex) {
            return RenderError(ex);
        }
    }
}
