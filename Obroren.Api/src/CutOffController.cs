/*
 * Manages a resource's cut-off information under dapi/CutOff, with the verb choosing the
 * operation: GET reads it, PUT sets it and DELETE removes it. Each action builds a UserInfo from
 * the request's claims, unescapes the catch-all route segment into a ResourcePath, and takes the
 * repository service for that path's root. It then calls the service's cut-off operations. A GET
 * with nothing stored answers 204, PUT and DELETE answer with the resource info the repository
 * returns, and exceptions go through the base class's RenderError overloads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.API.Models;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Obroren.API
{
    [ApiController]
    [Produces("application/json")]
    [Route("dapi/[controller]")]
    public class CutOffController : DapiController
    {
        /// <summary>
        /// These fields are declared here and set in the constructor, while the base constructor
        /// receives only the logger, so actions use these rather than the base class's fields.
        /// </summary>
        private readonly IRepoServiceContainer _repoServiceContainer;
        private readonly ISettingStore _settingStore;

        public CutOffController(ISettingStore settingStore , IRepoServiceContainer repoServiceContainer, ILogger logger) : base(logger)
        {
            _settingStore = settingStore;
            _repoServiceContainer = repoServiceContainer;
        }

        /// <summary>
        /// Reads the cut-off stored for the resource; the response is either the property with 200
        /// or an empty 204.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(CutOffProperty))]
        [ProducesResponseType(204)]
        [ProducesResponseType(400, Type = typeof(ErrorModel))]
        [ProducesResponseType(401, Type = typeof(ErrorModel))]
        [ProducesResponseType(403, Type = typeof(ErrorModel))]
        [ProducesResponseType(404, Type = typeof(ErrorModel))]
        [ProducesResponseType(500, Type = typeof(ErrorModel))]
        [HttpGet("{*resourcePath}")]
        public async Task<ActionResult<CutOffProperty>> GetCutOffInformation([FromRoute] string resourcePath)
        {
            try
            {
                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                var cutOffProperty =await repoService.CutOffOperations.GetCutOffAsync(userInfo, resource);
                // A missing cut-off is not treated as an error, so the client gets 204 rather than
                // 404.
                if (cutOffProperty == null)
                {
                    // The reason phrase tells a client why the body is empty; the response feature
                    // must be present for this assignment to work.
                    HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase = "No cut-off information found.";
                    return new NoContentResult();
                }

                return new OkObjectResult(cutOffProperty);
            }
            catch ( ObrorenException dex )
            {
                return RenderError(dex);
            }
            catch ( Exception ex )
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Sets the resource's cut-off from the date in the body, recording who set it and when.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IResourceInfo))]
        [ProducesResponseType(400, Type = typeof(ErrorModel))]
        [ProducesResponseType(401, Type = typeof(ErrorModel))]
        [ProducesResponseType(403, Type = typeof(ErrorModel))]
        [ProducesResponseType(404, Type = typeof(ErrorModel))]
        [ProducesResponseType(409, Type = typeof(ErrorModel))]
        [ProducesResponseType(500, Type = typeof(ErrorModel))]
        [HttpPut("{*resourcePath}")]
        public async Task<ActionResult<IResourceInfo>> SetCutOffInformation([FromRoute] string resourcePath,
            [FromBody] SetCutOffModel cutOffModel, CancellationToken cancellationToken)
        {
            try
            {
                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                // The property combines the requested cut-off date with the caller's user id and
                // the server's local time, so a request made at 14:30 local time records 14:30
                // whatever the client's zone.
                var cutOffProperty = new CutOffProperty(cutOffModel.CutOffDate, userInfo.UserId(), DateTime.Now);
                return new OkObjectResult(await repoService.CutOffOperations.SetCutOffAsync(userInfo, resource, cutOffProperty, cancellationToken));
            }
            catch ( ObrorenException dex )
            {
                return RenderError(dex);
            }
            catch ( Exception ex )
            {
                return RenderError(ex);
            }
        }

        /// <summary>
        /// Removes the cut-off from the resource and returns the resource info that the repository
        /// reports after removal.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IResourceInfo))]
        [ProducesResponseType(400, Type = typeof(ErrorModel))]
        [ProducesResponseType(401, Type = typeof(ErrorModel))]
        [ProducesResponseType(403, Type = typeof(ErrorModel))]
        [ProducesResponseType(404, Type = typeof(ErrorModel))]
        [ProducesResponseType(409, Type = typeof(ErrorModel))]
        [ProducesResponseType(500, Type = typeof(ErrorModel))]
        [HttpDelete("{*resourcePath}")]
        public async Task<ActionResult<IResourceInfo>> RemoveCutOffInformation([FromRoute] string resourcePath, CancellationToken cancellationToken)
        {
            try
            {
                var userInfo = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
                var resource = ResourcePath.Create(Uri.UnescapeDataString(resourcePath));
                var repoService = _repoServiceContainer.GetRepoService(resource.GetRoot());
                // Cancellation follows the request, as in the PUT action.
                return new OkObjectResult(await repoService.CutOffOperations.RemoveCutOffAsync(userInfo, resource, cancellationToken));
            }
            catch ( ObrorenException dex )
            {
                return RenderError(dex);
            }
            catch ( Exception ex )
            {
                return RenderError(ex);
            }
        }

    }
}
