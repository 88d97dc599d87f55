using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{
    [ApiController]
    public abstract class CameraApiController : ControllerBase
    { 
        /// <summary>
        /// Return the specified camera
        /// </summary>
        /// <param name="cameraId">The ID of the camera</param>
        /// <response code="200">OK</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpGet]
        [Route("/api/v1/cameras/{cameraId}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Camera))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetCamera([FromRoute (Name = "cameraId")][Required]System.Guid cameraId);

        /// <summary>
        /// Return the collection of cameras visible to the user
        /// </summary>
        /// <response code="200">OK</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        [HttpGet]
        [Route("/api/v1/cameras")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(List<Group>))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetCameras();

        /// <summary>
        /// Device image for one or more cameras.
        /// </summary>
        /// <remarks>Queries one or more cameras to write an image to the Image Card.</remarks>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpGet]
        [Route("/api/v1/cameras/device-image")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, ImageOperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetCamerasDeviceImage([FromQuery (Name = "cameraIds")][Required]List<System.Guid> cameraIds, [FromQuery (Name = "sync")]bool? sync);

        /// <summary>
        /// Snapshot image for one or more cameras.
        /// </summary>
        /// <remarks>Attempts to retrieve a snapshot image from one or more cameras. This does not write to the image card or record to the database.</remarks>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="videoLine">Video line to use for the snapshot [0 - Main, 1 - Sub].</param>
        /// <param name="width">Requested width of the image. If the camera does not support the PTZ message to request a snapshot image with a specified width, the width will be determined by the camera family. [PD and 1080p-class cameras - large (1920x1080), 720p-class cameras - small (640x360)]</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpGet]
        [Route("/api/v1/cameras/snapshot")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, ImageOperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetCamerasSnapshot([FromQuery (Name = "cameraIds")][Required]List<System.Guid> cameraIds, [FromQuery (Name = "videoLine")]int? videoLine, [FromQuery (Name = "width")]int? width, [FromQuery (Name = "sync")]bool? sync);

        /// <summary>
        /// Provides an m3u8 playlist for a camera&#39;s stream.
        /// </summary>
        /// <remarks>Attempts to load streaming configuration for a camera and write an m3u8 playlist to the response body.</remarks>
        /// <param name="cameraId">The ID of the camera</param>
        /// <param name="videoLine">Video line to use for the stream [0 - Main, 1 - Sub].</param>
        /// <param name="num">Newest files to include in the result.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpGet]
        [Route("/api/v1/cameras/{cameraId}/stream")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetStream([FromRoute (Name = "cameraId")][Required]System.Guid cameraId, [FromQuery (Name = "videoLine")]int? videoLine, [FromQuery (Name = "num")]int? num);

        /// <summary>
        /// Network ping for one or more cameras.
        /// </summary>
        /// <remarks>Attempts to ping one or more cameras. This does not write to the image card or record to the database.</remarks>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="404">The requested resource does not exist.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues.</response>
        [HttpGet]
        [Route("/api/v1/cameras/ping")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, CameraOperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> PingCameras([FromQuery (Name = "cameraIds")][Required]List<System.Guid> cameraIds, [FromQuery (Name = "sync")]bool? sync);

        /// <summary>
        /// Sends an &#39;Others&#39; Vendor Protocol for one or more cameras.
        /// </summary>
        /// <remarks>Sends Vendor Protocol data to one or more cameras.</remarks>
        /// <param name="cameraIds">The IDs of the cameras</param>
        /// <param name="rcpOpcode">The RCP opcode for the operation [0x0000 - 0xFFFF].</param>
        /// <param name="rcpNum">The RCP num for the operation [0 - 255]</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <param name="body">Vendor Protocol message to operate on (raw request body).</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues</response>
        [HttpPost]
        [Route("/api/v1/cameras/rcp")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/octet-stream")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, RcpOperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> SendCamerasRcp([FromQuery (Name = "cameraIds")][Required]List<System.Guid> cameraIds, [FromQuery (Name = "rcpOpcode")][Required][RegularExpression("^0x[0-9A-Fa-f]+$")]string rcpOpcode, [FromQuery (Name = "rcpNum")]int? rcpNum, [FromQuery (Name = "sync")]bool? sync, System.IO.Stream body);

        /// <summary>
        /// Sends an &#39;Others&#39; Vendor Protocol, with different data per camera.
        /// </summary>
        /// <remarks>Sends Vendor Protocol data to one or more cameras.</remarks>
        /// <param name="rcpOpcode">The RCP opcode for the operation [0x0000 - 0xFFFF].</param>
        /// <param name="rcpNum">The RCP num for the operation [0 - 255]</param>
        /// <param name="sync">Indicates the device operation will run synchronously.</param>
        /// <param name="requestBody">Vendor Protocol messages, as a map with camera IDs as keys and the vendor message bytes as the values. Each message may be at most 64 bytes.</param>
        /// <response code="200">Operation completed without error.</response>
        /// <response code="202">The request was accepted for processing. This can happen when a camera is requested in sync mode, but no response is received before the timeout.</response>
        /// <response code="400">The request was malformed. This may be due to invalid query parameters.</response>
        /// <response code="401">The request did not include an API Key or the API Key was not valid.</response>
        /// <response code="503">The request could not be fulfilled, due to underlying service issues</response>
        [HttpPost]
        [Route("/api/v1/cameras/rcp/map")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/vnd.mivotra.camera-rcp-map+json")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(Dictionary<string, RcpOperationResult>))]
        [ProducesResponseType(statusCode: 202, type: typeof(OperationAccepted))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 503, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> SendCamerasRcpMap([FromQuery (Name = "rcpOpcode")][Required][RegularExpression("^0x[0-9A-Fa-f]+$")]string rcpOpcode, [FromQuery (Name = "rcpNum")]int? rcpNum, [FromQuery (Name = "sync")]bool? sync, [FromBody]Dictionary<string, byte[]> requestBody);
    }
}
