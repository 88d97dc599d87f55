/*
 * Answers capability questions about a selection of devices, each as a string the layout can use:
 * "True"/"False" flags, a stream count, an alarm count, a language code or a configuration type.
 * Nearly every GPV_ method takes the same three arguments: the selected devices, a resource view
 * and a key. Most of them answer for the whole selection, so one device that does not qualify
 * turns the answer to False or "0", and an empty selection gets the negative answer. Several
 * methods read a number from the end of the key, such as a port index. Others pass the work to
 * shared helpers: GetStreams, IRIlluminatorPresent and the G4AD* checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.RcppTools;

using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.Shared.Enumerators;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Provides property values for the dynlayout.xml file
    /// </summary>
    public partial class DynLayoutTools
    {


        /// <summary>
        /// Determines the maximum amount of streams allowed by an
        /// exhaustive subtraction of features.
        /// </summary>
        /// <param name="devices">A collection of ALL device class instances.</param>
        /// <param name="iResourceView">Unused.</param>
        /// <param name="key">Unused.</param>
        internal static uint GetStreams(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection reports zero streams, which is not the fallback of 2 used for
            // devices that report nothing.
            if (devices.Count == 0)
                return 0;

            // Running minimum across all devices, so the result is the largest stream count that
            // every selected device can handle.
            int maxStreamsPerDevice = maxStreams;
            foreach (IDevice device in devices)
            {
                // Default for each device when no branch below sets a value, for example when a
                // pre-0x450 device has no common capability list.
                int streams = 2;
                // new handling during development of isrv71
                if (device.SWVersionInt >= 0x700)
                {
                    RcpPlusValue rcpValue = device.GetDeviceValue(Rcpp7RcppId.Dev_VideoStreamCount);
                    // A device at 0x700 or above that does not answer the stream-count query is
                    // treated as having 2 streams.
                    streams = rcpValue == null ? 2 : rcpValue.GetInt(0);
                }
                else if (device.SWVersionInt >= 0x450)
                {
                    // For devices from 0x450 up to 0x700, every Camera entry overwrites streams,
                    // so the value that counts is the one from the last Camera entry visited. The
                    // continue statements only skip to the next entry after storing 2.
                    foreach (System.Collections.Generic.KeyValuePair<int, ISubDevice> kvPair in device.Camera)
                    {
                        if (kvPair.Value is Camera)
                        {
                            RcpPlusValue rcpPlusValue = device.GetDeviceValue(Rcpp13H264Id.HWParam_H264_Streamcount);
                            if(rcpPlusValue == null)
                            {
                                streams = 2;
                                continue;
                            }
                            // The camera's dictionary key is used as the index into the
                            // stream-count parameter, so each camera reads its own entry.
                            byte[] b = rcpPlusValue.GetByteArray((ushort)kvPair.Key);
                            if (b == null || b.Length == 0)
                            {
                                streams = 2;
                                continue;
                            }
                            // The raw bytes are parsed by H264OperationModeCaps, and only its
                            // StreamCount is used here.
                            streams = new H264OperationModeCaps(b).StreamCount; // # devCap_Reserved.p3
                        }
                    }
                }
                else
                {
                    // Devices below 0x450 take their count from the common capability list, asking
                    // GetVideoStreamCount with argument 1.
                    ConfCapabilityList deviceCapability;
                    if (device.Capabilities.TryGetCommon(out deviceCapability))
                        streams = deviceCapability.GetVideoStreamCount(1);
                }
                // Only a lower value replaces the minimum. For example, devices reporting 4, 3 and
                // 4 give 3, and a single device reporting 300 leaves the minimum at 255.
                if (maxStreamsPerDevice > streams)
                    maxStreamsPerDevice = streams;
            }
            // The sentinel is still in place, which happens when every device reported 255 or
            // more. The result then falls back to 2 instead of 255.
            if (maxStreamsPerDevice == maxStreams)
                maxStreamsPerDevice = 2; // handle capabilities error: no capability specified for device
            return (uint)maxStreamsPerDevice;
        }

        /// <summary>
        /// Public numeric entry point; the two nulls do no harm because GetStreams never reads
        /// iResourceView or key.
        /// </summary>
        public static uint VideoStreamCount(ArrayList devices)
        {
            return GetStreams(devices, null, null);
        }

        /// <summary>
        /// Gives the same minimum stream count as GetStreams, only converted to text.
        /// </summary>
        internal static string GPV_streamcountnojpeg(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GetStreams(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// False when the selection is empty or when any device runs on the CPP13 or CPP16
        /// platform, True otherwise.
        /// </summary>
        private static string GPV_jpegconfigsupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            foreach (IDevice device in devices)
            {
                DTPlatform pf = device.TypeInfo.Platform;
                if (pf == DTPlatform.CPP13
                    || pf == DTPlatform.CPP16)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Returns the string "0" for an empty selection, while the other outcomes are "True" or
        /// "False".
        /// </summary>
        private static string GPV_rotatemirrorenabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "0";
            // The container is fed the byte at index 2 of each device's parameter. Once it reports
            // MultipleValue, the loop stops and the answer is "True".
            ByteValueContainer bvc = new ByteValueContainer();
            foreach (IDevice device in devices)
            {
                // Byte arrays shorter than 4 bytes are skipped, so a device without a usable
                // parameter does not change the answer.
                byte[] param = device.GetDeviceValue(CameraRcpp.DefaultScene_H3D_Contrast).GetByteArray(1);
                if (param != null && param.Length >= 4)
                {
                    bvc.Value = param[2];
                    if (bvc.MultipleValue)
                    {
                        return "True";
                    }
                }
            }
            // Without MultipleValue, the answer is whether the last stored byte is non-zero. For
            // example, a stored 2 gives "True" and 0 gives "False".
            if (bvc.MultipleValue)
            {
                return "True";
            }
            else
            {
                return (bvc.Value > 0).ToString();
            }
        }

        /// <summary>
        /// Reads the same parameter as GPV_rotatemirrorenabled but looks only at the low bit of
        /// byte 2. For example, 3 gives True and 2 gives False.
        /// </summary>
        private static string GPV_mirrorenabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "0";
            BoolValueContainer bvc = new BoolValueContainer();
            foreach (IDevice device in devices)
            {
                byte[] param = device.GetDeviceValue(CameraRcpp.DefaultScene_H3D_Contrast).GetByteArray(1);
                if (param != null && param.Length >= 4)
                {
                    bvc.Value = ((param[2] % 2) == 1);
                    if (bvc.MultipleValue)
                    {
                        return "True";
                    }
                }
            }
            // Once the container reports MultipleValue the answer is "True"; otherwise it is the
            // last stored bool, and "False" if no device had a 4-byte parameter.
            if (bvc.MultipleValue == true)
            {
                return "True";
            }
            else
            {
                return bvc.Value.ToString();
            }
        }

        /// <summary>
        /// Unlike the two methods above, MultipleValue here gives "False". Otherwise byte 0 of the
        /// parameter must be non-zero for "True".
        /// </summary>
        private static string GPV_supportroi(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "0";
            ByteValueContainer bvc = new ByteValueContainer();
            foreach (IDevice device in devices)
            {
                byte[] param = device.GetDeviceValue(CameraRcpp.DefaultScene_WDR_Ref).GetByteArray(1);
                if (param != null && param.Length >= 1)
                {
                    bvc.Value = param[0];
                    if (bvc.MultipleValue)
                    {
                        return "False";
                    }
                }
            }
            if (bvc.MultipleValue)
            {
                return "False";
            }
            else
            {
                return (bvc.Value > 0).ToString();
            }
        }

        /// <summary>
        /// Needs exactly one selected device, and the IP address of the first entry in its decoder
        /// group must equal the device's own IPv4 address. For example, a group whose first item
        /// has a different address, or an empty group, gives "False".
        /// </summary>
        private static string GPV_ipmatrix2configpermitted(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count != 1)
                return "False";

            RcppDeviceIpAddress ver1 = new RcppDeviceIpAddress(((IDevice)devices[0]).GetDeviceValue(OpCode.ConfDeviceIpAddress).GetByteArray(0));
            ConfDecoderGroup ver2 = new ConfDecoderGroup(((IDevice)devices[0]).GetDeviceValue(OpCode.ConfDecoderGroup).GetByteArray(0));

            if (ver2.Items.Count <= 0)
                return "False";
            if (ver2.Items[0].IP != ver1.Ipv4Address)
                return "False";

            return "True";
        }

        /// <summary>
        /// Reads the DHCP mode byte of each device. A 0 from any device gives False, so True needs
        /// a non-zero byte from every device.
        /// </summary>
        private static string GPV_dhcpenabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            byte opcodeBasedValue;
            foreach (IDevice device in devices)
            {
                opcodeBasedValue = device.GetDeviceValue(Rcpp16RcppId.Config_Network_DHCP_Mode).GetByte(0);
                if (opcodeBasedValue == 0) // Config_Network_DHCP_Mode (0x00AF0130), Type BYTE, 00 == ENABLED, 01 == DISABLED, 02 == PERMANENT
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Ignores the devices entirely. When the translator has no language file set, the answer
        /// is "en".
        /// </summary>
        private static string GPV_trfilelang(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (string.IsNullOrEmpty(Translator.LanguageFile))
                return "en";
            return Translator.LanguageFile;
        }

        /// <summary>
        /// Counts how many devices report each manipulation-alarm value and returns a value only if
        /// all devices share it. For example, 2, 2, 2 gives "2", while 2, 2, 3 gives "0".
        /// </summary>
        private static string GPV_nbrofmanipulationalarms(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "0";

            // Keys are alarm values and values are how many devices reported them. A shared value
            // of 0 and disagreeing values both end up as "0".
            SortedList<int, int> list = new SortedList<int, int>();
            int iAlarms = 0, iCnt = 0;
            foreach (IDevice device in devices)
            {
                iAlarms = device.GetDeviceValue(Rcpp13PropId.Config_Misc_ManipulationAlarm).GetInt(0);

                if (!list.TryGetValue(iAlarms, out iCnt))
                    list.Add(iAlarms, 1);
                else
                {
                    iCnt++;
                    list[iAlarms] = iCnt;
                }
            }
            foreach (KeyValuePair<int, int> p in list)
            {
                if (p.Value == devices.Count)
                    return p.Key.ToString();
            }
            return "0";
        }

        /// <summary>
        /// Each device stores one bool in the container. The result is True only if MultipleValue
        /// is not set and the stored value is true.
        /// </summary>
        private static string GPV_SceneModeV1(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();
            BoolValueContainer bvc = new BoolValueContainer();
            foreach (IDevice device in devices)
            {
                switch (device.Type)
                {
                    case DeviceType.Transvideo_8301:
                    case DeviceType.Transvideo_830anc:
                    case DeviceType.Rinox_321Anc:
                    case DeviceType.Transaudio_821:
                    case DeviceType.Transaudio_909:
                        // These types qualify only below 0x710, the same rule as the default
                        // branch.
                        bvc.Value = device.SWVersionInt < 0x710;
                        break;
                    case DeviceType.DinionMini_9000IP:
                    case DeviceType.Dinion5_5000IPL:
                    case DeviceType.DinionStarlight_8000IP:
                    case DeviceType.FG_IP72AHD_AN:
                    case DeviceType.FG_IP72AHD_AC:
                    case DeviceType.FG_IP72_PAL:
                    case DeviceType.FG_IP72_NTSC:
                    case DeviceType.FG_IP72_NTSC_48X:
                    case DeviceType.FLEXIDOME_7000_MP:
                    case DeviceType.FLEXIDOME_IP_8000i:
                        // These types qualify whatever their software version is.
                        bvc.Value = true;
                        break;
                    default:
                        bvc.Value = device.SWVersionInt < 0x710;
                        break;
                }
            }
            // For example, one device at 0x700 and one at 0x720 give true and false. If the
            // container reports MultipleValue for that, the answer is False.
            return (!bvc.MultipleValue && bvc.Value).ToString();
        }

        private static string GPV_HasIntelligentStreaming(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Return False as soon as one selected device does not answer True
            if (devices.Count == 0)
                return false.ToString();
            bool result = true;
            // An empty selection returns False. The loop does not stop early,
            // but one device with a missing, empty or zero first byte is enough to make the result
            // False.
            foreach (IDevice device in devices)
            {
                byte[] data = device.GetDeviceValue(Rcpp16RcppId.Config_Camera_Intelligent_Streaming_Capability).GetByteArray(0);
                if (data == null || data.Length < 1 || data[0] == 0)
                    result = false;
            }
            return result.ToString();
        }

        /// <summary>
        /// Works like GPV_SceneModeV1 but with the version rule reversed: these types qualify from
        /// 0x710 on, the listed types never qualify, and all other types always do.
        /// </summary>
        private static string GPV_SceneModeV2(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();
            BoolValueContainer bvc = new BoolValueContainer();
            foreach (IDevice device in devices)
            {
                switch (device.Type)
                {
                    case DeviceType.Transvideo_8301:
                    case DeviceType.Transvideo_830anc:
                    case DeviceType.Rinox_321Anc:
                    case DeviceType.Transaudio_821:
                    case DeviceType.Transaudio_909:
                        bvc.Value = device.SWVersionInt >= 0x710;
                        break;

                    case DeviceType.DinionMini_9000IP:
                    case DeviceType.Dinion5_5000IPL:
                    case DeviceType.DinionStarlight_8000IP:
                    case DeviceType.FG_IP72AHD_AN:
                    case DeviceType.FG_IP72AHD_AC:
                    case DeviceType.FG_IP72_PAL:
                    case DeviceType.FG_IP72_NTSC:
                    case DeviceType.FG_IP72_NTSC_48X:
                    case DeviceType.FLEXIDOME_7000_MP:
                    case DeviceType.FLEXIDOME_IP_8000i:
                        bvc.Value = false;
                        break;

                    default:
                        bvc.Value = true;
                        break;
                }
            }
            return (!bvc.MultipleValue && bvc.Value).ToString();
        }

        /// <summary>
        /// A config-lock value of 0 on any device gives False, so True needs a non-zero lock value
        /// from every device.
        /// </summary>
        private static string GPV_WriteProtectionSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            foreach (IDevice device in devices)
            {
                if (device.GetDeviceValue(Rcpp13PropId.Config_Misc_ConfigLock).GetUInt32(0) == 0)
                    return false.ToString();
            }
            return true.ToString();
        }


        /// <summary>
        /// Every device must provide an RCPP capability set with IsSastSystem set. A device with no
        /// RCPP capabilities gives False.
        /// </summary>
        private static string GPV_IsSstSystem(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            ConfDeviceCapabilities deviceCapability;
            foreach (IDevice device in devices)
            {
                if (!device.Capabilities.TryGetRcpp(out deviceCapability))
                    return false.ToString();
                if (!deviceCapability.IsSastSystem)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Ignores the selection and reports the type of the root system configuration.
        /// </summary>
        private static string GPV_root_system_config_type(ArrayList devices, IResourceView iResourceView, string key)
        {
            return SystemConfigCollection.RootSystemConfig.Type.ToString();
        }

        /// <summary>
        /// Unlike most checks here, one qualifying device is enough. It must have complete or
        /// partially complete initial values, be in forced-password mode and meet the version rule:
        /// storage-manager family at 0x400 or above, or any device at 0x630 or above.
        /// </summary>
        public static string GPV_IsInForcePwdMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "False";

            foreach (IDevice device in devices)
            {
                if(device.InitialValuesState == InitialValuesState.Complete || device.InitialValuesState == InitialValuesState.PartialComplete)
                {
                    if(device.Capabilities.IsInForcePwdMode)
                    {
                        if((device.IsStorageManagerFamily && device.SWVersionInt >= 0x400) || device.SWVersionInt >= 0x630)
                            return "True";
                    }
                }
            }

            // if no device is connected, force pwd mode is not detectable
            return "False";
        }

        /// <summary>
        /// Every device must be at 0x410 or above and pass the platform check below. The first
        /// device that fails returns "False" immediately.
        /// </summary>
        public static string GPV_UpnpSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "False";

            int nSupportCount = 0;

            foreach (IDevice device in devices)
            {
                // we only check for connection if SWVersionInt > 0
                // if value is 0, no connection established yet!
                if (device.SWVersionInt < 0x410)
                    return "False";

                // The listed platforms count as supporting UPnP. Any other platform qualifies only
                // through the JSON type scheme together with the UPNPSupport capability.
                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.VIPX1_ENC_XF: // Encoder
                    case DTPlatform.STREAM_DECODER: // Streaming Gateway
                    // --- G5 devices
                    case DTPlatform.RAM_I: // DINION starlight
                    case DTPlatform.RAM_II:
                    case DTPlatform.RAM_III: // G5 AUTODOME (tower) and FlexiDome G5
                        nSupportCount++;
                        break;

                    default:
                        if (device.TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
                        {
                            ConfDeviceCapabilities deviceCapability;
                            if (device.Capabilities.TryGetRcpp(out deviceCapability))
                            {
                                if (deviceCapability.UPNPSupport)
                                {
                                    nSupportCount++;
                                    // This break leaves the switch only after the device is
                                    // counted. Every other path through the default branch reaches
                                    // the return below.
                                    break;
                                }
                            }
                        }
                        return "False";
                }
            }

            if (nSupportCount != devices.Count)
                return "False";

            return "True";
        }

        /// <summary>
        /// Every device must have a platform from RAM_I through ISRJABA_21xx and software at 0x784
        /// or above. The range test depends on the declaration order of DTPlatform.
        /// </summary>
        public static string GPV_rcpp_0x0d1f_supported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "False";

            int nSupportCount = 0;

            foreach (IDevice device in devices)
            {
                DTPlatform platform = device.TypeInfo.Platform;
                if (platform >= DTPlatform.RAM_I && platform <= DTPlatform.ISRJABA_21xx
                    && device.SWVersionInt >= 0x784)
                {
                    nSupportCount++;
                }
            }

            if (nSupportCount != devices.Count)
                return "False";

            return "True";
        }

        /// <summary>
        /// The key carries the requested port after the 9-character prefix. For example,
        /// "iscsiport2" gives port 2. Keys that fail to parse, or ports of 0 or less, give "False".
        /// </summary>
        private static string GPV_iscsiport(ArrayList devices, IResourceView iResourceView, string key)
        {
            string result = "False";
            if (devices.Count == 0 || key.Length == 0)
                return result;

            int port = 0;
            try
            {
                port = Convert.ToInt32(key.Substring(9)); // "iscsiport+"
            }
            catch
            {
                return result;
            }
            if (port <= 0)
                return result;


            int nSupportCount = 0;
            foreach (IDevice device in devices)
            {
                // Devices that are not IscsiDevice, or that have no controller or driver, are not
                // counted, so any such device makes the answer "False".
                IscsiDevice iScsiDevice = device as IscsiDevice;
                if (iScsiDevice != null &&
                    iScsiDevice.Controller != null && iScsiDevice.Controller.Driver != null)
                {
                    // A device counts if at least one of its driver ports offers as many iSCSI
                    // ports as requested. For example, port 2 needs a driver port with two or
                    // more.
                    if (iScsiDevice.Controller.Driver.Ports.Any(c => c.IscsiPort.Count() >= port))
                        ++nSupportCount;
                }
            }

            if (nSupportCount == devices.Count)
                result = "True";

            return result;
        }

        /// <summary>
        /// The key must be non-empty, but its content is never read. Every device must be an
        /// IscsiDevice whose driver reports a dual-controller storage array.
        /// </summary>
        private static string GPV_IsDualController(ArrayList devices, IResourceView iResourceView, string key)
        {
            string result = "False";
            if (devices.Count == 0 || key.Length == 0)
                return result;

            int nSupportCount = 0;
            foreach (IDevice device in devices)
            {
                IscsiDevice iScsiDevice = device as IscsiDevice;
                if (iScsiDevice != null &&
                    iScsiDevice.Controller != null && iScsiDevice.Controller.Driver != null &&
                    iScsiDevice.Controller.Driver.ESeriesDevice.IsDualControllerStorageArrayC)
                {
                    ++nSupportCount;
                }
            }

            if (nSupportCount == devices.Count)
                result = "True";

            return result;
        }

        /// <summary>
        /// The success value is the lowercase string "true", while the failure values are "False".
        /// </summary>
        private static string GPV_HasImagePipeFeatures(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "False";

            foreach (IDevice device in devices)
            {
                if (!DeviceTools.HasImagePipeFeatures(device))
                    return "False";
            }
            return "true";
        }

        /// <summary>
        /// True only when every selected device reports SupportLinkedDevice.
        /// </summary>
        private static string GPV_LinkedDeviceSupport(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            foreach (IDevice device in devices)
            {
                if (!device.SupportLinkedDevice)
                    return false.ToString();
            }

            return true.ToString();
        }

        /// <summary>
        /// True only when every selected device has status Online. An empty selection or any other
        /// status gives False.
        /// </summary>
        private static string GPV_DeviceNotAuthenticated(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            foreach (IDevice device in devices)
            {
                if (device.Status != DeviceStatus.Online)
                    return false.ToString();
            }

            return true.ToString();
        }

        /// <summary>
        /// Needs at least two selected devices; the illuminator check is then done by
        /// IRIlluminatorPresent.
        /// </summary>
        private static string GPV_IrIlluminatorNative(ArrayList devices, IResourceView iResourceView, string key)
        {
            // FRS-RS-XR-18  Make option x4900 visible
            if (devices.Count <= 1)
                return false.ToString();

            return IRIlluminatorPresent(devices, iResourceView).ToString();
        }
        /// <summary>
        /// Needs at least two devices, an illuminator according to IRIlluminatorPresent, and every
        /// device with one of the two product IDs listed in the switch.
        /// </summary>
        private static string GPV_IrIlluminatorMultiselectDevice(ArrayList devices, IResourceView iResourceView, string key)
        {
            // FRS-RS-XR-18  Disable option x4900 for multiselect devices
            if (devices.Count <= 1)
                return false.ToString();

            if (!IRIlluminatorPresent(devices, iResourceView))
                return false.ToString();

            foreach (IDevice device in devices)
            {
                switch (device.TypeInfo.ProductID)
                {
                    case 0x0059:	//  FLEXIDOME_8000i
                    case 0x0073:	//  AUTODOME_IP_micro_5000i
                        continue;

                    default:
                        return false.ToString();
                 }
            }
            
            return true.ToString();
        }
        /// <summary>
        /// Needs at least two devices, an illuminator, and every device with product ID 0x006f.
        /// </summary>
        private static string GPV_IrIlluminatorMultiselectCamera(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Disable option x4900 for multiselect cameras
            if (devices.Count <= 1)
                return false.ToString();
            if (!IRIlluminatorPresent(devices, iResourceView))
                return false.ToString();
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.ProductID != 0x006f) //  FLEXIDOME_IP_micro_7000i
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }
        /// <summary>
        /// Needs exactly one selected device. It is the single-selection counterpart of the
        /// multi-select checks above.
        /// </summary>
        private static string GPV_IrIlluminatorWeb(ArrayList devices, IResourceView iResourceView, string key)
        {
            // FRS-RS-XR-18  Make option IQsx visible
            if (devices.Count != 1)
                return false.ToString();

            return IRIlluminatorPresent(devices, iResourceView).ToString();
        }

        /// <summary>
        /// The devices list is used only for the empty check. The cameras actually examined come
        /// from the resource view's targets. With no target cameras the result stays true.
        /// </summary>
        private static bool IRIlluminatorPresent(ArrayList devices, IResourceView iResourceView)
        {
            if (devices.Count == 0)
                return false;

            bool result = true;
            foreach (ISubDevice camera in iResourceView.Targets.Cameras)
            {
                ConfDeviceCapabilities deviceCapability;
                // A camera whose device has no RCPP capability set makes the whole answer false.
                if (!camera.Device.Capabilities.TryGetRcpp(out deviceCapability))
                    return false;
                // Looks up the image-pipe features by camera ID. If an entry exists, either its
                // illuminator flag or IlluminatorSetup for the device is enough. Without an entry,
                // IlluminatorSetup alone decides.
                ImagePipeFeatures imagePipeFeatures = deviceCapability.ImagePipeFeaturesCollection.GetItem((ushort)camera.ID);
                if (imagePipeFeatures != null)
                {
                    if (imagePipeFeatures.IRIlluminatorPresent || IlluminatorSetup(camera.Device))
                        continue;
                    else
                        return false;
                }
                else
                {
                    if (!IlluminatorSetup(camera.Device)) // FRS-RS-XR-18  Make option IQsx visible
                        return false;
                }
            }
            return result;
        }

        /// <summary>
        /// The key carries the requested input after the 10-character prefix. For example,
        /// "videoinput2" is checked against each device's VideoInputCount, so a device with one
        /// input gives False. A parsed value of 0 or less passes every device.
        /// </summary>
        private static string GPV_videoinputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            int nPort = 0;
            try
            {
                nPort = Convert.ToInt32(key.Substring(10)); // "videoinput+"
            }
            catch
            {
                return false.ToString();
            }
            foreach (IDevice device in devices)
            {
                if (nPort > device.Capabilities.VideoInputCount)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Same pattern as GPV_videoinputx with an 11-character prefix, checked against
        /// VideoOutputCount.
        /// </summary>
        private static string GPV_videooutputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            int nPort = 0;
            try
            {
                nPort = Convert.ToInt32(key.Substring(11)); // "videooutput+"
            }
            catch
            {
                return false.ToString();
            }
            foreach (IDevice device in devices)
            {
                if (nPort > device.Capabilities.VideoOutputCount)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Same pattern with a 10-character prefix, checked against AudioInputCount. For example,
        /// "audioinput1" needs at least one audio input on every device.
        /// </summary>
        private static string GPV_audioinputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            int nPort = 0;
            try
            {
                nPort = Convert.ToInt32(key.Substring(10)); // "audioinput+"
            }
            catch
            {
                return false.ToString();
            }
            foreach (IDevice device in devices)
            {
                if (nPort > device.Capabilities.AudioInputCount)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Same pattern with an 11-character prefix, checked against AudioOutputCount.
        /// </summary>
        private static string GPV_audiooutputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            int nPort = 0;
            try
            {
                nPort = Convert.ToInt32(key.Substring(11)); // "audiooutput+"
            }
            catch
            {
                return false.ToString();
            }
            foreach (IDevice device in devices)
            {
                if (nPort > device.Capabilities.AudioOutputCount)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Same pattern with a 12-character prefix, checked against DigitalInputCount.
        /// </summary>
        private static string GPV_digitalinputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            int nPort = 0;
            try
            {
                nPort = Convert.ToInt32(key.Substring(12)); // "digitalinput+"
            }
            catch
            {
                return false.ToString();
            }
            foreach (IDevice device in devices)
            {
                if (nPort > device.Capabilities.DigitalInputCount)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// Same pattern with a 13-character prefix, checked against DigitalOutputCount.
        /// </summary>
        private static string GPV_digitaloutputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            int nPort = 0;
            try
            {
                nPort = Convert.ToInt32(key.Substring(13)); // "digitaloutput+"
            }
            catch
            {
                return false.ToString();
            }
            foreach (IDevice device in devices)
            {
                if (nPort > device.Capabilities.DigitalOutputCount)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// The text after the 4-character prefix is compared with each device's BiCom type name in
        /// lower case. Only the type name is lowered, so a key suffix containing capitals never
        /// matches. A device without BiCom properties gives False.
        /// </summary>
        private static string GPV_bdt_Name(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return false.ToString();

            if (key.Length == 0)
                return false.ToString();

            string strActTargetType = key.Substring(4); // "bdt_+"
            BiComDeviceProperties deviceCapability;
            foreach (IDevice device in devices)
            {
                if (!device.Capabilities.TryGetBiCom(out deviceCapability))
                    return false.ToString();
                if (deviceCapability.Type.ToString().ToLower() != strActTargetType)
                    return false.ToString();
            }
            return true.ToString();
        }

        /// <summary>
        /// This and the following GPV_g4ad_ methods only convert the result of the matching G4AD*
        /// helper to text. Their meaning lies in those helpers.
        /// </summary>
        private static string GPV_g4ad_isioavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsIOAvailable(devices).ToString();
        }

        private static string GPV_g4ad_isvcaavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsVCAAvailable(devices).ToString();
        }

        private static string GPV_g4ad_hasptz(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsPTZAvailable(devices).ToString();
        }

        private static string GPV_g4ad_isunityhead(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsUnityHead(devices).ToString();
        }

        private static string GPV_g4ad_isntsc(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsNTSC(devices).ToString();
        }

        private static string GPV_g4ad_ispal(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsPAL(devices).ToString();
        }

        private static string GPV_g4ad_isstandard(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsStandard(devices).ToString();
        }

        private static string GPV_g4ad_isbasic(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsBasic(devices).ToString();
        }

        private static string GPV_g4ad_isunity(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsUnity(devices).ToString();
        }

        private static string GPV_g4ad_isdaynight(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsDayNight(devices).ToString();
        }

        private static string GPV_g4ad_is36xhead(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIs36XHead(devices).ToString();
        }

        private static string GPV_g4ad_is18xcolor(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIs18xColor(devices).ToString();
        }

    }
}
