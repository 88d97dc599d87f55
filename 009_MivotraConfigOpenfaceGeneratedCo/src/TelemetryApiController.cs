using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mivotra.Config.Openface.Generated.Attributes;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.Openface.Generated.Controllers
{ 
    [ApiController]
    public abstract class TelemetryApiController : ControllerBase
    { 
        /// <summary>
        /// Submit OpenTelemetry data
        /// </summary>
        /// <remarks>## Overview ### Client Authorization Client Devices **should not** access the OpenTelemetry API with their Client Certificate. Instead, the Device **should** use an API Key to access the API. </remarks>
        /// <param name="body">OpenTelemetry data to submit - traces, metrics, or logs</param>
        /// <param name="path">OpenTelemetry signal path</param>
        /// <param name="traceparent">W3C trace context for distributed tracing - 00-{32 hex trace-id}-{16 hex parent-id}-{2 hex flags}</param>
        /// <param name="tracestate">Vendor-specific trace context (optional)</param>
        /// <response code="202">🟢 Accepted. Trace accepted.</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized. The client is not correctly authenticated. 
        ///- Invalid Client Certificate format
        ///- API Key required</response>
        [HttpPost]
        [Route("/api/v1/telemetry/{*path}")]
        [Authorize(Policy = "ApiKeyAuth")]
        [Consumes("application/json")]
        [ValidateModelState]
        [ProducesResponseType(statusCode: 400, type: typeof(ApiProblemDetails))]
        [ProducesResponseType(statusCode: 401, type: typeof(ApiProblemDetails))]
        public abstract Task<IActionResult> SubmitOpenTelemetryData([FromRoute (Name = "path")][Required][RegularExpression(@".*")]string path, [FromBody]object body, [FromHeader (Name = "traceparent")][RegularExpression(@"^00-[0-9a-f]{32}-[0-9a-f]{16}-[0-9a-f]{2}$")]string traceparent, [FromHeader (Name = "tracestate")]string tracestate);
    }
}
