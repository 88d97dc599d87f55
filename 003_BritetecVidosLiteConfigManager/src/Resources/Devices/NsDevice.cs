/*
 * Tracks network devices reported by a background device finder and turns each one into an
 * NsDevice record. Detection callbacks map the finder's device info to a DeviceType. They build
 * the device's URL, MAC address and version fields, either from the discovery data or from a
 * device that is already managed. The results go into a shared static dictionary keyed by the
 * finder's URL string, which is guarded by its own lock. Stop and Shutdown set flags that make
 * later callbacks return early. NsDevice can also refine its own type from XML hardware details.
 */
using System; using System.Collections.Generic; using System.Collections.ObjectModel; namespace Britetec.VidosLite.ConfigManager.Resources.Devices { using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
/// <summary>
/// Holds one discovered device. Most fields are null until filled, MacAddress defaults to empty and
/// URL starts as an empty Url object.
/// </summary>
public class NsDevice
{
    public DeviceType DeviceType = DeviceType.INVALID;
    public Ixdalin.StoreManagerUI.ISCSIDeviceType IscsiDeviceType;
    public DeviceClassType DeviceClassType;
    public string Name = null;
    public string Manufacturer = null;
    public string Hardware = null;
    public string SWVersion = null;
    public string SerialNumber = null;
    public string MacAddress = "";
    public string ProgID = null;
    public RcppTools.Url URL = new RcppTools.Url();
    public RcppTools.XmlDeviceDetails XmlDevDet = null;
    public RcppTools.ConfCapabilityList DeviceCapability = null;

    public NsDevice()
    {
    }

    public NsDevice(DeviceType deviceType)
    {
        DeviceType = deviceType;
    }

    /// <summary>
    /// Get the corresponding port according to the given protocol.
    /// </summary>
    /// <param name="protocol">"http", "https", or "rcpp".</param>
    /// <param name="port">Stores the port number. Initally set to the URL port.</param>
    /// <returns>False when the corresponding protocol is disabled in the XML details.</returns>
    public bool TryGetPortByProtocol(string protocol, out UInt16 port)
    {
        port = URL.Port;
        if (XmlDevDet != null)
        {
            switch (protocol)
            {
                case "http":
                    if (!XmlDevDet.HTTPPortEnabled)
                        return false;
                    port = XmlDevDet.HttpPort;
                    break;
                case "https":
                    if (!XmlDevDet.HTTPSPortEnabled)
                        return false;
                    port = XmlDevDet.HttpsPort;
                    break;
                case "rcpp":
                    if (!XmlDevDet.RCPPortEnabled)
                        return false;
                    port = XmlDevDet.RcpPort;
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Access a device for determining its type.
    /// Checks the ProdId to assign the DeviceType.
    /// </summary>
    /// <returns>Returns false when the xml details are incomplete.</returns>
    public bool SetTypes()
    {
        // Only an exactly eight-character hex string is accepted, for example "0A1B2C3D". Anything
        // shorter, longer or non-hex returns false and leaves DeviceType unchanged.
        if (XmlDevDet.HWVersion == null ||
            XmlDevDet.HWVersion.Length != 8 ||
            false == Utility.StringTools.IsHexNumber(XmlDevDet.HWVersion))
            return false;
        UInt32 uHwVersion = 0;
        try
        {
            // Parses as base 16, so "0A1B2C3D" becomes 0x0A1B2C3D. If the conversion throws, the
            // exception is swallowed and the value stays 0.
            uHwVersion = Convert.ToUInt32(XmlDevDet.HWVersion, 16);
        }
        catch { }

        this.DeviceType = DeviceTypes.GetDeviceType(uHwVersion, XmlDevDet.ProductID, XmlDevDet.VariantID, XmlDevDet.DeviceTypeGUI);
        switch (DeviceType)
        {
            // The three listed variants are folded into ArmDvrBvms. For those, the URL protocol is
            // forced to "bvms", an empty username becomes "Admin", and a missing Name is taken
            // from the URL ID when the ID is non-empty.
            case DeviceType.ArmDvrBivms:
            case DeviceType.ArmDvrBivmsPlaceholder:
            case DeviceType.ArmDvrBivmsRebranded:
                DeviceType = DeviceType.ArmDvrBvms;
                if (URL.Protocol != "bvms")
                    URL.Protocol = "bvms";
                if (URL.Username.Length == 0) URL.Username = "Admin";
                if (Name == null && URL.ID.Length > 0)
                    Name = URL.ID;
                break;
        }
        return true;
    }
}
}

namespace Britetec.VidosLite.ConfigManager.Resources.Devices {

using Ixdalin.VideoSDK.Device;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

public class NetworkScanVSDK
{
    /// <summary>
    /// Returns false rather than throwing when no finder exists.
    /// </summary>
    public static bool IsDetecting
    {
        get { return DeviceFinder?.IsDetecting == true; }
    }

    /// <summary>
    /// The finder is stored as a plain object and cast on every access. A null field gives a null
    /// finder, which the callers test for.
    /// </summary>
    private static DeviceFinderClass DeviceFinder
    {
        get { return (DeviceFinderClass)m_deviceFinder; }
    }

    /// <summary>
    /// Failures are logged as errors instead of being raised, so one bad filter does not stop the
    /// filters added after it.
    /// </summary>
    private static void AddFilter(string filter)
    {
        try
        {
            DeviceFinder.AddProgIDFilter(filter);
        }
        catch (Exception ex)
        {
            Logging.CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.ERROR, "NetworkScanVSDK.Start: Failed AddProgIDFilter " + filter + ", " + ex.Message);
        }
    }

    /// <summary>
    /// The freeze flag is set under m_lock before detection stops, so callbacks that arrive during
    /// or after stopping are ignored. Any exception from StopDetect is discarded.
    /// </summary>
    public static void Stop()
    {
        lock (m_lock)
        {
            m_freeze = true;
            try { if (m_deviceFinder != null) { if (DeviceFinder.IsDetecting) DeviceFinder.StopDetect(); } }
            catch { }
        }
    }

    public static void Shutdown()
    {
        // The shutdown flag is raised before Stop and before the finder is cleared, so a late
        // callback sees it and returns without touching the dictionary.
        m_shutdown = true;
        Stop();
        lock (m_lock)
        {
            m_deviceFinder = null;
        }
    }

    /// <summary>
    /// Returns a new list each time. It is empty when there is no finder, no collection, or when
    /// reading throws.
    /// </summary>
    public static List<DeviceInfo> GetDeviceInfoList()
    {
        List<DeviceInfo> deviceList = new List<DeviceInfo>();
        try
        {
            if (DeviceFinder != null && DeviceFinder.DeviceInfos != null)
            {
                // The finder's collection is read with indexes from 1 through Count inclusive.
                for (int i = 1; i <= DeviceFinder.DeviceInfos.Count; i++)
                {
                    deviceList.Add(DeviceFinder.DeviceInfos[i]);
                }
            }
        }
        catch
        {
        }
        return deviceList;
    }

    /// <summary>
    /// Copies the values under the dictionary lock and returns the copy. Callers can then iterate
    /// it while detection callbacks keep changing the dictionary.
    /// </summary>
    public static List<NsDevice> Devices
	{
		get
		{
			lock (m_nsDevices)
			{
				List<NsDevice> devices = new List<NsDevice>();
				foreach (NsDevice nsDevice in m_nsDevices.Values)
				{
					devices.Add(nsDevice);
				}
				return devices;
			}
		}
	}

	/// <summary>
	/// Maps the finder's type enumeration one-to-one onto DeviceType. BVMS maps to ArmDvrBvms. Any
	/// value not listed gives INVALID.
	/// </summary>
	public static DeviceType GetDeviceType(DeviceInfo deviceInfo)
    {
        switch (deviceInfo.Type)
        {
            case DeviceTypeEnum.Camera:
                return DeviceType.Camera;
            case DeviceTypeEnum.BasicIpDecoder:
                return DeviceType.BasicIpDecoder;
            case DeviceTypeEnum.StreamingGateway:
                return DeviceType.StreamingGateway;
            case DeviceTypeEnum.DIVAR:
                return DeviceType.DIVAR;
            case DeviceTypeEnum.DVR5000:
                return DeviceType.DVR5000;
            case DeviceTypeEnum.VideoJetX20XF:
                return DeviceType.VideoJetX20XF;
            case DeviceTypeEnum.VideoJetDomeX40XF:
                return DeviceType.VideoJetDomeX40XF;
            case DeviceTypeEnum.VideoJetX20XFX40:
                return DeviceType.VideoJetX20XFX40;
            case DeviceTypeEnum.IPDECODERHDR01:
                return DeviceType.IpDecoderHdR01;
            case DeviceTypeEnum.JpegDecoder:
                return DeviceType.JpegDecoder;
            case DeviceTypeEnum.Encoder:
                return DeviceType.Encoder;
            case DeviceTypeEnum.DecoderDivar:
                return DeviceType.DecoderDivar;
            case DeviceTypeEnum.NVR:
                return DeviceType.NVR;
            case DeviceTypeEnum.BVMS:
                return DeviceType.ArmDvrBvms;
            // An OTHERS device counts as ONVIF only when its ProgID is the ONVIF proxy and ONVIF
            // scanning is enabled in settings. A device whose Name is one of the two listed names
            // also needs the second setting enabled, otherwise it is INVALID.
            case DeviceTypeEnum.OTHERS:
                {
                    if (deviceInfo.ProgID == "GCA.ONVIF.DeviceProxy" && Settings.Settings.NetworkScanVSDKVsdkNsEnabledONVIF)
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
                    return DeviceType.INVALID;
                }
        }
        return DeviceType.INVALID;
    }

    /// <summary>
    /// Never returns null. A ProgID containing either listed substring, an object without
    /// IDeviceInfo4, a throwing getter and a null version all produce "".
    /// </summary>
    public static string GetDeviceInfoSwVersion(DeviceInfo deviceInfo)
    {
        if (deviceInfo.ProgID != null && (deviceInfo.ProgID.Contains("DVR5000") || deviceInfo.ProgID.Contains("DiBos")))
            return "";

        var deviceInfo4 = deviceInfo as Ixdalin.VideoSDK.GCALib.IDeviceInfo4;
        if (deviceInfo4 == null)
            return "";
        string swVersion = "";
        try
        {
            swVersion = deviceInfo4.SoftwareVersion;
        }
        catch
        {
            return "";
        }
        return swVersion ?? "";
    }

    private static NsDevice CreateNsDevice(DeviceInfo deviceInfo, string user)
    {
        NsDevice nsDevice = new NsDevice();
        nsDevice.DeviceType = GetDeviceType(deviceInfo);
        nsDevice.DeviceClassType = Device.GetDeviceClassType(nsDevice.DeviceType);

        if (nsDevice.DeviceType == DeviceType.ONVIF)
        {
            string uriHost = "";
            var deviceInfo2 = deviceInfo as Ixdalin.VideoSDK.GCALib.IDeviceInfo2;
            // Only a list of more than one URL is examined, which also means ExtractkUri never
            // receives an empty collection from here. Otherwise, or when no URI is chosen, the
            // host comes from the device's IP address.
            if (deviceInfo2 != null && deviceInfo2.AllURLs != null && deviceInfo2.AllURLs.Length > 1)
            {
                var collectionOfUris = new Collection<Uri>();
                foreach (string str in deviceInfo2.AllURLs)
                {
                    collectionOfUris.Add(new Uri(str));
                }

                Uri uri = ExtractkUri(collectionOfUris);
                if (uri != null)
                {
                    uriHost = uri.Host;
                }
            }
            if (uriHost.Length == 0)
                uriHost = Net.NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress);
            nsDevice.URL = new RcppTools.Url("http://" + user + uriHost);
        }
        else
        {
            nsDevice.URL = new RcppTools.Url(user + Net.NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress));
        }

        if (!string.IsNullOrEmpty(deviceInfo.MacAddress))
        {
            // A MAC from discovery is upper-cased. A MAC found through the ARP table is stored as
            // returned, and the field stays "" when neither source has one.
            nsDevice.MacAddress = deviceInfo.MacAddress.ToUpper();
        }
        else
        {
            // Vsdk OnVif does not give out MacAddress sometimes. Sometimes the set MacAddress is an empty string. Get the MAC via arp table.
            string macAddress = "";
            if (ArpTable.GetMAC(nsDevice.URL.IpAddress, out macAddress))
            {
                nsDevice.MacAddress = macAddress;
            }
        }

        nsDevice.Name = deviceInfo.Name;
        // Name and Manufacturer are both taken from the discovery name. ProgID stays null when the
        // reported one is null or empty.
        nsDevice.Manufacturer = deviceInfo.Name;
        nsDevice.Hardware = deviceInfo.Description;
        if (deviceInfo.ProgID != null && deviceInfo.ProgID.Length > 0)
        {
            nsDevice.ProgID = deviceInfo.ProgID;
        }
        nsDevice.SWVersion = GetDeviceInfoSwVersion(deviceInfo);

        return nsDevice;
    }

    /// <summary>
    /// Copies type, URL, MAC and name from a device that is already managed. The URL object is
    /// assigned, not rebuilt.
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

    /// <summary>
    /// Picks one URI in this order of preference: the only one, the first on the local network, the
    /// first IPv4, the first IPv6 not starting "[fe80:", the last link-local IPv6, and finally the
    /// first entry. For example, with [fe80::1] and [2001:db8::5] the second is returned. The
    /// collection must not be empty, since the last step indexes element 0.
    /// </summary>
    public static Uri ExtractkUri(Collection<Uri> uris)
    {
        if (uris.Count == 1) {
            return uris[0];
        }

        // Check if any URI belongs to our network
        foreach(var uri in uris) {
            if (Net.NetUtil.BelongToMyNet(uri.Host, false)) {
                return uri;
            }
        }

        // Check if any URI is IPv4
        foreach (var uri in uris)
        {
            if (uri.HostNameType == UriHostNameType.IPv4)
            {
                return uri;
            }
        }

        Uri linkLocalUri = null;
        foreach (var uri in uris)
        {
            if (uri.HostNameType == UriHostNameType.IPv6)
            {
                // Uri.Host keeps the square brackets for IPv6 literals, which is why the prefix
                // test includes "[".
                if (uri.Host.StartsWith("[fe80:")) {
                    linkLocalUri = uri;
                } else {
                    return uri;
                }

            }
        }

        if (linkLocalUri == null) {
            return uris[0];
        } else {
            return linkLocalUri;
        }
    }

    /// <summary>
    /// Runs on each detection event and replaces any earlier entry stored under the same finder
    /// URL.
    /// </summary>
    private static void OnDeviceDetected(DeviceInfo deviceInfo)
    {
        if (deviceInfo == null)
            return;

        // avoid race condition
        if (m_shutdown || m_freeze)
            return;

        DeviceType deviceType = GetDeviceType(deviceInfo);
        // Devices whose mapped type is zero are dropped before any URL or dictionary work.
        if (deviceType == 0)
            return;

        var urlFromDeviceInfo = new RcppTools.Url(Net.NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress));
        // The lookup uses a URL built from the IP address alone, so its ID matches managed devices
        // regardless of the user part.
        var device = DeviceManager.GetDeviceByUrlID(urlFromDeviceInfo.ID);
        NsDevice nsDevice = null;
        if (device == null)
        {
            string user = DeviceTools.GetDefaultDeviceAdminUser(deviceType, DeviceTools.GetManufacturerName(deviceInfo.Name));
            // The "@" is appended only to a non-empty user, so the URL has no stray separator when
            // there is no default user.
            if (user.Length > 0) user += "@";
            nsDevice = CreateNsDevice(deviceInfo, user);
        }
        else
        {
            nsDevice = CreateNsDevice(device);
            // For a managed device, the discovery data overrides ProgID, Manufacturer, Hardware
            // and SWVersion only when a non-empty ProgID is reported. A non-empty reported MAC
            // replaces a different stored one.
            if (deviceInfo.ProgID != null && deviceInfo.ProgID.Length > 0)
            {
                nsDevice.ProgID = deviceInfo.ProgID;
                nsDevice.Manufacturer = deviceInfo.Name;
                nsDevice.Hardware = deviceInfo.Description;
                nsDevice.SWVersion = GetDeviceInfoSwVersion(deviceInfo);
            }
            if (deviceInfo.MacAddress != null && deviceInfo.MacAddress.Length > 0 && nsDevice.MacAddress != deviceInfo.MacAddress)
            {
                nsDevice.MacAddress = deviceInfo.MacAddress;
            }
        }

        lock (m_nsDevices)
        {
            m_nsDevices[deviceInfo.URL] = nsDevice;
        }

        if (Logging.CmLog.Active.HasFlag( Logging.LoggingCategory.DiscoveryVSDK))
        {
            // The logged MAC falls back to the stored one, which may have come from the ARP table.
            var mac = string.IsNullOrEmpty(deviceInfo.MacAddress) ? nsDevice.MacAddress : deviceInfo.MacAddress;
            Logging.CmLog.Log(Logging.LoggingCategory.DiscoveryVSDK, string.Format(
                "NetworkScanVSDK.OnDeviceDetected: IP=\"{0}\"  MAC=\"{1}\"  Type=\"{2}\"  Name=\"{3}\"  ProgID=\"{4}\"",
                deviceInfo.IPAddress, mac, deviceInfo.Type, deviceInfo.Name, deviceInfo.ProgID));
        }
    }

    /// <summary>
    /// Removes the dictionary entry for the reported URL and, if a managed device has the same URL
    /// ID, sets its ZombieTTL.
    /// </summary>
    private static void OnDeviceRemoved(DeviceInfo deviceInfo)
    {
        if (deviceInfo == null)
            return;

        // avoid race condition 
        if (m_shutdown || m_freeze)
            return;

        DeviceType deviceType = GetDeviceType(deviceInfo);
        if (deviceType == 0)
            return;

        NsDevice nsDevice = CreateNsDevice(deviceInfo, "");
        bool found;
        lock (m_nsDevices)
            found = m_nsDevices.TryGetValue(deviceInfo.URL, out nsDevice);
        if (found)
        {
            IDevice device = DeviceManager.GetDeviceByUrlID(nsDevice.URL.ID);
            if (device != null)
                device.ZombieTTL = 999; // dead

            // The lock is taken again and the key is checked again, because another callback may
            // have changed the dictionary after the first lock was released.
            lock (m_nsDevices)
            {
                if (m_nsDevices.ContainsKey(deviceInfo.URL))
                {
                    m_nsDevices.Remove(deviceInfo.URL);
                }
            }
        }

        if (Logging.CmLog.Active.HasFlag( Logging.LoggingCategory.DiscoveryVSDK))
            Logging.CmLog.Log(Logging.LoggingCategory.DiscoveryVSDK, "NetworkScanVSDK.OnDeviceRemoved: " + deviceInfo.IPAddress + " MAC=\"" + deviceInfo.MacAddress +
                "\"  type=\"" + deviceInfo.Type.ToString() + "\" name=\"" + deviceInfo.Name + "\" progID=\"" + deviceInfo.ProgID + "\"");
    }

    static bool            m_shutdown   = false;
    /// <summary>
    /// Starts true, so callbacks return early until it is cleared. Stop sets it again.
    /// </summary>
    static bool            m_freeze     = true;  // avoid race condition
    /// <summary>
    /// Serializes Stop and Shutdown around access to the finder field.
    /// </summary>
    static Object          m_lock = new Object();
    static object          m_deviceFinder = null;
    /// <summary>
    /// Keyed by the finder's URL string. The dictionary object is also the lock for every read and
    /// write of its contents.
    /// </summary>
    static Dictionary<string, NsDevice> m_nsDevices = new Dictionary<string, NsDevice>();

}
}
