/*
 * Wraps a COM device finder and keeps a table of discovered devices keyed by the finder's URL
 * string. Detection and removal events go through OnDeviceDetected and OnDeviceRemoved, which drop
 * anything arriving while m_shutdown or m_freeze is set or whose type maps to INVALID. Each
 * detected device is built either from the finder's data or from a device DeviceManager already
 * holds. The table is guarded by locking on the dictionary itself, while m_lock serialises
 * stopping and releasing the finder. Stop sets m_freeze before halting detection; Shutdown sets
 * m_shutdown, stops, then drops the finder so IsDetecting reports false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Photonflow
{

    public class NetworkScanPhotonFlow
    {
        private static bool m_shutdown = false;
        /// <summary>
        /// Starts true, and while it is set both event handlers return at once; Stop sets it again.
        /// </summary>
        private static bool m_freeze = true;

        private static object m_lock = new object();
        /// <summary>
        /// Kept as object and cast to IDeviceFinder2 on every access through DeviceFinder; a null
        /// reference casts to null.
        /// </summary>
        private static object m_deviceFinder = null;
        private static _IDeviceFinderEvents_Event m_deviceFinderEvents = null;
        /// <summary>
        /// Keyed by deviceInfo.URL, so a device detected again replaces its earlier entry; writers
        /// lock on this dictionary.
        /// </summary>
        private static Dictionary<string, NsDevice> m_nsDevices = new Dictionary<string, NsDevice>();

        public static bool IsDetecting
        {
            get
            {
                // False before a finder is assigned and after Shutdown clears it.
                if (DeviceFinder == null)
                {
                    return false;
                }
                return DeviceFinder.IsDetecting;
            }
        }

        static IDeviceFinder2 DeviceFinder
        {
            get
            {
                return (IDeviceFinder2)NetworkScanPhotonFlow.m_deviceFinder;
            }
        }

        /// <summary>
        /// Failures are logged rather than thrown, so the caller carries on after a rejected ProgID
        /// filter.
        /// </summary>
        static void AddFilter(string filter)
        {
            try
            {
                DeviceFinder.AddProgIDFilter(filter);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "NetworkScanVSDK.Start: Failed AddProgIDFilter " + filter + ", " + ex.Message);
            }
        }

        /// <summary>
        /// Lets the event handlers take detected devices again (the scan starts it each pass). The
        /// finder is the SDK's COM device finder; while none is set (the SDK is not installed),
        /// nothing is detected and the scan goes on with its other sources.
        /// </summary>
        public static void Start()
        {
            lock (NetworkScanPhotonFlow.m_lock)
            {
                if (NetworkScanPhotonFlow.m_shutdown)
                {
                    return;
                }
                NetworkScanPhotonFlow.m_freeze = false;
                if (NetworkScanPhotonFlow.m_deviceFinder == null)
                {
                    CmLog.Log(LoggingType.Info, "NetworkScanPhotonFlow.Start: no device finder available");
                }
            }
        }

        public static void Stop()
        {
            lock (NetworkScanPhotonFlow.m_lock)
            {
                // Set before StopDetect so that events fired while detection winds down are
                // dropped; exceptions from the COM call are swallowed.
                NetworkScanPhotonFlow.m_freeze = true;
                try
                {
                    if ((NetworkScanPhotonFlow.m_deviceFinder != null) && (DeviceFinder.IsDetecting))
                    {
                        DeviceFinder.StopDetect();
                    }
                }
                catch
                {
                }
            }
        }

        public static void Shutdown()
        {
            // Set before Stop and outside the lock, so handlers return early from this point
            // whatever Stop does.
            NetworkScanPhotonFlow.m_shutdown = true;
            NetworkScanPhotonFlow.Stop();
            lock (NetworkScanPhotonFlow.m_lock)
            {
                // After this DeviceFinder is null, so IsDetecting returns false and
                // GetDeviceInfoList returns an empty list.
                NetworkScanPhotonFlow.m_deviceFinder = null;
            }
        }

        public static List<IDeviceInfo> GetDeviceInfoList()
        {
            List<IDeviceInfo> deviceInfos = new List<IDeviceInfo>();
            try
            {
                if (DeviceFinder != null)
                {
                    if (DeviceFinder.DeviceInfos != null)
                    {
                        // The COM collection is indexed from 1 through Count inclusive; a COM
                        // failure part way returns the entries gathered so far.
                        for (int i = 1; i <= DeviceFinder.DeviceInfos.Count; i++)
                        {
                            deviceInfos.Add(DeviceFinder.DeviceInfos[i]);
                        }
                    }
                }
            }
            catch
            {
            }
            return deviceInfos;
        }

        public static List<NsDevice> Devices
        {
            get
            {
                // Copies the values under the lock, so callers get a snapshot they can enumerate
                // while events keep changing the table.
                lock (m_nsDevices)
                {
                    List<NsDevice> nsDevices = new List<NsDevice>();
                    foreach (NsDevice device in m_nsDevices.Values)
                    {
                        nsDevices.Add(device);
                    }
                    return nsDevices;
                }
            }
        }

        /// <summary>
        /// Maps the SDK's type to the app's DeviceType. Anything unlisted gives INVALID, which both
        /// event handlers use to ignore the device.
        /// </summary>
        public static DeviceType GetDeviceType(IDeviceInfo deviceInfo)
        {
            switch (deviceInfo.DeviceType)
            {
                case DeviceTypeEnum.Photon: return DeviceType.DTPhoton;
                case DeviceTypeEnum.Emphotus: return DeviceType.DTEmphotus;
                case DeviceTypeEnum.IKON: return DeviceType.DTIPBullet;
                case DeviceTypeEnum.Generation5: return DeviceType.DTEncoderRomLow;
                case DeviceTypeEnum.Generation51: return DeviceType.DTEncoderRomHigh;
                case DeviceTypeEnum.Autodome: return DeviceType.Autodome;
                case DeviceTypeEnum.EmphotusEx: return DeviceType.EmphotusEX;
                case DeviceTypeEnum.Divar700: return DeviceType.DTJupiter;
                case DeviceTypeEnum.Autodome700: return DeviceType.Autodome700;
                case DeviceTypeEnum.SkyTross: return DeviceType.SkyTross;
                case DeviceTypeEnum.Cpp4: return DeviceType.Cpp4;
                case DeviceTypeEnum.Cpp6: return DeviceType.Cpp6;
                case DeviceTypeEnum.Cpp7: return DeviceType.Cpp7;
                case DeviceTypeEnum.Cpp7_3: return DeviceType.DTBhaViD;
                case DeviceTypeEnum.ONVIF:
                    // ONVIF devices count only when reported through that proxy ProgID and ONVIF
                    // scanning is enabled in settings. Two listed manufacturer names additionally
                    // need their own detection setting, otherwise INVALID.
                    if (deviceInfo.ProgID == "GCA.ONVIF.DeviceProxy" && Settings.Settings.NetworkScanPhotonFlowNsEnabledONVIF)
                    {
                        if (deviceInfo.Name == "Ixdalin" || deviceInfo.Name == "RTEC")
                        {
                            if (!Settings.Settings.ONVIFNsEnabledDetectBoshDevices)
                            {
                                return DeviceType.INVALID;
                            }
                        }
                        return DeviceType.ONVIF;
                    }
                    break;
            }
            return DeviceType.INVALID;
        }

        /// <summary>
        /// Returns "" rather than null in every failing case: two ProgID families that are skipped,
        /// infos lacking IDeviceInfo4, a throwing SoftwareVersion read, or a null result.
        /// </summary>
        public static string GetDeviceInfoSwVersion(IDeviceInfo deviceInfo)
        {
            if (deviceInfo.ProgID != null && (deviceInfo.ProgID.Contains("DVR5000") || deviceInfo.ProgID.Contains("DiBos")))
            {
                return "";
            }
            IDeviceInfo4 deviceInfo4 = deviceInfo as IDeviceInfo4;
            if (deviceInfo4 == null)
            {
                return "";
            }

            string swVersion = "";
            try
            {
                swVersion = deviceInfo4.SoftwareVersion;
            }
            catch
            {
                return "";
            }
            if (swVersion == null)
            {
                return "";
            }
            return swVersion;
        }

        /// <summary>
        /// user is either empty or a login ending in "@", so it becomes the user part of the URL.
        /// </summary>
        private static NsDevice CreateNsDevice(IDeviceInfo deviceInfo, string user)
        {
            NsDevice nsDevice = new NsDevice();
            nsDevice.DeviceType = GetDeviceType(deviceInfo);
            nsDevice.DeviceClassType = Device.GetDeviceClassType(nsDevice.DeviceType);
            if (nsDevice.DeviceType == DeviceType.ONVIF)
            {
                string ip = "";
                IDeviceInfo2 deviceInfo2 = deviceInfo as IDeviceInfo2;
                if (deviceInfo2 != null)
                {
                    if (deviceInfo2.AllURLs != null)
                    {
                        if (deviceInfo2.AllURLs.Length > 1)
                        {
                            Collection<Uri> uris = new Collection<Uri>();
                            foreach (var url in deviceInfo2.AllURLs)
                            {
                                uris.Add(new Uri(url));
                            }
                            Uri uri = ExtractkUri(uris);
                            if (uri != null)
                                ip = uri.Host;
                        }
                    }
                }
                if (ip.Length == 0)
                {
                    ip = NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress);
                }
                nsDevice.URL = new Url("http://" + user + ip);
            }
            else
            {
                nsDevice.URL = new Url(user + NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress));
            }
            // A MAC from the finder is upper-cased; without one, the ARP table is asked for the
            // URL's IP, and MacAddress keeps its empty default if that fails.
            if (!string.IsNullOrEmpty(deviceInfo.MacAddress))
            {
                nsDevice.MacAddress = deviceInfo.MacAddress.ToUpper();
            }
            else
            {
                string mac = "";
                if (ArpTable.GetMAC(nsDevice.URL.IpAddress, out mac))
                {
                    nsDevice.MacAddress = mac;
                }
            }
            nsDevice.Name = deviceInfo.Name;
            nsDevice.Manufacturer = deviceInfo.Name;
            nsDevice.Hardware = deviceInfo.Description;
            if (deviceInfo.ProgID != null)
            {
                if (deviceInfo.ProgID.Length > 0)
                {
                    nsDevice.ProgID = deviceInfo.ProgID;
                }
            }
            nsDevice.SWVersion = GetDeviceInfoSwVersion(deviceInfo);
            return nsDevice;
        }

        /// <summary>
        /// Builds the entry from a device the app already manages, so its stored URL (including
        /// user), MAC and name are kept; OnDeviceDetected then overlays discovery fields.
        /// </summary>
        private static NsDevice CreateNsDevice(IDevice iDevice)
        {
            NsDevice nsDevice = new NsDevice();
            nsDevice.DeviceType = iDevice.Type;
            nsDevice.DeviceClassType = Device.GetDeviceClassType(nsDevice.DeviceType);
            nsDevice.URL = iDevice.URL;
            nsDevice.MacAddress = iDevice.MacAddress;
            nsDevice.Name = iDevice.Name;
            return nsDevice;
        }

        public static Uri ExtractkUri(Collection<Uri> uris)
        {
            if (uris.Count == 1)
            {
                return uris[0];
            }
            foreach (Uri uri in uris)
            {
                if (uri.Host.BelongToMyNet())
                {
                    return uri;
                }
            }
            foreach (Uri uri in uris)
            {
                if (uri.HostNameType == UriHostNameType.IPv4)
                {
                    return uri;
                }
            }
            Uri uriIpv6LocalSubnet = null;
            foreach (Uri uri in uris)
            {
                if (uri.HostNameType == UriHostNameType.IPv6)
                {
                    // Uri.Host keeps the brackets around IPv6 literals, hence the "[" in the
                    // prefix.
                    if (uri.Host.StartsWith("[fe80:"))
                    {
                        uriIpv6LocalSubnet = uri;
                    }
                    else
                    {
                        return uri;
                    }
                }
            }
            if (uriIpv6LocalSubnet == null)
            {
                return uris[0];
            }
            return uriIpv6LocalSubnet;
        }

        static void OnDeviceDetected(IDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                return;
            }
            if (m_shutdown || m_freeze)
            {
                return;
            }
            var deviceType = GetDeviceType(deviceInfo);
            if (deviceType == DeviceType.INVALID)
            {
                return;
            }
            // Looks up by the URL ID built from the reported IP, so a device the app already
            // manages keeps its own data.
            Url uri = new Url(NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress));
            IDevice iDevice = DeviceManager.GetDeviceByUrlID(uri.ID);
            NsDevice nsDevice = null;
            if (iDevice == null)
            {
                // For a new device, the default admin user for its type and manufacturer becomes
                // "user@" in the URL; an empty default leaves the URL without a user.
                string adminUser = DeviceTools.GetDefaultDeviceAdminUser(deviceType, DeviceTools.GetManufacturerName(deviceInfo.Name));
                if (adminUser.Length > 0)
                {
                    adminUser = adminUser + "@";
                }
                nsDevice = CreateNsDevice(deviceInfo, adminUser);
            }
            else
            {
                nsDevice = CreateNsDevice(iDevice);
                // Finder fields are copied only when the info carries a ProgID; a non-empty
                // reported MAC replaces the stored one.
                if (deviceInfo.ProgID != null && deviceInfo.ProgID.Length > 0)
                {
                    nsDevice.ProgID = deviceInfo.ProgID;
                    nsDevice.Manufacturer = deviceInfo.Name;
                    nsDevice.Hardware = deviceInfo.Description;
                    nsDevice.SWVersion = GetDeviceInfoSwVersion(deviceInfo);
                }
                if (deviceInfo.MacAddress != null && deviceInfo.MacAddress.Length > 0)
                {
                    if (nsDevice.MacAddress != deviceInfo.MacAddress)
                    {
                        nsDevice.MacAddress = deviceInfo.MacAddress;
                    }
                }
            }

            lock (m_nsDevices)
            {
                // Indexer assignment adds or replaces, so repeated detection of the same URL never
                // throws.
                m_nsDevices[deviceInfo.URL] = nsDevice;
            }
            if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryVSDK))
            {
                // Logs the finder's MAC when present, else the one resolved into the entry.
                string mac = !string.IsNullOrEmpty(deviceInfo.MacAddress) ? deviceInfo.MacAddress : nsDevice.MacAddress;
                CmLog.Log(LoggingCategory.DiscoveryVSDK, $"NetworkScanVSDK.OnDeviceDetected: IP=\"{deviceInfo.IPAddress}\"  MAC=\"{mac}\"  Type=\"{deviceInfo.DeviceType}\"  Name=\"{deviceInfo.Name}\"  ProgID=\"{deviceInfo.ProgID}\"");
            }

        }

        static void OnDeviceRemoved(IDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                return;
            }
            if (m_shutdown || m_freeze)
            {
                return;//do not send any message anymore
            }
            if (GetDeviceType(deviceInfo) == DeviceType.INVALID)
            {
                return;
            }

            NsDevice nsDevice = CreateNsDevice(deviceInfo, "");
            // Looks up by the finder's URL; a device never added to the table is only logged.
            bool found;
            lock (m_nsDevices)
            {
                found = m_nsDevices.TryGetValue(deviceInfo.URL, out nsDevice);
            }
            if (found)
            {
                IDevice iDevice = DeviceManager.GetDeviceByUrlID(nsDevice.URL.ID);
                if (iDevice != null)
                {
                    // When the app manages this device, its ZombieTTL is set to 999 before the
                    // table entry is removed.
                    iDevice.ZombieTTL = 999;
                }
                lock (m_nsDevices)
                {
                    if (m_nsDevices.ContainsKey(deviceInfo.URL))
                    {
                        m_nsDevices.Remove(deviceInfo.URL);
                    }
                }
            }
            if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryVSDK))
            {
                CmLog.Log(LoggingCategory.DiscoveryVSDK, "NetworkScanVSDK.OnDeviceRemoved: " + deviceInfo.IPAddress + " MAC=\"" +
                deviceInfo.MacAddress + "\"  type=\"" + deviceInfo.DeviceType.ToString() + "\" name=\"" + deviceInfo.Name +
                "\" progID=\"" + deviceInfo.ProgID + "\"");
            }
        }

    }
}
