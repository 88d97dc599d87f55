/*
 * ONVIF discovery for the
 * network scan (WS-Discovery, UDP port 3702).
 * - OnvifDiscovery: one Probe for NetworkVideoTransmitter per local IPv4 address to the multicast
 *   group 239.255.255.250.
 * - OnvifDiscoveryUnicast: the same Probe sent to each address of the IP ranges typed in the
 *   device filter (FilterControl.lastPropertiesChanged; at most 256 addresses a range); an address
 *   in a local subnet is probed from that interface, any other (and 127.x) from the first
 *   interface with a gateway.
 * Each ProbeMatch becomes an NsDevice (class Onvif, type OnvifCamera) at its first http(s) XAddr,
 * named by the onvif://www.onvif.org/name/ scope, hardware from the /hardware/ scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class OnvifDiscoveryJob : UdpDeviceDiscoveryJob
    {
        public const ushort Port = 3702;
        public const string MulticastAddress = "239.255.255.250";

        public OnvifDiscoveryJob(string ipAddressSrc, string ipAddressDst, bool multicast)
            : base(ipAddressSrc, 0, ipAddressDst, Port, multicast)
        {
            m_id = ipAddressSrc + "->" + ipAddressDst;
            m_requestBytes = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:w=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"" +
                " xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">" +
                "<e:Header><w:MessageID>uuid:" + Guid.NewGuid() + "</w:MessageID>" +
                "<w:To e:mustUnderstand=\"true\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</w:To>" +
                "<w:Action e:mustUnderstand=\"true\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</w:Action></e:Header>" +
                "<e:Body><d:Probe><d:Types>dn:NetworkVideoTransmitter</d:Types></d:Probe></e:Body></e:Envelope>");
        }
    }

    public class OnvifDiscovery : UdpDeviceDiscovery
    {
        private static OnvifDiscovery s_instance;
        public static OnvifDiscovery Instance => s_instance ?? (s_instance = new OnvifDiscovery());

        protected virtual XmlDeviceDetails.ScanTypes ScanType => XmlDeviceDetails.ScanTypes.WS_DISCOVERY;

        /// <summary>
        /// One multicast job is made per local source address; the mask is not used here.
        /// </summary>
        public override IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask)
        {
            yield return new OnvifDiscoveryJob(ipAddressSrc, OnvifDiscoveryJob.MulticastAddress, true);
        }

        public override void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data)
        {
            // A null list is treated as empty, and the base call still runs at the end.
            foreach (byte[] datum in data ?? new List<byte[]>())
            {
                try
                {
                    // The bytes are decoded as UTF-8 and trailing NUL characters are trimmed
                    // before parsing. ParseProbeMatches is a lazy iterator, so its parse errors
                    // are raised inside this try. A bad datum is logged and skipped, and the
                    // remaining datums are still read.
                    foreach (NsDevice device in ParseProbeMatches(Encoding.UTF8.GetString(datum).TrimEnd('\0')))
                    {
                        lock (m_devices)
                        {
                            // Devices are keyed by their rebuilt URL; the first device seen for a
                            // URL is kept and later duplicates are dropped.
                            if (!m_devices.ContainsKey(device.URL.URL))
                                m_devices.Add(device.URL.URL, device);
                        }
                    }
                }
                catch (Exception e) when (e is XmlException || e is UriFormatException || e is FormatException)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, "ONVIF discovery: invalid response " + e.Message);
                }
            }
            // Null is passed because the datums have already been turned into devices in
            // m_devices.
            base.OnDiscoveryJobDone(instance, null);
        }

        private IEnumerable<NsDevice> ParseProbeMatches(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlElement match in doc.GetElementsByTagName("ProbeMatch", "http://schemas.xmlsoap.org/ws/2005/04/discovery"))
            {
                // XAddrs and Scopes are whitespace-separated lists, and a missing element counts
                // as empty.
                string xaddrs = match.GetElementsByTagName("XAddrs", "http://schemas.xmlsoap.org/ws/2005/04/discovery").Cast<XmlNode>().FirstOrDefault()?.InnerText ?? string.Empty;
                string scopes = match.GetElementsByTagName("Scopes", "http://schemas.xmlsoap.org/ws/2005/04/discovery").Cast<XmlNode>().FirstOrDefault()?.InnerText ?? string.Empty;
                string xaddr = xaddrs.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .FirstOrDefault(a => a.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || a.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
                // A match with no http or https address is skipped, so it yields no device.
                if (xaddr == null)
                    continue;

                var uri = new Uri(xaddr);
                bool https = uri.Scheme == Uri.UriSchemeHttps;
                var details = new XmlDeviceDetails(xml) { ScanType = ScanType, UnitIpAddress = uri.Host };
                details.HttpPort = https ? (ushort)0 : (ushort)uri.Port;
                details.HttpsPort = https ? (ushort)uri.Port : (ushort)0;
                details.HTTPPortEnabled = !https;
                details.HTTPSPortEnabled = https;

                var device = new NsDevice(DeviceType.OnvifCamera)
                {
                    DeviceClassType = DeviceClassType.Onvif,
                    XmlDevDet = details,
                    Name = Scope(scopes, "name"),
                    Hardware = Scope(scopes, "hardware"),
                };
                device.URL = new Url(uri.Scheme + "://" + uri.Host + ":" + uri.Port);
                details.UnitName = device.Name;
                yield return device;
            }
        }

        /// <summary>the value of the scope onvif://www.onvif.org/&lt;key&gt;/&lt;value&gt; (URL-decoded), or empty</summary>
        private static string Scope(string scopes, string key)
        {
            string prefix = "onvif://www.onvif.org/" + key + "/";
            string scope = scopes.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(s => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return scope == null ? string.Empty : Uri.UnescapeDataString(scope.Substring(prefix.Length));
        }
    }

    public class OnvifDiscoveryUnicast : OnvifDiscovery
    {
        private const int MaxRange = 256;

        private static OnvifDiscoveryUnicast s_unicastInstance;
        /// <summary>
        /// This hides the base Instance, so each class keeps its own singleton.
        /// </summary>
        public static new OnvifDiscoveryUnicast Instance => s_unicastInstance ?? (s_unicastInstance = new OnvifDiscoveryUnicast());

        /// <summary>
        /// The whole list is replaced on each filter change, so a running job creation keeps
        /// enumerating the list it started with.
        /// </summary>
        private static List<IPAddress> s_targets = new List<IPAddress>();

        static OnvifDiscoveryUnicast()
        {
            // Targets follow every device-filter change from the moment the class is first
            // touched.
            FilterControl.lastPropertiesChanged += OnFilterPropertiesChanged;
        }

        protected override XmlDeviceDetails.ScanTypes ScanType => XmlDeviceDetails.ScanTypes.ONVIF;

        private static void OnFilterPropertiesChanged(object sender, PropertySolver.PropertyItem[] properties)
        {
            var targets = new List<IPAddress>();
            foreach (var item in properties ?? new PropertySolver.PropertyItem[0])
            {
                // Non-range items are skipped, as are reversed ranges and ranges whose end minus
                // start exceeds MaxRange.
                if (!item.IsIpRange || item.IpRangeEND < item.IpRangeStart || item.IpRangeEND - item.IpRangeStart > MaxRange)
                    continue;
                // The ip >= start test stops the loop if the counter wraps past 255.255.255.255.
                // The bytes are reversed so the most significant byte comes first; on a
                // little-endian machine, 0x0A000001 becomes 10.0.0.1.
                for (uint ip = item.IpRangeStart; ip <= item.IpRangeEND && ip >= item.IpRangeStart; ip++)
                    targets.Add(new IPAddress(Enumerable.Reverse(BitConverter.GetBytes(ip)).ToArray()));
            }
            s_targets = targets;
        }

        /// <summary>
        /// An IPv4 range "a.b.c.d-e.f.g.h", "a.b.c.d-h" (last byte) or one address "a.b.c.d"; false
        /// for anything else.
        /// </summary>
        public static bool TryGetIpRange(string text, out IPAddress startIp, out IPAddress endIp)
        {
            startIp = endIp = null;
            string[] parts = (text ?? string.Empty).Trim().Split('-');
            // More than one dash, or a start that is not a full dotted IPv4 address, fails.
            if (parts.Length > 2 || !IsIPv4(parts[0], out startIp))
                return false;
            if (parts.Length == 1)
            {
                endIp = startIp;
                return true;
            }
            string end = parts[1].Trim();
            if (byte.TryParse(end, out byte last) && !end.Contains("."))
            {
                byte[] bytes = startIp.GetAddressBytes();
                bytes[3] = last;
                endIp = new IPAddress(bytes);
                return true;
            }
            return IsIPv4(end, out endIp);
        }

        private static bool IsIPv4(string text, out IPAddress address)
        {
            // Exactly three dots are required because IPAddress.TryParse also accepts short forms
            // such as "10.1".
            return IPAddress.TryParse(text.Trim(), out address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                && text.Trim().Count(c => c == '.') == 3;
        }

        public override IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask)
        {
            // This is the first valid IPv4 address on an interface that has a default gateway. It
            // can be null when no such interface exists.
            string gatewayInterface = NetUtil.NetworkInfos.Where(n => n.DefaultGateways.Count > 0)
                .SelectMany(n => n.Addresses).Select(a => a.Address).FirstOrDefault(NetUtil.IsValidIpAddressV4);
            foreach (IPAddress target in s_targets)
            {
                string dst = target.ToString();
                // Loopback targets are probed from the loopback address, and only in the call for
                // the gateway interface, so each target is probed once.
                if (IPAddress.IsLoopback(target))
                {
                    if (ipAddressSrc == gatewayInterface)
                        yield return new OnvifDiscoveryJob(IPAddress.Loopback.ToString(), dst, false);
                }
                else if (InSubnet(dst, ipAddressSrc, mask)
                    || (ipAddressSrc == gatewayInterface && !NetUtil.NetworkInfos.SelectMany(n => n.Addresses).Any(a => InSubnet(dst, a.Address, a.SubnetMask))))
                {
                    // A target in this source's subnet is probed from this source. A target
                    // outside every local subnet is probed only from the gateway interface.
                    yield return new OnvifDiscoveryJob(ipAddressSrc, dst, false);
                }
            }
        }

        private static bool InSubnet(string ip, string address, string mask)
        {
            // An invalid address or mask counts as not in the subnet.
            return NetUtil.IsValidIpAddressV4(address) && NetUtil.IsValidIpAddressV4(mask)
                && NetUtil.IsIpInNetwork(ip, NetUtil.GetNetworkAddress(address, mask), mask);
        }
    }
}
