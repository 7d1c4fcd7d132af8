/*
 * Serves read-only application information under dapi/App: a fixed name string, the languages,
 * default language, server info, MIME list and license data held by the setting store, plus
 * details about the current user. Each setting getter returns the store's value directly with no
 * error handling. The user endpoints build a UserInfo from the request's claims, and any exception
 * they raise becomes a 500 whose body is the exception message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Obroren.API.Models;
using Obroren.Base;
using Obroren.Types;
using LicenseInfo;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Obroren.API
{
    [ApiController]
    [Produces("application/json")]
    [Route("dapi/[controller]")]
    public class AppController : ControllerBase
    {
        private readonly ISettingStore _settingStore;
        private readonly ISecurity _security;
        private readonly ILogger _logger;

        /// <summary>
        /// Unlike the dapi controllers this class derives from ControllerBase directly, so errors
        /// are not shaped into ErrorModel objects.
        /// </summary>
        public AppController(ISecurity security, ISettingStore settingStore, ILogger logger)
        {
            _security = security;
            _settingStore = settingStore;
            _logger = logger;
        }

        [HttpGet]
        public string Get()
        {
            return "Obroren";
        }

        [HttpGet("languages")]
        public List<string> GetLanguages()
        {
            return _settingStore.Languages;
        }

        [HttpGet("ServerInfo")]
        public ActionResult<ServerInfo> ServerInfo()
        {
            return _settingStore.ServerInfo;
        }

        [HttpGet("DefaultLanguage")]
        public string GetDefaultLanguage()
        {
            return _settingStore.DefaultLanguage;
        }

        /// <summary>
        /// The list is the store's sorted list, so it is serialized in key order.
        /// </summary>
        [HttpGet("MimeTypes")]
        public SortedList<string, string> GetMimeTypes()
        {
            return _settingStore.MimeTypes.MimeList;
        }

        [HttpGet("license")]
        public LicenseInformation GetLicense()
        {
            return _settingStore.License.LicenseInformation;
        }

        /// <summary>
        /// Describes the caller: id, properties, role names, whether the security service treats
        /// the user as an administrator, and whether the user is authenticated.
        /// </summary>
        [HttpGet("CurrentUser")]
        public ActionResult<CurrentUserModel> CurrentUser()
        {
            try
            {
                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

                return new OkObjectResult(new CurrentUserModel()
                {
                    UserName = userInfo.UserId().ToString(),
                    Properties = userInfo.GetProperties(),
                    Roles = userInfo.GetRoles().Select(r => r.ToString()).ToList(),
                    IsAdministrator = _security.HasAdministrativeRole(userInfo),
                    IsAuthenticated = userInfo.IsAuthenticated()
                });
            }
            catch (Exception ex)
            {
                // Only the message text is returned, not the exception's data or stack.
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw value of the authentication cookie so a client can obtain its own
        /// ticket.
        /// </summary>
        [HttpGet("GetTicket")]
        public ActionResult<string> GetTicket()
        {
            try
            {
                // The result is discarded; this call only matters if building the user from the
                // claims throws, which turns into a 500.
                UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                var ticket =  HttpContext.Request.Cookies["Obroren.Authentication"];
                // A request without the cookie gets 404 with a plain text message.
                if (ticket == null)
                {
                    return StatusCode(404, "No logged in user.");
                }
                return new OkObjectResult( ticket );
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }

    }
}
