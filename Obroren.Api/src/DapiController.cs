/*
 * Serves as the base for the dapi controllers, holding shared dependencies and turning exceptions
 * into JSON ErrorModel responses. One RenderError overload maps an ObrorenException's HTTP status
 * to a matching result type, and the other turns any other exception into a logged 500. Both copy
 * the exception's Data entries into the model.
 */
using System.Net;
using Obroren.API.Models;
using Obroren.Base;
using Obroren.Common;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Obroren.API
{
    public class DapiController : ControllerBase
    {
        /// <summary>
        /// Only the three-argument constructor fills the setting store and repository container;
        /// the one-argument constructor leaves both null.
        /// </summary>
        protected readonly ILogger _logger;
        protected readonly ISettingStore _settingStore;
        protected readonly IRepoServiceContainer _repoServiceContainer;

        public DapiController(ILogger logger)
        {
            _logger = logger;
        }

        public DapiController(ISettingStore settingStore, IRepoServiceContainer repoServiceContainer, ILogger logger) : this(logger)
        {
            _settingStore = settingStore;
            _repoServiceContainer = repoServiceContainer;
        }

        /// <summary>
        /// Builds the error body from the exception's HTTP status and application error code, each
        /// given both as a value and as its name, and chooses the result type from the HTTP status.
        /// </summary>
        protected ObjectResult RenderError(ObrorenException dex)
        {
            ErrorModel model = new ErrorModel()
            {
                HttpStatusCode = dex.HttpStatusCode,
                HttpStatus = dex.HttpStatusCode.ToString(),
                AppErrorCode = dex.AppErrorCode,
                AppErrorStatus = dex.AppErrorCode.ToString(),
                Message = dex.Message
            };

            // Add dex.Data to the error message.
            foreach (System.Collections.DictionaryEntry keyValuePair in dex.Data)
            {
                // Entries whose key is null or turns into an empty string are skipped, and a null
                // value is stored as an empty string.
                if ((keyValuePair.Key?.ToString() ?? string.Empty).Length > 0)
                {
                    model.Data.Add(keyValuePair.Key?.ToString() ?? string.Empty,
                        keyValuePair.Value?.ToString() ?? string.Empty);
                }
            }

            // Add resource path for debugging (if any).
            if ( dex.ResourcePath != null && !model.Data.ContainsKey("ResourcePath") )
            {
                model.Data.Add("ResourcePath", dex.ResourcePath.ToString() );
            }

            // The reason phrase is set if possible (for debugging).
            switch (dex.HttpStatusCode)
            {
                case HttpStatusCode.BadRequest:
                    return new BadRequestObjectResult(model);

                case HttpStatusCode.Unauthorized:
                    return new UnauthorizedObjectResult(model);

                case HttpStatusCode.NotFound:
                    return new NotFoundObjectResult(model);

                case HttpStatusCode.Conflict:
                    return new ConflictObjectResult(model);
                // Precondition and expectation failures are also sent as 409, so a 412 error
                // reaches the client with status 409 while the body's HttpStatusCode still reads
                // 412.
                case HttpStatusCode.PreconditionFailed:
                    return new ConflictObjectResult(model);
                case HttpStatusCode.ExpectationFailed:
                    return new ConflictObjectResult(model);

                default:
                    // Only statuses without a specific case get a reason phrase; the message is
                    // URL-encoded because reason phrases must be plain header text, so "bad input"
                    // becomes "bad+input".
                    HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase =
                        WebUtility.UrlEncode(dex.Message);

                    // The enum's numeric value is used as the status, so for example 403 Forbidden
                    // is answered with 403.
                    return StatusCode((int)dex.HttpStatusCode, model);
            }
        }

        /// <summary>
        /// Treats any exception that is not an ObrorenException as an internal error, with
        /// application error code 0.
        /// </summary>
        protected ObjectResult RenderError(System.Exception ex)
        {
            ErrorModel model = new ErrorModel()
            {
                HttpStatusCode = HttpStatusCode.InternalServerError,
                HttpStatus = HttpStatusCode.InternalServerError.ToString(),
                AppErrorCode = 0,
                AppErrorStatus = ((AppErrorCode)0).ToString(),
                Message = ex.Message
            };

            // Add ex.Data to the error message.
            foreach (System.Collections.DictionaryEntry keyValuePair in ex.Data)
            {
                if ((keyValuePair.Key?.ToString() ?? string.Empty).Length > 0)
                {
                    model.Data.Add(keyValuePair.Key?.ToString() ?? string.Empty,
                        keyValuePair.Value?.ToString() ?? string.Empty);
                }
            }

            // Set the reason phrase.
            Response.HttpContext.Features.Get<IHttpResponseFeature>().ReasonPhrase =
                WebUtility.UrlEncode(ex.Message);

            // Log the unknown exception.
            _logger.LogError($"Users Controller - {ex}");

            return StatusCode(500, model);
        }

    }
}
