/*
 * Base controller that holds the setting store, repository service container and logger for
 * derived controllers such as ACLController. It also turns exceptions into error responses whose
 * body and HTTP reason phrase carry the same message.
 */
using Obroren.API.Models;
using Obroren.Base;
using Obroren.Types;
using Obroren.Common;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using Microsoft.Extensions.Logging;

namespace Obroren.API;

public class DapiController : Microsoft.AspNetCore.Mvc.ControllerBase
{
    protected readonly ISettingStore _settingStore;
    protected readonly ILogger _logger;
    protected readonly IRepoServiceContainer _repoServiceContainer;

    public DapiController(ISettingStore settingStore
                         , IRepoServiceContainer repoServiceContainer
                         , ILogger logger
                         )
    {
        _repoServiceContainer = repoServiceContainer;
       
        _settingStore = settingStore;
        _logger = logger;
    }

    /// <summary>
    /// Uses the exception's own HttpStatusCode. When AppErrorCode is not Unknown, its name is
    /// appended in parentheses, so a message "Path not found" with code C becomes "Path not found
    /// (C)".
    /// </summary>
    protected ObjectResult RenderError(ObrorenException dex)
    {
        string error = dex.Message;
        if (dex.AppErrorCode != AppErrorCode.Unknown)
        {
            error += " (" + dex.AppErrorCode.ToString() + ")";
        }
        // The reason phrase is URL-encoded, so spaces become '+' and characters that cannot appear
        // in a status line are escaped, while the body keeps the plain text.
        this.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = WebUtility.UrlEncode(error);
        return StatusCode((int)dex.HttpStatusCode, error);
    }


    /// <summary>
    /// Fallback for any other exception: always 500, with the full exception text logged.
    /// </summary>
    protected ObjectResult RenderError(Exception ex)
    {
        string error = ex.Message;
        this.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = WebUtility.UrlEncode(error);
        // Only unexpected exceptions are logged. A ObrorenException is returned without logging.
        _logger.LogError($"Users Controller - {ex.ToString()}");
        return StatusCode(500, ex.Message);
    }
}
