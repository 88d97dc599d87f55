/*
 * Discovers devices through one relay host by unicast UDP. Each local source address gets one
 * RcppUnicastDiscoveryJob, and when a job's timeout ends, its datagrams come back to
 * OnDiscoveryJobDone. There each datagram is parsed into an NsDevice, given a URL, and stored in
 * the inherited m_devices map keyed by that URL. The process shares a single lazily created
 * instance, which DeleteInstance drops.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    internal class RcpUnicastUdpDeviceDiscovery : UdpDeviceDiscovery
    {
        string m_host;
        ushort m_port;
        ushort m_responsePort;

        static RcpUnicastUdpDeviceDiscovery? s_instance;
        /// <summary>
        /// The relay host is read from settings only when the instance is built, so after
        /// DeleteInstance the next access builds a new instance and reads the setting again.
        /// </summary>
        public static RcpUnicastUdpDeviceDiscovery Instance => s_instance ??= new(Settings.Settings.NetworkScanRcpRelayHost, 1757, 51758);

        public static void DeleteInstance()
        {
            s_instance?.Shutdown();
            s_instance = null;
        }

        RcpUnicastUdpDeviceDiscovery(string host, ushort port = 1757, ushort responsePort = 51758)
        {
            m_host = host;
            m_port = port;
            m_responsePort = responsePort;
        }

        public override IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask)
        {
            // The mask is ignored. Each source address yields exactly one job, which targets the
            // relay host and port and expects replies on m_responsePort.
            yield return new RcppUnicastDiscoveryJob(ipAddressSrc, m_responsePort, m_host, m_port);
        }

        public override void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data)
        {
            foreach (var item in data)
            {
                try
                {
                    // Trailing NUL characters are trimmed before parsing. A datagram that fails to
                    // decode or parse lands in the catch below, which logs it and moves on to the
                    // next datagram.
                    var xmlDevDet = Britetec.VidosLite.ConfigManager.Utility.XmlDeviceDetails.ParseXmlDeviceDetails(Encoding.UTF8.GetString(item).TrimEnd('\0'));
                    NsDevice newDevice = new NsDevice();
                    newDevice.DeviceType = DeviceType.Vidos2;
                    newDevice.DeviceClassType = DeviceClassType.Rcpp;
                    newDevice.XmlDevDet = xmlDevDet;
                    newDevice.Hardware = xmlDevDet.DeviceTypeGUI;

                    string url = string.Empty;
                    // IPv4 is preferred over IPv6. An IPv6 address is bracketed so a port can
                    // follow it, and a reply with neither address is skipped.
                    if (!string.IsNullOrEmpty(xmlDevDet.UnitIpAddress))
                    {
                        url = xmlDevDet.UnitIpAddress;
                    }
                    else if (!string.IsNullOrEmpty(xmlDevDet.UnitIpv6Address))
                    {
                        url = $"[{xmlDevDet.UnitIpv6Address}]";
                    }
                    else
                    {
                        CmLog.Log(LoggingCategory.DiscoveryUdp, "No IP address found in UDP response");
                        continue;
                    }

                    if (xmlDevDet.HTTPSPortEnabled)
                    {
                        url = $"{"https"}://{url}:{xmlDevDet.HttpsPort}";
                    }
                    else if (xmlDevDet.HTTPPortEnabled)
                    {
                        url = $"{"http"}://{url}:{xmlDevDet.HttpPort}";
                    }
                    else if (xmlDevDet.RCPPortEnabled)
                    {
                        url = $"{"rcpp"}://{url}:{xmlDevDet.RcpPort}";
                    }
                    else
                    {
                        CmLog.Log(LoggingCategory.DiscoveryUdp, "No valid port found in UDP response");
                        continue;
                    }

                    // GetClearDevicesList drains the map under the same lock. A URL already
                    // present keeps its first device.
                    lock (m_devices)
                    {
                        if (!m_devices.ContainsKey(url))
                        {
                            m_devices.Add(url, newDevice);
                        }
                        else
                        {
                            CmLog.Log(LoggingCategory.DiscoveryUdp, "Duplicated device found during discovery: " + url);
                        }
                    }
                }
                catch (Exception e)
                {
                    CmLog.Log(LoggingCategory.DiscoveryUdp, "Failed to deserialize UDP response " + e.Message);
                }
            }

            base.OnDiscoveryJobDone(instance, null);
        }
    }
}
