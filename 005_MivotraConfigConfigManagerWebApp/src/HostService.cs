/*
 * Serves the web app's host calls: it passes telemetry on to the telemetry client, returns the
 * host info object, and turns camera ids into pairs of engine URI and video line before handing
 * them to the navigation component. Cameras are looked up through the device service's search,
 * which reads the full device tree instead of the cached selection. Logging is optional, but every
 * other constructor dependency is required and must not be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    internal class HostService : IHostService
    {
        private readonly ILogger? m_logger;
        private readonly ITelemetryClient m_telemetryClient;
        private readonly INavigation m_navigation;
        private readonly IDeviceService m_deviceService;
        public IAccessManagementService AccessManagementService { get; private set; }
        public ICameraService CameraService { get; private set; }
        /// <summary>
        /// Built once with default values; GetHostInfoAsync returns this same instance on every
        /// call, so all callers share one object.
        /// </summary>
        private readonly HostInfo m_hostInfo = new HostInfo();

        public HostService(ILoggerProvider loggerProvider,
                          ITelemetryClient telemetryClient,
                          ICameraService cameraService,
                          IAccessManagementService accessManagementService,
                          INavigation navigation,
                          IDeviceService deviceService)
        {
            // A null logger provider leaves m_logger null, and every log call below uses ?. so
            // logging is then skipped without an error.
            m_logger = loggerProvider?.CreateLogger(typeof(HostService).FullName);
            m_telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
            CameraService = cameraService ?? throw new ArgumentNullException(nameof(cameraService));
            AccessManagementService = accessManagementService ?? throw new ArgumentNullException(nameof(accessManagementService));
            m_navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
            m_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
        }

        /// <summary>
        /// Submit telemetry data.
        /// </summary>
        /// <param name="path">Application defined telemetry path.</param>
        /// <param name="data">Application defined data representation.</param>
        /// <param name="traceParent">Distributed tracing parent, see https://www.w3.org/TR/trace-context/#traceparent-header </param>
        /// <param name="traceState">Distributed tracing state, see https://www.w3.org/TR/trace-context/#tracestate-header </param>
        /// <param name="cancellationToken">Cancellation of the communication.</param>
        /// <returns>Asynchronous execution state.</returns>
        public async Task SubmitTelemetryAsync(string path, string data, string traceParent, 
                                               string traceState, CancellationToken cancellationToken)
        {
            m_logger?.LogDebug("SubmitTelemetryAsync called with path: " + path);

            if (m_telemetryClient == null)
            {
                m_logger?.LogWarning("SubmitTelemetryAsync - Telemetry client is null, skipping telemetry submission");
                return;
            }

            try
            {
                await m_telemetryClient.SubmitTelemetryAsync(path, data, traceParent, traceState, cancellationToken);
                m_logger?.LogDebug("SubmitTelemetryAsync - Telemetry submitted successfully for path: " + path);
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, "Error in SubmitTelemetryAsync for path: " + path);
                // The error is logged here and rethrown unchanged, so the caller still sees the
                // original exception.
                throw;
            }
        }

        /// <summary>
        /// Get host information.
        /// </summary>
        /// <param name="cancellationToken">Cancellation of the communication.</param>
        /// <returns>Host information.</returns>
        public Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken)
        {
            m_logger?.LogDebug("GetHostInfoAsync called");

            try
            {
                // The JSON is used only for the debug log line below; the caller gets the object
                // itself.
                var hostInfoJson = JsonConvert.SerializeObject(m_hostInfo, Formatting.Indented);
                m_logger?.LogDebug("GetHostInfoAsync - Returning host info: " + hostInfoJson);

                return Task.FromResult(m_hostInfo);
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, "Error in GetHostInfoAsync");
                throw;
            }
        }

        public async Task<HostActionsResult> NavigateAsync(IEnumerable<Guid> cameraIds, Uri url, CancellationToken cancellationToken)
        {
            // cameraIds is enumerated here for the log message and again in the loop, so a lazy
            // sequence is evaluated twice.
            m_logger?.LogDebug($"NavigateAsync called with URL: {url} and camera IDs {string.Join(", ", cameraIds.ToArray())}");
            var uris = new List<(Uri EngineUri, int VideoLine)>();
            foreach (var cameraId in cameraIds)
            {
                // SearchCamera builds a dictionary from the whole device tree without reading or
                // filling the cache, so it also finds cameras outside a manual selection. If
                // building fails, it throws InvalidOperationException, which is not caught here.
                var camera = await m_deviceService.SearchCamera(cameraId);
                if (camera == null)
                {
                    m_logger?.LogWarning($"NavigateAsync - Camera with ID {cameraId} not found");
                    // Unknown ids are skipped, so with ids A and B where only A exists, one pair
                    // is passed on and B only appears in a warning.
                    continue;
                }

                uris.Add((camera.Device.Uri, camera.VideoLine));
            }

            // Success reflects only what TryNavigate returns, which can happen even when no ids
            // resolved and the list is empty.
            var res = new HostActionsResult
            {
                Success = m_navigation.TryNavigate(uris, url)
            };

            return res;
        }
    }
}
