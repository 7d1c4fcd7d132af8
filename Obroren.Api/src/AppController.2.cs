using Obroren.API.Models;
using Obroren.Base;
using Obroren.Types;
using Microsoft.AspNetCore.Mvc;
using LicenseInfo;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obroren.API;
/// <summary>
/// Application-wide settings and current-user details. Errors here give 500 with the message only:
/// no reason phrase and no logging.
/// </summary>
[ApiController]
[Produces("application/json")]
[Route("dapi/[controller]")]
public class AppController : ControllerBase
{
    private readonly ISettingStore _settingStore;
    private readonly ISecurity _security;
    private readonly ILogger _logger;

    public AppController(
        ISecurity security
        , ISettingStore settingStore
        , ILogger logger
        )
    {
        _security = security;
        _settingStore = settingStore;
        _logger = logger;
    }

    [HttpGet]
    public string Get()
    {
        // Fixed application name. It reads no settings and no identity.
        return "Obroren";
    }

    [HttpGet("languages")]
    public List<string> GetLanguages() => _settingStore.Languages;

    [HttpGet("ServerInfo")]
    public ActionResult<ServerInfo> ServerInfo() => _settingStore.ServerInfo;

    [HttpGet("DefaultLanguage")]
    public string GetDefaultLanguage() => _settingStore.DefaultLanguage;

    [HttpGet("MimeTypes")]
    public SortedList<string, string> GetMimeTypes() => _settingStore.MimeTypes.MimeList;

    [HttpGet("license")]
    public LicenseInformation GetLicense() => _settingStore.License.LicenseInformation;


    [HttpGet("CurrentUser")]
    public ActionResult<CurrentUserModel> CurrentUser()
    {
        try
        {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            return new OkObjectResult(new CurrentUserModel()
            {
                UserName = user.UserId().ToString()
                , Properties = user.GetProperties()
                , Roles = user.GetRoles().Select(r => r.ToString()).ToList()
                , IsAdministrator = _security.HasAdministrativeRole(user)
                , IsAuthenticated = user.IsAuthenticated()
            });
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }
    }

    /// <summary>
    /// Return the ticket of the logged in user in the cache.
    /// </summary>
    /// <response code="200">OK, returns Ticket of the current user.</response>
    /// <response code="404">Not Found. No logged in user or logged in user uses non Ticket authentication.</response>
    /// <response code="500">Internal Server Error</response>
    [HttpGet("GetTicket")]
    public ActionResult<string> GetTicket()
    {
        try
        {

            UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // The ticket is the raw value of the "Obroren.Authentication" cookie. If the cookie
            // is missing, the answer is 404.
            string ticket = HttpContext.Request.Cookies["Obroren.Authentication"];
            if (ticket == null)
            {
                return StatusCode(404, "No logged in user.");
            }
            return new OkObjectResult(ticket);
        }
        catch (Exception ex)
        {
            return StatusCode(500, ex.Message);
        }
    }
}
