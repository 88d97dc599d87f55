/*
 * Answers dynamic layout keys with text values, such as "True"/"False", a number, an address, an
 * identifier or a marker for a mixed selection, from the selected devices, the current resource
 * view and its cameras. Every getter takes the same three arguments. Most getters walk the device
 * list or the view's cameras and stop at the first one that decides the answer. Several value
 * containers collapse per-device readings into one result or a multiple marker. The VCA getters
 * share VcaConfig and GPV_vcaHasCapability, which block on the camera's current profile
 * configuration, and GPV_hasTamper and GPV_hasGlobalChange build their answers by comparing the
 * strings returned by other getters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Session;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.BDMail;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Controls.ReplaceDeviceWizard.Util;
using Britetec.VidosLite.ConfigManager.Controls.VCA;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Host;
using Britetec.VidosLite.ConfigManager.Nvr.Controllers;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Cameras;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Primus;
using Britetec.VidosLite.ConfigManager.RssFilter;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Uc;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.WebServices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public partial class DynLayoutTools
  {
    /// <summary>
    /// Feeds the byte at index 1 of every device's AdInOutCom value into one container and returns
    /// "-1" for an empty list or when the container reports MultipleValue after the loop, otherwise
    /// the single byte as text.
    /// </summary>
    private static string GPV_serialportfunction(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "-1";
      ByteValueContainer byteValueContainer = new ByteValueContainer();
      RcpPlusValue rcpPlusValue = (RcpPlusValue) null;
      foreach (IDevice device in devices)
      {
        rcpPlusValue = device.GetDeviceValue(OpCode.AdInOutCom);
        byteValueContainer.Value = rcpPlusValue.GetByte((ushort) 1);
      }
      return byteValueContainer.MultipleValue ? "-1" : byteValueContainer.Value.ToString();
    }

    /// <summary>
    /// True only when the view is a LineResourceView, and False for a null view.
    /// </summary>
    private static string GPV_gridview(ArrayList devices, IResourceView iResourceView, string key)
    {
      return iResourceView == null ? bool.FalseString : (iResourceView is LineResourceView ? bool.TrueString : bool.FalseString);
    }

    /// <summary>
    /// True only when the view's Resource is SystemDevices, and False for a null view.
    /// </summary>
    private static string GPV_resview_systemdevices(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return iResourceView == null ? bool.FalseString : (iResourceView.Resource == CM_Resource.SystemDevices ? bool.TrueString : bool.FalseString);
    }

    /// <summary>
    /// Yields the root configuration device's IP address only when the root system config is of
    /// server type, otherwise an empty string.
    /// </summary>
    private static string GPV_dbserver(ArrayList devices, IResourceView iResourceView, string key)
    {
      return SystemConfigCollection.IsRootSystemConfigTypeServer ? ((IDeviceBase) SystemConfigCollection.RootSystemConfig.Device).URL.IpAddress : "";
    }

    /// <summary>
    /// Requires a non-null view. Any parent device in the targets makes the result False before the
    /// configuration is looked at. Otherwise the result is True only when a current system config
    /// exists and is not ReadOnly.
    /// </summary>
    private static string GPV_isdbwritable(ArrayList devices, IResourceView iResourceView, string key)
    {
      if (iResourceView.Targets.Parents != null && iResourceView.Targets.Parents.Devices.Count<IDevice>() > 0)
        return bool.FalseString;
      ISystemConfig isystemConfig = iResourceView.CurrentISystemConfig;
      return (isystemConfig != null && !isystemConfig.ReadOnly).ToString();
    }

    /// <summary>
    /// Returns "" for no devices, the single device's HttpUrl for one, and the "__MULTIPLE__"
    /// marker for two or more.
    /// </summary>
    private static string GPV_device_http_url(ArrayList devices, IResourceView iResourceView, string key)
    {
      switch (devices.Count)
      {
        case 0:
          return "";
        case 1:
          return ((IDevice) devices[0]).HttpUrl;
        default:
          return "__MULTIPLE__";
      }
    }

    /// <summary>
    /// Same count rule as the URL getters, but a selection of two or more devices is marked
    /// "&lt;multiple&gt;" rather than "__MULTIPLE__".
    /// </summary>
    private static string GPV_device_mac(ArrayList devices, IResourceView iResourceView, string key)
    {
      switch (devices.Count)
      {
        case 0:
          return "";
        case 1:
          return ((IDevice) devices[0]).MacAddress;
        default:
          return "<multiple>";
      }
    }

    /// <summary>
    /// Returns "" for no devices, the single device's URL ID for one, and "__MULTIPLE__" for two or
    /// more.
    /// </summary>
    private static string GPV_device_url_id(ArrayList devices, IResourceView iResourceView, string key)
    {
      switch (devices.Count)
      {
        case 0:
          return "";
        case 1:
          return ((IDeviceBase) (IDevice) devices[0]).URL.ID;
        default:
          return "__MULTIPLE__";
      }
    }

    /// <summary>
    /// Ignores all arguments and returns the configured tool path from the settings.
    /// </summary>
    private static string GPV_divar_ct_exe(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return Settings.Settings.DivarConfigToolExe;
    }

    /// <summary>
    /// Requires a non-null view. True only when the current system config exists and its Type is
    /// Server.
    /// </summary>
    private static string GPV_vrmconfig(ArrayList devices, IResourceView iResourceView, string key)
    {
      return (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.Type == SCDBType.Server).ToString();
    }

    /// <summary>
    /// Folds the connection role of each device's system config into one word. Devices without a
    /// connected config are skipped. For example, connected master plus connected backup gives
    /// "multiple", disconnected plus master gives "master", and nothing connected gives "none".
    /// </summary>
    private static string GPV_vrmMode(ArrayList devices, IResourceView iResourceView, string key)
    {
      if (devices.Count == 0)
        return "none";
      string str = "none";
      foreach (IDevice device in devices)
      {
        ISystemConfig systemConfig = SystemConfigCollection.Get(((IDeviceBase) device).URL.ID);
        if (systemConfig != null && systemConfig.ConnectionStatus == SCDBConnectionStatus.Connected)
        {
          // A connected backup server counts as "failOver" and any other connected server counts
          // as "master".
          string strB = systemConfig.IsBackupServer ? "failOver" : "master";
          if (str == "none")
            str = strB;
          else if (str != strB)
          {
            str = "multiple";
            break;
          }
        }
      }
      return str;
    }

    /// <summary>
    /// Only the first device that has a system config decides the result: "True" when its
    /// ManagedRecordingInstance equals 2. Later devices are not consulted, and "False" results when
    /// no device has a config.
    /// </summary>
    private static string GPV_issecondaryserver(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "False";
      foreach (IDevice device in devices)
      {
        ISystemConfig systemConfig = SystemConfigCollection.Get(((IDeviceBase) device).URL.ID);
        if (systemConfig != null)
          return (systemConfig.ManagedRecordingInstance == 2).ToString();
      }
      return "False";
    }

    /// <summary>
    /// True as soon as any device has the HdRecordingActive bit set in its HdRecordingActive flags,
    /// otherwise False.
    /// </summary>
    private static string GPV_hdrecordingactive(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "False";
      foreach (IDevice device in devices)
      {
        if ((device.HdRecordingActive & DisableConditionEnum.HdRecordingActive) != DisableConditionEnum.None)
          return "True";
      }
      return "False";
    }

    /// <summary>
    /// Devices without an ONVIF device class are skipped. For the others, the profile string from
    /// the XML device details is used when it exists. Otherwise the letters are derived from the
    /// available-services string, for example services "Recording, Media" give "G, S". The result
    /// is "&lt;multiple&gt;" when the container reports MultipleValue.
    /// </summary>
    public static string GPV_supported_onvif_profiles(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "";
      StringValueContainer stringValueContainer = new StringValueContainer();
      foreach (IDevice device in devices)
      {
        if (device.OnvifDeviceClass != null)
        {
          if (device.XmlDeviceDetails != null && device.XmlDeviceDetails.OnvifProfiles != null)
          {
            stringValueContainer.Value = device.XmlDeviceDetails.OnvifProfiles;
          }
          else
          {
            string availableServicesString = device.OnvifDeviceClass.GetAvailableServicesString();
            StringBuilder stringBuilder = new StringBuilder();
            // The SortedList enumerates by key, so the letters always come out in the order G, S,
            // T, however they were added.
            SortedList<string, string> sortedList = new SortedList<string, string>();
            sortedList.Add("G", "Recording");
            sortedList.Add("S", "Media");
            sortedList.Add("T", "Media2");
            foreach (KeyValuePair<string, string> keyValuePair in sortedList)
            {
              // This is a substring test, so a services string that mentions only "Media2" also
              // matches "Media" and yields "S, T".
              if (availableServicesString.Contains(keyValuePair.Value))
              {
                if (stringBuilder.Length > 0)
                  stringBuilder.Append(", ");
                stringBuilder.Append(keyValuePair.Key);
              }
            }
            stringValueContainer.Value = stringBuilder.ToString();
          }
        }
      }
      return stringValueContainer.MultipleValue ? "<multiple>" : stringValueContainer.Value;
    }

    /// <summary>
    /// Devices without an ONVIF class are skipped. The raw services strings of the rest are
    /// compared through the container, which gives "&lt;multiple&gt;" when it reports
    /// MultipleValue.
    /// </summary>
    public static string GPV_supported_onvif_services(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "";
      StringValueContainer stringValueContainer = new StringValueContainer();
      foreach (IDevice device in devices)
      {
        if (device.OnvifDeviceClass != null)
          stringValueContainer.Value = device.OnvifDeviceClass.GetAvailableServicesString();
      }
      return stringValueContainer.MultipleValue ? "<multiple>" : stringValueContainer.Value;
    }

    /// <summary>
    /// Returns "" for a null view, a null pool list or no pools, the single pool's ID for one pool,
    /// and "__MULTIPLE__" for two or more.
    /// </summary>
    private static string GPV_pool_id(ArrayList devices, IResourceView iResourceView, string key)
    {
      if (iResourceView == null || iResourceView.Targets.Pools == null)
        return "";
      switch (iResourceView.Targets.Pools.Count)
      {
        case 0:
          return "";
        case 1:
          return iResourceView.Targets.Pools[0].ID.ToString();
        default:
          return "__MULTIPLE__";
      }
    }

    /// <summary>
    /// Returns the current system config's ID only when that config exists and its database is
    /// open, otherwise "".
    /// </summary>
    private static string GPV_curr_system_config_id(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return "";
      ISystemConfig isystemConfig = iResourceView.CurrentISystemConfig;
      if (isystemConfig == null || !isystemConfig.IsDBOpen)
        return "";
      return isystemConfig.ID;
    }

    /// <summary>
    /// False for a null view, no config, a closed database, missing license information or an
    /// expired license type. Every other case is True.
    /// </summary>
    private static string GPV_curr_system_config_license_valid(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.FalseString;
      ISystemConfig isystemConfig = iResourceView.CurrentISystemConfig;
      return isystemConfig == null || !isystemConfig.IsDBOpen || isystemConfig.VrmLicenseInformation == null || isystemConfig.VrmLicenseInformation.Type == VrmLicenseInformation.LicenceTypeEn.LicenseExpired ? bool.FalseString : bool.TrueString;
    }

    /// <summary>
    /// True only when every device has an RCPP device class. An empty list, or the first device
    /// without one, gives False.
    /// </summary>
    private static string GPV_support_protocol_rcpp(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return bool.FalseString;
      foreach (IDevice device in devices)
      {
        if (device.RcppDeviceClass == null)
          return bool.FalseString;
      }
      return bool.TrueString;
    }

    /// <summary>
    /// True only when the view and its targets exist and the selection mode is Devices.
    /// </summary>
    private static string GPV_targetmode_devices(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return iResourceView == null || iResourceView.Targets == null || iResourceView.Targets.SelectionMode != TargetMode.Devices ? bool.FalseString : bool.TrueString;
    }

    /// <summary>
    /// True only when the view and its targets exist and the selection mode is VideoInputs.
    /// </summary>
    private static string GPV_targetmode_videoinputs(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return iResourceView == null || iResourceView.Targets == null || iResourceView.Targets.SelectionMode != TargetMode.VideoInputs ? bool.FalseString : bool.TrueString;
    }

    /// <summary>
    /// Classifies the ratio of the Int16 at byte offset 2 to the Int16 at offset 4 of
    /// ConfEncCurRes. A null array returns "" at once, and a zero divisor returns "16:9" at once.
    /// For example, 800/800 gives "1:1", 640/480 ≈ 1.33 gives "4:3", 1920/1080 ≈ 1.78 gives "16:9",
    /// and 1080/1920 ≈ 0.56, below 0.65, also gives "16:9".
    /// </summary>
    public static string GPV_aspectratio_conf_enc_cur_res(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "";
      StringValueContainer stringValueContainer = new StringValueContainer();
      foreach (IDevice device in devices)
      {
        byte[] byteArray = device.GetDeviceValue(OpCode.ConfEncCurRes).GetByteArray(0);
        if (byteArray == null)
          return "";
        int int16_1 = ConvertArray.ToInt16(byteArray, 2);
        int int16_2 = ConvertArray.ToInt16(byteArray, 4);
        if (int16_2 == 0)
          return "16:9";
        float num = (float) int16_1 / (float) int16_2;
        if ((double) num == 1.0)
          stringValueContainer.Value = "1:1";
        else
          stringValueContainer.Value = (double) num < 1.5 && (double) num > 0.65 ? "4:3" : "16:9";
      }
      return stringValueContainer.Value;
    }

    /// <summary>
    /// False as soon as a device lacks an ONVIF class or has DynDNS off. When every device passes,
    /// the answer is the lower-case "true".
    /// </summary>
    private static string GPV_dyndns(ArrayList devices, IResourceView iResourceView, string key)
    {
      if (devices.Count == 0)
        return bool.FalseString;
      foreach (IDevice device in devices)
      {
        if (device.OnvifDeviceClass == null || !device.OnvifDeviceClass.OnvifDeviceInfo.DynDNS)
          return "False";
      }
      return bool.TrueString.ToLower();
    }

    /// <summary>
    /// Every device must be one of the four listed types and must have cluster group items. At
    /// least one item must resolve, by IP and MAC, to a MicOutdoorInt7000. Any other device type,
    /// an empty cluster or no such match makes the whole answer False.
    /// </summary>
    public static string GPV_mic_ip_7k_con_to_vjt7k(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return bool.FalseString;
      foreach (IDevice device in devices)
      {
        switch (((IDeviceBase) device).Type)
        {
          case DeviceType.MicIpStarMotion:
          case DeviceType.MicIpStarDynamic:
          case DeviceType.MicIpStarDome:
          case DeviceType.MicIpStarStaticDome:
            if (((IDeviceBase) device).ClusterGroupSettings == null || ((IDeviceBase) device).ClusterGroupSettings.Items.Count == 0)
              return bool.FalseString;
            // Holds the type of the last resolved cluster device. It stays Invalid when no item
            // resolves, and the loop breaks as soon as a MicOutdoorInt7000 is found, so the check
            // below sees it.
            DeviceType type = DeviceType.Invalid;
            foreach (ClusterGroupSettingsItem cgsItem in (IEnumerable<ClusterGroupSettingsItem>) ((IDeviceBase) device).ClusterGroupSettings.Items)
            {
              if (cgsItem != null)
              {
                IDevice deviceByIpAndMacAddress = DeviceManager.GetDeviceByIpAndMacAddress(cgsItem.IpAddress, cgsItem.MacAddress);
                if (deviceByIpAndMacAddress != null)
                {
                  type = ((IDeviceBase) deviceByIpAndMacAddress).Type;
                  if (((IDeviceBase) deviceByIpAndMacAddress).Type == DeviceType.MicOutdoorInt7000)
                    break;
                }
              }
            }
            if (type != DeviceType.MicOutdoorInt7000)
              return bool.FalseString;
            // The continue applies to the outer device loop, so the next device is checked instead
            // of leaving the switch with a result.
            continue;
          default:
            return bool.FalseString;
        }
      }
      return bool.TrueString;
    }

    /// <summary>
    /// Looks only at the first device and walks its cluster items, skipping the item with the
    /// device's own IP address. The first other item that is not a known device returns its bare IP
    /// address. A known MicOutdoorInt7000 returns its HttpUrl. Known devices of other types are
    /// passed over, and "" is returned when nothing matches.
    /// </summary>
    public static string GPV_masterurl_vjt7k(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "";
      IDevice device1 = (IDevice) devices[0];
      if (device1 == null)
        return "";
      if (((IDeviceBase) device1).ClusterGroupSettings == null || ((IDeviceBase) device1).ClusterGroupSettings.Items.Count == 0)
        return "";
      foreach (ClusterGroupSettingsItem cgsItem in (IEnumerable<ClusterGroupSettingsItem>) ((IDeviceBase) device1).ClusterGroupSettings.Items)
      {
        if (cgsItem != null && cgsItem.IpAddress != ((IDeviceBase) device1).URL.IpAddress)
        {
          IDevice deviceByIpAndMacAddress = DeviceManager.GetDeviceByIpAndMacAddress(cgsItem.IpAddress, cgsItem.MacAddress);
          if (deviceByIpAndMacAddress == null)
            return cgsItem.IpAddress;
          if (((IDeviceBase) deviceByIpAndMacAddress).Type == DeviceType.MicOutdoorInt7000)
            return deviceByIpAndMacAddress.HttpUrl;
        }
      }
      return "";
    }

    /// <summary>
    /// Returns the translated multiple text as soon as two serial numbers differ in the container,
    /// otherwise the common serial number. An empty list gives "".
    /// </summary>
    public static string GPV_deviceserialnumber(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "";
      StringValueContainer stringValueContainer = new StringValueContainer();
      foreach (IDevice device in devices)
      {
        stringValueContainer.Value = device.SerialNumber;
        if (stringValueContainer.MultipleValue)
          return Translations.Multiple;
      }
      return stringValueContainer.Value;
    }

    /// <summary>
    /// Fetches the VCA configuration of one profile. Any exception is swallowed and turned into
    /// null, which callers treat as "not available". ConfigureAwait(false) keeps the continuation
    /// off the captured context, which the callers' blocking GetAwaiter().GetResult() needs to
    /// avoid a deadlock on a UI thread.
    /// </summary>
    private static async Task<VCAConfigProfile> VcaConfig(uint profile, Camera camera)
    {
      try
      {
        return await camera.GetProfileConfig(profile).ConfigureAwait(false);
      }
      catch (Exception)
      {
      }
      return (VCAConfigProfile) null;
    }

    /// <summary>
    /// Each camera needs a non-negative current profile, a loaded configuration and tag 31 with at
    /// least one byte, or the answer is False. In each byte, the upper seven bits name a capability
    /// and the lowest bit says whether it is on. For example, 37 means capability 18, on. A
    /// capability missing from the list takes defaultValue. With no cameras the loop is skipped and
    /// the answer is True.
    /// </summary>
    private static string GPV_vcaHasCapability(
      ArrayList devices,
      IResourceView iResourceView,
      string key,
      byte capability,
      bool defaultValue)
    {
      foreach (Camera camera in Cameras(iResourceView))
      {
        int currentProfile = camera.Lock.CurrentProfile;
        if (currentProfile < 0)
          return bool.FalseString;
        // This blocks the calling thread until the profile configuration has been fetched, for
        // every camera in turn.
        VCAConfigProfile result = VcaConfig((uint) currentProfile, camera).GetAwaiter().GetResult();
        if (result == null)
          return bool.FalseString;
        if (!result.VcaTags.TryGetValue((ushort) 31, out byte[] _value) || _value == null || _value.Length < 1)
          return bool.FalseString;
        bool flag = defaultValue;
        foreach (byte num in _value)
        {
          if ((int) (byte) ((uint) num >> 1) == (int) capability)
          {
            flag = ((int) num & 1) != 0;
            break;
          }
        }
        if (!flag)
          return bool.FalseString;
      }
      return bool.TrueString;
    }

    /// <summary>
    /// False for a null view, no devices or no VCA cameras. It is also False when a thermal-feature
    /// camera sits on a device with unknown capabilities or a single video input, or when that
    /// camera is ID 2 of a MicIpFusion9000i. Otherwise capability 18 (default on) must hold and
    /// GPV_isFireAlgo must answer False.
    /// </summary>
    private static string GPV_hasGlobalChange(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.FalseString;
      if (devices.Count == 0)
        return bool.FalseString;
      IEnumerable<Camera> cameras = VCACameras(iResourceView);
      if (cameras == null || cameras.Count<Camera>() == 0)
        return bool.FalseString;
      foreach (Camera camera in cameras)
      {
        if (camera.Device.TypeInfo.FeatureSet.HasFlag((Enum) DeviceFeature.Thermal))
        {
          if (camera.Device.Capabilities == null || camera.Device.Capabilities.VideoInputCount == 1)
            return bool.FalseString;
          if (camera.Device.Type == DeviceType.MicIpFusion9000i && camera.ID == 2)
            return bool.FalseString;
        }
      }
      if (GPV_vcaHasCapability(devices, iResourceView, key, (byte) 18, true) == bool.FalseString)
        return bool.FalseString;
      // Compares strings, so any answer from GPV_isFireAlgo other than exactly "False" makes this
      // getter answer False.
      return (GPV_isFireAlgo(devices, iResourceView, key) == bool.FalseString).ToString();
    }

    /// <summary>
    /// Each camera's first byte of tag 70 must be present and agree. For example, 2 and 2 give "2",
    /// while 2 and 0 give "-1". A missing profile, configuration or tag, or no cameras at all,
    /// gives "-1".
    /// </summary>
    private static string GPV_vcaTrackingMode(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      int num = -1;
      foreach (Camera camera in Cameras(iResourceView))
      {
        int currentProfile = camera.Lock.CurrentProfile;
        if (currentProfile < 0)
          return "-1";
        VCAConfigProfile result = VcaConfig((uint) currentProfile, camera).GetAwaiter().GetResult();
        if (result == null)
          return "-1";
        if (!result.VcaTags.TryGetValue((ushort) 70, out byte[] _value) || _value == null || _value.Length < 1)
          return "-1";
        if (num < 0)
          num = (int) _value[0];
        else if (num != (int) _value[0])
          return "-1";
      }
      return num.ToString();
    }

    public static string GPV_vcaHasShipTracking3D(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      // The default false means a camera whose capability list omits this entry counts as lacking
      // it.
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 32, false);
    }

    public static string GPV_vcaHasAppearanceTracking3D(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 33, false);
    }

    private static string GPV_vcaHasSnapshot(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 25, false);
    }

    private static string GPV_vcaHasPerimeterDetector(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 22, false);
    }

    public static string GPV_vcaHasRemoteGunVerification(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 29, false);
    }

    private static string GPV_vcaHasFaceDetection(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 4, false);
    }

    private static string GPV_vcaHasIdleRemoved(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      // Unlike most wrappers here, the default is true, so a camera that does not list this
      // capability counts as having it.
      return DynLayoutTools.GPV_vcaHasCapability(devices, iResourceView, key, (byte) 6, true);
    }

    /// <summary>
    /// Only checks that tag 101 exists with at least one byte on every camera; the byte values are
    /// not inspected. No cameras gives True.
    /// </summary>
    private static string GPV_vcaHasTrailerDetection(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      foreach (Camera camera in Cameras(iResourceView))
      {
        int currentProfile = camera.Lock.CurrentProfile;
        if (currentProfile < 0)
          return bool.FalseString;
        VCAConfigProfile result = VcaConfig((uint) currentProfile, camera).GetAwaiter().GetResult();
        if (result == null)
          return bool.FalseString;
        if (!result.VcaTags.TryGetValue((ushort) 101, out byte[] _value) || _value == null || _value.Length < 1)
          return bool.FalseString;
      }
      return bool.TrueString;
    }

    /// <summary>
    /// A null view or an empty device list gives True. A thermal-feature camera on a single-input
    /// device (or one without capabilities), or on the two listed Dinion thermal types, gives True
    /// at once. Other cameras are counted when they are ID 2 of a MicIpFusion9000i or carry thermal
    /// video. The answer is True only when that count equals the number of devices, not cameras.
    /// </summary>
    private static string GPV_isthermallineselected(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.TrueString;
      if (devices.Count == 0)
        return bool.TrueString;
      int num1 = 0;
      foreach (Camera camera in Cameras(iResourceView))
      {
        if (camera.Device.TypeInfo.FeatureSet.HasFlag((Enum) DeviceFeature.Thermal))
        {
          if (camera.Device.Capabilities == null || camera.Device.Capabilities.VideoInputCount == 1)
            return bool.TrueString;
          if (camera.Device.Type == DeviceType.DinionIpThermal8000 || camera.Device.Type == DeviceType.DinionIpThermal9000)
            return bool.TrueString;
        }
        else if ((camera.Device.Type == DeviceType.MicIpFusion9000i || camera.Device.Type == DeviceType.MicIpFusion9000i) && camera.ID == 2 || camera.IsThermalVideo)
          ++num1;
      }
      return num1 != devices.Count ? bool.FalseString : bool.TrueString;
    }

    /// <summary>
    /// The order of the checks decides the answer. Hidden VCA pages or a grid view force False
    /// first. Support for reference orientation or a global change then force True. Otherwise
    /// capability 7 (default on) must hold while no thermal line is selected.
    /// </summary>
    private static string GPV_hasTamper(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.FalseString;
      if (devices.Count == 0)
        return bool.FalseString;
      if (DynLayoutTools.GPV_hideVcaPages(devices, iResourceView, key) == bool.TrueString)
        return bool.FalseString;
      if (DynLayoutTools.GPV_gridview(devices, iResourceView, key) == bool.TrueString)
        return bool.FalseString;
      if (DynLayoutTools.GPV_supportReferenceOrientation(devices, iResourceView, key) == bool.TrueString)
        return bool.TrueString;
      if (GPV_hasGlobalChange(devices, iResourceView, key) == bool.TrueString)
        return bool.TrueString;
      return GPV_vcaHasCapability(devices, iResourceView, key, (byte) 7, true) == bool.TrueString && GPV_isthermallineselected(devices, iResourceView, key) == bool.FalseString ? bool.TrueString : bool.FalseString;
    }

    /// <summary>
    /// Every camera needs a non-negative profile, a loaded configuration and tag 90 with at least
    /// two bytes. No cameras gives True.
    /// </summary>
    private static string GPV_hasOutputClass(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.FalseString;
      if (devices.Count == 0)
        return bool.FalseString;
      foreach (Camera camera in Cameras(iResourceView))
      {
        int currentProfile = camera.Lock.CurrentProfile;
        if (currentProfile < 0)
          return bool.FalseString;
        VCAConfigProfile result = VcaConfig((uint) currentProfile, camera).GetAwaiter().GetResult();
        if (result == null)
          return bool.FalseString;
        if (!result.VcaTags.TryGetValue((ushort) 90, out byte[] _value) || _value == null || _value.Length < 2)
          return bool.FalseString;
      }
      return bool.TrueString;
    }

    /// <summary>
    /// A null view or no devices gives True. Outside VideoInputs selection mode the answer is
    /// False, and otherwise it is True if any camera has VirtualLine set.
    /// </summary>
    private static string GPV_isvirtuallineselected(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.TrueString;
      if (devices.Count == 0)
        return bool.TrueString;
      if (iResourceView.Targets.SelectionMode != TargetMode.VideoInputs)
        return bool.FalseString;
      foreach (Camera camera in Cameras(iResourceView))
      {
        if (camera.VirtualLine)
          return bool.TrueString;
      }
      return bool.FalseString;
    }

    /// <summary>
    /// Each camera's device must report a DewarpingMap with a non-null array at the camera's ID, or
    /// the answer is False. The answer is True only when every camera's array is non-empty, found
    /// by comparing the count with a second enumeration of Cameras. For example, two cameras with
    /// one empty array give False.
    /// </summary>
    private static string GPV_dewarpingavailable(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (iResourceView == null)
        return bool.FalseString;
      if (devices.Count == 0)
        return bool.FalseString;
      int num = 0;
      foreach (Camera camera in Cameras(iResourceView))
      {
        RcpPlusValue deviceValue = camera.Device.GetDeviceValue(OpCode.DewarpingMap);
        if (deviceValue == null)
          return bool.FalseString;
        byte[] byteArray = deviceValue.GetByteArray((ushort) camera.ID);
        if (byteArray == null)
          return bool.FalseString;
        if (byteArray.Length != 0)
          ++num;
      }
      return num != Cameras(iResourceView).Count<Camera>() ? bool.FalseString : bool.TrueString;
    }

    /// <summary>
    /// An empty argument list gives True. Otherwise it walks the view's target devices, not the
    /// devices argument, and answers True on the first one with at least one virtual line.
    /// </summary>
    private static string GPV_devhasvirtuallines(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return bool.TrueString;
      foreach (IDevice device in (IEnumerable<IDevice>) iResourceView.Targets.Devices)
      {
        if (device.ConfVirtualLines != null && device.ConfVirtualLines.LinesCount > 0)
          return bool.TrueString;
      }
      return bool.FalseString;
    }

    private static string GPV_ispoelicense(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      // Converts the result of GPV_isPoeLicense to text with ToString.
      return DynLayoutTools.GPV_isPoeLicense(devices, iResourceView, key).ToString();
    }

    /// <summary>
    /// Reads the integer at index 0 of each device's ConfLedCaps. The answer is "-1" as soon as the
    /// container reports MultipleValue, otherwise the container's String.
    /// </summary>
    private static string GPV_confledcaps(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return "-1";
      Int32ValueContainer int32ValueContainer = new Int32ValueContainer();
      RcpPlusValue rcpPlusValue = (RcpPlusValue) null;
      foreach (IDevice device in devices)
      {
        rcpPlusValue = device.GetDeviceValue(OpCode.ConfLedCaps);
        int32ValueContainer.Value = rcpPlusValue.GetInt((ushort) 0);
        if (int32ValueContainer.MultipleValue)
          return "-1";
      }
      return !int32ValueContainer.MultipleValue ? int32ValueContainer.String : "-1";
    }

    /// <summary>
    /// True as soon as any device type maps to the OEM name compared here, and False for an empty
    /// list or no match.
    /// </summary>
    private static string GPV_sel_dev_cont_oem_cydatix(
      ArrayList devices,
      IResourceView iResourceView,
      string key)
    {
      if (devices.Count == 0)
        return bool.FalseString;
      foreach (IDevice device in devices)
      {
        if (DeviceTypes.GetOemName(((IDeviceBase) device).Type) == OemName.CYDATIX)
          return bool.TrueString;
      }
      return bool.FalseString;
    }
  }
}
