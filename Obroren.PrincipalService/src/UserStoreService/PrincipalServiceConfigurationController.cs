/*
 * Serves GET dapi/PrincipalServiceConfiguration/GetConfiguration, which reports the configured
 * authority and authentication type as strings, fixed list paths, and the features a client may
 * offer. The management capabilities are enabled only for the BuiltIn authority, and Logout is
 * enabled for any type except Anonymous. Errors become an HTTP status with the message in the body
 * and, URL-encoded, in the reason phrase.
 */
using System;
using System.Net;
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
    public class PrincipalServiceConfigurationController : ControllerBase
    {
        private readonly IRoleStore _roleStore;
        private readonly ILogger _logger;
        private readonly PrincipalServiceConfiguration _principalServiceConfiguration;

        public PrincipalServiceConfigurationController(IRoleStore roleStore, IOptions<PrincipalServiceConfiguration> config, ILogger logger)
        {
            _roleStore = roleStore;
            _principalServiceConfiguration = config.Value;
            _logger = logger;
        }

        [HttpGet("GetConfiguration")]
        public ActionResult<PrincipalServiceConfigurationModel> GetConfiguration()
        {
            try
            {
                // Example: with the Ntlm authority and a non-anonymous type, every capability is
                // false except Logout, which is true.
                return new PrincipalServiceConfigurationModel
                {
                    AuthenticationAuthority = _principalServiceConfiguration.AuthenticationAuthority.ToString(),
                    AuthenticationType = _principalServiceConfiguration.AuthenticationType.ToString(),
                    RoleListUri = "/roles/",
                    UserListUri = "/users/",
                    Capabilities = new PrincipalServiceCapabilities 
                    {
                        RoleManagement = _principalServiceConfiguration.AuthenticationAuthority == AuthenticationAuthority.BuiltIn,
                        RoleManagemt = _principalServiceConfiguration.AuthenticationAuthority == AuthenticationAuthority.BuiltIn,
                        UserManagement = _principalServiceConfiguration.AuthenticationAuthority == AuthenticationAuthority.BuiltIn,
                        SetPassword = _principalServiceConfiguration.AuthenticationAuthority == AuthenticationAuthority.BuiltIn,
                        Logout = _principalServiceConfiguration.AuthenticationType != AuthenticationType.Anonymous
                    }
                };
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
        /// Uses the exception's own HTTP status and appends the application error code in
        /// parentheses only when it is not None.
        /// </summary>
        private ObjectResult RenderError(PrincipalServiceException pex)
        {
            var errorDetail = pex.Message;
            if (pex.AppErrorCode != Obroren.Common.AppErrorCode.None)
            {
                errorDetail += " (" + pex.AppErrorCode + ")";
            }

            // The feature lookup can return null; in that case only the status code and body carry
            // the error.
            var statusFeature = Response.HttpContext.Features.Get<IHttpResponseFeature>();
            if (statusFeature != null)
            {
                // UrlEncode puts the message into a form a status line can carry, with spaces
                // becoming '+'. The body keeps the unencoded text.
                statusFeature.ReasonPhrase = WebUtility.UrlEncode(errorDetail);
            }

            return StatusCode((int)pex.HttpStatusCode, errorDetail);
        }

        /// <summary>
        /// Any other failure becomes a 500 and is logged as critical. Its message goes out
        /// unchanged, with no error code.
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
