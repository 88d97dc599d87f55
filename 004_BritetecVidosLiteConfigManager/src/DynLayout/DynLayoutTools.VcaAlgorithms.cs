/*
 * Each GPV_ method answers one question about the current selection of cameras or devices and
 * returns the answer as a string: "True"/"False", a number, "<multiple>", or a pipe-separated list
 * of value=label pairs. Most methods walk the cameras from Cameras or VCACameras, or the devices
 * in the list, and return at the first item that fails a capability check, so "True" means every
 * item passed. Capability data comes from the TryGetRcpp, TryGetBiCom and TryGetCommon blocks, and
 * a device without the needed block usually counts as failing. Several methods read the
 * IVA_MODE_SOURCE value once per camera into a dictionary, then test each camera's mode byte in a
 * second pass. Most methods never read key; the thin wrappers pass it on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using VersionTools = Britetec.VidosLite.ConfigManager.Utility.VersionTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {

        /// <summary>
        /// Besides bounding the channel byte in GPV_sodAvailable, this value is also compared with
        /// the raw mode byte in GPV_fixedProfile, so changing it changes both checks.
        /// </summary>
        private const int maxStreams = 255;

        /// <summary>
        /// Returns "False" at the first camera that fails. A camera with an RCPP block fails if
        /// SupportReferenceImageCheck is false or if it is input 2 of either listed device type. A
        /// thermal camera without that block fails when its capabilities are null or it has exactly
        /// one video input. Cameras that match neither branch are ignored, so an empty selection
        /// gives "True".
        /// </summary>
        public static string GPV_supportReferenceImage(ArrayList devices, IResourceView iResourceView, string key)
        {
            var valueContainer = new ByteValueContainer();
            var cams = DynLayoutTools.Cameras(iResourceView);
            foreach (var cam in cams)
            {
                if (cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                {
                    if (!conf.SupportReferenceImageCheck) return "False";
                    // Input 2 of these two types fails even when the device reports support; for
                    // example, camera ID 2 on a DinionImp5100HDN returns "False".
                    switch (cam.Device.Type)
                    {
                        case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DinionImp5100HDN: if (cam.ID == 2) return "False"; break;
                        case Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DinionImp5100HDNW: if (cam.ID == 2) return "False"; break;
                    }
                }
                else if (cam.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal))
                {
                    if (cam.Device.Capabilities == null ||
                        cam.Device.Capabilities.VideoInputCount == 1)
                        return "False";
                }
            }
            return "True";
        }

        /// <summary>
        /// Uses the same all-cameras rule as GPV_supportReferenceImage, but tests only
        /// SupportBrightnessCheck. Cameras without an RCPP block are skipped rather than failing.
        /// </summary>
        public static string GPV_supportBrightnessCheck(ArrayList devices, IResourceView iResourceView, string key)
        {
            var valueContainer = new ByteValueContainer();
            var cams = DynLayoutTools.Cameras(iResourceView);
            foreach (var cam in cams)
            {
                if (cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                {
                    if (!conf.SupportBrightnessCheck) return "False";
                }
            }
            return "True";
        }

        /// <summary>
        /// ANDs a test over all cameras: each camera whose device holds an IVA_MODE_SOURCE entry
        /// for its ID must have a mode byte other than 0xFD. Cameras with no entry leave ret
        /// unchanged, so an empty selection gives "True". bool.ToString yields "True" or "False".
        /// </summary>
        public static string GPV_vcaEnabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ret = true;
            foreach (var cam in DynLayoutTools.Cameras(iResourceView))
            {
                // The value is fetched per camera, so cameras that share a device each trigger
                // their own read.
                RcpPlusValue rcpcValues = cam.Device.GetDeviceValue((OpCode)GDnc_C.IVA_MODE_SOURCE.OpCode);
                object rcpValue;
                if (rcpcValues.TryGetValue((ushort)cam.ID, out rcpValue))
                {
                    // GetInt is narrowed to a byte before the comparison, so only the low 8 bits
                    // count. Once a camera reports 0xFD, ret stays false for the rest of the loop.
                    ret &= ((byte)rcpcValues.GetInt((ushort)cam.ID) != 0xFD);
                }
            }
            return ret.ToString();
        }

        public static string GPV_globalVcaPages(ArrayList devices, IResourceView iResourceView, string key)
        {
            // GetMinimalFirmwareVersion gives the lowest version among the devices, so a single
            // device below 0x640 turns the pages off for the whole selection.
            string supported = RcppUtil.GetMinimalFirmwareVersion(devices) >= 0x640 ? "true" : "false";
            if (supported == "false") return ("False");

            IEnumerable<Camera> cameras = DynLayoutTools.Cameras(iResourceView);

            // The dictionary is keyed by Camera, so a camera that is listed twice is read only
            // once. The second loop reads only from this cache, and a camera missing from it makes
            // the result "False".
            Dictionary<Camera, RcpPlusValue> cache = new Dictionary<Camera, RcpPlusValue>();
            foreach (var cam in cameras)
            {
                if (!cache.ContainsKey(cam))
                    cache[cam] = cam.Device.GetDeviceValue((OpCode)GDnc_C.IVA_MODE_SOURCE.OpCode);
            }

            var valueContainer = new ByteValueContainer();
            foreach (var cam in cameras)
            {
                // Every camera must have an RCPP block with IsPTZInVCD set; the first that lacks
                // either ends the check with "False".
                if (!cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    return "False";

                if (!conf.IsPTZInVCD) return "False";

                RcpPlusValue rcpVal;
                if (!cache.TryGetValue(cam, out rcpVal)) return "False";
                object rcpValue;
                // Each camera that has an entry assigns its mode byte to the container; cameras
                // without an entry leave it unchanged.
                if (rcpVal.TryGetValue((ushort)cam.ID, out rcpValue))
                    valueContainer.Value = (byte)rcpVal.GetInt((ushort)cam.ID);
            }
            // The outcome depends only on whether the container's Value is 0 after all cameras
            // have been applied.
            if (valueContainer.Value == 0)
                return "True";
            else
                return "False";
        }

        /// <summary>
        /// Every camera needs an RCPP block, SWVersionInt of at least 0x891 and a valid pack list.
        /// ret becomes true only inside the loop, so an empty selection gives "False", unlike the
        /// checks above.
        /// </summary>
        public static string GPV_hasIVAPacks(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ret = false;
            foreach (var cam in DynLayoutTools.Cameras(iResourceView))
            {
                if (!cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    return "False";
                if (cam.Device.SWVersionInt < 0x891)
                    return "False";
                if (!conf.IVAPackList.Valid())
                    return "False";

                ret = true;
            }
            if (ret) return "True";
            return "False";
        }

        /// <summary>
        /// Uses the same rules as GPV_hasIVAPacks and also requires PerimeterPackAvailable on every
        /// camera.
        /// </summary>
        public static string GPV_hasPerimeterPack(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ret = false;
            foreach (var cam in DynLayoutTools.Cameras(iResourceView))
            {
                if (!cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    return "False";
                if (cam.Device.SWVersionInt < 0x891)
                    return "False";
                if (!conf.IVAPackList.Valid() || !conf.IVAPackList.PerimeterPackAvailable)
                    return "False";

                ret = true;
            }
            if (ret) return "True";
            return "False";
        }

        /// <summary>
        /// Builds a pipe-separated list of value=label pairs for the packs that every camera
        /// offers. Each flag starts true and is cleared by any camera that lacks the pack, so the
        /// list is the intersection across cameras. Returns "" at once when a camera has no RCPP
        /// block or an invalid pack list, and also when no pack survives. With no cameras every
        /// flag stays true, so all entries except Lite are listed.
        /// </summary>
        public static string GPV_IVAPacks(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool build = true;
            bool traf = true;
            bool perim = true;
            bool weapon = true;
            bool ppe = true;
            bool appear = true;
            bool lpr = true;
            bool lite = true;
            bool tunnel = true;

            foreach (var cam in DynLayoutTools.Cameras(iResourceView))
            {
                if (!cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    return "";
                if (!conf.IVAPackList.Valid())
                    return "";
                // Thermal cameras clear the weapon, appearance and PPE flags whatever their pack
                // list says. For example, one thermal camera plus one visual camera with every
                // pack leaves only Buildings, Perimeter, Traffic, Tunnel and LPR in the list.
                if (cam.IsThermalVideo)
                {
                    weapon = false;
                    appear = false;
                    ppe = false;
                }
                else
                {
                    if (!conf.IVAPackList.VisualGunDetectionPackAvailable) weapon = false;
                    if (!conf.IVAPackList.AppearancePackAvailable) appear = false;
                    if (!conf.IVAPackList.PPEPackAvailable) ppe = false;
                }
                if (!conf.IVAPackList.BuildingsPackAvailable) build = false;
                if (!conf.IVAPackList.TrafficDetectorPackAvailable) traf = false;
                if (!conf.IVAPackList.PerimeterPackAvailable) perim = false;
                if (!conf.IVAPackList.LPRPackAvailable) lpr = false;
                if (!conf.IVAPackList.LitePackAvailable) lite = false;
                if (!conf.IVAPackList.TunnelPackAvailable) tunnel = false;

            }

            StringBuilder packList = new StringBuilder();
            // Checking the length before each append puts a separator only between entries, as in
            // "viproc_s_build=<label>|viproc_s_traffic=<label>". The labels come from tr.
            if (build)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_build", DynLayoutTools.tr("IVA Pro Buildings"));
            }
            if (perim)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_perimeter", DynLayoutTools.tr("IVA Pro Perimeter"));
            }
            else if (lite)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_lite", DynLayoutTools.tr("IVA Lite"));
            }
            if (traf)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_traffic", DynLayoutTools.tr("IVA Pro Traffic"));
            }
            if (weapon)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_weapon", DynLayoutTools.tr("IVA Pro Visual Gun Detection"));
            }
            if (ppe)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_ppe", DynLayoutTools.tr("IVA Pro PPE"));
            }
            if (appear)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_appearance", DynLayoutTools.tr("IVA Pro Appearance"));
            }
            if (tunnel)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_s_tunnel", DynLayoutTools.tr("IVA Pro Tunnel"));
            }
            if (lpr)
            {
                if (packList.Length > 0) packList.Append("|");
                packList.AppendFormat("{0}={1}", "viproc_lpr", DynLayoutTools.tr("IVA LPR MMR DGS"));
            }

            return packList.ToString();
        }

        /// <summary>
        /// "True" only when every VCA camera passes all of these: SWVersionInt of at least 0x650,
        /// an RCPP block with SodDetectionAvailable, an algorithm name starting with "viproc_s",
        /// and a cached mode value. Any camera that fails returns "False" at once.
        /// </summary>
        public static string GPV_sodAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            var vcaCams = VCACameras(iResourceView);
            Dictionary<Camera, RcpPlusValue> datasetCache = new Dictionary<Camera, RcpPlusValue>();
            foreach (var cam in vcaCams)
            {
                cam.Device.GetDeviceValue((OpCode)GDnc_C.IVA_VCA_ON_WHICH_CHANNEL.OpCode);
                RcpPlusValue rcpsVal = cam.Device.GetDeviceValue((OpCode)GDnc_C.IVA_MODE_SOURCE.OpCode);
                // Dictionary.Add throws ArgumentException on a repeated key, so VCACameras must
                // not yield the same camera twice.
                datasetCache.Add(cam, rcpsVal);
            }

            bool allCamsWithSod = true;
            foreach (var cam in vcaCams)
            {
                if (cam.Device.SWVersionInt < 0x650) return ("False");
                if (!cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    return ("False");
                if (!conf.SodDetectionAvailable) return ("False");
                if (!cam.VCAAlgorithm.StartsWith("viproc_s")) return ("False");

                RcpPlusValue rcpVal;
                if (!datasetCache.TryGetValue(cam, out rcpVal)) return ("False");

                object rcpValue;
                // Cameras with no entry for their ID pass this step; the channel test below
                // applies only to cameras that have one.
                if (rcpVal.TryGetValue((ushort)cam.ID, out rcpValue))
                {
                    byte algoCh = (byte)rcpVal.GetInt((ushort)cam.ID);
                    // A byte never exceeds 255, so with maxStreams at 255 this reduces to algoCh
                    // being non-zero. A value of 0 makes the result "False", while 3 keeps it
                    // "True".
                    allCamsWithSod &= (algoCh > 0 && algoCh <= maxStreams);
                }
            }
            if (!allCamsWithSod) return "False";
            return "True";
        }

        public static string GPV_fireDetection(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Turns FireDetection's bool into "True" or "False"; all of the logic is in that
            // method.
            return FireDetection(devices, iResourceView.Targets).ToString();
        }

        /// <summary>
        /// Returns "0" when any device's firmware is below 0x761. Otherwise each target device puts
        /// its FireDetection enum value as a number string into the container, or "0" when the
        /// device is null or has no RCPP block. If the container reports differing values, the
        /// answer is "&lt;multiple&gt;".
        /// </summary>
        public static string GPV_fireMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 0x761) return "0";
            var valueContainer = new StringValueContainer();
            foreach (var dev in iResourceView.Targets.Devices)
            {
                if (dev != null && dev.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    valueContainer.Value = ((byte)conf.FireDetection).ToString();
                else
                    valueContainer.Value = "0";
            }
            return valueContainer.MultipleValue ? ("<multiple>") : valueContainer.Value;
        }

        /// <summary>
        /// Gates on the lowest firmware being at least 0x761, caches each VCA camera's mode value,
        /// then requires every camera to have an RCPP block with a non-zero FireDetection, to not
        /// be a VirtualLine, to have a cache entry, and, when its ID has an entry, a mode byte
        /// other than 0xFD.
        /// </summary>
        public static bool FireDetection(IEnumerable devices, IIoTarget target)
        {
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 0x761) return false;
            IEnumerable<Camera> cams = VCACameras(target);

            Dictionary<Camera, RcpPlusValue> cache = new Dictionary<Camera, RcpPlusValue>();
            foreach (var cam in cams)
            {
                if (!cache.ContainsKey(cam))
                    cache[cam] = cam.Device.GetDeviceValue((OpCode)GDnc_C.IVA_MODE_SOURCE.OpCode);
            }
            foreach (var cam in cams)
            {
                if (!cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                    return false;
                if ((byte)conf.FireDetection == 0) return false;

                if (cam.VirtualLine) return false;

                RcpPlusValue rcpVal;
                if (!cache.TryGetValue(cam, out rcpVal)) return false;
                object rcpValue;
                if (rcpVal.TryGetValue((ushort)cam.ID, out rcpValue))
                    if ((byte)rcpVal.GetInt((ushort)cam.ID) == 0xFD) return false;
            }
            // The loop alone would pass an empty selection, so this count makes no cameras give
            // false. It enumerates cams a third time.
            return cams.Count() > 0;
        }

        /// <summary>
        /// CPP5 firmware returns "True" without any per-camera check. Otherwise the first VCA
        /// camera whose raw mode value is 255 or 0xFE gives "False" and ends the scan.
        /// </summary>
        public static string GPV_fixedProfile(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ret = true;
            if (VersionTools.GetFirmwareType(devices) == DTPlatform.CPP5) return ret.ToString();

            foreach (var cam in DynLayoutTools.VCACameras(iResourceView))
            {
                RcpPlusValue rcpcValues = cam.Device.GetDeviceValue((OpCode)GDnc_C.IVA_MODE_SOURCE.OpCode);
                object rcpValue;
                if (rcpcValues.TryGetValue((ushort)cam.ID, out rcpValue))
                {
                    // The stored object is unboxed straight to byte instead of going through
                    // GetInt. This only works when the entry is a boxed byte; any other boxed type
                    // throws InvalidCastException.
                    var algoType = (byte)rcpValue;
                    if (algoType == maxStreams || algoType == 0xFE)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// "True" only when there is at least one VCA camera and every one reports exactly
        /// "viproc". The comparison is exact, so a name such as "viproc_s..." does not match.
        /// </summary>
        public static string GPV_isMotionAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            var cams = VCACameras(iResourceView);
            if (cams.Count() == 0) return false.ToString();

            foreach (var cam in cams)
                if (cam.VCAAlgorithm != "viproc") return false.ToString();

            return true.ToString();
        }

        /// <summary>
        /// Unlike most checks, this is any-of: the first target device with an RCPP block and the
        /// LPR pack gives "True". Devices without the block are skipped, and a null device list
        /// gives "False".
        /// </summary>
        public static string GPV_lprAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.Devices == null) return false.ToString();

            foreach (var device in iResourceView.Targets.Devices)
            {
                if (device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                {
                    if (conf.IVAPackList.LPRPackAvailable) return true.ToString();
                }
            }
            return false.ToString();
        }

        /// <summary>
        /// Returns the algorithm name when all VCA cameras agree on it, otherwise "". For example,
        /// "viproc_m" and "viproc_m" give "viproc_m", while "viproc_m" and "viproc" give "". No
        /// cameras also gives "".
        /// </summary>
        public static string GPV_VCAAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            var cams = VCACameras(iResourceView);
            if (cams.Count() == 0) return (string.Empty);

            string algo = cams.First().VCAAlgorithm;
            foreach (var cam in cams) if (algo != cam.VCAAlgorithm) return string.Empty;
            return algo;
        }

        /// <summary>
        /// Like GPV_isMOBAlgo's sibling GPV_isMotionAlgo, this needs an exact match, here
        /// "viproc_m", on at least one VCA camera and on all of them.
        /// </summary>
        public static string GPV_isMOBAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            var cams = VCACameras(iResourceView);
            if (cams.Count() == 0) return false.ToString();

            foreach (var cam in cams)
                if (cam.VCAAlgorithm != "viproc_m") return false.ToString();

            return true.ToString();
        }

        /// <summary>
        /// A camera passes if its algorithm starts with "viproc_f" or its device is a
        /// DinionImp8000HFRIP, so that type counts as fire whatever its algorithm is. An empty
        /// selection gives "False".
        /// </summary>
        public static string GPV_isFireAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            var cams = VCACameras(iResourceView);
            if (cams.Count() == 0) return false.ToString();

            foreach (var cam in cams)
                if (!cam.VCAAlgorithm.StartsWith("viproc_f") &&
                    !cam.Device.Type.Equals(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.DinionImp8000HFRIP))
                {
                    return false.ToString();
                }

            return true.ToString();
        }

        /// <summary>
        /// Checks the devices list, not the view's targets. Every device must pass
        /// IlluminatorSetup, and an empty list gives "False".
        /// </summary>
        private static string GPV_isIRavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return "False";
            foreach (IDevice b in devices)
                if (!IlluminatorSetup(b)) return "False";
            return "True";
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits, so GetBiComValue runs only for devices with a
        /// RcppDeviceClass, and the BiCom properties are read only when that value exists. If any
        /// step is missing the result is false; otherwise only the three listed setups count as
        /// true.
        /// </summary>
        private static bool IlluminatorSetup(IDevice device)
        {
            if (device.RcppDeviceClass != null && device.GetBiComValue("bicom:0004041201us") != null && device.Capabilities.TryGetBiCom(out BiComDeviceProperties conf))
            {
                Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn illumType = conf.IlluminatorSetup;
                if (illumType == Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.InternalIfPresentElseExternalFollowingCam || illumType == Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.Internal || illumType == Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.External)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Uses the same prerequisite chain as IlluminatorSetup, but every device must be exactly
        /// External. An empty list gives "True", unlike GPV_isIRavailable.
        /// </summary>
        private static string GPV_isILx300(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice dev in devices)
            {
                if (dev.RcppDeviceClass != null && dev.GetBiComValue("bicom:0004041201us") != null && dev.Capabilities.TryGetBiCom(out BiComDeviceProperties conf))
                {
                    if (conf.IlluminatorSetup != Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.External
                        ) return "False";
                }
                else
                    return "False";
            }
            return "True";
        }

        /// <summary>
        /// Every device's URL protocol must equal "https" in an exact, case-sensitive comparison.
        /// An empty list gives "True".
        /// </summary>
        private static string GPV_ishttps(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice dev in devices)
                if (dev.URL.Protocol != "https") return "False";
            return "True";
        }

        /// <summary>
        /// Any-of: the first OEM device gives "True".
        /// </summary>
        private static string GPV_contains_oem_device(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice dev in devices)
                if (dev.TypeInfo.IsOEM) return "True";
            return "False";
        }

        /// <summary>
        /// Uses the same prerequisites as IlluminatorSetup, but the accepted set differs:
        /// VisibleIfPresentElseNothing counts here and Internal alone does not, while
        /// IlluminatorSetup accepts Internal and not VisibleIfPresentElseNothing. An empty list
        /// gives "True".
        /// </summary>
        private static string GPV_isVLavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice dev in devices)
            {
                if (dev.RcppDeviceClass != null && dev.GetBiComValue("bicom:0004041201us") != null && dev.Capabilities.TryGetBiCom(out BiComDeviceProperties conf))
                {
                    Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn illumType = conf.IlluminatorSetup;
                    if (illumType == Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.VisibleIfPresentElseNothing || illumType == Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.InternalIfPresentElseExternalFollowingCam || illumType == Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom.IlluminatorSetupEn.External)
                        continue;
                    else
                        return "False";
                }
                else
                    return "False";
            }
            return "True";
        }

        /// <summary>
        /// Forwards all three arguments, including key, and renders the bool as "True" or "False";
        /// the same holds for the next two wrappers.
        /// </summary>
        private static string GPV_isvcaavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return IsVCAAvailable(devices, iResourceView, key).ToString();
        }

        private static string GPV_isaudioavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return IsAudioAvailable(devices, iResourceView, key).ToString();
        }

        private static string GPV_isipmatrixavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return IsIpMatrixAvailable(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Tests the flag on the feature set that DeviceTools.AndFeatures returns for the devices.
        /// GPV_issender and GPV_isencoder run the same test, as do GPV_isreceiver and
        /// GPV_isdecoder.
        /// </summary>
        private static string GPV_issender(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Encoder).ToString();
        }

        private static string GPV_isreceiver(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Decoder).ToString();
        }

        private static string GPV_iscamera(ArrayList devices, IResourceView iResourceView, string key)
        {
            // When the selection mode is VideoInputs, this returns lowercase "true" without
            // looking at the devices. Otherwise DeviceTools.IsCamera yields "True" or "False".
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
                return "true";
            else
                return DeviceTools.IsCamera(devices).ToString();
        }

        private static string GPV_isPanoramic(ArrayList devices, IResourceView iResourceView, string key)
        {

            // Reads the view's target devices rather than the devices argument; any single
            // panoramic camera gives "True".
            return iResourceView.Targets.Devices.Where(d => d.TypeInfo.DeviceClass == DeviceClassEn.PanoramicCamera).Count() > 0 ? "True" : "False";
        }

        private static string GPV_isencoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Encoder).ToString();
        }

        private static string GPV_istranscoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Transcoder).ToString();
        }

        private static string GPV_isdecoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Decoder).ToString();
        }

        /// <summary>
        /// A null view, an empty list, or any device below firmware 0x640 gives "False". After
        /// that, the first camera that qualifies gives "True".
        /// </summary>
        private static string GPV_hascalibration(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null || devices.Count == 0) return false.ToString();
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 0x0640) return false.ToString();

            IEnumerable<Camera> cams = DynLayoutTools.Cameras(iResourceView);
            bool value = false;
            foreach (var cam in cams)
            {
                var conf = cam.Device.ConfVirtualLines;
                // A PTZ camera under firmware below 0x710 qualifies only as camera ID 1. Otherwise
                // a device with ConfVirtualLines qualifies unless the camera is a VirtualLine, and
                // a device without it always qualifies. For example, PTZ camera ID 2 at 0x700 does
                // not qualify, but the same camera at 0x710 with no ConfVirtualLines does.
                if (cam.Device.IsPTZCamera && RcppUtil.GetMinimalFirmwareVersion(devices) < 0x710)
                    value = cam.ID == 1;
                else if (conf != null)
                    value = !cam.VirtualLine;
                else
                    value = true;

                if (value)
                    return true.ToString();
            }

            return false.ToString();
        }

        /// <summary>
        /// A null view gives "False". Any device count other than one, zero included, gives "True".
        /// A single device below 0x640 gives "False". Otherwise the answer is "True" only if some
        /// camera's valid pack list holds exactly one pack and that pack is Buildings.
        /// </summary>
        private static string GPV_nocalibrationrequired(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null) return false.ToString();
            if (devices.Count != 1) return true.ToString();
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 0x640) return false.ToString();

            IEnumerable<Camera> cams = DynLayoutTools.Cameras(iResourceView);
            foreach (var cam in cams)
            {
                if (cam.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                {
                    if (conf.IVAPackList.Valid())
                    {
                        if (conf.IVAPackList.NumPacksAvailable == 1 && conf.IVAPackList.BuildingsPackAvailable == true)
                            return true.ToString();
                    }
                }
            }
            return false.ToString();
        }

        private static string GPV_deviceisonline(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Renders DeviceIsOnline's bool as "True" or "False".
            return DeviceIsOnline(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Every device needs a common capability list with DualStream set; a missing list counts
        /// as failing. An empty list gives "False".
        /// </summary>
        private static string GPV_dualstream(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return "False";
            foreach (IDevice dev in devices)
            {
                if (dev.Capabilities.TryGetCommon(out Britetec.VidosLite.ConfigManager.RcppTools.ConfCapabilityList conf))
                {
                    if (!conf.DualStream)
                        return "False";
                }
                else
                    return "False";
            }
            return "True";
        }

        /// <summary>
        /// Every device needs an RCPP block with a non-zero StreamPriorityStreams; a missing block
        /// counts as failing. An empty list gives "False".
        /// </summary>
        private static string GPV_streamPriority(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return "False";
            foreach (IDevice dev in devices)
            {
                if (dev.Capabilities.TryGetRcpp(out ConfDeviceCapabilities conf))
                {
                    if (conf.StreamPriorityStreams == 0)
                        return "False";
                }
                else
                    return "False";
            }
            return "True";
        }

    }
}
