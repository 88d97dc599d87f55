using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{ 
    [ApiController]
    public abstract class ServiceApiController : ControllerBase
    { 
        /// <summary>
        /// Delete a HTTP service URL by cameraId
        /// </summary>
        /// <param name="cameraId">Camera identifier eg. 09b43694-40fb-4999-b63a-7a01a06a645a</param>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpDelete]
        [Route("/api/v1/cameras/{cameraId}/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> CameraServicesForwardDelete([FromRoute (Name = "cameraId")][Required]Guid cameraId, [FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Get a HTTP service URL by cameraId
        /// </summary>
        /// <param name="cameraId">Camera identifier eg. 09b43694-40fb-4999-b63a-7a01a06a645a</param>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpGet]
        [Route("/api/v1/cameras/{cameraId}/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> CameraServicesForwardGet([FromRoute (Name = "cameraId")][Required]Guid cameraId, [FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Options a HTTP service URL by cameraId
        /// </summary>
        /// <param name="cameraId">Camera identifier eg. 09b43694-40fb-4999-b63a-7a01a06a645a</param>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpOptions]
        [Route("/api/v1/cameras/{cameraId}/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> CameraServicesForwardOptions([FromRoute (Name = "cameraId")][Required]Guid cameraId, [FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Post a HTTP service URL by cameraId
        /// </summary>
        /// <param name="cameraId">Camera identifier eg. 09b43694-40fb-4999-b63a-7a01a06a645a</param>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpPost]
        [Route("/api/v1/cameras/{cameraId}/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> CameraServicesForwardPost([FromRoute (Name = "cameraId")][Required]Guid cameraId, [FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Put a HTTP service URL by cameraId
        /// </summary>
        /// <param name="cameraId">Camera identifier eg. 09b43694-40fb-4999-b63a-7a01a06a645a</param>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpPut]
        [Route("/api/v1/cameras/{cameraId}/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> CameraServicesForwardPut([FromRoute (Name = "cameraId")][Required]Guid cameraId, [FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Get availalbe services by cameraId
        /// </summary>
        /// <remarks>Use /services to retrieve available services</remarks>
        /// <param name="cameraId">Camera identifier eg. 09b43694-40fb-4999-b63a-7a01a06a645a</param>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Camera not found</response>
        [HttpGet]
        [Route("/api/v1/cameras/{cameraId}/services")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(List<Service>))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetCameraServices([FromRoute (Name = "cameraId")][Required]Guid cameraId, [FromQuery (Name = "serviceId")]string serviceId);
        /// <summary>
        /// Get availalbe services by cameraId
        /// </summary>
        /// <remarks>Use /services to retrieve available services</remarks>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="stage">Partner stage</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpGet]
        [Route("/api/v1/services")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 200, type: typeof(List<Service>))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> GetServices([FromQuery (Name = "serviceId")]string serviceId, [FromQuery (Name = "stage")]Stage? stage);
        /// <summary>
        /// Delete a Service URL
        /// </summary>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpDelete]
        [Route("/api/v1/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> ServicesForwardDelete([FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Get a Service URL
        /// </summary>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpGet]
        [Route("/api/v1/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> ServicesForwardGet([FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Options a Service URL
        /// </summary>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpOptions]
        [Route("/api/v1/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> ServicesForwardOptions([FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Post a Service URL
        /// </summary>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpPost]
        [Route("/api/v1/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> ServicesForwardPost([FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Put a Service URL
        /// </summary>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpPut]
        [Route("/api/v1/services/{serviceId}/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> ServicesForwardPut([FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
        /// <summary>
        /// Upgrade connection to a WebSocket by a Service URL
        /// </summary>
        /// <param name="serviceId">Service identifier eg. Mivotra</param>
        /// <param name="forwardedUrl">Forwarded url</param>
        /// <response code="200">Success</response>
        /// <response code="400">Invalid request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Service not found</response>
        [HttpGet]
        [Route("/api/v1/services/{serviceId}/ws/{*forwardedUrl}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 0, type: typeof(object))]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 404, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> ServicesForwardWebSocket([FromRoute (Name = "serviceId")][Required]string serviceId, [FromRoute (Name = "forwardedUrl")][Required][RegularExpression(@".*")]string forwardedUrl);
    }
}
