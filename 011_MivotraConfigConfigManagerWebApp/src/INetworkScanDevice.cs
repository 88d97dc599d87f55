/*
 * Properties of a device found by a network scan, as INetworkScanner.Detect returns them: names,
 * ids, serial number, physical address, IPv4 settings, IPv6 address, ports, a DHCP field, flags,
 * cluster membership and a capabilities string.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface INetworkScanDevice
    {
        string DeviceType { get; }

        string FriendlyName { get; }

        string UnitName { get; }

        string DeviceGuid { get; }

        string SerialNumber { get; }

        string PhysAddress { get; }

        string UnitIpAddress { get; }

        string UnitSubnetMask { get; }

        string UnitGatewayIp { get; }

        string UnitIpv6Address { get; }

        /// <summary>
        /// Each port is a ushort, so it always fits the 0–65535 range.
        /// </summary>
        ushort RcpPort { get; }

        ushort HttpPort { get; }

        ushort HttpsPort { get; }

        ushort Dhcp { get; }

        ushort CameraFrontendId { get; }

        uint Flags { get; }

        string ClusterMember { get; }

        string ClusterMemberMac { get; }

        uint ClusterId { get; }

        string DeviceCapabilities { get; }
    }
}
