using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{
    [ApiController]
    public abstract class NetworkApiController : ControllerBase
    { 
        /// <summary>
        /// Retrieves network settings for one or more cameras.
        /// </summary>
        /// <remarks>Queries one or more cameras for their network settings.</remarks>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpGet]
        [Route("/api/v1/cameras/network")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, NetworkOperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetCamerasNetwork([FromQuery (Name = "cameraIds")][Required]List<System.Guid> cameraIds, [FromQuery (Name = "sync")]bool? sync);

        /// <summary>
        /// Updates network settings for one or more cameras.
        /// </summary>
        /// <remarks>Changes the network settings for one ore more cameras.</remarks>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="commonNetworkConfiguration"></param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpPut]
        [Route("/api/v1/cameras/network")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/vnd.mivotra.camera-network+json")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, OperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> UpdateCamerasNetwork([FromQuery (Name = "cameraIds")][Required]List<System.Guid> cameraIds, [FromBody]CommonNetworkConfiguration commonNetworkConfiguration, [FromQuery (Name = "sync")]bool? sync);

        /// <summary>
        /// Updates network settings for one ore more cameras.
        /// </summary>
        /// <remarks>Changes the network settings for one ore more cameras.</remarks>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <param name="requestBody">Network configuration for one or more cameras.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">Not Authenticated</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpPut]
        [Route("/api/v1/cameras/network/map")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/vnd.mivotra.camera-network-map+json")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, OperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> UpdateCamerasNetworkMap([FromBody]Dictionary<string, NetworkConfiguration> requestBody, [FromQuery (Name = "sync")]bool? sync);
    }
}
