/*
 * Settable record of one management port: channel, link, names, IPv4 address, mask, gateway and IP
 * version flags.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IManagementInterface
    {
        int Channel { get; set; }
        /// <summary>
        /// A plain int, not the LinkStatus enum.
        /// </summary>
        int LinkStatus { get; set; }

        string InterfaceName { get; set; }
        string Alias { get; set; }

        string Ip { get; set; }
        string SubnetMask { get; set; }
        string GatewayIp { get; set; }

        bool Ipv4Enabled { get; set; }
        bool Ipv6Enabled { get; set; }
        string Ipv6LocalAddress { get; set; }
    }
}
