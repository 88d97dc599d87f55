using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;
using Mivotra.Config.Openface.Generated.Models;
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
using System.Text.Json;

namespace Ixdalin.Trs.WebApp.Host.Controllers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;

    /// <summary>
    /// Implements the service API.
    /// </summary>
    /// <remarks>
    /// The service API provides access to both local services and external services. Requests for external services are forwarded
    /// to the matching service proxy; requests for camera services are forwarded to the camera service proxy.
    /// </remarks>
    public class ServiceApiController : Mivotra.Config.Openface.Generated.Controllers.ServiceApiController
    {
        /// <summary>
        /// Service definitions.
        /// </summary>
        private readonly IEnumerable<ServiceDefinition> _serviceDefinitions;

        /// <summary>
        /// The camera service proxy.
        /// </summary>
        private readonly CameraServiceProxy _cameraServiceProxy;

        /// <summary>
        /// Creates an instance of the controller.
        /// </summary>
        /// <param name="serviceDefinitions">Service definitions.</param>
        /// <param name="cameraServiceProxy">Camera service proxy.</param>
        public ServiceApiController(IEnumerable<ServiceDefinition> serviceDefinitions, CameraServiceProxy cameraServiceProxy)
        {
            _serviceDefinitions = serviceDefinitions;
            _cameraServiceProxy = cameraServiceProxy;
        }

        /// <inheritdoc />
        public override Task<IActionResult> GetServices([FromQuery(Name = "serviceId")] string? serviceId, [FromQuery(Name = "stage")] Stage? stage)
        {
            var services = _serviceDefinitions
                .Select(s => s.Service)
                .ToList();

            // Remove non-released services from list.
            services = services
                .Where(s => s.Stage == Stage.Prod)
                .ToList();

            if (serviceId is not null)
            {
                services = services
                    .Where(s => s.Id.Contains(serviceId))
                    .ToList();

                if (services.Count == 0)
                {
                    return Task.FromResult<IActionResult>(this.ServiceNotFoundProblem(serviceId, stage));
                }
            }

            if (stage.HasValue)
            {
                // Filter services by stage.
                services = services
                    .Where(s => s.Stage == stage)
                    .ToList();

                if (services.Count == 0)
                {
                    return Task.FromResult<IActionResult>(this.ServiceNotFoundProblem(serviceId, stage));
                }
            }

            return Task.FromResult<IActionResult>(Ok(services));
        }

        /// <inheritdoc />
        public override async Task<IActionResult> ServicesForwardGet([FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), RegularExpression(".*"), Required] string forwardedUrl)
        {
            return await ExternalServiceProxyForwardAsync(serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> ServicesForwardPost([FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), RegularExpression(".*"), Required] string forwardedUrl)
        {
            return await ExternalServiceProxyForwardAsync(serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> ServicesForwardPut([FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), RegularExpression(".*"), Required] string forwardedUrl)
        {
            return await ExternalServiceProxyForwardAsync(serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> ServicesForwardDelete([FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), RegularExpression(".*"), Required] string forwardedUrl)
        {
            return await ExternalServiceProxyForwardAsync(serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> ServicesForwardOptions([FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), RegularExpression(".*"), Required] string forwardedUrl)
        {
            return await ExternalServiceProxyForwardAsync(serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> ServicesForwardWebSocket([FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), RegularExpression(".*"), Required] string forwardedUrl)
        {
            var context = HttpContext;

            if (!context.WebSockets.IsWebSocketRequest)
            {
                return this.BadRequestProblem("Must be a WebSocket request");
            }

            return await ExternalServiceProxyForwardAsync(serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> CameraServicesForwardDelete([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), Required, RegularExpression(".*")] string forwardedUrl)
        {
            return await CameraServiceProxyForwardAsync(cameraId, serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> CameraServicesForwardGet([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), Required, RegularExpression(".*")] string forwardedUrl)
        {
            return await CameraServiceProxyForwardAsync(cameraId, serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> CameraServicesForwardOptions([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), Required, RegularExpression(".*")] string forwardedUrl)
        {
            return await CameraServiceProxyForwardAsync(cameraId, serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> CameraServicesForwardPost([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), Required, RegularExpression(".*")] string forwardedUrl)
        {
            return await CameraServiceProxyForwardAsync(cameraId, serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async Task<IActionResult> CameraServicesForwardPut([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromRoute(Name = "serviceId"), Required] string serviceId, [FromRoute(Name = "forwardedUrl"), Required, RegularExpression(".*")] string forwardedUrl)
        {
            return await CameraServiceProxyForwardAsync(cameraId, serviceId, forwardedUrl)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override Task<IActionResult> GetCameraServices([FromRoute(Name = "cameraId"), Required] Guid cameraId, [FromQuery(Name = "serviceId")] string? serviceId)
        {
            return Task.FromResult<IActionResult>(this.NotImplementedProblem("GetCameraServices"));
        }

        /// <summary>
        /// Forwards the request to the external service.
        /// </summary>
        /// <param name="serviceId">Service id.</param>
        /// <param name="forwardedUrl">URL forwared to the target application.</param>
        /// <returns>An awaitable task that implements the request.</returns>
        private async Task<IActionResult> ExternalServiceProxyForwardAsync(string serviceId, string forwardedUrl)
        {
            var serviceDefinitions = HttpContext.RequestServices.GetRequiredService<IEnumerable<ServiceDefinition>>();

            var service = serviceDefinitions
                    .FirstOrDefault(s => s.Service.Id == serviceId);

            if (service is null)
            {
                return this.ServiceNotFoundProblem(serviceId, null);
            }

            if (service.IsLocal)
            {
                return NotFound();
            }

            var serviceProxy = HttpContext.RequestServices.GetRequiredKeyedService<ExternalServiceProxy>(serviceId);

            return await serviceProxy.ForwardAsync(this, new Uri(forwardedUrl, UriKind.Relative))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards the request on behalf of the remote camera to the camera service.
        /// </summary>
        /// <param name="cameraId">Camera ID.</param>
        /// <param name="serviceId">Service id.</param>
        /// <param name="forwardedUrl">URL forwared to the target application.</param>
        /// <returns>An awaitable task that implements the request.</returns>
        private async Task<IActionResult> CameraServiceProxyForwardAsync(Guid cameraId, string serviceId, string forwardedUrl)
        {
            return await _cameraServiceProxy.ForwardAsync(this, cameraId, serviceId, new Uri(forwardedUrl, UriKind.Relative))
                .ConfigureAwait(false);
        }
    }
}
