/*
 * Implements the host service contract by delegating to injected services. Telemetry is forwarded
 * to the telemetry client, with failures logged and rethrown. Host info is a single instance
 * created at construction and returned on every call. Navigation resolves each device id through a
 * full-tree device search into one (URI, video line number) pair per video line, then hands the
 * whole list and the target URL to the navigation component. Constructor arguments other than the
 * logger provider are checked for null in the field and property initializers.
 */
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Services
{
    internal class HostService(ILoggerProvider loggerProvider,
        ITelemetryClient telemetryClient,
        ICameraService cameraService,
        IAccessManagementService accessManagementService,
        INavigation navigation,
        IDeviceService deviceService,
        ISoftwareUpdateService softwareUpdateService) : IHostService
    {
        /// <summary>
        /// The logger is null when no provider is given, so every log call below goes through the
        /// null-conditional operator.
        /// </summary>
        private readonly ILogger? m_logger = loggerProvider?.CreateLogger(typeof(HostService).FullName!);
        private readonly ITelemetryClient m_telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
        private readonly INavigation m_navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
        private readonly IDeviceService m_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));

        public IAccessManagementService AccessManagementService { get; private set; } = accessManagementService ?? throw new ArgumentNullException(nameof(accessManagementService));

        public ICameraService CameraService { get; private set; } = cameraService ?? throw new ArgumentNullException(nameof(cameraService));

        public ISoftwareUpdateService SoftwareUpdateService { get; private set; } = softwareUpdateService ?? throw new ArgumentNullException(nameof(softwareUpdateService));

        /// <summary>
        /// Created once with its defaults; this class never changes it, so GetHostInfoAsync always
        /// returns this same instance.
        /// </summary>
        private readonly HostInfo m_hostInfo = new HostInfo();

        public async Task SubmitTelemetryAsync(string path, string? data, string? traceParent, string? traceState, CancellationToken cancellationToken)
        {
            m_logger?.LogDebug($"SubmitTelemetryAsync called with path: {path}");
            if (m_telemetryClient == null)
            {
                m_logger?.LogWarning("SubmitTelemetryAsync - Telemetry client is null, skipping telemetry submission");
                return;
            }

            try
            {
                await m_telemetryClient.SubmitTelemetryAsync(path, data, traceParent, traceState, cancellationToken);
                m_logger?.LogDebug($"SubmitTelemetryAsync - Telemetry submitted successfully for path: {path}");
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, $"Error in SubmitTelemetryAsync for path: {path}");
                // Rethrown after logging so the caller still sees the failure.
                throw;
            }
        }

        public Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken)
        {
            m_logger?.LogDebug("GetHostInfoAsync called");

            try
            {
                // Serialized only to write the debug log; the object itself, not the JSON, is
                // returned.
                var hostInfoJson = JsonConvert.SerializeObject(m_hostInfo, Formatting.Indented);
                m_logger?.LogDebug($"GetHostInfoAsync - Returning host info: {hostInfoJson}");
                return Task.FromResult(m_hostInfo);
            }
            catch (Exception ex)
            {
                m_logger?.LogError(ex, "Error in GetHostInfoAsync");
                throw;
            }
        }

        public async Task<HostActionsResult> NavigateAsync(IEnumerable<Guid> deviceIds, Uri url, CancellationToken cancellationToken)
        {
            m_logger?.LogDebug($"NavigateAsync called with URL: {url} and device IDs {string.Join(", ", deviceIds.ToArray())}");
            var uris = new List<(Uri uri, int videoLine)>();

            foreach (var deviceId in deviceIds)
            {
                // SearchDevice reads the full device tree on each call, so each id costs a
                // separate read, and devices outside the selected cameras can still be found.
                var device = await m_deviceService.SearchDevice(deviceId);
                if (device == null)
                {
                    m_logger?.LogWarning($"NavigateAsync - Device with ID {deviceId} not found");
                    continue;
                }
                foreach (var videoLine in device.VideoLines)
                {
                    uris.Add((device.Uri, videoLine.Number));
                }
            }

            // Success is whatever TryNavigate returns; unknown ids were skipped, so the list
            // handed over can be empty.
            var result = new HostActionsResult()
            {
                Success = this.m_navigation.TryNavigate(uris, url)
            };

            return result;
        }
    }
}
