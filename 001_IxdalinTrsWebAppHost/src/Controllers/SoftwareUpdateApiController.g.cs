using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Semver;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Ixdalin.Trs.WebApp.Host.Controllers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    /// <summary>
    /// A controller that implements the software update API for the current host.
    /// </summary>
    /// <remarks>
    /// It forwards all operations to the software update service of the injected host service.
    /// </remarks>
    [Authorize(Policy = "ApiKeyAuth")]
    public class SoftwareUpdateApiController : Mivotra.SoftwareUpdate.Server.Generated.Controllers.UpdateApiController
    {
        /// <summary>
        /// Host service.
        /// </summary>
        private readonly IHostService _host;

        /// <summary>
        /// Creates an instance of the controller.
        /// </summary>
        /// <param name="hostService">Host service.</param>
        public SoftwareUpdateApiController(IHostService hostService)
        {
            _host = hostService;
        }

        /// <summary>
        /// Returns the available update capabilities.
        /// </summary>
        /// <returns>An awaitable task that returns the capabilities of the host.</returns>
        [Route("/api/v1/services/software-update/api/v1/updates/capabilities")]
        public override async Task<IActionResult> GetCapabilities()
        {
            HttpContext context = HttpContext;
            Capabilities capabilities = await _host.SoftwareUpdateService
                .GetCapabilitiesAsync(context.RequestAborted)
                .ConfigureAwait(false);

            return Ok(capabilities);
        }

        /// <summary>
        /// Gets the current state of the specified update.
        /// </summary>
        /// <param name="updateId">Update ID.</param>
        /// <returns>An awaitable task that returns the current state of the update.</returns>
        [Route("/api/v1/services/software-update/api/v1/updates/{updateId}")]
        public override async Task<IActionResult> GetUpdateJob([FromRoute(Name = "updateId"), Required] string updateId)
        {
            HttpContext context = HttpContext;
            UpdateResponse? response = await _host.SoftwareUpdateService
                .GetUpdateAsync(updateId, context.RequestAborted)
                .ConfigureAwait(false);

            IActionResult rv;
            if (response is not null)
            {
                rv = Ok(response);
            }
            else
            {
                rv = this.UpdateNotFoundProblem(updateId);
            }

            return rv;
        }

        /// <summary>
        /// Lists the known host-side update jobs.
        /// </summary>
        /// <returns>An awaitable task that returns the known host-side update jobs.</returns>
        [Route("/api/v1/services/software-update/api/v1/updates")]
        public override async Task<IActionResult> ListUpdateJobs()
        {
            HttpContext context = HttpContext;
            IReadOnlyList<UpdateResponse> jobs = await _host.SoftwareUpdateService
                .GetUpdatesAsync(context.RequestAborted)
                .ConfigureAwait(false);

            return Ok(jobs);
        }

        /// <summary>
        /// Starts a new software update or schedules one for later execution, depending on the provided request.
        /// </summary>
        /// <param name="updateRequest">Update request that should be started or scheduled.</param>
        /// <returns>An awaitable task that returns the accepted operation for the update.</returns>
        [Route("/api/v1/services/software-update/api/v1/updates")]
        public override async Task<IActionResult> StartUpdateJob([FromBody] UpdateRequest updateRequest)
        {
            IActionResult rv;
            if (updateRequest?.Targets is null
                || updateRequest.Targets.Count == 0
                || updateRequest.Targets.Any(target => target.SystemFingerprint is null))
            {
                rv = this.BadRequestProblem("At least one update target is required.");
            }
            else
            {
                HttpContext context = HttpContext;
                CancellationToken cancellationToken = context.RequestAborted;

                Capabilities capabilities = await _host.SoftwareUpdateService
                    .GetCapabilitiesAsync(cancellationToken)
                    .ConfigureAwait(false);

                if (updateRequest.ScheduledFor != default && !capabilities.Scheduling)
                {
                    rv = this.BadRequestProblem("Scheduled updates are not supported by this host.");
                }
                else
                {
                    StartUpdateJob202Response response = await _host.SoftwareUpdateService
                        .StartUpdateAsync(updateRequest, cancellationToken)
                        .ConfigureAwait(false);

                    string locationPath = Url.Action(nameof(GetUpdateJob), new { updateId = response.UpdateId })
                        ?? $"/api/v1/services/software-update/api/v1/updates/{Uri.EscapeDataString(response.UpdateId)}";

                    rv = Accepted(new Uri(locationPath, UriKind.RelativeOrAbsolute), response);
                }
            }

            return rv;
        }

        /// <summary>
        /// Streams update progress using server-sent events.
        /// </summary>
        /// <param name="updateId">Update ID.</param>
        /// <returns>An awaitable task that implements the request.</returns>
        [Route("/api/v1/services/software-update/api/v1/updates/{updateId}/progress")]
        public override async Task<IActionResult> StreamUpdateProgress([FromRoute(Name = "updateId"), Required] string updateId)
        {
            HttpContext context = HttpContext;
            CancellationToken cancellationToken = context.RequestAborted;

            UpdateResponse? response = await _host.SoftwareUpdateService
                .GetUpdateAsync(updateId, cancellationToken)
                .ConfigureAwait(false);

            IActionResult rv;
            if (response is null)
            {
                rv = this.UpdateNotFoundProblem(updateId);
            }
            else
            {
                Response.StatusCode = StatusCodes.Status200OK;
                Response.Headers["Content-Type"] = "text/event-stream";
                Response.Headers["Cache-Control"] = "no-cache";
                Response.Headers["Connection"] = "keep-alive";

                byte[] initialNewLine = Encoding.UTF8.GetBytes("\n");
                await Response.Body
                    .WriteAsync(initialNewLine, 0, initialNewLine.Length, cancellationToken)
                    .ConfigureAwait(false);

                await Response.Body
                    .FlushAsync(cancellationToken)
                    .ConfigureAwait(false);

                try
                {
                    JsonSerializerOptions? jsonOptions = context.RequestServices.GetService<JsonSerializerOptions>();

                    await foreach (UpdateResponse item in _host.SoftwareUpdateService
                        .GetUpdateProgressAsync(updateId, cancellationToken)
                        .ConfigureAwait(false))
                    {
                        await new SoftwareUpdateEventStruct(item)
                            .WriteToSseStreamAsync(Response.Body, jsonOptions, cancellationToken)
                            .ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    // When the clients stop listening to progress events, everything is fine
                }

                rv = new EmptyResult();
            }

            return rv;
        }
    }
}
