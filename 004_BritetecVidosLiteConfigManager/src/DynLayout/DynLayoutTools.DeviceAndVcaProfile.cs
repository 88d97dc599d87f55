/*
 * Answers questions about the current selection with strings for a dynamic settings layout: device
 * addresses and serial numbers, ONVIF profiles and services, VRM (recording server) mode and
 * licensing, aspect ratio, camera clustering, and video analytics features. Every GPV_ method
 * takes the selected device list, the current resource view and a key, and returns a string. Most
 * answers are bool.TrueString or bool.FalseString. Empty selections give "", "-1", "none" or
 * False. Mixed selections give a marker ("__MULTIPLE__", "<multiple>" or Translations.Multiple) or
 * "-1". Several analytics checks build on each other: GPV_hasTamper and GPV_hasGlobalChange
 * combine the capability, thermal and grid-view checks, and every analytics query fetches the
 * camera's current profile through VcaConfig, waiting for it synchronously.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout {
    using Collections.ValueContainer;
    using Controls;
    using Controls.DynLayout;
    using DynLayout.GridView;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
    using MivoTra.VideoSystems.RcppNet.Abstractions;
    using RcppTools;
    using Resources;
    using Resources.Devices;
    using Settings;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using SystemConfig;
    using Utility;

    public partial class DynLayoutTools {
        /// <summary>
        /// Reads byte 1 of each device's SER_PORT_FUNCTION value into a ByteValueContainer. The
        /// result is "-1" when nothing is selected or when the container reports that the devices
        /// differ; otherwise it is the shared byte as decimal text.
        /// </summary>
        private static string GPV_serialportfunction(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "-1";
            }
            ByteValueContainer serPortFunc = new ByteValueContainer();
            RcpPlusValue value = null;
            foreach (IDevice iDevice in devices) {
                value = iDevice.GetDeviceValue(OpCode.SER_PORT_FUNCTION);
                serPortFunc.Value = value.GetByte(1);
            }
            if (serPortFunc.MultipleValue) {
                return "-1";
            }
            return serPortFunc.Value.ToString();
        }


        /// <summary>
        /// True only when a resource view exists and it is a LineResourceView; any other view type,
        /// or no view, gives False.
        /// </summary>
        private static string GPV_gridview(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView == null) {
                return bool.FalseString;
            }
            if (iResourceView is LineResourceView) {
                return bool.TrueString;
            }
            return bool.FalseString;
        }
        /// <summary>
        /// True only when the view's resource is CM_Resource.SystemDevices; no view gives False.
        /// </summary>
        private static string GPV_resview_systemdevices(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView == null) {
                return bool.FalseString;
            }
            if (iResourceView.Resource == CM_Resource.SystemDevices) {
                return bool.TrueString;
            }
            return bool.FalseString;
        }
        /// <summary>
        /// Ignores its arguments and reads global state. It gives the IP address of the root system
        /// config's device when that root config is of the server type, and "" otherwise.
        /// </summary>
        private static string GPV_dbserver(ArrayList devices, IResourceView iResourceView, string key) {
            if (SystemConfigCollection.IsRootSystemConfigTypeServer) {
                return ((IDeviceBase)SystemConfigCollection.RootSystemConfig.Device).URL.IpAddress;
            }
            return "";
        }
        /// <summary>
        /// A view whose target parents include at least one device is reported as not writable
        /// before the system config is consulted. Otherwise the answer is True only when a current
        /// system config exists and is not read-only.
        /// </summary>
        private static string GPV_isdbwritable(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView.Targets.Parents != null && iResourceView.Targets.Parents.Devices.Count() > 0) {
                return bool.FalseString;
            }
            ISystemConfig systemConfig = iResourceView.CurrentISystemConfig;
            return (systemConfig != null && !systemConfig.ReadOnly).ToString();
        }
        /// <summary>
        /// Returns a single device's HTTP URL. An empty selection gives "", and more than one
        /// device gives the "__MULTIPLE__" marker.
        /// </summary>
        private static string GPV_device_http_url(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }
            if (devices.Count != 1) {
                return "__MULTIPLE__";
            }

            return ((IDevice)devices[0]).HttpUrl;
        }
        /// <summary>
        /// Same single-device pattern as GPV_device_http_url, but a multi-selection returns
        /// "&lt;multiple&gt;" rather than "__MULTIPLE__".
        /// </summary>
        private static string GPV_device_mac(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }
            if (devices.Count != 1) {
                return "<multiple>";
            }
            return ((IDevice)devices[0]).MacAddress;
        }
        /// <summary>
        /// Returns the URL ID of the single selected device, with the same "" and "__MULTIPLE__"
        /// rules as the HTTP URL query.
        /// </summary>
        private static string GPV_device_url_id(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }
            if (devices.Count != 1) {
                return "__MULTIPLE__";
            }
            return ((IDeviceBase)(IDevice)devices[0]).URL.ID;
        }
        /// <summary>
        /// Returns the configured DIVAR config tool executable path regardless of selection.
        /// </summary>
        private static string GPV_divar_ct_exe(ArrayList devices, IResourceView iResourceView, string key) {
            return Settings.DivarConfigToolExe;
        }
        /// <summary>
        /// True when the view's current system config exists and is of type SCDBType.Server; the
        /// view itself must not be null.
        /// </summary>
        private static string GPV_vrmconfig(ArrayList devices, IResourceView iResourceView, string key) {
            return (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.Type == SCDBType.Server).ToString();
        }
        /// <summary>
        /// Combines the VRM role of every connected device into one word. Example: two connected
        /// primaries give "master"; one primary and one backup give "multiple"; a selection with no
        /// connected device stays "none".
        /// </summary>
        private static string GPV_vrmMode(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "none";
            }
            string vrmMode = "none";
            foreach (IDevice device in devices) {
                // get system config
                var sysCfg = SystemConfigCollection.Get(((IDeviceBase)device).URL.ID);

                // check if device is currently connected to VRM
                if (sysCfg is null || sysCfg.ConnectionStatus != SCDBConnectionStatus.Connected) {
                    // Devices without a system config, or whose config is not connected, are left
                    // out and do not affect the combined mode.
                    continue;
                }

                // The first connected device sets the mode. A later device with the other role
                // switches the answer to "multiple" and stops the loop, since no later device can
                // change that.
                string mode = sysCfg.IsBackupServer ? "failOver" : "master";
                if (vrmMode == "none") {
                    vrmMode = mode;
                }
                else if (vrmMode != mode) {
                    vrmMode = "multiple";
                    break;
                }
            }
            return vrmMode;
        }
        /// <summary>
        /// Only the first device that has a system config decides the answer, and later devices are
        /// not examined. That config counts as secondary when its ManagedRecordingInstance equals
        /// 2.
        /// </summary>
        private static string GPV_issecondaryserver(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return bool.FalseString;
            }
            foreach (IDevice device in devices) {
                var systemConfig = SystemConfigCollection.Get(((IDeviceBase)device).URL.ID);
                if (systemConfig is not null) {
                    bool isSecondaryServer = (systemConfig.ManagedRecordingInstance == 2);
                    return isSecondaryServer.ToString();
                }
            }
            return bool.FalseString;
        }
        /// <summary>
        /// Tests the HdRecordingActive flag bit of each device's HdRecordingActive mask; one device
        /// with the bit set is enough for True.
        /// </summary>
        private static string GPV_hdrecordingactive(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return bool.FalseString;
            }
            foreach (IDevice device in devices) {
                if ((device.HdRecordingActive & Controls.DynLayout.Util.DisableConditionEnum.HdRecordingActive) != 0) {
                    return bool.TrueString;
                }
            }
            return bool.FalseString;
        }
        /// <summary>
        /// Collects each ONVIF device's supported profile letters into a StringValueContainer and
        /// returns "&lt;multiple&gt;" when the devices disagree. Devices without an
        /// OnvifDeviceClass do not contribute, so a selection with no ONVIF device returns the
        /// container's unset Value.
        /// </summary>
        public static string GPV_supported_onvif_profiles(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }
            StringValueContainer supportedProfiles = new StringValueContainer();

            foreach (var device in devices) {
                if (((IDevice)device).OnvifDeviceClass == null) {
                    continue;
                }

                // Erstmal die eigentlichen vom jeweiligen Device unterstützten Profile
                if (((IDevice)device).XmlDeviceDetails is not null && ((IDevice)device).XmlDeviceDetails.OnvifProfiles is not null) {
                    // Profiles listed in the device's XML details take precedence over letters
                    // derived from the live service list.
                    supportedProfiles.Value = ((IDevice)device).XmlDeviceDetails.OnvifProfiles;
                }
                else {
                    string provisionalSupportedProfiles = ((IDevice)device).OnvifDeviceClass.GetAvailableServicesString();

                    // SortedList keeps its keys in order, so the letters always come out as G, S,
                    // T. Example: a services string that mentions Recording and Media gives "G,
                    // S".
                    SortedList<string, string>
                        patternLetterMap =
                            new SortedList<string, string> {
                                { "G", "Recording" }, { "S", "Media" }, { "T", "Media2" }
                            };

                    // Build supported Onvif profiles according to provisionally supported Onvif profiles
                    StringBuilder resultingOnvifProfileLetters = new StringBuilder();

                    foreach (KeyValuePair<string, string> kvp in patternLetterMap) {
                        // This is a substring test, so a services string containing "Media2" also
                        // matches "Media". Example: "Recording Media2" yields "G, S, T".
                        if (provisionalSupportedProfiles.Contains(kvp.Value)) {
                            if (resultingOnvifProfileLetters.Length > 0) {
                                resultingOnvifProfileLetters.Append(", ");
                            }

                            resultingOnvifProfileLetters.Append(kvp.Key);
                        }
                    }

                    supportedProfiles.Value = resultingOnvifProfileLetters.ToString();
                }
            }

            // When the devices disagree, one marker replaces their differing profile lists.
            if (supportedProfiles.MultipleValue) {
                return "<multiple>";
            }

            return supportedProfiles.Value;
        }
        /// <summary>
        /// Returns the raw available-services string shared by all ONVIF devices, or
        /// "&lt;multiple&gt;" when they differ. Non-ONVIF devices are skipped.
        /// </summary>
        public static string GPV_supported_onvif_services(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }
            StringValueContainer onvifServices = new StringValueContainer();
            foreach (var device in devices) {
                if (((IDevice)device).OnvifDeviceClass is not null) {
                    onvifServices.Value = ((IDevice)device).OnvifDeviceClass.GetAvailableServicesString();
                }
            }

            if (onvifServices.MultipleValue) {
                return "<multiple>";
            }

            return onvifServices.Value;
        }
        /// <summary>
        /// Gives the ID of the single targeted pool, "" for no view or no pools, and "__MULTIPLE__"
        /// when several pools are targeted.
        /// </summary>
        private static string GPV_pool_id(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null || iResourceView.Targets.Pools is null) {
                return "";
            }
            if (iResourceView.Targets.Pools.Count == 0) {
                return "";
            }
            if (iResourceView.Targets.Pools.Count != 1) {
                return "__MULTIPLE__";
            }
            return iResourceView.Targets.Pools[0].ID.ToString();
        }
        /// <summary>
        /// The current system config's ID is only reported while its database is open; no view, no
        /// config or a closed database all give "".
        /// </summary>
        private static string GPV_curr_system_config_id(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView == null) {
                return "";
            }
            ISystemConfig systemConfig = iResourceView.CurrentISystemConfig;
            if (systemConfig == null) {
                return "";
            }
            if (!systemConfig.IsDBOpen) {
                return "";
            }
            return systemConfig.ID;
        }
        /// <summary>
        /// Any license type other than LicenseExpired counts as valid. Before the type is checked,
        /// the config must exist, its database must be open and license information must be
        /// present, or the answer is False.
        /// </summary>
        private static string GPV_curr_system_config_license_valid(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView == null) {
                return bool.FalseString;
            }
            ISystemConfig systemConfig = iResourceView.CurrentISystemConfig;
            if (systemConfig == null) {
                return bool.FalseString;
            }
            if (!systemConfig.IsDBOpen) {
                return bool.FalseString;
            }
            if (systemConfig.VrmLicenseInformation == null) {
                return bool.FalseString;
            }
            if (systemConfig.VrmLicenseInformation.Type != VrmLicenseInformation.LicenceTypeEn.LicenseExpired) {
                return bool.TrueString;
            }
            return bool.FalseString;
        }
        /// <summary>
        /// True only when every selected device exposes an RcppDeviceClass; a single device without
        /// one, or an empty selection, gives False.
        /// </summary>
        private static string GPV_support_protocol_rcpp(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return bool.FalseString;
            }
            foreach (IDevice device in devices) {
                if (device.RcppDeviceClass == null) {
                    return bool.FalseString;
                }
            }
            return bool.TrueString;
        }
        /// <summary>
        /// True only when the view's targets are in TargetMode.Devices selection mode.
        /// </summary>
        private static string GPV_targetmode_devices(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null || iResourceView.Targets is null) {
                return bool.FalseString;
            }
            if (iResourceView.Targets.SelectionMode != TargetMode.Devices) {
                return bool.FalseString;
            }
            return bool.TrueString;
        }
        /// <summary>
        /// True only when the view's targets are in TargetMode.VideoInputs selection mode.
        /// </summary>
        private static string GPV_targetmode_videoinputs(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null || iResourceView.Targets is null) {
                return bool.FalseString;
            }
            if (iResourceView.Targets.SelectionMode != TargetMode.VideoInputs) {
                return bool.FalseString;
            }
            return bool.TrueString;
        }
        /// <summary>
        /// Classifies each device's current encoder resolution as "1:1", "4:3" or "16:9". The
        /// return value is the container's Value after the last device.
        /// </summary>
        public static string GPV_aspectratio_conf_enc_cur_res(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }
            StringValueContainer aspectRatio = new StringValueContainer();
            foreach (IDevice device in devices) {
                // The value's first byte array holds two 16-bit numbers at byte offsets 2 and 4,
                // read as width and height.
                byte[] value = device.GetDeviceValue((OpCode)189467696u).GetByteArray(0);
                if (value is not null) {
                    int iWidth = ConvertArray.ToInt16(value, 2);
                    int iHight = ConvertArray.ToInt16(value, 4);

                    // A zero height ends the whole query at once with "16:9", so devices after it
                    // are not examined and no division by zero occurs.
                    if (iHight == 0) {
                        return "16:9";
                    }
                    else {
                        float fRatio = (float)iWidth / (float)iHight;
                        if (fRatio == 1) {
                            aspectRatio.Value = "1:1";
                        }
                        else {
                            // Ratios strictly between 0.65 and 1.5 count as 4:3, and all other
                            // ratios except exactly 1 count as 16:9. Example: 704x576 gives 1.22,
                            // so "4:3"; 1920x1080 gives 1.78, so "16:9".
                            aspectRatio.Value = (fRatio < 1.5 && fRatio > 0.65) ? "4:3" : "16:9";
                        }
                    }
                }
                else {
                    // A device without the byte array ends the query with "", even if earlier
                    // devices were already classified.
                    return "";
                }
            }
            return aspectRatio.Value;
        }
        /// <summary>
        /// Every selected device must have an ONVIF device class whose device info has the DynDNS
        /// flag set. The first device that fails gives False; an empty selection also gives False.
        /// </summary>
        private static string GPV_dyndns(ArrayList devices, IResourceView iResourceView, string key)
        {
	        if (devices.Count == 0) {
		        return bool.FalseString;
	        }

	        foreach (IDevice device in devices) {
		        if (device.OnvifDeviceClass == null || !device.OnvifDeviceClass.OnvifDeviceInfo.DynDNS) {
			        return bool.FalseString;
		        }
	        }
	        return "true";
        }
        /// <summary>
        /// True only when every selected camera is one of the four MIC IP 7000-series RADAR types
        /// and has a VJT_7000 among the cluster nodes the device manager can resolve. The first
        /// camera that fails either test ends the query with False.
        /// </summary>
        public static string GPV_mic_ip_7k_con_to_vjt7k(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return bool.FalseString;
            }

            foreach (IDevice cam in devices) {
                if (
                    cam.Type != DeviceType.MIC_IP_7000_Mini_RADAR &&
                    cam.Type != DeviceType.MIC_IP_7100_Mini_RADAR &&
                    cam.Type != DeviceType.MIC_IP_7200_Mini_RADAR &&
                    cam.Type != DeviceType.MIC_IP_7300_Mini_RADAR) {

                    return bool.FalseString;
                }
                else {
                    // checked if mic_ip_7k is connected to VJT-7k and return false if not
                    if (cam.ClusterGroupSettings == null || cam.ClusterGroupSettings.Items.Count == 0) {
                        return bool.FalseString;
                    }

                    // Holds the type of the most recently resolved cluster node; unresolved or
                    // null items leave it unchanged.
                    var TheOtherClusterDeviceType = DeviceType.NONE;
                    // check all cluster nodes whether there is a VJT-7k connected
                    foreach (ClusterGroupSettingsItem _item in cam.ClusterGroupSettings.Items) {
                        if (_item is not null) {
                            var TheOtherClusterDevice = DeviceManager.GetDeviceByIpAndMacAddress(_item.IpAddress, _item.MacAddress);
                            if (TheOtherClusterDevice is not null) {
                                TheOtherClusterDeviceType = TheOtherClusterDevice.Type;
                                // Stopping at the first VJT_7000 keeps that type in the variable,
                                // so the check below passes whenever any node is a VJT_7000,
                                // wherever it appears in the list.
                                if (TheOtherClusterDevice.Type == DeviceType.VJT_7000) break;
                            }
                        }
                    }

                    if (TheOtherClusterDeviceType != DeviceType.VJT_7000) {
                        return bool.FalseString;
                    }
                }
            }

            // if we reach this point all cameras are MIC-7K conntected to vjt-7k
            return bool.TrueString;
        }

        /// <summary>
        /// Uses only the first selected device. It walks that device's cluster items looking for a
        /// partner address, skipping items with the device's own IP.
        /// </summary>
        public static string GPV_masterurl_vjt7k(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            }

            IDevice vjt7k = (IDevice)(devices[0]);
            if (vjt7k == null) {
                return "";
            }
            if (vjt7k.ClusterGroupSettings == null || vjt7k.ClusterGroupSettings.Items.Count == 0) {
                return "";
            }

            foreach (ClusterGroupSettingsItem _item in vjt7k.ClusterGroupSettings.Items) {
                if (_item is not null) {
                    if (_item.IpAddress == ((IDeviceBase)vjt7k).URL.IpAddress) {
                        continue;
                    }
                    else {
                        var TheOtherClusterDevice = DeviceManager.GetDeviceByIpAndMacAddress(_item.IpAddress, _item.MacAddress);
                        // A partner the device manager does not know is returned as its bare IP
                        // address, not as a URL.
                        if (TheOtherClusterDevice is null) {
                            return _item.IpAddress;
                        }

                        // A known partner counts only if it is a VJT_7000; other known device
                        // types are skipped. If no item qualifies, the result is "".
                        if (TheOtherClusterDevice.Type == DeviceType.VJT_7000) {
                            return TheOtherClusterDevice.HttpUrl;
                        }
                    }
                }
            }

            return "";
        }
        /// <summary>
        /// Returns the common serial number of all devices. The loop stops at the first
        /// disagreement and returns the translated "multiple" text.
        /// </summary>
        public static string GPV_deviceserialnumber(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "";
            } 
            StringValueContainer serialNumber = new StringValueContainer();
            foreach (IDevice device in devices) {
                serialNumber.Value = device.SerialNumber;
                if (serialNumber.MultipleValue) {
                    return Translations.Multiple;
                }
            }
            return serialNumber.Value;
        }

        /// <summary>
        /// Fetches the analytics configuration of one profile and turns any exception into null,
        /// which every caller treats as False or "-1". ConfigureAwait(false) lets the continuation
        /// run without the captured context, because callers block on the result with
        /// GetAwaiter().GetResult().
        /// </summary>
        private static async Task<VCAConfigProfile> VcaConfig(uint profile, Camera camera) {
            try
            {
                return await camera.GetProfileConfig(profile).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Every camera in the view must report the capability, and any camera that fails gives
        /// False. With no cameras the loop never runs and the answer is True. The devices and key
        /// arguments are not used here.
        /// </summary>
        private static string GPV_vcaHasCapability(ArrayList devices, IResourceView iResourceView, string key, byte capability, bool defaultValue) {
            foreach (Camera device in Cameras(iResourceView))
            {
                // A negative current profile means there is no profile to query, and the camera
                // fails.
                int profile = device.Lock.CurrentProfile;
                if (profile<0)
                {
                    return bool.FalseString;
                }

                VCAConfigProfile profileConfig = VcaConfig((uint)profile, device).GetAwaiter().GetResult();
                if (profileConfig is null)
                {
                    return bool.FalseString;
                }

                // The camera's capability list is the byte array stored under VCA tag 31; a
                // missing or empty list fails the camera.
                if (!profileConfig.VcaTags.TryGetValue(31, out var vcaCapabilities) || vcaCapabilities is null || vcaCapabilities.Length < 1)
                {
                    return bool.FalseString;
                }

                // defaultValue decides the outcome for a camera whose list has no entry for the
                // requested capability.
                bool hasCapability = defaultValue;
                foreach (var cap in vcaCapabilities)
                {
                    // Each byte holds a capability ID in its upper seven bits and an enabled flag
                    // in bit 0. Example: for capability 18, byte 37 (18 << 1 | 1) means enabled,
                    // byte 36 means disabled, and other IDs are ignored.
                    if (cap >> 1 == capability)
                    {
                        hasCapability = (cap & 1) != 0;
                        break;
                    }
                }
                if (!hasCapability)
                {
                    return bool.FalseString;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Requires a view, a non-empty selection and at least one analytics camera. It then rules
        /// out certain thermal cameras, requires capability 18 (present by default), and finally
        /// requires that the fire algorithm check is not True.
        /// </summary>
        private static string GPV_hasGlobalChange(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null) {
                return bool.FalseString;
            }

            if (devices.Count == 0) {
                return bool.FalseString;
            }

            var videoInputCameras = VCACameras(iResourceView);
            if (videoInputCameras is null || videoInputCameras.Count() == 0) {
                return bool.FalseString;
            }

	        foreach (var inputCamera in videoInputCameras) {
                // A thermal device with unknown capabilities or a single video input rules the
                // whole selection out. So does input 2 of a MIC_IP_THERMAL_MINI.
                if (inputCamera.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal)) {
                    if (inputCamera.Device.Capabilities == null ||
                        inputCamera.Device.Capabilities.VideoInputCount == 1) {
                        return bool.FalseString;
                    }
                    if (inputCamera.Device.Type == DeviceType.MIC_IP_THERMAL_MINI && inputCamera.ID == 2) {
                        return bool.FalseString;
                    }
                }
            }

            if (GPV_vcaHasCapability(devices, iResourceView, key, 18, true) == bool.FalseString)
            {
                return bool.FalseString;
            }

            // The inverted fire-algorithm answer is the final result, so an active fire algorithm
            // turns off global change.
            return (GPV_isFireAlgo(devices, iResourceView, key) == bool.FalseString).ToString();
        }

        /// <summary>
        /// Reports the first byte of VCA tag 70 when all cameras agree on it, and "-1" on any
        /// missing profile, missing tag or disagreement. Example: camera bytes 2 and 2 give "2",
        /// while 2 and 3 give "-1". With no cameras, -1 is returned.
        /// </summary>
        private static string GPV_vcaTrackingMode(ArrayList devices, IResourceView iResourceView, string key) {
	        int trackingMode = -1;
	        foreach (Camera vCamera in Cameras(iResourceView)) {
		        int profile = vCamera.Lock.CurrentProfile;
		        if (profile < 0) {
			        return "-1";
		        }
		        VCAConfigProfile profileConfig = VcaConfig((uint)profile, vCamera).GetAwaiter().GetResult();
		        if (profileConfig == null) {
			        return "-1";
		        }
		        if (!profileConfig.VcaTags.TryGetValue(70u, out var tag70info) || tag70info == null || tag70info.Length < 1) {
			        return "-1";
		        }
		        // The first camera sets the reference value, and later cameras are only compared
		        // against it.
		        if (trackingMode < 0) {
			        trackingMode = tag70info[0];
                    continue;
                }
		        if (trackingMode != tag70info[0]) {
			        return "-1";
		        }
	        }
	        return trackingMode.ToString();
        }

        /// <summary>
        /// This wrapper and the ones after it differ only in the capability ID they pass and in the
        /// default used when a camera's list lacks that ID.
        /// </summary>
        public static string GPV_vcaHasShipTracking3D(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_vcaHasCapability(devices, iResourceView, key, 32, false);
        }

        public static string GPV_vcaHasAppearanceTracking3D(ArrayList devices, IResourceView iResourceView, string key) {
	        return GPV_vcaHasCapability(devices, iResourceView, key, 33, false);
        }

        private static string GPV_vcaHasSnapshot(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_vcaHasCapability(devices, iResourceView, key, 25, false);
        }

        private static string GPV_vcaHasPerimeterDetector(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_vcaHasCapability(devices, iResourceView, key, 22, false);
        }

        public static string GPV_vcaHasRemoteGunVerification(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_vcaHasCapability(devices, iResourceView, key, 29, false);
        }

        private static string GPV_vcaHasFaceDetection(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_vcaHasCapability(devices, iResourceView, key, 4, false);
        }

        /// <summary>
        /// Unlike the wrappers around it, this default is true, so cameras whose capability list
        /// does not mention ID 6 still count as supporting it.
        /// </summary>
        private static string GPV_vcaHasIdleRemoved(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_vcaHasCapability(devices, iResourceView, key, 6, true);
        }

        /// <summary>
        /// Only checks that every camera's current profile has a non-empty VCA tag 101; the tag's
        /// bytes are not inspected.
        /// </summary>
        private static string GPV_vcaHasTrailerDetection(ArrayList devices, IResourceView iResourceView, string key) {
            foreach (Camera device in Cameras(iResourceView))
            {
                int profile = device.Lock.CurrentProfile;
                if (profile<0)
                {
                    return bool.FalseString;
                }

                VCAConfigProfile profileConfig = VcaConfig((uint)profile, device).GetAwaiter().GetResult();
                if (profileConfig is null)
                {
                    return bool.FalseString;
                }

                if (!profileConfig.VcaTags.TryGetValue(101, out var vcaCapabilities) || vcaCapabilities is null || vcaCapabilities.Length < 1)
                {
                    return bool.FalseString;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// No view or an empty selection gives True. Otherwise the answer is True when a thermal
        /// device has unknown capabilities, only one video input, or is a MIC_IP_5000m thermal
        /// combi type. Only thermal video streams from non-thermal-feature devices are counted.
        /// </summary>
        private static string GPV_isthermallineselected(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null) {
                return bool.TrueString;
            }

            if (devices.Count == 0) {
                return bool.TrueString;
            }

            int thermalVideoCnt = 0;

            foreach (Camera framework in Cameras(iResourceView)) {

                if (framework.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal)) {
                    if (framework.Device.Capabilities == null ||
			  framework.Device.Capabilities.VideoInputCount == 1) {
                        return bool.TrueString;
                    }
                    else if (framework.Device.Type == DeviceType.MIC_IP_5000m_ThermalCombi ||
                             framework.Device.Type == DeviceType.MIC_IP_5000m_ThermalCombi_DIVAR_Edition) {
                        return bool.TrueString;
                    }
                } 
                else {
                    // Input 2 of a MIC_IP_THERMAL_MINI counts as a thermal stream even if
                    // IsThermalVideo is not set.
                    if ((framework.Device.Type == DeviceType.MIC_IP_THERMAL_MINI ||
                        framework.Device.Type == DeviceType.MIC_IP_THERMAL_MINI) &&
                        framework.ID == 2) {
                        thermalVideoCnt++;
                    }
                    else if (framework.IsThermalVideo) {
                        ++thermalVideoCnt;
                    }
                }
            }

            // The count of thermal streams is compared with the number of selected devices, not
            // the number of cameras. So every selected device must contribute exactly one thermal
            // stream in total.
            if (thermalVideoCnt != devices.Count) {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// The order of checks sets precedence. Hidden VCA pages or a grid view rule tamper out
        /// first. Then reference orientation support or global change turn it on, before the
        /// capability 7 and thermal-line checks can rule it out.
        /// </summary>
        private static string GPV_hasTamper(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null) {
                return bool.FalseString;
            }

            if (devices.Count == 0) {
                return bool.FalseString;
            }

            // This test must come before the ones that return True, so hidden VCA pages always
            // win.
            if (GPV_hideVcaPages(devices, iResourceView, key) == bool.TrueString) {
                return bool.FalseString;
            }

            if (GPV_gridview(devices, iResourceView, key) == bool.TrueString) {
                return bool.FalseString;
            }

            if (GPV_supportReferenceOrientation(devices, iResourceView, key) == bool.TrueString) {
                return bool.TrueString;
            }

            if (GPV_hasGlobalChange(devices, iResourceView, key) == bool.TrueString) {
                return bool.TrueString;
            }

            // Capability 7 defaults to present, so only an explicit disabled flag or a missing
            // capability list fails here.
            if (GPV_vcaHasCapability(devices, iResourceView, key, 7, true) == bool.FalseString)
            {
                return bool.FalseString;
            }

            if (GPV_isthermallineselected(devices, iResourceView, key) == bool.TrueString) {
                return bool.FalseString;
            }

            return bool.TrueString;
        }
        
        /// <summary>
        /// Every camera's current profile must carry VCA tag 90 with at least two bytes. No view or
        /// an empty selection gives False.
        /// </summary>
        private static string GPV_hasOutputClass(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null) {
                return bool.FalseString;
            }

            if (devices.Count == 0) {
                return bool.FalseString;
            }

            foreach (Camera device in Cameras(iResourceView))
            {
                int profile = device.Lock.CurrentProfile;
                if (profile<0)
                {
                    return bool.FalseString;
                }

                VCAConfigProfile profileConfig = VcaConfig((uint)profile, device).GetAwaiter().GetResult();
                if (profileConfig is null)
                {
                    return bool.FalseString;
                }

                if (!profileConfig.VcaTags.TryGetValue(90, out var vcaCapabilities) || vcaCapabilities is null || vcaCapabilities.Length < 2)
                {
                    return bool.FalseString;
                }
            }

            return bool.TrueString;
        }

        /// <summary>
        /// No view or an empty selection gives True. Outside video-input selection mode the answer
        /// is False; otherwise one virtual-line camera is enough for True.
        /// </summary>
        private static string GPV_isvirtuallineselected(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null) {
                return bool.TrueString;
            }

            if (devices.Count == 0) {
                return bool.TrueString;
            }

            if (iResourceView.Targets.SelectionMode != TargetMode.VideoInputs) {
                return bool.FalseString;
            }

            foreach (var cam in Cameras(iResourceView)) {
                if (cam.VirtualLine) {
                    return bool.TrueString;
                }
            }

            return bool.FalseString;
        }

        /// <summary>
        /// Each camera's dewarping capability is read by indexing the device's DEWARPING_CAPABILITY
        /// value with the camera ID. A missing value or array ends the query with False.
        /// </summary>
        private static string GPV_dewarpingavailable(ArrayList devices, IResourceView iResourceView, string key) {
            if (iResourceView is null) {
                return bool.FalseString;
            }

            if (devices.Count == 0) {
                return bool.FalseString;
            }

            int dewarpingAvailable = 0;
            foreach (Camera device in Cameras(iResourceView)) {
                RcpPlusValue value = device.Device.GetDeviceValue(OpCode.DEWARPING_CAPABILITY);
                if (value is null)
                {
                    return bool.FalseString;
                }

                byte[] dewarpingCapability = value.GetByteArray((ushort) device.ID) ;

                if (dewarpingCapability is null)
                {
                    return bool.FalseString;
                }

                // An empty array does not end the query, but it leaves the camera uncounted.
                if (dewarpingCapability.Length != 0) {
                    ++dewarpingAvailable;
                }
            }

            // Cameras(iResourceView) is evaluated again here, so the count must match the camera
            // list the loop above just walked. Every camera needs a non-empty capability array.
            if (dewarpingAvailable != Cameras(iResourceView).Count()) {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// An empty selection gives True. Otherwise it looks at the view's target devices, not at
        /// the devices argument, and one device with configured virtual lines is enough for True.
        /// </summary>
        private static string GPV_devhasvirtuallines(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return bool.TrueString;
            }

            foreach (var targetDevice in iResourceView.Targets.Devices) {
                if (targetDevice.ConfVirtualLines is not null && targetDevice.ConfVirtualLines.LinesCount > 0) {
                    return bool.TrueString;
                }
            }

            return bool.FalseString;
        }

        /// <summary>
        /// Formats the result of GPV_isPoeLicense with ToString.
        /// </summary>
        private static string GPV_ispoelicense(ArrayList devices, IResourceView iResourceView, string key) {
            return GPV_isPoeLicense(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Reads the integer at index 0 of each device's CONF_LED_CAPABILITIES value. It returns
        /// "-1" for an empty selection or as soon as the devices differ; otherwise it returns the
        /// container's String text.
        /// </summary>
        private static string GPV_confledcaps(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return "-1";
            }

            Int32ValueContainer itfn = new Int32ValueContainer();
            RcpPlusValue value = null;
            foreach (object iDevice in devices) {
                value = ((IDevice)iDevice).GetDeviceValue(OpCode.CONF_LED_CAPABILITIES);
                itfn.Value = value.GetInt(0);
                if (itfn.MultipleValue) {
                    return "-1";
                }
            }
            if (itfn.MultipleValue) {
                return "-1";
            }
            return itfn.String;
        }

        /// <summary>
        /// True when at least one selected device's type maps to the RTEC OEM name.
        /// </summary>
        private static string GPV_sel_dev_cont_oem_rtec(ArrayList devices, IResourceView iResourceView, string key) {
            if (devices.Count == 0) {
                return bool.FalseString;
            }
            foreach (IDevice device in devices) {
                if (DeviceTypes.GetOemName(device.Type) == OemName.RTEC) {
                    return bool.TrueString;
                }
            }
            return bool.FalseString;
        }
    }
}
