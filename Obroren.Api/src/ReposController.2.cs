/*
 * Serves repository-level endpoints: listing the repositories, reading an activity log, creating a
 * repository either empty or by copying a template folder, and deleting one. Each action takes the
 * caller from the request's claims, picks a repository service from the container by path, and
 * runs one or more of that service's operations. An ObrorenException goes to its own RenderError
 * overload and any other exception to the general one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Obroren.Abstractions;
using Obroren.API.Models;
using Obroren.Common;
using Obroren.Functional;
using Obroren.Types;

using LicenseInfo;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Obroren.API
{
    [ApiController]
    [Produces("application/json")]
    [Route("dapi/[controller]")]
    public class ReposController : DapiController
    {
        public ReposController(Obroren.Base.ISettingStore settingStore, Obroren.Base.IRepoServiceContainer repoServiceContainer, ILogger logger)
            : base(settingStore, repoServiceContainer, logger)
        {
        }

        /// <summary>
        /// Answers 200 with the info of each repository whose lookup yields a value; the
        /// repositories are read one after another.
        /// </summary>
        [HttpGet("")]
        public async Task<ActionResult<IEnumerable<IResourceInfo>>> List()
        {
            try
            {
                ResourcePath containerPath = ResourcePath.Create("/");
                Base.IDCServices service = this._repoServiceContainer.GetRepoService(containerPath.GetRoot());
                IUserInfo user = UserInfo.CreateFromClaimsPrincipal(this.HttpContext.User);

                // The names come from the container, not from a storage listing.
                IEnumerable<string> repos = this._repoServiceContainer.ExistingRepos();
                List<IResourceInfo> repoList = new();

                foreach (var repo in repos)
                {
                    // Every lookup uses the service chosen for the root path "/", whichever
                    // repository is asked for.
                    var repoInfo = await service.GetResourceOperation.RunAsync(user, new Types.ContainerPath(repo));

                    // A repository whose lookup yields no value is left out of the list instead of
                    // failing the request.
                    repoInfo.IfSome((repoInfo) => repoList.Add(repoInfo));
                }

                return repoList;
            }
            catch (ObrorenException dex)
            {
                return this.RenderError(dex);
            }
            catch (Exception ex)
            {
                return this.RenderError(ex);
            }
        }



        [HttpGet("Get/{repoName}")]
        public Task<IActionResult> Get(string repoName)
        {
            try
            {
                return Task.FromResult<IActionResult>(new OkObjectResult(repoName));
            }
            catch (ObrorenException dex)
            {
                return Task.FromResult<IActionResult>(this.RenderError(dex));
            }
            catch (Exception ex)
            {
                return Task.FromResult<IActionResult>(this.RenderError(ex));
            }
        }

        /// <summary>
        /// The doubled braces in the interpolation are literal, so repo "a" with path "b/c" gives
        /// "TEST {a}/b/c".
        /// </summary>
        [HttpGet("Get/{repoName}/{*resourcePath}")]
        public Task<IActionResult> Get(string repoName, [FromRoute] string resourcePath)
        {
            try
            {
                return Task.FromResult<IActionResult>(new OkObjectResult($"TEST {{{repoName}}}/{resourcePath}"));
            }
            catch (ObrorenException dex)
            {
                return Task.FromResult<IActionResult>(this.RenderError(dex));
            }
            catch (Exception ex)
            {
                return Task.FromResult<IActionResult>(this.RenderError(ex));
            }
        }

        [ProducesResponseType((int)StatusCodes.Status200OK)]
        [ProducesResponseType((int)StatusCodes.Status400BadRequest)]
        [ProducesResponseType((int)StatusCodes.Status401Unauthorized)]
        [ProducesResponseType((int)StatusCodes.Status403Forbidden)]
        [ProducesResponseType((int)StatusCodes.Status404NotFound)]
        [ProducesResponseType((int)StatusCodes.Status500InternalServerError)]
        [HttpGet("GetLogs/{*resourcePath}")]
        public async Task<ActionResult> GetLogs([FromRoute] string resourcePath, [FromQuery] string? actionType)
        {
            try
            {
                // The filter from the query is parsed before the caller and the path are read.
                UserAction action = ReposHelper.ParseUserAction(actionType);
                IUserInfo user = UserInfo.CreateFromClaimsPrincipal(this.HttpContext.User);

                // The route value is unescaped once more before parsing, and the root of the
                // resulting path picks the service whose activity listener is read.
                var repoPath = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                Base.IDCServices service = this._repoServiceContainer.GetRepoService(repoPath.GetRoot());

                // The activity result is returned unchanged as the 200 body.
                return new OkObjectResult(await service.ActivityListener.ReadActivity(user, repoPath, action));
            }
            catch (ObrorenException dex)
            {
                return this.RenderError(dex);
            }
            catch (Exception ex)
            {
                return this.RenderError(ex);
            }
        }

        /// <summary>
        /// Answers 201 with the text "created" in both branches, once the operation completes.
        /// </summary>
        [HttpPut("{repoName}")]
        public async Task<IActionResult> Put([FromRoute] string repoName, [FromBody] RepoCreationOptions repoCreationOptions)
        {
            try
            {
                Types.ContainerPath containerPath = new Types.ContainerPath("/");
                var user = UserInfo.CreateFromClaimsPrincipal(this.HttpContext.User);
                // {repoName} with no template folder -> create a new repo
                if (string.IsNullOrEmpty(repoCreationOptions?.TemplateFolder))
                {
                    // A null options body also lands here, because the null-conditional makes the
                    // template folder null and IsNullOrEmpty true; the new repository is a
                    // collection named repoName under "/".
                    await this._repoServiceContainer.GetRepoService(containerPath).CreateCollectionOperation.RunAsync(user, containerPath, repoName);
                }
                else // {repoName} with template folder -> create a new repo from templates
                {
                    Types.ContainerPath destinationContainerPath = new Types.ContainerPath("/");
                    Types.ContainerPath templateContaierPath = new Types.ContainerPath(repoCreationOptions.TemplateFolder);
                    // The service is chosen by the template path, and it copies the template into
                    // "/" under repoName.
                    var opService = _repoServiceContainer.GetRepoService(templateContaierPath);
                    // Owner is not set, so it stays empty and the copy keeps the template's owner.
                    CopyOptions copyOptions = new CopyOptions
                    {
                        IncludeSubItems = repoCreationOptions.IncludeSubItems,
                        IncludeMetas = repoCreationOptions.IncludeMetas,
                        IncludeVersions = repoCreationOptions.IncludeVersions,
                        IncludeAces = repoCreationOptions.IncludeAces
                    };
                    // The temporary location from the startup settings is handed to the copy
                    // operation.
                    await opService.CopyOperation.RunAsync(user, templateContaierPath, destinationContainerPath, repoName, copyOptions, _settingStore.StartupSettings.TempLocation);
                }
                return StatusCode(StatusCodes.Status201Created, "created");
            }
            catch (ObrorenException dex)
            {
                return this.RenderError(dex);
            }
            catch (Exception ex)
            {
                return this.RenderError(ex);
            }
        }


        /// <summary>
        /// Deletes the repository with the given name and all of its contents.
        /// </summary>
        /// <param name="repoName">The name of the repository to be deleted.</param>
        /// <returns>204 No Content on Success.</returns>
        [HttpDelete("{repoName}")]
        public async Task<IActionResult> Delete([FromRoute] string repoName)
        {
            try
            {
                // The service is picked by the root path, while the deleted path is built from the
                // name, e.g. "docs" gives "/docs/".
                ResourcePath containerPath = new Types.ContainerPath("/");
                ResourcePath resourcePath = new Types.ContainerPath("/" + repoName + "/");
                var user = UserInfo.CreateFromClaimsPrincipal(this.HttpContext.User);

                // CancellationToken.None means an aborted request does not stop the delete once it
                // has started.
                await _repoServiceContainer.GetRepoService(containerPath).DeleteOperation.RunAsync(user, resourcePath, CancellationToken.None);

                return StatusCode(StatusCodes.Status204NoContent);

            }
            catch (ObrorenException dex)
            {
                return this.RenderError(dex);
            }
            catch (Exception ex)
            {
                return this.RenderError(ex);
            }
        }



    }
}
