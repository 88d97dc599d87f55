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

    public override System.Collections.Generic.IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask)
    {
        return new DivarAN3k5kDiscoveryJob[2]
        {
            new DivarAN3k5kDiscoveryJob(ipAddressSrc, 37810),
            new DivarAN3k5kDiscoveryJob(ipAddressSrc, 37812)
        };
    }

    private void ParseReceivedData(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        int num = -1;
        int num2 = -1;
        for (int i = 0; i < data.Length; i++)
        {
            if (num < 0 && data[i] == 123)
            {
                num = i;
            }
            else if (data[i] == 125)
            {
                num2 = i;
            }
        }

        if (num < 0 || num2 < 0)
        {
            return;
        }

        byte[] sub = ConvertArray.GetSub(data, num, num2 - num + 1);
        XmlDocument xmlDocument = new XmlDocument();
        string text = string.Empty;
        try
        {
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(sub, XmlDictionaryReaderQuotas.Max))
            {
                XElement xElement = XElement.Load(reader);
                text = xElement.ToString();
                xmlDocument.LoadXml(xElement.ToString());
            }
        }
        catch
        {
            return;
        }

        if (text.Contains("DHDiscover.search"))
        {
            return;
        }

        if (CmLog.Active.HasFlag(LoggingCategory.ContentDiscoveryUDP))
        {
            CmLog.Log(LoggingCategory.DiscoveryDivar, $"DivarAN3k5kDiscovery.ParseReceivedData, raw value: {text}");
        }

        if (xmlDocument?.FirstChild == null)
        {
            return;
        }

        NsDevice nsDevice = new NsDevice();
        nsDevice.DeviceClassType = DeviceClassType.DivarAN3k5k;
        nsDevice.XmlDevDet = new XmlDeviceDetails(text);
        nsDevice.XmlDevDet.ScanType = XmlDeviceDetails.ScanTypes.DivarAN3k5k;
        foreach (XmlNode childNode in xmlDocument.FirstChild.ChildNodes)
        {
            switch (childNode.LocalName)
            {
                case "mac":
                    nsDevice.MacAddress = childNode.InnerText.Replace(':', '-');
                    continue;
                default:
                    continue;
                case "params":
                    break;
            }

            foreach (XmlNode childNode2 in childNode.ChildNodes)
            {
                if (!(childNode2.LocalName == "deviceInfo"))
                {
                    continue;
                }

                foreach (XmlNode childNode3 in childNode2.ChildNodes)
                {
                    switch (childNode3.LocalName)
                    {
                        case "Version":
                            {
                                string innerText = childNode3.InnerText;
                                if (!string.IsNullOrEmpty(innerText) && !innerText.Contains("0.0.0.0"))
                                {
                                    nsDevice.SWVersion = innerText;
                                }

                                break;
                            }
                        case "HttpPort":
                            {
                                ushort num4 = (ushort)GuardedConvert.ToInt16(childNode3.InnerText);
                                if (num4 > 0)
                                {
                                    nsDevice.XmlDevDet.HttpPort = num4;
                                }

                                break;
                            }
                        case "HttpsPort":
                            {
                                ushort num3 = (ushort)GuardedConvert.ToInt16(childNode3.InnerText);
                                if (num3 > 0)
                                {
                                    nsDevice.XmlDevDet.HttpsPort = num3;
                                }

                                break;
                            }
                        case "DeviceType":
                            if (childNode3.InnerText.StartsWith("DVR-5000"))
                            {
                                nsDevice.DeviceType = DeviceType.DivarAN5000;
                                break;
                            }

                            if (childNode3.InnerText.StartsWith("DVR-3000"))
                            {
                                nsDevice.DeviceType = DeviceType.DivarAN3000;
                            }

                            break;
                        case "DeviceClass":
                            {
                                DeviceType deviceTypeByInternalName = DivarAN3k5kDevice.GetDeviceTypeByInternalName(childNode3.InnerText);
                                if (deviceTypeByInternalName != 0)
                                {
                                    nsDevice.DeviceType = deviceTypeByInternalName;
                                }

                                break;
                            }
                        case "IPv4Address":
                            {
                                foreach (XmlNode current6 in childNode3.ChildNodes)
                                {
                                    if (current6.LocalName == "IPAddress")
                                    {
                                        nsDevice.URL.IpAddress = current6.InnerText;
                                        nsDevice.XmlDevDet.UnitIpAddress = current6.InnerText;
                                    }
                                }

                                break;
                            }
                        case "IPv6Address":
                            {
                                foreach (XmlNode current5 in childNode3.ChildNodes)
                                {
                                    if (current5.LocalName == "IPAddress")
                                    {
                                        nsDevice.XmlDevDet.UnitIpv6Address = current5.InnerText;
                                    }
                                }

                                break;
                            }
                        case "MachineName":
                            nsDevice.Name = childNode3.InnerText;
                            break;
                    }
                }
            }
        }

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

        base.OnDiscoveryJobDone(instance, null);
    }
}
