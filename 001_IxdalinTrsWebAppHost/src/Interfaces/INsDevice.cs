/*
 * Describes a network device found by camera detection as a flat set of settable properties. These
 * cover identity, IPv4 and IPv6 addressing, optional RCP, HTTP and HTTPS ports, flags,
 * capabilities and cluster membership. The numeric fields are nullable.
 */
#pragma warning disable SA1600

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

public interface INsDevice
{
    string DeviceType { get; set; }
    string FriendlyName { get; set; }
    string UnitName { get; set; }
    string DeviceGuid { get; set; }
    string SerialNumber { get; set; }
    string PhysAddress { get; set; }
    string UnitIpAddress { get; set; }
    string UnitSubnetMask { get; set; }
    string UnitGatewayIp { get; set; }
    string UnitIpv6Address { get; set; }
    ushort? RcpPort { get; set; }
    ushort? HttpPort { get; set; }
    ushort? HttpsPort { get; set; }
    ushort? Dhcp { get; set; }
    ushort? CameraFrontendId { get; set; }
    ushort? Flags { get; set; }
    string ClusterMember { get; set; }
    string ClusterMemberMac { get; set; }
    uint? ClusterId { get; set; }
    string DeviceCapabilities { get; set; }
}
