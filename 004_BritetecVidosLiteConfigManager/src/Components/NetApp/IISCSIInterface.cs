/*
 * Read-only view of one iSCSI port: channel, link, speeds, IPv4 addressing, protocol flags and
 * whether it is a backup port.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IISCSIInterface
    {
        int Channel { get; }
        /// <summary>
        /// A plain int here, not the LinkStatus enum.
        /// </summary>
        int LinkStatus { get; }

        string CurrentInterfaceSpeed { get; }
        string MaximumInterfaceSpeed { get; }
        List<String> SupportedInterfaceSpeeds { get; }

        string Ip { get; }
        string SubnetMask { get; }
        string GatewayIp { get; }

        bool AutoConfigSupport { get; }
        bool Ipv4Enabled { get; }
        bool Ipv6Enabled { get; }

        bool IsBackupPort { get; }
    }
}
