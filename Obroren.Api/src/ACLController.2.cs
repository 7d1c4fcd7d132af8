using Obroren.API.Models;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Obroren.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.API;
/// <summary>
/// Endpoints that read and change access rights on repository resources. Every action maps a
/// ObrorenException to its own status code and any other exception to 500, both through
/// RenderError.
/// </summary>
[ApiController]
[Produces("application/json")]
[Route("dapi/[controller]")]
public class ACLController : DapiController
    {
        public ACLController(
            ISettingStore settingStore
            , IRepoServiceContainer repoServiceContainer
            , ILogger logger
            )
            : base(settingStore, repoServiceContainer, logger)
    {
        }

        /// <summary>
        /// Returns the set of privileges granted on the node at resourcePath, for the user.  value of Privilege is 
        /// e.g.   jcr:read  marketing editor  etc
        /// </summary>
        /// <param name="resourcePath">Path to Node</param>
        /// <response code="200">Ok, Returns AccessControlElementResponseModel containing Resource Uri, Role and Collection Privilege Names.</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorized. User does not have permission to access specified resource.</response>
        /// <response code="403">User does not have permission to access specified resource.</response>
        /// <response code="404">Not Found. Unknown path</response>
        /// <response code="500">Internal Server Error</response>
        /// <returns></returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpGet("Get/{*resourcePath}")]
        public async Task<ActionResult<IEnumerable<AccessControlElementResponseModel>>> Get(
             [FromRoute] string resourcePath
           )
        {
            // ObrorenException must stay the first catch so that it keeps its own status code
            // instead of falling into the generic 500 handler.
            try
            {
                IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                // The catch-all route value is unescaped once more before ResourcePath parses it,
                // so encoded characters in the path reach it decoded.
                ResourcePath resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));

                // The repository service is chosen by the root of the path, so each root can be
                // served by a different service.
                IDCServices aclService = _repoServiceContainer.GetRepoService(resource.GetRoot());

                var aclElements = await aclService.ReadAccessControlList.ReadAllRelatedAclAsync(user, resource);
                // Each access control element is paired with the requested resource, so every
                // response model carries the same resource.
                return new OkObjectResult(aclElements.Select(ace =>
                            new AccessControlElementResponseModel(resource, ace)
                ));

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
        /// Returns the privileges granted on the resource at resourcePath, for the current user.
        /// </summary>
        /// <param name="resourcePath">Path to resource</param>
        /// <response code="200">Ok, returns list of privileges</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorized. User does not have permission to access specified resource.</response>
        /// <response code="403">User does not have permission to access specified resource.</response>
        /// <response code="404">Not Found. Unknown path</response>
        /// <response code="500">Internal Server Error</response>
        /// <returns></returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpGet("GetCurrentUserPrivileges/{*resourcePath}")]
        public async Task<ActionResult<IList<string>>> GetCurrentUserPrivileges(
             [FromRoute] string resourcePath
          )
        {
            try
            {
                IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                ResourcePath resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));

                var fileService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                var rootAcList = await fileService.ReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(user, resource);
                // Only the privilege names (Value) are returned, not the privilege objects.
                return new OkObjectResult(rootAcList.Select(p => p.Value));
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
        /// Returns the privileges granted on the resource at resourcePath, for the user specified in userInfo
        /// </summary>
        /// <param name="resourcePath">Path to resource</param>
        /// <param name="userInfo">Model containing USerName and Set of Roles ob that user</param>
        /// <response code="200">Ok, returns set of poivileges that apply if user had the roles listed in the model.</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorized. User does not have admin permission.</response>
        /// <response code="403">User does not have admin permission on target resource.</response>
        /// <response code="404">Not Found. Unknown path</response>
        /// <response code="500">Internal Server Error</response>
        /// <returns></returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpPost("GetUserPrivileges/{*resourcePath}")]
        public async Task<ActionResult<IList<string>>> GetUserPrivileges(
            [FromRoute] string resourcePath
            , [FromBody] UserModel userInfo
        )
        {
            try
            {
                // A missing or unreadable body gives 400 before any identity or repository lookup.
                if (userInfo == null)
                {
                    return new BadRequestObjectResult("userInfo cannot null or empty.");
                }

                // When Roles is null, the roles passed on are null as well, not an empty list.
                IEnumerable<RoleId>? roles = userInfo.Roles?.Select(roleName => new RoleId(roleName));
                // This user is built from the request body, not from the claims, so the result
                // shows what the listed roles would be granted.
                UserInfo user = new UserInfo(userInfo.UserName, true, roles, null);

                // The caller's identity comes from the claims, and the rights check below is made
                // for this user.
                IUserInfo requestingUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                ResourcePath resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));

                var fileService = _repoServiceContainer.GetRepoService(resource.GetRoot());

                // To read another user's privileges the caller needs EditMetadata on the resource.
                // Without it the answer is 403.
                var hasRight = await fileService.ReadAccessControlList.UserHasRight(requestingUser, resource, UserAction.EditMetadata);
                if (!hasRight)
                {
                    return new ForbidResult();
                }

                // The privilege set is read for the user built from the body, not for the caller.
                var rootAcList = await fileService.ReadAccessControlList.ReadCurrentUserPrivilegeSetAsync(user, resource);
                return new OkObjectResult(rootAcList.Select(p => p.Value));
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
        /// Replaces the old principal with the nre principal for all Privilege grants in the node at resourcePath
        /// </summary>
        /// <param name="resourcePath">Path to the node.  E.g.  "obroren:root/Folder/Brochure.pdf"</param>
        /// <param name="parameters">old and new PrincipalName [e.g. "olduser" and "newuser"]</param>
        /// <param name="cancellationToken"></param>
        /// <response code="200">Ok</response>
        /// <response code="400">Bad request</response>
        /// <response code="401">Unauthorized. User does not have admin permission on target resource.</response>
        /// <response code="403">User does not have admin permission on target resource.</response>
        /// <response code="404">Not Found. Unknown path</response>
        /// <response code="500">Internal Server Error</response>
        /// <returns></returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpPost("ReplaceACEPrincipal/{*resourcePath}")]
        public async Task<ActionResult> ReplaceACEPrincipal(
                [FromRoute] string resourcePath
               , [FromBody] ReplaceACEPrincipalParameters parameters
               , CancellationToken cancellationToken
            )
        {
            try
            {
                // Invalid model state returns the validation errors as 400 before the repository
                // is touched.
                if (!ModelState.IsValid)
                {
                    return new BadRequestObjectResult(ModelState);
                }

                IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                ResourcePath resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));

                var fileService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                // This method makes no rights check of its own. The caller is passed to the write
                // service, and the token lets an aborted request stop the replacement.
                await fileService.WriteAccessControlList.ReplacePrincipalAsync(
                        user
                        , resource
                        , parameters.OldPrincipalName
                        , parameters.NewPrincipalName
                        , cancellationToken
                        );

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
