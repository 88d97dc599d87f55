// Written for the build: the Openface network configuration models.
using System.Collections.Generic;

namespace Mivotra.Config.Openface.Generated.Models
{
    /// <summary>
    /// Unknown is the first member, so it is the value any unset Protocol property holds.
    /// </summary>
    public enum NetworkProtocol
    {
        Unknown,
        IPv4,
        IPv6,
        IPv4IPv6
    }

    /// <summary>Network settings common to several cameras.</summary>
    public class CommonNetworkConfiguration
    {
        public NetworkProtocol Protocol { get; set; }
        public bool Dhcp { get; set; }
        public List<string> Dns { get; set; }
    }

    /// <summary>Network settings of one camera.</summary>
    public class NetworkConfiguration
    {
        public NetworkProtocol Protocol { get; set; }
        public bool Dhcp { get; set; }
        /// <summary>
        /// Addresses are kept per family in two lists, and each entry carries its own prefix length
        /// and gateway.
        /// </summary>
        public List<NetworkIPv4Address> Ipv4 { get; set; }
        public List<NetworkIPv6Address> Ipv6 { get; set; }
        public List<string> Dns { get; set; }
    }

    public class NetworkIPv4Address
    {
        public string Address { get; set; }
        /// <summary>
        /// The count of leading network bits, as in CIDR notation; for example, 24 matches the IPv4
        /// mask 255.255.255.0.
        /// </summary>
        public int PrefixLength { get; set; }
        public string Gateway { get; set; }
    }

    public class NetworkIPv6Address
    {
        public string Address { get; set; }
        /// <summary>
        /// Counted the same way over the 128 bits of an IPv6 address, so 64 covers half of it.
        /// </summary>
        public int PrefixLength { get; set; }
        public string Gateway { get; set; }
    }
}
