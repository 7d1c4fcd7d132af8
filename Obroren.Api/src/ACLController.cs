/*
 * Exposes access-control lists over HTTP under dapi/ACL: reading the entries related to a
 * resource, listing privilege names for the caller or for a user given in the request body, and
 * renaming a principal across entries. Every action follows the same path: it builds a UserInfo
 * from the request's claims, unescapes the catch-all route segment into a ResourcePath, and uses
 * the path's root to pick a repository service. It then delegates to that service's read or write
 * ACL object. Domain ObrorenExceptions and any other exception are turned into error responses by
 * the base class's RenderError overloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.API.Models;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Obroren.API
{
    [ApiController]
    [Produces("application/json")]
    [Route("dapi/[controller]")]
    public class ACLController : DapiController
    {
        /// <summary>
        /// These fields belong to this class and are the ones every action uses; the base
        /// constructor called here takes only the logger, so the base class's same-named protected
        /// fields are left unset.
        /// </summary>
        private readonly IRepoServiceContainer _repoServiceContainer;
        private readonly ISettingStore _settingStore;

        /// <summary>
        /// The setting store is stored but no action in this class reads it.
        /// </summary>
        public ACLController(ISettingStore settingStore, IRepoServiceContainer repoServiceContainer,
            ILogger logger) : base(logger)
        {
            _repoServiceContainer = repoServiceContainer;
            _settingStore = settingStore;
        }

        /// <summary>
        /// Returns every access-control element the repository considers related to the resource,
        /// each wrapped together with the requested path rather than the path the element may come
        /// from.
        /// </summary>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpGet("Get/{*resourcePath}")]
        public async Task<ActionResult<IEnumerable<AccessControlElementResponseModel>>> Get(
            [FromRoute] string resourcePath)
        {
            try
            {
                // The caller's identity comes from the authenticated principal, and the repository
                // applies its own rights checks with it.
                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

                // The route uses a catch-all segment so the path may contain slashes, and
                // unescaping turns percent-encoded characters such as %20 back into a space before
                // the path is parsed.
                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                // The first element of the path chooses which repository service handles the
                // request, so paths under different roots reach different stores.
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                var aces = await repoService.ReadAccessControlList.ReadAllRelatedAclAsync(userInfo, resource);

                return new OkObjectResult(
                    aces.Select<IAccessControlElement, AccessControlElementResponseModel>(ace =>
                    {
                        return new AccessControlElementResponseModel(resource, ace);
                    })
                );
            }
            catch (ObrorenException dex)
            {
                return RenderError(dex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Returns the names of the privileges the calling user holds on the resource, as plain
        /// strings taken from each privilege's Value.
        /// </summary>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpGet("GetCurrentUserPrivileges/{*resourcePath}")]
        public async Task<ActionResult<IList<string>>> GetCurrentUserPrivileges([FromRoute] string resourcePath)
        {
            try
            {
                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                var setOfAllowedRights =
                    await repoService.ReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(userInfo, resource);

                return new OkObjectResult(setOfAllowedRights.Select<IPrivilege, string>(p => p.Value));
            }
            catch (ObrorenException dex)
            {
                return RenderError(dex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Computes the privilege set of another user, described in the body by name and roles, on
        /// behalf of a caller who must hold the WriteACL right on that resource.
        /// </summary>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpPost("GetUserPrivileges/{*resourcePath}")]
        public async Task<ActionResult<IList<string>>> GetUserPrivileges([FromRoute] string resourcePath,
            [FromBody] UserModel userInfo)
        {
            try
            {
                // A missing or unreadable body binds as null, which is answered with 400 before
                // any repository work.
                if (userInfo == null)
                {
                    return new BadRequestObjectResult("userInfo cannot null or empty.");
                }

                // With no roles in the body this stays null and is handed to UserInfo as null, not
                // as an empty list.
                var roles = userInfo.Roles?.Select(roleName => new RoleId(roleName));
                var userInfoX = new UserInfo(userInfo.UserName, true, roles, null);

                // This is the real caller, used only for the WriteACL check, while userInfoX is
                // the user whose privileges are evaluated.
                var userInfo2 = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                // Without WriteACL the caller gets 403 and nothing about the other user's rights
                // is read.
                if (!await repoService.ReadAccessControlList.UserHasRight(userInfo2, resource,
                        Privileges.WriteACL))
                {
                    return new ForbidResult();
                }

                var setOfAllowedRights =
                    await repoService.ReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(userInfoX, resource);

                return new OkObjectResult(setOfAllowedRights.Select(p => p.Value));
            }
            catch (ObrorenException dex)
            {
                return RenderError(dex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Replaces the old principal name with the new one in the resource's access-control
        /// entries through the repository's write ACL object, and answers an empty 200 on success.
        /// </summary>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpPost("ReplaceACEPrincipal/{*resourcePath}")]
        public async Task<ActionResult> ReplaceACEPrincipal([FromRoute] string resourcePath,
            [FromBody] ReplaceACEPrincipalParameters parameters, CancellationToken cancellationToken)
        {
            try
            {
                // Validation failures from the parameter model's annotations are returned as a 400
                // that carries the model-state errors.
                if (!ModelState.IsValid)
                {
                    return new BadRequestObjectResult(ModelState);
                }

                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                // The request's cancellation token is passed on so an aborted request can stop the
                // repository work.
                await repoService.WriteAccessControlList.ReplacePrincipalAsync(userInfo, resource,
                    parameters.OldPrincipalName, parameters.NewPrincipalName, cancellationToken);
                return new OkResult();
            }
            catch (ObrorenException dex)
            {
                return RenderError(dex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }
    }
}
