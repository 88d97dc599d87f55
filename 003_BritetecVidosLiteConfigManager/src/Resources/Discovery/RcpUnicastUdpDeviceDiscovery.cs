/*
 * Discovers RCP+ devices by sending one unicast UDP request to a relay host taken from settings
 * and turning each XML reply into a discovered-device entry keyed by its URL. A lazily created
 * singleton holds the relay host and ports and creates one job per scan. When the job finishes, it
 * parses every datagram, adds new URLs to the shared device table under its lock, and then hands
 * control to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Network.Scan;

namespace Britetec.VidosLite.ConfigManager.Resources.Discovery
{
  using System.Buffers.Binary;
  using System.Text;
  using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
  using Mivotra.Config.ConfigManager.Shared.Extensions;
  using Mivotra.Config.ConfigManager.Shared.Network.Scan;
  using Britetec.VidosLite.ConfigManager.Logging;
  using Britetec.VidosLite.ConfigManager.RcppTools;
  using Britetec.VidosLite.ConfigManager.Settings;

  internal class RcpUnicastUdpDeviceDiscovery : Resources.Discovery.UdpDeviceDiscovery
  {
    private string m_host;
    private ushort m_port;
    private ushort m_responsePort;

    private static RcpUnicastUdpDeviceDiscovery s_instance;

    /// <summary>
    /// The first access builds the instance with the relay host from settings and the default
    /// target and response ports.
    /// </summary>
    public static new RcpUnicastUdpDeviceDiscovery Instance
    {
      get
      {
        if(s_instance == null)
        {
          s_instance = new RcpUnicastUdpDeviceDiscovery(Britetec.VidosLite.ConfigManager.Settings.Settings.NetworkScanRcpRelayHost, 1757, 51758);
        }

        return s_instance;
      }
    }

    /// <summary>
    /// Shuts the current instance down and clears it, so the next Instance access builds a new one
    /// from current settings.
    /// </summary>
    public static new void DeleteInstance()
    {
      s_instance?.Shutdown();
      s_instance = null;
    }

    private RcpUnicastUdpDeviceDiscovery(string host, ushort port = 1757, ushort responsePort = 51758)
    {
      m_host = host;
      m_port = port;
      m_responsePort = responsePort;
    }

    /// <summary>
    /// Each call yields exactly one job aimed at the relay host, with replies coming back to
    /// m_responsePort.
    /// </summary>
    public override IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask)
    {
      yield return new RcppUnicastDiscoveryJob(ipAddressSrc, m_responsePort, m_host, m_port);
    }

    public override void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data)
    {
      foreach(var data1 in data)
      {
        try
        {
          // Trailing NUL bytes are stripped before parsing. A parse failure is logged in the catch
          // below, and only this datagram is dropped.
          string str = Encoding.UTF8.GetString(data1);

          XmlDeviceDetails x = XmlDeviceDetails.ParseXmlDeviceDetails(str.TrimEnd('\0'));

          NsDevice nsDevice = new NsDevice()
          {
            DeviceType = DeviceType.RcppNetworkDevice,
            DeviceClassType = DeviceClassType.Rcpp,
            XmlDevDet = x,
            Hardware = x.DeviceTypeGUI,
          };

          // Udp response may contain only ipv6
          //prepare urlKey
          string urlKey = string.Empty;
          // An IPv4 address is preferred over IPv6. An IPv6 address is put in brackets so a port
          // can follow it.
          if(!string.IsNullOrEmpty(x.UnitIpAddress))
          {
            urlKey = x.UnitIpAddress;
          }
          else if(!string.IsNullOrEmpty(x.UnitIpv6Address))
          {
            urlKey = $"[{x.UnitIpv6Address}]";
          }
          else
          {
            CmLog.Log(LoggingCategory.DiscoveryUdp, "No IP address found in UDP response");
            continue;
          }

          //prepare urlKey
          if(x.HTTPSPortEnabled)
          {
            urlKey = $"https://{urlKey}:{x.HttpsPort}";
          }
          else if(x.HTTPPortEnabled)
          {
            urlKey = $"http://{urlKey}:{x.HttpPort}";
          }
          else if(x.RCPPortEnabled)
          {
            urlKey = $"rcpp://{urlKey}:{x.RcpPort}";
          }
          else
          {
            CmLog.Log(LoggingCategory.DiscoveryUdp, "No valid port found in UDP response");
            continue;
          }

          // The first device seen for a URL is kept; later duplicates are only logged.
          lock(m_devices)
          {
            if(!m_devices.ContainsKey(urlKey))
            {
              m_devices.Add(urlKey, nsDevice);
            }
            else
            {
              CmLog.Log(LoggingCategory.DiscoveryUdp, $"Duplicated device found during discovery: {urlKey}");
            }
          }

        }
        catch(Exception e)
        {
          CmLog.Log(LoggingCategory.DiscoveryUdp, $"Failed to deserialize UDP response {e.Message}");
        }
      }

      // Entries have already been added to m_devices, so the base gets null instead of the raw
      // data.
      base.OnDiscoveryJobDone(instance, null);
    }
  }
  public class RcppUnicastDiscoveryJob
    : UdpDeviceDiscoveryJob
  {
    readonly Guid m_scanId = Guid.NewGuid();

    public RcppUnicastDiscoveryJob(string ipAddressSrc, ushort srcPort, string targetHost, ushort targetPort
    ) : base(ipAddressSrc, srcPort, targetHost, targetPort, checkIfAddressInNetwork: false)
    {
      // Builds the 12-byte request: four fixed leading bytes, bytes 4 to 7 from this job's random
      // GUID, bytes 8 and 9 left zero, and bytes 10 and 11 holding the response port in big-endian
      // order. For example, port 51758 becomes 0xCA 0x2E.
      m_requestBytes = new byte[12];
      m_requestBytes[0] = 0x99;
      m_requestBytes[1] = 0x39;
      m_requestBytes[2] = 0xa4;
      m_requestBytes[3] = 0x27;

      m_scanId.ToByteArray().Take(4).ToArray().CopyTo(m_requestBytes, 4);
      BinaryPrimitives.WriteUInt16BigEndian(m_requestBytes.AsSpan(10, 2), srcPort);
    }
  }
}
