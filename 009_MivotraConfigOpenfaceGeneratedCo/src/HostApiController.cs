using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{
    [ApiController]
    public abstract class HostApiController : ControllerBase
    { 
        /// <summary>
        /// Retrieves general information about the host.
        /// </summary>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        [HttpGet]
        [Route("/api/v1/host")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(HostInfo))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetHostInfo();

        /// <summary>
        /// Navigates the list of cameras on the Host.
        /// </summary>
        /// <remarks>Navigates the cameras known to the host packet client.</remarks>
        /// <param name="hostActionsNavigation"></param>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpPost]
        [Route("/api/v1/host/actions/navigate")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/vnd.mivotra.host-actions-navigation+json")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(HostActionsResult))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> PerformHostNavigateAction([FromBody]HostActionsNavigation hostActionsNavigation, [FromQuery (Name = "cameraIds")]List<System.Guid> cameraIds, [FromQuery (Name = "sync")]bool? sync);
    }
}
