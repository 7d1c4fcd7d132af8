/*
 * Exposes role management over HTTP under dapi/Roles and hands each action to the injected
 * IRoleStore, which registration sets to the built-in or the NTLM store. List and the actions that
 * change roles or membership build a UserInfo from the request's claims and pass it to the store
 * as the acting user. The other actions, apart from ManagedBy and List, catch failures and render
 * them as a status code with the message in the body and reason phrase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Types;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Obroren.PrincipalService.Abstractions;

namespace Obroren.PrincipalService.UserStoreService
{
    [ApiController]
    [Produces("application/json")]
    [Route("dapi/[controller]")]
    public class RolesController : ControllerBase
    {
        private readonly IRoleStore _roleStore;
        private readonly ILogger _logger;
        private readonly PrincipalServiceConfiguration _principalServiceConfiguration;

        /// <summary>
        /// The configuration is read once, at construction; ManagedBy reads it later.
        /// </summary>
        public RolesController(IRoleStore roleStore, IOptions<PrincipalServiceConfiguration> config, ILogger logger)
        {
            _roleStore = roleStore;
            _principalServiceConfiguration = config.Value;
            _logger = logger;
        }

        /// <summary>
        /// Under Ntlm, roles can be managed by a separate authority named in the NTLM options, so
        /// that authority is reported. Otherwise the authentication authority itself is returned,
        /// for example "BuiltIn".
        /// </summary>
        [HttpGet("ManagedBy")]
        public ActionResult<string> ManagedBy()
        {
            if (_principalServiceConfiguration.AuthenticationAuthority == AuthenticationAuthority.Ntlm)
                return _principalServiceConfiguration.NtlmPrincipalServiceOptions.RoleManagementAuthority.ToString();
            else
                return _principalServiceConfiguration.AuthenticationAuthority.ToString();
        }

        /// <summary>
        /// Streams role names as the store yields them, so the JSON array is written incrementally.
        /// MVC binds the token to request abort, so enumeration stops when the client disconnects.
        /// An exception thrown mid-stream is not turned into a RenderError result.
        /// </summary>
        [HttpGet("List")]
        public async IAsyncEnumerable<string> List([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var loggedInUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            await foreach (var roleInfo in _roleStore.GetRolesAsync(loggedInUser, cancellationToken))
            {
                yield return roleInfo.ToString();
            }
        }

        [HttpGet("Info/{roleId}")]
        public async Task<ActionResult<string>> Get([FromRoute] string roleId)
        {
            try
            {
                // The store's role is returned in its string form.
                return new OkObjectResult((await _roleStore.GetRoleAsync(roleId)).ToString());
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        [HttpGet("Exists/{roleId}")]
        public async Task<ActionResult<bool>> Exists([FromRoute] string roleId)
        {
            try
            {
                return new OkObjectResult(await _roleStore.ExistsAsync(roleId));
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }


        [HttpPut("Add/{roleId}")]
        public async Task<IActionResult> Put([FromRoute] string roleId)
        {
            try
            {
                var loggedInUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                await _roleStore.AddRoleAsync(loggedInUser, roleId);
                // Responds with 201, a relative Location of dapi/roles/Info/{roleId}, and the id
                // as the body.
                return new CreatedResult("dapi/roles/Info/" + roleId, roleId);
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }


        [HttpDelete("Remove/{roleId}")]
        public async Task<IActionResult> Remove([FromRoute] string roleId)
        {
            try
            {
                var loggedInUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                await _roleStore.DeleteAsync(loggedInUser, roleId);
                // Responds with 204 and no body on success.
                return new NoContentResult();
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        [HttpGet("Members/{roleId}")]
        public async Task<IActionResult> Members([FromRoute] string roleId, CancellationToken cancellationToken)
        {
            try
            {
                // All members are collected before responding, so a store failure during
                // enumeration is caught below rather than after the response has begun.
                var members = await _roleStore.GetMembersAsync(roleId, cancellationToken).ToListAsync(cancellationToken);
                // Only names go out, because each IUserInfo is reduced to a BasicUserInfo.
                return new OkObjectResult(members.Select(userInfo => new BasicUserInfo(userInfo)));
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Membership changes are exposed as GET with the user in the query, e.g. GET
        /// dapi/Roles/AddMember/admins?userName=u1. The route value is wrapped in a RoleId before
        /// the store call.
        /// </summary>
        [HttpGet("AddMember/{roleId}")]
        public async Task<IActionResult> AddMember([FromRoute] string roleId, [FromQuery] string userName)
        {
            try
            {
                var loggedInUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                await _roleStore.AddMemberAsync(loggedInUser, new RoleId(roleId), userName);
                // Responds with 200 and no body, unlike Add's 201.
                return new OkResult();
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Same as AddMember, but calls the store's removal.
        /// </summary>
        [HttpGet("RemoveMember/{roleId}")]
        public async Task<IActionResult> RemoveMember([FromRoute] string roleId, [FromQuery] string userName)
        {
            try
            {
                var loggedInUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                await _roleStore.RemoveMemberAsync(loggedInUser, new RoleId(roleId), userName);
                return new OkResult();
            }
            catch (PrincipalServiceException pex)
            {
                return RenderError(pex);
            }
            catch (Exception ex)
            {
                return RenderError(ex);
            }
        }


        #region Rendering Results

        /// <summary>
        /// Status comes from the exception, and the error code is appended unless it is None. The
        /// message goes in the body and, URL-encoded, in the reason phrase.
        /// </summary>
        private ObjectResult RenderError(PrincipalServiceException pex)
        {
            var errorDetail = pex.Message;
            if (pex.AppErrorCode != Obroren.Common.AppErrorCode.None)
            {
                errorDetail += " (" + pex.AppErrorCode + ")";
            }

            var statusFeature = Response.HttpContext.Features.Get<IHttpResponseFeature>();
            if (statusFeature != null)
            {
                statusFeature.ReasonPhrase = WebUtility.UrlEncode(errorDetail);
            }

            return StatusCode((int)pex.HttpStatusCode, errorDetail);
        }

        /// <summary>
        /// Unexpected failures become a 500 and a critical log entry that carries the full
        /// exception.
        /// </summary>
        private ObjectResult RenderError(Exception ex)
        {
            var errorDetail = ex.Message;

            var statusFeature = Response.HttpContext.Features.Get<IHttpResponseFeature>();
            if (statusFeature != null)
            {
                statusFeature.ReasonPhrase = WebUtility.UrlEncode(errorDetail);
            }

            _logger.LogCritical(ex, $"System Exception in Roles Controller");

            return StatusCode(500, ex.Message);
        }
        #endregion
    }
}
