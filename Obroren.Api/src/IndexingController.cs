/*
 * Lets an administrator queue a repository path for the crawler. Rescan checks the caller's
 * administrative role, unescapes and parses the path, and enqueues its string value on CrawlerQue
 * under a lock on that queue. Errors go through private RenderError overloads that follow the same
 * rules as those in DapiController: an ObrorenException keeps its own status code, and anything
 * else becomes a logged 500.
 */
using Obroren.Base;
using Obroren.Types;
using Obroren.Common;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using Microsoft.Extensions.Logging;

namespace Obroren.API;
[ApiController]
[Produces("application/json")]
[Route("dapi/[controller]")]
public class IndexingController : ControllerBase
{
    private readonly ISecurity _security;
    private readonly ISettingStore _settingStore;
    private readonly ILogger _logger;
    /// <summary>
    /// Holds CrawlerQue, the queue of path strings that Rescan adds to; access here is guarded by a
    /// lock on that queue object.
    /// </summary>
    private readonly CrawlerQueue _crawlerQueue;


    public IndexingController(
         ISettingStore settingStore
        , ISecurity security
        , CrawlerQueue crawlerQueue
        , ILogger logger
        )
    {
        _security = security;
        _crawlerQueue = crawlerQueue;
        _settingStore = settingStore;
        _logger = logger;
    }

    /// <summary>
    /// Add the path to the crawler queue. So that the crawler can catch up with these resources.
    /// </summary>
    /// <param name="resourcePath">resource Path</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized. User does not hava administrator role.</response>
    /// <response code="403">User does not have permission to reinitialize index.</response>
    /// <returns></returns>
    [ProducesResponseType(200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(500)]
    [HttpPost("Rescan/{*resourcePath}")]
    public ActionResult Rescan([FromRoute] string resourcePath)
    {
        try
        {
            IUserInfo user = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // A caller without the administrative role gets 401 rather than 403, and nothing is
            // queued.
            if (!_security.HasAdministrativeRole(user))
            {
                return new UnauthorizedResult();
            }

            // The wildcard route segment may arrive percent-encoded, so it is unescaped before
            // ResourcePath.Create parses it; any exception from Create ends in the catch blocks
            // below.
            ResourcePath path = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
            // The lock stops concurrent requests from enqueueing at the same time; any other code
            // that touches CrawlerQue must lock the same object for this to hold.
            lock (_crawlerQueue.CrawlerQue) _crawlerQueue.CrawlerQue.Enqueue(path.Value);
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


    private ObjectResult RenderError(ObrorenException dex)
    {
        string error = dex.Message;
        if (dex.AppErrorCode != AppErrorCode.Unknown)
        {
            error += " (" + dex.AppErrorCode.ToString() + ")";
        }
        this.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = WebUtility.UrlEncode(error);
        return StatusCode((int)dex.HttpStatusCode, error);
    }

    private ObjectResult RenderError(Exception ex)
    {
        string error = ex.Message;
        this.Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = WebUtility.UrlEncode(error);
        _logger.LogError($"Users Controller - {ex.ToString()}");
        return StatusCode(500, ex.Message);
    }
}
