using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Controllers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Implements the telemetry API.
    /// </summary>
    public class TelemetryApiController : Mivotra.Config.Openface.Generated.Controllers.TelemetryApiController
    {
        /// <summary>
        /// Logger instance.
        /// </summary>
        private readonly ILogger<TelemetryApiController> _logger;

        /// <summary>
        /// Host service instance.
        /// </summary>
        private readonly IHostService _host;

        /// <summary>
        /// Creates an instance of the controller.
        /// </summary>
        /// <param name="logger">Logger to be used.</param>
        /// <param name="host">Host service to be used.</param>
        public TelemetryApiController(ILogger<TelemetryApiController> logger, IHostService host)
        {
            _logger = logger;
            _host = host;
        }

        /// <inheritdoc />
        public override async Task<IActionResult> SubmitOpenTelemetryData(
            [FromRoute(Name = "path"), RegularExpression(".*"), Required] string path,
            [FromBody] object body,
            [FromHeader(Name = "traceparent"), RegularExpression("^00-[0-9a-f]{32}-[0-9a-f]{16}-[0-9a-f]{2}$")] string traceparent,
            [FromHeader(Name = "tracestate")] string tracestate)
        {
            if (body is not JObject json)
            {
                throw new ArgumentNullException(nameof(body));
            }

            try
            {
                await _host.SubmitTelemetryAsync(
                    path,
                    json.ToString(Formatting.None),
                    traceparent,
                    tracestate,
                    HttpContext.RequestAborted).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing telemetry data for path {Path}", path);
            }

            return Ok();
        }
    }
}
