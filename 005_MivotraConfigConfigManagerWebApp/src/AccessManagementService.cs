/*
 * Looks up a camera by id through the device service, then either waits for it to answer, reports
 * which user it is bound to, or pushes new credentials or host addresses to it. Detection takes
 * one of two paths chosen by the device provider. Without network scan support, it polls the
 * device over its interop connection every five seconds until a request succeeds. Otherwise it
 * asks the network scanner and copies the result into a private INsDevice snapshot. Every device
 * lookup that yields null ends in CameraNotFoundException, and both update methods refuse to write
 * when the provider is a read-only database.
 */
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost
{
    internal class AccessManagementService : IAccessManagementService
    {
        /// <summary>
        /// Sent as the request identifier of the DoRcppRequest call that the polling loop in
        /// DetectCameraAsync uses to check that the device answers.
        /// </summary>
        public const uint CONF_BOOT_STATE = 0x09E30830;

        private readonly IDeviceService m_deviceService;
        private readonly INetworkScanner m_networkScanner;
        private readonly IDeviceProvider m_deviceProvider;
        private readonly ILogger m_logger;

        public AccessManagementService(
            ILoggerProvider loggerProvider,
            IDeviceService deviceService,
            IDeviceProvider deviceProvider,
            INetworkScanner networkScanner)
        {
            m_logger = loggerProvider?.CreateLogger(typeof(AccessManagementService).FullName); // Can temporary be null because of unit testing.
            // Unlike the logger, the three collaborators are mandatory, so a null one fails
            // construction at once with ArgumentNullException.
            m_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            m_networkScanner = networkScanner ?? throw new ArgumentNullException(nameof(networkScanner));
            m_deviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
        }

        /// <summary>
        /// The result depends on the path: the polling path returns null once the device answers,
        /// and the scan path returns a new NsDevice, so callers must accept a null result that
        /// still means success.
        /// </summary>
        public async Task<INsDevice> DetectCameraAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            m_logger?.LogDebug($"DetectCameraAsync called with cameraId: {cameraId}");
            var device = await m_deviceService.GetDevice(cameraId);
            if (device == null)
            {
                m_logger?.LogWarning($"Device not found for cameraId: {cameraId}");
                throw new CameraNotFoundException();
            }
            if (!m_deviceProvider.SupportsNetworkScan)
            {
                // The loop has no attempt limit. It ends only by returning after a successful
                // connect and request, or by an OperationCanceledException from the token; any
                // other exception is logged and the loop tries again.
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        // The delay comes before the first attempt, so even a device that is
                        // already reachable is contacted no sooner than five seconds after the
                        // call; the token also cancels this wait.
                        await Task.Delay(5000, cancellationToken);

                        await device.Interop.Connect(cancellationToken);
                        // A successful Connect alone does not end the loop; this request must also
                        // complete without throwing.
                        await device.Interop.DoRcppRequest(CONF_BOOT_STATE, 0, null, cancellationToken);
                        return null;
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrowing here keeps cancellation out of the general catch below, which
                        // would otherwise log it and keep retrying.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        m_logger?.LogWarning(ex, $"Failed to connect to camera {cameraId}, retrying...");
                        // On failure, wait and retry
                    }
                }
            }
            // The scan path matches on the device's NetworkScanIdentifiers; a null result from the
            // scanner is reported the same way as an unknown camera id.
            var foundNsDevice = await m_networkScanner.Detect(device.NetworkScanIdentifiers, cancellationToken);
            if (foundNsDevice == null)
            {
                throw new CameraNotFoundException();
            }
            return new NsDevice(foundNsDevice);
        }

        public bool IsCurrentClientAuthenticatedAsUser(Guid cameraId, string userName)
        {
            // A null name returns false before any device lookup, so in that case an unknown
            // camera id does not raise CameraNotFoundException.
            if(userName == null)
            {
                m_logger?.LogWarning($"IsCurrentClientAuthenticatedAsUser called with null userName for cameraId: {cameraId}");
                return false;
            }
            // The method is synchronous, so the asynchronous lookup is waited on with
            // GetAwaiter().GetResult(), which rethrows a failure directly rather than wrapped in
            // an AggregateException.
            var device = m_deviceService.GetDevice(cameraId).GetAwaiter().GetResult();
            if (device == null)
            {
                m_logger?.LogWarning($"Device not found for cameraId: {cameraId}");
                throw new CameraNotFoundException();
            }
            if(device.Uri != null && !String.IsNullOrEmpty(device.Uri.UserInfo))
            {
                string currentUserName = device.Uri.UserInfo;
                // Only the part before the first colon is kept: UserInfo "service:secret" has the
                // colon at index 7 and gives "service", while "admin" has no colon (-1) and is
                // used whole. ":pw" has its colon at index 0, which fails the check, so ":pw" is
                // compared unchanged.
                int colonIndex = currentUserName.IndexOf(':');
                if (colonIndex > 0)
                {
                    currentUserName = currentUserName.Substring(0, colonIndex);
                }
                // The comparison is ordinal and ignores case, so "Service" matches a stored
                // "service".
                return userName.Equals(currentUserName, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only some refusals raise an exception. Non-service callers and a read-only database just
        /// log and return normally. A missing device throws CameraNotFoundException, and a false
        /// result from TryUpdateCredentials throws InvalidOperationException.
        /// </summary>
        public async Task UpdateCameraCredentialsAsync(Guid cameraId, string userName, string password, bool isService)
        {
            if (!isService)
            {
                m_logger?.LogWarning($"Skip credentials update on non service user {userName} for cameraId: {cameraId}.");
                return;
            }
            // The read-only guard applies only when ConfigType is Database; any other provider
            // type goes on to the write.
            if (m_deviceProvider.ConfigType == DeviceProviderType.Database && m_deviceProvider.IsDatabaseReadOnly)
            {
                m_logger?.LogError($"Attempted to update camera credentials for cameraId: {cameraId} in read-only database mode.");
                return;
            }
            var device = await m_deviceService.GetDevice(cameraId);
            if (device == null)
            {
                m_logger?.LogWarning($"Device not found for cameraId: {cameraId}");
                throw new CameraNotFoundException();
            }
            if (!await device.Interop.TryUpdateCredentials(new NetworkCredential(userName, password)))
            {
                m_logger?.LogWarning($"Failed to update credentials for cameraId: {cameraId}");
                throw new InvalidOperationException("Failed to update device credentials.");
            }
        }

        /// <summary>
        /// The result is false only for a read-only database; every other failure throws, so a
        /// method that completes otherwise returns true.
        /// </summary>
        public async Task<bool> UpdateCameraUrlAsync(Guid deviceID, string ipv4, string ipv6)
        {
            if (m_deviceProvider.ConfigType == DeviceProviderType.Database && m_deviceProvider.IsDatabaseReadOnly)
            {
                m_logger?.LogError($"Attempted to update device URL for deviceID: {deviceID} in read-only database mode.");
                return false;
            }
            var device = await m_deviceService.GetDevice(deviceID);
            if (device == null)
            {
                m_logger?.LogWarning($"Device not found for deviceID: {deviceID}");
                throw new CameraNotFoundException();
            }
            
            // A null string skips parsing, so a null IPAddress is passed for that family to
            // TryUpdateHost.
            IPAddress ipv4Address = null;
            IPAddress ipv6Address = null;
            // Parsing runs after the device lookup, so an unknown device is reported before a
            // malformed address.
            if (ipv4 != null && !IPAddress.TryParse(ipv4, out ipv4Address))
            {
                throw new ArgumentException("Invalid IPv4 address format.", nameof(ipv4));
            }
            if (ipv6 != null && !IPAddress.TryParse(ipv6, out ipv6Address))
            {
                throw new ArgumentException("Invalid IPv6 address format.", nameof(ipv6));
            }

            var hasUpdated = await device.Interop.TryUpdateHost(ipv4Address, ipv6Address);
            if (!hasUpdated)
            {
                m_logger?.LogWarning($"Failed to update host for deviceID: {deviceID}");
                throw new InvalidOperationException("Failed to update device host.");
            }
            return hasUpdated;
        }

        /// <summary>
        /// Standalone INsDevice whose settable properties are filled once in the constructor from
        /// the scanner's INetworkScanDevice, so callers receive a new object rather than the
        /// scanner's own instance.
        /// </summary>
        private class NsDevice : INsDevice
        {
            public string DeviceType { get; set; }
            public string FriendlyName { get; set; }
            public string UnitName { get; set; }
            public string DeviceGuid { get; set; }
            public string SerialNumber { get; set; }
            public string PhysAddress { get; set; }
            public string SessionKey { get; set; }
            public string UnitIpAddress { get; set; }
            public string UnitSubnetMask { get; set; }
            public string UnitGatewayIp { get; set; }
            public string UnitIpv6Address { get; set; }
            public ushort? RcpPort { get; set; }
            public ushort? HttpPort { get; set; }
            public ushort? HttpsPort { get; set; }
            public ushort? Dhcp { get; set; }
            public ushort? CameraFrontendId { get; set; }
            public ushort? Flags { get; set; }
            public string ClusterMember { get; set; }
            public string ClusterMemberMac { get; set; }
            public uint? ClusterId { get; set; }
            public string DeviceCapabilities { get; set; }
            public NsDevice(INetworkScanDevice device)
            {
                DeviceType = device.DeviceType;
                FriendlyName = device.FriendlyName;
                UnitName = device.UnitName;
                DeviceGuid = device.DeviceGuid;
                SerialNumber = device.SerialNumber;
                PhysAddress = device.PhysAddress;
                UnitIpAddress = device.UnitIpAddress;
                UnitSubnetMask = device.UnitSubnetMask;
                UnitGatewayIp = device.UnitGatewayIp;
                UnitIpv6Address = device.UnitIpv6Address;
                RcpPort = device.RcpPort;
                HttpPort = device.HttpPort;
                HttpsPort = device.HttpsPort;
                Dhcp = device.Dhcp;
                CameraFrontendId = device.CameraFrontendId;
                Flags = (ushort)device.Flags;
                ClusterMember = device.ClusterMember;
                ClusterMemberMac = device.ClusterMemberMac;
                ClusterId = device.ClusterId;
                DeviceCapabilities = device.DeviceCapabilities;
            }
        }
    }
}
