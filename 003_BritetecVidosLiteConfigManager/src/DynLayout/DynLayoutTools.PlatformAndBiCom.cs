/*
 * Computes placeholder values for the dynamic layout from the selected devices and the resource
 * view. Most are bool.TrueString or bool.FalseString, and a few are numbers or texts. Most methods
 * need every device to pass a check and stop with False at the first one that fails, so an empty
 * list yields True unless a Count check guards it. Others collect one value per device in a value
 * container and answer differently when devices disagree or none reported. Keys beginning with
 * "DevCap." are resolved by walking a property path on each device's RCPP capabilities, while the
 * G4AD and BiCom helpers return plain bools or ints.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Resources.DevGroup;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        // The following method will be called by reflection in DynLayoutController
        // They are all valid methods, dispite VS wrongly assuming these methods would be dead code.
        // They are all candidate for "Get placeholder values" and share the same signature.

        internal const string UnrestrictedQuickConfig = "/config/ConfigManager/Advanced/webapphost/unrestrictedquickconfig";

        /// <summary>
        /// maxStreams is used below only as a byte mask: ANDing a device type with 255 keeps its
        /// low eight bits as the product variant.
        /// </summary>
        private const int maxStreams = 255;

        /// <summary>
        /// Returns "50000" only when every device has RCPP capabilities with platform CPP6. The
        /// first device without RCPP, or on another platform, drops the answer to "25000". An empty
        /// list keeps result true and gives "50000".
        /// </summary>
        private static string GPV_targetBitRateForPlatform(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool result = true;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetRcpp(out var conf))
                {
                    result = false;
                    break;
                }
                if (conf.PlatformType != DTPlatform.CPP6)
                {
                    result = false;
                    break;
                }
            }

            if (!result)
                return "25000";
            else
                return "50000";
        }

        /// <summary>
        /// Compares the lowest firmware version among the devices, as RcppUtil computes it, with
        /// 1424: below it the increment is "1", otherwise "2".
        /// </summary>
        private static string GPV_streamingPortIncrement(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (RcppUtil.GetMinimalFirmwareVersion(devices) < 1424u) ? "1" : "2";
        }

        /// <summary>
        /// The answer is an index=name list of GOP choices. When the device list holds the device
        /// type named in the string, only "0=IP" remains; otherwise all three are offered.
        /// </summary>
        private static string GPV_gopStructureStarlight(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (!RcppUtil.ContainsDevice(devices, "DINION_starlight_8000_5MP_vid04"))
            {
                return "0=IP|1=IBP|2=IBBP";
            }
            else
            {
                return "0=IP";
            }
        }

        /// <summary>
        /// Every device must have firmware of at least 1600, and devices on CPP9, CPP10, CPP16 or
        /// CPP13_CPP16 need at least 2096. Example: a CPP10 device at 1800 passes the first check
        /// but returns False at the second. The first failing device ends the loop, and an empty
        /// list gives True.
        /// </summary>
        public static string GPV_mintlsversionsupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice item in devices)
            {
                const uint MinTlsFirmwareVersion = 1600;
                const uint IndModMinTlsFirmwareVersion = 2096;
                if (item.SWVersionInt < MinTlsFirmwareVersion)
                {
                    return bool.FalseString;
                }

                switch (item.TypeInfo.Platform)
                {
                    case DTPlatform.CPP9:
                    case DTPlatform.CPP10:
                    case DTPlatform.CPP16:
                    case DTPlatform.CPP13_CPP16:
                        {
                            if (item.SWVersionInt < IndModMinTlsFirmwareVersion)
                            {
                                return bool.FalseString;
                            }
                        }
                        break;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// A device with an RCPP recorder of non-zero version must support the dual recording mode.
        /// A device without one fails if it is a camera or a VRM and is skipped otherwise. An empty
        /// list gives True.
        /// </summary>
        private static string GPV_dualrecording(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice item in devices)
            {
                if (item.Capabilities.TryGetRcpp(out var conf) && conf.Recorder.RecorderVersion != 0)
                {
                    if (!conf.Recorder.SupportedRecorderMode(Recorder.RecorderModeEn.DualRecording)) return bool.FalseString;
                }
                else
                {
                    if (item.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera)) return bool.FalseString;
                    if (item.Type != DeviceType.VRM) continue;
                    return bool.FalseString;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// In video input selection mode the first targeted camera's ID is returned, or an empty
        /// string when no camera is targeted; in any other mode the line is "1".
        /// </summary>
        public static string GPV_selectedvideoline(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                if (iResourceView.Targets.Cameras.Count() > 0)
                {
                    return iResourceView.Targets.Cameras.First().ID.ToString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// Answers only in expert mode. A device counts when its RCPP capabilities report CBS
        /// licensing or its platform is BICOM. True needs the count to equal the device count, so
        /// one device of neither kind gives False, while an empty list gives True.
        /// </summary>
        public static string GPV_CBSLicensingSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            int containingRcppSupport = 0;

            if (!Settings.Settings.ExpertMode)
            {
                return bool.FalseString;
            }

            foreach (IDevice device in devices)
            {
                if (device.Capabilities.TryGetRcpp(out var conf) && conf.SupportCBSLicensing)
                {
                    ++containingRcppSupport;
                }
                else if (device.TypeInfo.Platform == DTPlatform.BICOM)
                {
                    ++containingRcppSupport;
                }
            }

            if (devices.Count != containingRcppSupport)
            {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Each device adds one value to the container. It adds "ANALOG" when it has no video-out
        /// standard value, when its option array is empty, or when an option with ID 0 has flag bit
        /// 4 set, and "DIGITAL" otherwise. If the container reports differing values the result is
        /// "MULTIPLE", else its value.
        /// </summary>
        public static string GPV_DeviceVideoOutput(ArrayList devices, IResourceView iResourceView, string key)
        {
            StringValueContainer cont = new StringValueContainer();
            RcpPlusValue val;

            foreach (IDevice dev in devices)
            {
                val = dev.GetDeviceValue(Rcp.OpCodes.VIDEOOUT_STANDARD);
                if (val == null)
                {
                    cont.Value = "ANALOG";
                    continue;
                }

                var blank = false;
                var ops = new ConfVideoOutStandardOptions(val.GetByteArray(1));
                if (ops.ValueArray == null || ops.ValueArray.Length == 0)
                {
                    blank = true;
                }
                else
                {
                    foreach (var item in ops.Get())
                    {
                        // Blank is a special case
                        if (item.ID == 0 &&
                            (item.Flags & 4) > 0)
                        {
                            blank = true;
                        }
                    }
                }
                cont.Value = blank ? "ANALOG" : "DIGITAL";
            }
            if (cont.MultipleValue)
            {
                return "MULTIPLE";
            }
            return cont.Value;
        }

        public static string GPV_DecMaxVideoOutputCount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            // The sorted list serves as a set of the per-device output counts (0, 2 or 4), and its
            // first entry is the smallest key. Example: a one-channel and a four-channel decoder
            // give keys 2 and 4 and the answer "2". Any device of another type adds key 0 and
            // gives "0".
            SortedList<int, int> sortedList = new SortedList<int, int>();
            foreach (IDevice device in devices)
            {
                int outputCount = MaxDecoderVideoOutputCount((DeviceType)device.Type);
                switch (outputCount)
                {
                    case 2:
                        sortedList[2] = 2;
                        break;

                    case 4:
                        sortedList[4] = 4;
                        break;

                    default:
                        sortedList[0] = 0;
                        break;
                }
            }
            return sortedList.FirstOrDefault().Value.ToString();
        }

        /// <summary>
        /// Maps a device type to its output count: 2 for the one-channel types, 4 for the
        /// four-channel and six-channel types, and 0 for any other type.
        /// </summary>
        public static int MaxDecoderVideoOutputCount(DeviceType devType)
        {
            switch (devType)
            {
                case DeviceType.DecoderOneChannel:
                case DeviceType.DecoderOneChannelDag:
                    return 2;
                case DeviceType.DecoderFourChannel:
                case DeviceType.DecoderFourChannelDag:
                case DeviceType.DecoderSixChannelMultiStream:
                    return 4;
                default:
                    return 0;
            }
        }

        public static string GPV_AuxPower(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            var cont = new Int32ValueContainer();
            RcpPlusValue val;

            // A device without the aux I/O value counts as 0 instead of being skipped, so one such
            // device among powered ones makes the values differ.
            foreach (IDevice dev in devices)
            {
                val = dev.GetDeviceValue(Rcp.OpCodes.MISC_AUXIO);
                if (val == null)
                {
                    cont.Value = 0;
                    continue;
                }

                cont.Value = val.GetInt(0);
            }

            // Power is reported only when all devices agree on one value and that value is
            // positive; differing values or no values give False.
            if (cont.ValueCount == 0 ||
                cont.MultipleValue)
            {
                return bool.FalseString;
            }
            return (cont.Value > 0).ToString();
        }

        public static string GPV_VcaShapesLevelSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach (IDevice dev in devices)
            {
                if (dev.Capabilities.TryGetRcpp(out var conf) == false)
                {
                    return bool.FalseString;
                }

                // Each device needs RCPP capabilities and a blurred VCA overlay that matches its
                // platform: BlurredCPP13 only on CPP13, and BlurredCPP14 on CPP14, CPP16 or
                // CPP13_CPP16. Any other overlay, or a mismatch, gives False at once.
                switch (conf.VcaOverlay)
                {
                    case ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP13:
                        if (dev.TypeInfo.Platform != DTPlatform.CPP13)
                        {
                            return bool.FalseString;
                        }
                        break;

                    case ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP14:
                        var devPlatform = dev.TypeInfo.Platform;
                        if ((devPlatform == DTPlatform.CPP14) ||
                            (devPlatform == DTPlatform.CPP16) ||
                            (devPlatform == DTPlatform.CPP13_CPP16))
                        {
                            //if its these plattform type
                            break;
                        }
                        return bool.FalseString;

                    default:
                        return bool.FalseString;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Reads the boolean stored under the UnrestrictedQuickConfig path of the application
        /// config, with false passed as the default, and returns it as text.
        /// </summary>
        public static string GPV_UnrestrictedQuickConfig(ArrayList devices, IResourceView iResourceView, string key)
        {
            return Config.GetBoolValue(Config.ConfigFile.AppConfig, UnrestrictedQuickConfig, false).ToString();
        }

        /// <summary>
        /// True whenever the web app host in the startup options has a non-zero web server port.
        /// </summary>
        public static string GPV_WebServer(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (MainStartup.Options.WebAppHost.WebServerPort != 0).ToString();
        }

        public static string GPV_SameVideoLineID(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null || iResourceView.Targets == null || iResourceView.Targets.Cameras == null)
            {
                return bool.FalseString;
            }

            bool firstIdRead = false;
            int id = 0;

            // Checks the targeted cameras rather than the devices list. The first camera's ID is
            // kept and each later one must match it, while a null camera gives False. Without any
            // camera firstIdRead stays false, so the result is False too.
            foreach (ISubDevice dev in iResourceView.Targets.Cameras)
            {
                if (dev == null)
                {
                    return bool.FalseString;
                }

                if (firstIdRead == false)
                {
                    id = dev.ID;
                    firstIdRead = true;
                    continue;
                }

                if (dev.ID != id)
                {
                    return bool.FalseString;
                }
            }

            return firstIdRead.ToString();
        }

        public static string GPV_MediaFeatureInstaled(ArrayList devices, IResourceView iResourceView, string key)
        {
            return Settings.Settings.MediaFeatureInstaled().ToString();
        }

        public static string GPV_ExtendedConfigurationMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            var cont = new Int32ValueContainer();
            RcpPlusValue val;

            // Only DEC platform devices that report a video input view mode are counted; other
            // devices are ignored. With none counted the answer is False; otherwise it is True
            // when the modes differ or the single mode is 0.
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.Platform == DTPlatform.DEC)
                {
                    val = device.GetDeviceValue(Rcp.OpCodes.VIDEO_INPUT_VIEW_MODE);
                    if (val != null)
                    {
                        cont.Value = val.GetInt(0);
                    }
                }
            }

            if (cont.ValueCount == 0)
            {
                return bool.FalseString;
            }
            return (cont.MultipleValue || cont.Value == 0).ToString();
        }

        /// <summary>
        /// Keys starting with "DevCap." go to the capability path lookup. Any other key gives false
        /// and leaves val unchanged.
        /// </summary>
        private static bool GetPlaceholderValueByReflection(ArrayList devices, IResourceView iResourceView, string key, ref string val)
        {
            if (key.StartsWith("DevCap."))
            {
                return GPV_ConfDeviceCapabilities(devices, iResourceView, key, ref val);
            }
            return false;
        }

        public static bool GPV_ConfDeviceCapabilities(ArrayList devices, IResourceView iResourceView,
            string key, ref string val)
        {
            if (devices.Count == 0) return false;

            // Substring(7) drops the seven characters of "DevCap." and the rest is split into a
            // property path. Example: "DevCap.Recorder.RecorderVersion" gives the path Recorder,
            // RecorderVersion, walked from index 0 on each device's RCPP capabilities.
            string[] fields = key.Substring(7).Split('.');

            if (fields.Length < 1) return false;

            var cont = new ObjectValueContainer();

            // A device without RCPP capabilities, or with a null value along the path, makes the
            // lookup fail at once and leaves val untouched.
            foreach (IDevice device in devices)
            {
                if (!device.Capabilities.TryGetRcpp(out var conf))
                {
                    return false;
                }

                if (ReflectionUtils.GetPropertyValue(conf, fields, 0) is { } p)
                {
                    cont.Value = p;
                }
                else
                {
                    return false;
                }
            }

            // Success needs one agreed non-null value, which is written into val as text. When
            // devices differ, val becomes "_MULTIPLE_" but the method still returns false, so only
            // val tells disagreement apart from failure.
            if (cont.ValueCount == 0 ||
                cont.MultipleValue ||
                cont.Value == null)
            {
                if (cont.MultipleValue)
                {
                    val = "_MULTIPLE_";
                }
                return false;
            }

            val = cont.Value.ToString();
            return true;
        }

        public static bool GetImagePipeFeature(ArrayList devices, IResourceView iResourceView, string feature)
        {
            if (string.IsNullOrEmpty(feature)) return false;

            BoolValueContainer cont = new BoolValueContainer();

            // Walks the targeted cameras, not the devices list, and skips cameras whose device has
            // no RCPP capabilities. For the rest, the image pipe features stored under the camera
            // ID must exist and the named property must be non-null; it is cast to bool. Differing
            // values among cameras give false.
            foreach (ISubDevice cam in iResourceView.Targets.Cameras)
            {
                if (cam.Device.Capabilities.TryGetRcpp(out var conf))
                {
                    ImagePipeFeatures imagePipeFeatures = conf.ImagePipeFeaturesCollection.GetItem((ushort)cam.ID);
                    if (imagePipeFeatures == null) return false;

                    if (ReflectionUtils.GetPropertyValue(imagePipeFeatures, new string[] { feature }, 0) is { } p)
                    {
                        cont.Value = (bool)p;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (cont.MultipleValue) return false;

            return (bool)cont.Value;
        }

        /// <summary>
        /// parString has the form "bicom:&lt;opcode&gt;,&lt;number&gt;". Each device must have a
        /// typed BiCom value for that opcode whose UInt16 reading is at least the number, so an
        /// equal value passes. Example: number 3 with values 3 and 5 gives true, while any device
        /// with 2 or no value gives false. An empty list gives true.
        /// </summary>
        private static bool ValBigger(ArrayList devices, string parString)
        {
            var tmp = parString.Split(',');
            if (tmp.Length < 2)
            {
                // No value was specified
                return false;
            }

            const string biComPrefix = "bicom:";
            if (!tmp[0].StartsWith(biComPrefix))
            {
                // We need a bicom opcode
                return false;
            }

            int value = GuardedConvert.ToInt32(tmp[1]);

            foreach (IDevice dev in devices)
            {
                BiComValue val = dev.GetBiComValue(tmp[0]);
                if (val == null ||
                    val.GetTypedValue() == null)
                {
                    return false;
                }

                if (val.GetUInt16() < value)
                {
                    return false;
                }
            }
            return true;
        }

        private static string GPV_biComVirtMasks(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            RcpPlusValue val = null;
            // Each device reached must give a non-empty virtual mask byte array, else the answer
            // is False. The first device whose mask options report RcppSupportOnDome as 0 returns
            // True at once, so later devices are not checked; if none does, the answer is False.
            foreach (IDevice dev in devices)
            {
                val = dev.GetDeviceValue(Rcp.OpCodes.BICOM_VIRT_MSK);
                var vMask = val?.GetByteArray(0);
                if (vMask is not { Length: not 0 }) return bool.FalseString;
                var v = new ConfVCAMskOptions(vMask);
                if (v.RcppSupportOnDome == 0)
                    return bool.TrueString;
            }
            return bool.FalseString;
        }

        private static string GPV_biComExposurePriority(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GetImagePipeFeature(devices, iResourceView, "CustomizedExposureControl").ToString();
        }

        private static string GPV_biComMasks(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            RcpPlusValue val = null;
            // Unlike the virtual masks, all devices must pass here: each needs a non-empty privacy
            // mask array whose options report OnlyLegacyDomeCmdSupportViaBicom.
            foreach (IDevice dev in devices)
            {
                val = dev.GetDeviceValue(Rcp.OpCodes.BICOM_PRIV_MSK);
                var pMask = val?.GetByteArray(0);
                if (pMask is not { Length: not 0 }) return bool.FalseString;
                var p = new ConfPrivMskOptions(pMask);
                if (!p.OnlyLegacyDomeCmdSupportViaBicom) return bool.FalseString;
            }
            return bool.TrueString;
        }

        private static string GPV_cameraNameLength(ArrayList devices, IResourceView iResourceView,
            string key)
        {
            string length = "31";
            // Uses the targeted devices of the resource view, not the devices list. The limit is
            // "32" only when every targeted device is on CPP14, CPP16 or CPP13_CPP16, else "31".
            // With no targeted devices All is true and "32" is returned.
            if (iResourceView.Targets.Devices.All(d => d.TypeInfo.Platform switch
            {
                DTPlatform.CPP14 => true,
                DTPlatform.CPP16 => true,
                DTPlatform.CPP13_CPP16 => true,
                _ => false
            }))
            {
                length = "32";
            }
            return length;
        }

        /// <summary>
        /// The Day/Night-Switch has to be available, if:
        /// The cameras firmware is minimum 1600 and...
        ///  - the camera is a Dome
        ///  - or the camera is a G4 High-Speed-Dome, High-Speed-Emitter or High-Speed-Lightfighter
        /// The Day/Night-Switch has to be unavailable, if:
        ///  - the camera is a FlexiDome
        /// </summary>
        private static string GPV_MissingDayNightSwitchFeature(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            // The lowest firmware among the devices decides, so one device below 1600 makes the
            // whole selection False.
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600u)
            {
                return bool.FalseString;
            }

            foreach (IDevice dev in devices)
            {
                // Names are compared in lower case. A name containing the longer substring always
                // contains the shorter one as well, so the longer test must be checked first for
                // such devices to be excluded.
                bool isFlexiDome = dev.TypeInfo.Name.ToLower().Contains("flexidome");
                bool isDome = dev.TypeInfo.Name.ToLower().Contains("dome");
                // Masking the device type with maxStreams (255) keeps its low byte as the product
                // variant. For example, a type of 0x1A372 gives 0x72, one of the high-speed
                // variants listed below.
                byte productVariant = (byte)((uint)dev.Type & maxStreams);
                bool isHighSpeed = false;

                switch (productVariant)
                {
                    case 0x72: // HS-P
                    case 0x93: // HS-E
                    case 0x9c: // HS-L
                        isHighSpeed = true;
                        break;
                }

                if (productVariant == 0x73) /*X40*/ isHighSpeed = true; // sub device offset 1
                if (productVariant == 0xa3) /*HS-M, X50, Millennium Camera*/ isHighSpeed = true; // sub device offset 1

                if (isFlexiDome) return bool.FalseString;

                // A device that is neither a dome by name nor a high-speed variant ends the check
                // with False, so True needs every device to pass.
                if (!isDome && !isHighSpeed) return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Shared pattern of the BiCom checks below: an empty list gives false, any device without
        /// BiCom capabilities gives false, and true needs every device to pass. Here each device's
        /// BiCom type, cast to uint, must equal biComDevType.
        /// </summary>
        public static bool IsBiComDeviceType(ArrayList devices, uint biComDevType)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if ((uint)conf.Type != biComDevType)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when every device's BiCom capabilities report I/O as available.
        /// </summary>
        public static bool G4ADIsIOAvailable(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsIOAvailable())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same all-devices rule as the I/O check, applied to VCA availability.
        /// </summary>
        public static bool G4ADIsVCAAvailable(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsVCAAvailable())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same all-devices rule, applied to PTZ availability.
        /// </summary>
        public static bool G4ADIsPTZAvailable(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsPTZAvailable())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsUnityHead(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsUnityHead())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// NTSC and PAL are tested by separate methods, so a selection mixing NTSC and PAL devices
        /// gives false from both.
        /// </summary>
        public static bool G4ADIsNTSC(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsNTSC())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsPAL(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsPAL())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Standard, basic and unity are likewise separate all-devices tests; a mixed selection
        /// fails each of them.
        /// </summary>
        public static bool G4ADIsStandard(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsStandard())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsBasic(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsBasic())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsUnity(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsUnity())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsDayNight(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.IsDayNight())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIs36XHead(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.Is36XHead())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIs18xColor(ArrayList devices)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return false;
                }

                if (!conf.Is18xColor())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Delegates to G4ADIs18xColor, so it holds exactly when every device passes that test.
        /// </summary>
        public static bool G4ADSupportShutterSpeedsBelow50(ArrayList devices)
        {
            return G4ADIs18xColor(devices);
        }

        /// <summary>
        /// Every device must be an RcppDevice whose ClusterID equals id. Any other device kind, or
        /// an empty list, gives false.
        /// </summary>
        public static bool IsClusterId(ArrayList devices, uint id)
        {
            if (devices.Count == 0) return false;

            foreach (IDevice dev in devices)
            {
                if (dev is not RcppDevice)
                {
                    return false;
                }

                if ((dev as RcppDevice).ClusterID != id)
                {
                    return false;
                }
            }
            return true;
        }

        public static int GetG4ADMaxScenes(ArrayList devices)
        {
            if (devices.Count == 0) return 0;

            // retVal starts at -1 to mark that no device was read yet. The first device's count is
            // taken and later ones only lower it, giving the minimum; example: counts 8 and 4 give
            // 4. A device without BiCom capabilities makes the answer 0, and a negative minimum is
            // clamped to 0.
            int retVal = -1;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out var conf))
                {
                    return 0;
                }

                int conValue = conf.GetG4ADMaxScenes();
                if (retVal < 0)
                {
                    retVal = conValue;
                }
                else if (conValue < retVal)
                {
                    retVal = conValue;
                }
            }
            if (retVal < 0) retVal = 0;

            return retVal;
        }
    }
}
