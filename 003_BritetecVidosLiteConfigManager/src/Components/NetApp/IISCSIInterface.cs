/*
 * Declares a read-only view of one iSCSI port: its channel, an int link status, its current,
 * maximum and supported speeds, IPv4 addressing and protocol flags.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IISCSIInterface
    {
        int Channel { get; }
        int LinkStatus { get; }
        string CurrentInterfaceSpeed { get; }
        string MaximumInterfaceSpeed { get; }
        List<string> SupportedInterfaceSpeeds { get; }
        string Ip { get; }
        string SubnetMask { get; }
        string GatewayIp { get; }
        bool AutoConfigSupport { get; }
        bool Ipv4Enabled { get; }
        bool Ipv6Enabled { get; }
        bool IsBackupPort { get; }
    }
}
