/*
 * Computes placeholder strings for the dynamic settings pages from the selected devices and the
 * current resource view. Each GPV_ method takes the device list, the view and the placeholder key,
 * and returns text such as "True"/"False", a number, or an option list in
 * "value=label|value=label" form. Most checks require every device to pass, so the first device
 * that fails decides the answer. Per-device readings that must agree are gathered in value
 * containers, whose MultipleValue flag turns into a "MULTIPLE"-style answer or a false. Keys
 * starting with "DevCap." are resolved by walking ConfDeviceCapabilities properties by reflection,
 * and the Hybrid Gen4 / BiCom region answers yes/no feature checks for devices that expose BiCom
 * properties.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

#endregion

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        #region Static members

        /// <summary>
        /// Returns "50000" only when every device has RCPP capabilities and a platform at or above
        /// CPP5; the first device failing either test makes it "27500". An empty list skips the
        /// loop and gives "50000".
        /// </summary>
        private static string GPV_maxBitRateForPlatform(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            bool returnMaxBit = true;

            foreach (IDevice d in devices)
            {
                ConfDeviceCapabilities devCapabilities;
                if (!d.Capabilities.TryGetRcpp(out devCapabilities))
                {
                    returnMaxBit = false;
                    break;
                }

                // Depends on the declaration order of DTPlatform, so any platform declared after
                // CPP5 also counts as high enough.
                if (devCapabilities.PlatformType < DTPlatform.CPP5)
                {
                    returnMaxBit = false;
                    break;
                }
            }

            return returnMaxBit ? "50000" : "27500";
        }

        /// <summary>
        /// Stricter than GPV_maxBitRateForPlatform, because every device must be exactly CPP6. A
        /// selection of CPP5 devices gets "50000" there but "25000" here, and so does a platform
        /// declared after CPP6.
        /// </summary>
        private static string GPV_targetBitRateForPlatform(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            bool returnMaxBit = true;

            foreach (IDevice d in devices)
            {
                ConfDeviceCapabilities devCapabilities;
                if (!d.Capabilities.TryGetRcpp(out devCapabilities))
                {
                    returnMaxBit = false;
                    break;
                }

                if (devCapabilities.PlatformType != DTPlatform.CPP6)
                {
                    returnMaxBit = false;
                    break;
                }
            }

            return returnMaxBit ? "50000" : "25000";
        }

        /// <summary>
        /// One device whose firmware is below 1424 in the minimum that GetMinimalFirmwareVersion
        /// reports makes the increment "1" for the whole selection; otherwise it is "2".
        /// </summary>
        private static string GPV_streamingPortIncrement(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            return RcppUtil.GetMinimalFirmwareVersion(devices) < 1424 ? "1" : "2";
        }
        
        /// <summary>
        /// Builds an option list of "value=label" pairs joined by "|". If the selection contains
        /// the named device type anywhere, all devices are offered only option 0.
        /// </summary>
        private static string GPV_gopStructureStarlight(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            return RcppUtil.ContainsDevice(devices, "DINION_starlight_8000_5MP_vid04") ? "0=IP" : "0=IP|1=IBP|2=IBBP";
        }

        /// <summary>
        /// Returns "False" as soon as one device falls below a firmware floor. Every device needs
        /// SWVersionInt of at least 1600, and the platforms checked below need at least 2096. An
        /// empty list returns "True".
        /// </summary>
        public static string GPV_mintlsversionsupported(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            foreach (IDevice device in devices)
            {
                if (device.SWVersionInt < 1600)
                {
                    return bool.FalseString;
                }
                // Example: a CPP16 device at 2000 passes the general floor of 1600 but fails here,
                // so the whole selection returns "False".
                if (device.TypeInfo.Platform == DTPlatform.CPP9 || device.TypeInfo.Platform == DTPlatform.CPP9extended ||
                    device.TypeInfo.Platform == DTPlatform.CPP16 || device.TypeInfo.Platform == DTPlatform.CPP16extended)
                {
                    if (device.SWVersionInt < 2096)
                    {
                        return bool.FalseString;
                    }
                }
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Decides whether all devices allow dual recording. A device with RCPP capabilities and a
        /// nonzero recorder version must list the DualRecording mode. Any other device blocks the
        /// mode if it is a camera or a CPTMediaNodeB, and is ignored otherwise. An empty list
        /// returns "True".
        /// </summary>
        private static string GPV_dualrecording(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities devCapabilities;
                if (device.Capabilities.TryGetRcpp(out devCapabilities) &&
                    devCapabilities.Recorder.RecorderVersion != 0)
                {
                    if (!devCapabilities.Recorder.SupportedRecorderMode(Recorder.RecorderModeEn.DualRecording))
                        return false.ToString();
                }
                else 
                {

                    // Checked before the device type, so any device carrying the Camera feature
                    // flag ends the check here.
                    if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
                    {
                        return false.ToString();
                    }


                    if (device.Type != DeviceType.CPTMediaNodeB) 
                        continue;

                    return false.ToString();
                }
            }

            return true.ToString();
        }
        /// <summary>
        /// In VideoInputs selection mode it returns the ID of the first selected camera, and no ID
        /// when no camera is selected. In every other mode the line is "1".
        /// </summary>
        public static string GPV_selectedvideoline(
           ArrayList devices,
           IResourceView iResourceView,
           string key)
        {
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                if (iResourceView.Targets.Cameras.Count() > 0)
                    return iResourceView.Targets.Cameras.First().ID.ToString();
                else
                    return "";
            }
            return "1";
        }

        /// <summary>
        /// Returns "False" outside expert mode. Otherwise it counts the devices that qualify and
        /// returns "True" only when all of them do. An empty list in expert mode gives 0 == 0 and
        /// so "True".
        /// </summary>
        public static string GPV_CBSLicensingSupported(
           ArrayList devices,
           IResourceView iResourceView,
           string key)
        {
            if (!Settings.Settings.ExpertMode)
            {
                return bool.FalseString;
            }
            int count = 0;

            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities devCapabilities;

                // A device on the plain CPP platform qualifies through the else branch even when
                // its RCPP capabilities exist but do not advertise CBS licensing.
                if (device.Capabilities.TryGetRcpp(out devCapabilities) &&
                    devCapabilities.SupportCBSLicensing)
                {
                    count += 1;
                }
                else if (device.TypeInfo.Platform == DTPlatform.CPP)
                {
                    count += 1;
                }
            }

            // Example: three devices of which two qualify gives 3 != 2, so the result is "False".
            if (devices.Count != count)
            {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Classifies each device's video output and merges the results in a string container. If
        /// the devices end up with differing classifications, "MULTIPLE" is returned; otherwise the
        /// single classification is returned.
        /// </summary>
        public static string GPV_DeviceVideoOutput(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            StringValueContainer outValue = new StringValueContainer();

            foreach (IDevice device in devices)
            {
                RcpPlusValue value = device.GetDeviceValue((OpCode)0x0D0E0C30u);

                // A device that does not return the value is classed as "ANALOG" without any
                // options being read.
                if (value == null)
                {
                    outValue.Value = "ANALOG";
                    continue;
                }

                bool digital = false;
                ConfVideoOutStandardOptions videoOutstandardOptions =
                    new ConfVideoOutStandardOptions(value.GetByteArray(1));

                // An empty or missing option array also leads to the "ANALOG" result below.
                if (videoOutstandardOptions.ValueArray == null || videoOutstandardOptions.ValueArray.Length == 0)
                {
                    digital = true;
                }
                else
                {
                    // Bit 0x4 of the flags is tested only on the item with ID 0; any other item
                    // leaves the result unchanged.
                    foreach (ConfVideoOutStandardOptionsItem item in videoOutstandardOptions.Get())
                    {
                        if (item.ID == 0 && //0 is Analog
                            (item.Flags & 0x4) > 0) //support
                        {
                            digital = true;
                        }
                    }
                }
                // When the flag is set the text stored is "ANALOG", and when it is not set the
                // text is "DIGITAL".
                outValue.Value = digital ? "ANALOG" : "DIGITAL";
            }

            if (outValue.MultipleValue)
            {
                return "MULTIPLE";
            }
            return outValue.Value;
        }
        /// <summary>
        /// Gives the smallest decoder video output count across the selection as text, using 0 for
        /// any type that MaxDecoderVideoOutputCount does not know. An empty list gives "0".
        /// </summary>
        public static string GPV_DecMaxVideoOutputCount(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }
            
            // The keys can only be 0, 2 or 4, and SortedList keeps them in ascending order, so
            // FirstOrDefault picks the smallest one. Example: one 2-output and one 4-output
            // decoder give "2"; add any other device type and the result becomes "0".
            System.Collections.Generic.SortedList<int, int> outValues = new SortedList<int, int>();


            foreach (IDevice device in devices)
            {
                int outValue = MaxDecoderVideoOutputCount(device.Type);
                switch (outValue)
                {
                    case 2:
                        outValues[2] = 2;
                        break;
                    case 4:
                        outValues[4] = 4;
                        break;
                    default:
                        outValues[0] = 0;
                        break;
                }
            }
            return outValues.FirstOrDefault().Value.ToString();

            
        }

        /// <summary>
        /// Maps the known decoder types to their output count: 2 for the Dec2VIO variants, 4 for
        /// the CPP7Dec4VIO variants and 0 for every other type.
        /// </summary>
        public static int MaxDecoderVideoOutputCount(DeviceType devType)
        {
            switch (devType)
            {
                case DeviceType.CPPDec2VIO_A:
                case DeviceType.CPPDec2VIO_B:
                    return 2;
                case DeviceType.CPP7Dec4VIO_A:
                case DeviceType.CPP7Dec4VIO_B:
                case DeviceType.CPP7Dec4VIO_C:
                    return 4;
            }
            return 0;
        }

        /// <summary>
        /// Returns "True" only when every device reports the same integer at index 0 of the value
        /// and that integer is positive. A device without the value counts as 0. An empty list
        /// returns "False".
        /// </summary>
        public static string GPV_AuxPower(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            if (devices.Count == 0)
            {
                return "False";
            }
            Int32ValueContainer outValue = new Int32ValueContainer();

            foreach (IDevice device in devices)
            {
                RcpPlusValue value = device.GetDeviceValue((OpCode)0x0C550830u);

                if (value == null)
                {
                    outValue.Value = 0;
                    continue;
                }

                outValue.Value = value.GetInt(0);               
            }

            // If no reading was stored, or the container has MultipleValue set, the answer is
            // "False" rather than a guess.
            if (outValue.ValueCount == 0 || outValue.MultipleValue)
            {
                return "False";
            }
            return ((outValue.Value > 0)).ToString();
        }

        /// <summary>
        /// Every device must have RCPP capabilities and a blurred VCA overlay that matches its
        /// platform: BlurredCPP13 on CPP13, or BlurredCPP14 on CPP14, CPP16 or CPP16extended. Any
        /// other combination returns "False", and so does an empty list.
        /// </summary>
        public static string GPV_VcaShapesLevelSupported(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach (Resources.Devices.IDevice d in devices)
            {
                ConfDeviceCapabilities devCapabilities;
                if (d.Capabilities.TryGetRcpp(out devCapabilities))
                {
                    switch (devCapabilities.VcaOverlay)
                    {
                        case ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP13:
                            if (d.TypeInfo.Platform == DTPlatform.CPP13 )
                            {
                                // This continue applies to the enclosing foreach and moves on to
                                // the next device.
                                continue;
                            }
                            return bool.FalseString;
                        case ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP14:
                            if (d.TypeInfo.Platform == DTPlatform.CPP14 || d.TypeInfo.Platform == DTPlatform.CPP16 || d.TypeInfo.Platform == DTPlatform.CPP16extended)
                            {
                                continue;
                            }
                            return bool.FalseString;
                        default:
                            return bool.FalseString;
                    }
                }
                // Only reached when the device has no RCPP capabilities.
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Reads the flag at UnrestrictedQuickConfig from the application config, with false as the
        /// default.
        /// </summary>
        public static string GPV_UnrestrictedQuickConfig(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            return Config.GetBoolValue(Config.ConfigFile.AppConfig, DynLayoutTools.UnrestrictedQuickConfig, false).ToString();
        }

        /// <summary>
        /// Reports "True" whenever a web server port other than 0 is configured in the startup
        /// options.
        /// </summary>
        public static string GPV_WebServer(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            return (MainStartup.Options.WebAppHost.WebServerPort != 0).ToString();
        }

        /// <summary>
        /// Ignores the device list and compares the IDs of the cameras in the view. It returns
        /// "True" only when at least one camera is present and all cameras share the first camera's
        /// ID. A null view, target set, camera list or camera gives "False".
        /// </summary>
        public static string GPV_SameVideoLineID(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            if (iResourceView == null || iResourceView.Targets == null || iResourceView.Targets.Cameras == null)
            {
                return bool.FalseString;
            }

            bool init = false;
            int id = 0;

            foreach (ISubDevice cam in iResourceView.Targets.Cameras)
            {
                if (cam == null)
                {
                    return bool.FalseString;
                }

                if (!init)
                {
                    id = cam.ID;
                    init = true;
                }
                else
                {
                    if (cam.ID != id)
                    {
                        return bool.FalseString;
                    }
                }
            }
            // An empty camera list leaves init false, so the answer is "False".
            return init.ToString();
        }

        public static string GPV_MediaFeatureInstaled(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            return Settings.Settings.MediaFeatureInstaled().ToString();
        }

        /// <summary>
        /// Looks only at devices on the DEC platform and reads one integer from each device that
        /// returns the value. Devices on other platforms or without the value are skipped.
        /// </summary>
        public static string GPV_ExtendedConfigurationMode(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            Int32ValueContainer outValue = new Int32ValueContainer();

            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.Platform == DTPlatform.DEC)
                {
                    RcpPlusValue value = device.GetDeviceValue((OpCode)0xE2270830u);//DecoderPresetActiveMode

                    if (value != null)
                    {
                        outValue.Value = value.GetInt(0);
                    }
                }
            }
            // Example: no DEC device, or none returning the value, gives "False". Readings of 0
            // and 1 set MultipleValue and give "True", and a single shared reading gives "True"
            // only when it is 0.
            if (outValue.ValueCount == 0)
            {
                return "False";
            }
            return ((outValue.MultipleValue || outValue.Value == 0)).ToString();
        }

        /// <summary>
        /// Handles only keys starting with "DevCap."; for any other key it returns false and leaves
        /// val untouched. The bool result tells the caller whether val holds a resolved value.
        /// </summary>
        private static bool GetPlaceholderValueByReflection(ArrayList devices, IResourceView iResourceView,
            string key, ref string val)
        {
            if (!key.StartsWith("DevCap."))
            {
                return false;
            }

            return GPV_ConfDeviceCapabilities(devices, iResourceView, key, ref val);
        }

        /// <summary>
        /// Resolves a dotted property path on each device's RCPP capabilities. It returns true with
        /// the common value in val, or false when the list is empty, a device has no RCPP
        /// capabilities, or a property resolves to null.
        /// </summary>
        public static bool GPV_ConfDeviceCapabilities(ArrayList devices, IResourceView iResourceView,
            string key, ref string val)
        {
            if (devices.Count == 0)
            {
                return false;
            }

            // Substring(7) removes the seven-character "DevCap." prefix. Example:
            // "DevCap.Recorder.RecorderVersion" becomes the path { "Recorder", "RecorderVersion"
            // }, which is walked from index 0.
            string[] subkeys = key.Substring(7).Split('.');
            if (subkeys.Length < 1)
            {
                return false;
            }

            ObjectValueContainer outValue = new ObjectValueContainer();

            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities devCapabilities;
                if (!device.Capabilities.TryGetRcpp(out devCapabilities))
                {
                    return false;
                }

                object val1 = ReflectionUtils.GetPropertyValue(devCapabilities, subkeys, 0);
                if (val1 == null)
                {
                    return false;
                }

                outValue.Value = val1;
            }

            // When the container reports MultipleValue, val is still set to "_MULTIPLE_" so the
            // caller can show it, even though the method returns false.
            if (outValue.ValueCount == 0 || outValue.MultipleValue || outValue.Value == null)
            {
                if (outValue.MultipleValue)
                {
                    val = "_MULTIPLE_";
                }
                return false;
            }

            val = outValue.Value.ToString();

            return true;
        }

        /// <summary>
        /// Reads one boolean image-pipe property per selected camera, taken from the capabilities
        /// entry that has the camera's ID. Cameras on devices without RCPP capabilities are
        /// skipped. A missing entry or a null property ends the check with false.
        /// </summary>
        public static bool GetImagePipeFeature(ArrayList devices, IResourceView iResourceView, string feature)
        {
            if (string.IsNullOrEmpty(feature))
            {
                return false;
            }

            BoolValueContainer outValue = new BoolValueContainer();

            foreach (ISubDevice cam in iResourceView.Targets.Cameras)
            {
                ConfDeviceCapabilities devCapabilities;
                if (cam.Device.Capabilities.TryGetRcpp(out devCapabilities))
                {
                    ImagePipeFeatures imagePipeFeatures =
                        devCapabilities.ImagePipeFeaturesCollection.GetItem((ushort) cam.ID);

                    if (imagePipeFeatures == null)
                    {
                        return false;
                    }

                    // The property value must be a boolean, because the unboxing cast below throws
                    // for any other type.
                    object val = ReflectionUtils.GetPropertyValue(imagePipeFeatures, new string[] {feature}, 0);
                    if (val == null)
                    {
                        return false;
                    }

                    outValue.Value = (bool) val;
                }
            }
            // Cameras that disagree give false rather than either value.
            if (outValue.MultipleValue)
            {
                return false; // undefined
            }
            return outValue.Value;
        }

        /// <summary>
        /// Expects "bicom:&lt;path&gt;,&lt;number&gt;". It returns true only when every device
        /// returns a BiCom value for the path and that value, read as UInt16, is at least the
        /// number. Example: with a threshold of 5, device readings of 7 and 5 pass, but a reading
        /// of 4 fails. An empty list returns true.
        /// </summary>
        private static bool ValBigger(ArrayList devices, string parString)
        {
            string[] parStringArr = parString.Split(',');
            if (parStringArr.Length < 2)
            {
                return false;
            }

            // Anything that is not a bicom: path is rejected before any device is queried.
            if (!parStringArr[0].StartsWith("bicom:"))
            {
                return false;
            }

            int value = GuardedConvert.ToInt32(parStringArr[1]);

            foreach (IDevice device in devices)
            {
                BiComValue biComValue = device.GetBiComValue(parStringArr[0]);

                if (biComValue == null || biComValue.GetTypedValue() == null)
                {
                    return false;
                }

                if (biComValue.GetUInt16() < value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns "True" as soon as one device's virtual-mask options have RcppSupportOnDome equal
        /// to 0. A device with no mask bytes before that point makes it "False", as does an empty
        /// list or a list in which no device matches.
        /// </summary>
        private static string GPV_biComVirtMasks(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            if (devices.Count == 0)
            {
                return false.ToString();
            }

            foreach (IDevice device in devices)
            {
                RcpPlusValue mskValue = device.GetDeviceValue((OpCode)0x0C6F0C30u); //VCAMsk - virtual masks 
                byte[] values =
                    mskValue != null ? mskValue.GetByteArray(0) : null;

                if (values == null || values.Length == 0)
                {
                    return false.ToString();
                }

                ConfVCAMskOptions confValue = new ConfVCAMskOptions(values);

                if (confValue.RcppSupportOnDome == 0)
                {
                    return true.ToString();
                }

            }
            return false.ToString();
        }

        /// <summary>
        /// Reports whether all selected cameras have the CustomizedExposureControl image-pipe
        /// feature, using the rules in GetImagePipeFeature.
        /// </summary>
        private static string GPV_biComExposurePriority(
            ArrayList                       devices,
                         IResourceView iResourceView,
                         string        key)
        {
            return GetImagePipeFeature(devices, iResourceView, "CustomizedExposureControl").ToString();
        }

        /// <summary>
        /// Returns the legacy dome command flag from the privacy-mask options of every device.
        /// </summary>
        private static string GPV_biComMasks(
            ArrayList                       devices,
                         IResourceView            iResourceView,
                         string                      key)
        {    
            if (devices.Count==0)
            {
                return false.ToString();
            }
            
            foreach (IDevice device in devices)
            {
                RcpPlusValue mskValue = device.GetDeviceValue((OpCode)0x0BD70C30u);//PrivMsk - privacy masks 
                byte[] values = mskValue != null ? mskValue.GetByteArray(0) : null;
                if (values == null || values.Length==0)
                {
                    return false.ToString();
                }
                Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.ConfPrivMskOptions confValue = new Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.ConfPrivMskOptions(values);
                if (!confValue.OnlyLegacyDomeCmdSupportViaBicom)
                {
                    return false.ToString();
                }
            }
            return true.ToString();
        }

        /// <summary>
        /// The length is "32" when every device in the view's target set is on CPP14, CPP16 or
        /// CPP16extended, and "31" otherwise. The devices argument is not used.
        /// </summary>
        private static string GPV_cameraNameLength(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            
            string defLen = "31";
            // Enumerable.All returns true for an empty sequence, so a target set with no devices
            // also gives "32".
            if (iResourceView.Targets.Devices.All(d =>
                {
                    DTPlatform plat = d.TypeInfo.Platform;
                    if (plat == DTPlatform.CPP14 || plat == DTPlatform.CPP16 ||
                        plat == DTPlatform.CPP16extended)
                    {
                        return true;
                    }

                    return false;
                }))
            {
                defLen = "32";
            }

            return defLen;
        }

        /// <summary>
        /// Returns "True" only for a non-empty selection whose lowest firmware version is at least
        /// 1600 and in which every device qualifies. A device qualifies by its name, or by the low
        /// byte of its type code, and any device whose name contains "flexidome" disqualifies the
        /// whole selection.
        /// </summary>
        private static string GPV_MissingDayNightSwitchFeature(
            ArrayList devices,
            IResourceView iResourceView,
            string key)
        {
            if (devices.Count == 0)
            {
                return false.ToString();
            }

            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600)
            {
                return false.ToString();
            }
            
            foreach (IDevice device in devices)
            {                
                // Any name containing "flexidome" also contains "dome". The flexiCam test below
                // rejects such devices before the domeCam test can accept them.
                bool flexiCam = device.TypeInfo.Name.ToLower().Contains("flexidome");
                bool domeCam = device.TypeInfo.Name.ToLower().Contains("dome");

                // Only the lowest 8 bits of the device type are compared against the listed codes.
                byte typ = (byte)((uint)device.Type & 0xff);

                bool streamingAuxFlag = false,
                     gen2Flag = false,
                     hbStreamingAuxFlag = false;

                switch (typ)
                {
                    case 0x72:
                    case 0x93:
                    case 0x9c:
                        streamingAuxFlag = true;
                        break;
                    case 0x73:
                        hbStreamingAuxFlag = true;
                        break;
                }

                if (typ == 0xa3)
                    gen2Flag = true;

                if (flexiCam)
                    return false.ToString();

                // A device passes if its name contains "dome" or its type byte is one of the
                // listed codes; otherwise the whole selection is rejected.
                if (!domeCam && !gen2Flag && !streamingAuxFlag && !hbStreamingAuxFlag)
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        #endregion


        #region Hybrid Gen4 / BiCom

        /// <summary>
        /// Returns true when every device exposes BiCom properties whose type, cast to uint, equals
        /// biComDevType. An empty list, a device without BiCom properties, or one mismatch returns
        /// false.
        /// </summary>
        public static bool IsBiComDeviceType(
            ArrayList devices,
            uint biComDevType
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if ((uint) biCom.Type != biComDevType)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same pattern as the G4ADIs... checks that follow: the list must not be empty,
        /// every device must expose BiCom properties, and every device must pass the named test, so
        /// a single failing device returns false.
        /// </summary>
        public static bool G4ADIsIOAvailable(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsIOAvailable())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsVCAAvailable(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsVCAAvailable())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsPTZAvailable(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsPTZAvailable())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsUnityHead(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsUnityHead())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsNTSC(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsNTSC())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsPAL(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsPAL())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsStandard(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsStandard())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsBasic(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsBasic())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsUnity(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsUnity())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIsDayNight(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.IsDayNight())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIs36XHead(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.Is36XHead())
                {
                    return false;
                }
            }
            return true;
        }

        public static bool G4ADIs18xColor(
            ArrayList devices
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return false;
                }

                if (!biCom.Is18xColor())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shutter speeds below 50 are allowed for exactly the selections that pass G4ADIs18xColor.
        /// </summary>
        public static bool G4ADSupportShutterSpeedsBelow50(
            ArrayList devices)
        {
            return G4ADIs18xColor(devices);
        }

        /// <summary>
        /// Every device must be an RcppDevice with the given cluster ID. Any other device type, a
        /// differing ID or an empty list returns false.
        /// </summary>
        public static bool IsClusterId(
            ArrayList devices,
            uint id
        )
        {
            if (devices.Count == 0)
            {
                return false;
            }

            foreach (IDevice device in devices)
            {
                if (!(device is RcppDevice))
                {
                    return false;
                }

                if ((device as RcppDevice).ClusterID != id)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the smallest scene count reported across the devices, so that every device in
        /// the selection supports the result. An empty list, or any device without BiCom
        /// properties, gives 0.
        /// </summary>
        public static int GetG4ADMaxScenes(
            ArrayList devices)
        {
            if (devices.Count == 0)
            {
                return 0;
            }

            // -1 marks that no count has been taken yet. Example: counts of 8, 4 and 6 give 8,
            // then 4, and finally 4.
            int maxScenes = -1;
            foreach (IDevice device in devices)
            {
                BiComDeviceProperties biCom;
                if (!device.Capabilities.TryGetBiCom(out biCom))
                {
                    return 0;
                }

                int thisScenes = biCom.GetG4ADMaxScenes();

                if (maxScenes < 0)
                {
                    maxScenes = thisScenes;
                }
                else if (thisScenes < maxScenes)
                {
                    maxScenes = thisScenes;
                }
            }
            // If every reported count is negative, the sentinel would survive, so the result is
            // clamped to 0.
            if (maxScenes < 0)
            {
                maxScenes = 0;
            }

            return maxScenes;
        }





        #endregion
    }
}
