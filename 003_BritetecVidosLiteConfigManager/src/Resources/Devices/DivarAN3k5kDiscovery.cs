/*
 * Discovers DIVAR AN 3000/5000 recorders over UDP through one lazily created shared instance. It
 * starts two discovery jobs, and when a job finishes, each received datagram is parsed on its own.
 * The JSON object in a datagram is converted to XML. The top-level "mac" element and the
 * "params"/"deviceInfo" elements are then read into a new NsDevice. That device is added to the
 * inherited m_devices dictionary, keyed by its URL, unless the key is already there.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class DivarAN3k5kDiscovery : UdpDeviceDiscovery
{
    /// <summary>
    /// Backing field for Instance; it is created on first access and reused after that.
    /// </summary>
    protected static DivarAN3k5kDiscovery m_instance;

    public static DivarAN3k5kDiscovery Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new DivarAN3k5kDiscovery();
            }

            return m_instance;
        }
    }

    /// <summary>
    /// Both jobs bind to the same source address, on local ports 37810 and 37812. Each job sends to
    /// the multicast group on port 37810, which is fixed in the job's constructor.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask)
    {
        return new DivarAN3k5kDiscoveryJob[2]
        {
            new DivarAN3k5kDiscoveryJob(ipAddressSrc, 37810),
            new DivarAN3k5kDiscoveryJob(ipAddressSrc, 37812)
        };
    }

    /// <summary>
    /// Builds at most one device per datagram, and returns silently on every input it cannot use.
    /// </summary>
    private void ParseReceivedData(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        int jsonStart = -1;
        int jsonEnd = -1;
        // jsonStart keeps the first opening brace (byte 123) and jsonEnd the last closing brace
        // (byte 125). For "xx{a}{b}", start is 2 and end is 7, so the whole span "{a}{b}" is
        // taken.
        for (int i = 0; i < data.Length; i++)
        {
            if (jsonStart < 0 && data[i] == 123)
            {
                jsonStart = i;
            }
            else if (data[i] == 125)
            {
                jsonEnd = i;
            }
        }

        if (jsonStart < 0 || jsonEnd < 0)
        {
            return;
        }

        // Length is end minus start plus one, so both braces are included: start 2 and end 7 give
        // 6 bytes.
        byte[] sub = ConvertArray.GetSub(data, jsonStart, jsonEnd - jsonStart + 1);
        XmlDocument xmlDocument = new XmlDocument();
        string xmlText = string.Empty;
        try
        {
            // JsonReaderWriterFactory maps JSON to XML, so object members become child elements of
            // a root element. The element names in the switch below are those member names.
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(sub, XmlDictionaryReaderQuotas.Max))
            {
                XElement xElement = XElement.Load(reader);
                xmlText = xElement.ToString();
                xmlDocument.LoadXml(xElement.ToString());
            }
        }
        catch
        {
            // Any parse failure drops the datagram without logging.
            return;
        }

        // Datagrams whose text contains the search method name are skipped, so the discovery
        // request itself never becomes a device.
        if (xmlText.Contains("DHDiscover.search"))
        {
            return;
        }

        // The check uses the ContentDiscoveryUDP flag, but the message is written under
        // DiscoveryDivar.
        if (CmLog.Active.HasFlag(LoggingCategory.ContentDiscoveryUDP))
        {
            CmLog.Log(LoggingCategory.DiscoveryDivar, $"DivarAN3k5kDiscovery.ParseReceivedData, raw value: {xmlText}");
        }

        if (xmlDocument?.FirstChild == null)
        {
            return;
        }

        NsDevice nsDevice = new NsDevice();
        nsDevice.DeviceClassType = DeviceClassType.DivarAN3k5k;
        nsDevice.XmlDevDet = new XmlDeviceDetails(xmlText);
        nsDevice.XmlDevDet.ScanType = XmlDeviceDetails.ScanTypes.DivarAN3k5k;
        // Inside the switch, "continue" moves to the next top-level element. "mac" is stored with
        // colons turned into dashes ("00:1A:2B" becomes "00-1A-2B"), and other names are ignored.
        // Only "params" breaks out to the nested loops.
        foreach (XmlNode node in xmlDocument.FirstChild.ChildNodes)
        {
            switch (node.LocalName)
            {
                case "mac":
                    nsDevice.MacAddress = node.InnerText.Replace(':', '-');
                    continue;
                default:
                    continue;
                case "params":
                    break;
            }

            foreach (XmlNode paramNode in node.ChildNodes)
            {
                if (!(paramNode.LocalName == "deviceInfo"))
                {
                    continue;
                }

                foreach (XmlNode infoNode in paramNode.ChildNodes)
                {
                    switch (infoNode.LocalName)
                    {
                        case "Version":
                            {
                                string innerText = infoNode.InnerText;
                                if (!string.IsNullOrEmpty(innerText) && !innerText.Contains("0.0.0.0"))
                                {
                                    nsDevice.SWVersion = innerText;
                                }

                                break;
                            }
                        case "HttpPort":
                            {
                                // The Int16 result is cast to ushort, so a negative value wraps to
                                // a large port (-1 becomes 65535), and only zero is rejected.
                                ushort httpPort = (ushort)GuardedConvert.ToInt16(infoNode.InnerText);
                                if (httpPort > 0)
                                {
                                    nsDevice.XmlDevDet.HttpPort = httpPort;
                                }

                                break;
                            }
                        case "HttpsPort":
                            {
                                ushort httpsPort = (ushort)GuardedConvert.ToInt16(infoNode.InnerText);
                                if (httpsPort > 0)
                                {
                                    nsDevice.XmlDevDet.HttpsPort = httpsPort;
                                }

                                break;
                            }
                        case "DeviceType":
                            // "DVR-5000" is tested first. A later DeviceClass element with a known
                            // name overwrites this type, because whichever element appears last
                            // wins.
                            if (infoNode.InnerText.StartsWith("DVR-5000"))
                            {
                                nsDevice.DeviceType = DeviceType.DivarAN5000;
                                break;
                            }

                            if (infoNode.InnerText.StartsWith("DVR-3000"))
                            {
                                nsDevice.DeviceType = DeviceType.DivarAN3000;
                            }

                            break;
                        case "DeviceClass":
                            {
                                DeviceType deviceTypeByInternalName = DivarAN3k5kDevice.GetDeviceTypeByInternalName(infoNode.InnerText);
                                // A result of 0 means the name was not matched, and the current
                                // type is kept.
                                if (deviceTypeByInternalName != 0)
                                {
                                    nsDevice.DeviceType = deviceTypeByInternalName;
                                }

                                break;
                            }
                        case "IPv4Address":
                            {
                                // If several IPAddress children exist, the last one wins.
                                foreach (XmlNode addressNode in infoNode.ChildNodes)
                                {
                                    if (addressNode.LocalName == "IPAddress")
                                    {
                                        nsDevice.URL.IpAddress = addressNode.InnerText;
                                        nsDevice.XmlDevDet.UnitIpAddress = addressNode.InnerText;
                                    }
                                }

                                break;
                            }
                        case "IPv6Address":
                            {
                                foreach (XmlNode addressNode in infoNode.ChildNodes)
                                {
                                    if (addressNode.LocalName == "IPAddress")
                                    {
                                        nsDevice.XmlDevDet.UnitIpv6Address = addressNode.InnerText;
                                    }
                                }

                                break;
                            }
                        case "MachineName":
                            nsDevice.Name = infoNode.InnerText;
                            break;
                    }
                }
            }
        }

        // The lock guards the shared dictionary. A device whose URL key is already present is
        // dropped, so the first report wins. Its copies into XmlDevDet are also skipped.
        lock (m_devices)
        {
            if (!m_devices.ContainsKey(nsDevice.URL.URL))
            {
                nsDevice.XmlDevDet.PhysAddress = nsDevice.MacAddress;
                nsDevice.XmlDevDet.SWVersion = nsDevice.SWVersion;
                nsDevice.XmlDevDet.UnitName = nsDevice.Name;
                m_devices.Add(nsDevice.URL.URL, nsDevice);
                if ((CmLog.Active & LoggingCategory.DiscoveryDivar) != 0)
                {
                    CmLog.Log(LoggingCategory.DiscoveryDivar, $"DivarAN3k5kDiscovery.ParseReceivedData, device found: IP=\"{nsDevice.URL.IpAddress}\"  MAC=\"{nsDevice.MacAddress}\"  Type=\"{nsDevice.DeviceType}\"  Name=\"{nsDevice.Name}\"");
                }
            }
        }
    }

    public override void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, System.Collections.Generic.List<byte[]> data)
    {
        foreach (byte[] datum in data)
        {
            ParseReceivedData(datum);
        }

        // The raw data has already been consumed here, so the base receives null.
        base.OnDiscoveryJobDone(instance, null);
    }
}
