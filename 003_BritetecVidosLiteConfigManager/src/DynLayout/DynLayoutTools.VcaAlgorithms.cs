using Mivotra.Config.ConfigManager.Shared.Enumerators;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.VideoInput;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Interfaces;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Settings.System;
using Britetec.VidosLite.ConfigManager.Shared.Logging;
using Britetec.VidosLite.ConfigManager.Tools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Utility class defines function to evaluate boolean expressions in LayoutConfig script files.
    /// <para>All function defined in this class can be used in LayoutConfig files.</para>
    /// </summary>
    public partial class DynLayoutTools
    {
        #region class DynLayoutTools

        private const Int32 maxStreams = 255;

        /// <summary>
        /// Check if all cameras support reference image checking
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if reference image checking is supported for all cameras; false otherwise.</returns>
        public static string GPV_supportReferenceImage(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (Camera camera in Cameras(iResourceView))
            {
                if (camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    if (rcpp.SupportReferenceImageCheck == false)
                    {
                        return "False";
                    }

                    if (Equals(camera.Device.Type, DeviceType.Model1080p_IP_101))
                    {
                        if (camera.ID == 2)
                        {
                            return "False";
                        }
                    }

                    if (Equals(camera.Device.Type, DeviceType.NBN_C20425_4))
                    {
                        if (camera.ID == 2)
                        {
                            return "False";
                        }
                    }

                }
                else
                {
                    if (camera.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal))
                    {
                        if (camera.Device.Capabilities == null)
                        {
                            return "False";
                        }
                        if (camera.Device.Capabilities.VideoInputCount == 1)
                        {
                            return "False";
                        }
                    }
                }
            }

            
                return "True";
        }

        /// <summary>
        /// Check if all cameras support brightness checking
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if brightness checking is supported for all cameras; false otherwise.</returns>
        public static string GPV_supportBrightnessCheck(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (Camera camera in Cameras(iResourceView))
            {
                if (camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    if (rcpp.SupportBrightnessCheck == false)
                    {
                        return "False";
                    }
                }
            }

            return "True";
        }

        /// <summary>
        /// Check if all cameras support global vca pages
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if all cameras support global vca pages; false otherwise.</returns>
        public static string GPV_vcaEnabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool vcaEnabled = true;
            foreach (Camera camera in Cameras(iResourceView))
            {
                RcpPlusValue value = camera.Device.GetDeviceValue(ConfServiceMgrPart.OPC_SMGR_VCA_ALGO);
                if (value.TryGetValue((ushort)camera.ID, out object val))
                {
                    vcaEnabled = vcaEnabled && ((byte)value.GetInt((ushort)camera.ID) != 253);
                }
            }

            return vcaEnabled.ToString();
        }

        /// <summary>
        /// Check if all cameras support global vca pages
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if all cameras support global vca pages; false otherwise.</returns>
        public static string GPV_globalVcaPages(ArrayList devices, IResourceView iResourceView, string key)
        {
            string enabled = RcppUtil.GetMinimalFirmwareVersion(devices) >= 1600 ? "true" : "false";

            if (enabled == "false")
            {
                return "False";
            }

            IEnumerable<Camera> cameras = Cameras(iResourceView);
            Dictionary<Camera, RcpPlusValue> cachedValues = new Dictionary<Camera, RcpPlusValue>();

            foreach (Camera camera in cameras)
            {
                if (!cachedValues.ContainsKey(camera))
                {
                    cachedValues[camera] = camera.Device.GetDeviceValue(ConfServiceMgrPart.OPC_SMGR_VCA_ALGO);
                }
            }

            ByteValueContainer value = new ByteValueContainer();

            foreach (Camera camera in cameras)
            {
                if (!camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    return "False";
                }

                if (!rcpp.IsPTZInVCD)
                {
                    return "False";
                }

                if (!cachedValues.TryGetValue(camera, out RcpPlusValue vcaAlgorithm))
                {
                    return "False";
                }

                if (vcaAlgorithm.TryGetValue((UInt16)camera.ID, out object result))
                {
                    value.Value = (Byte)vcaAlgorithm.GetInt((UInt16)camera.ID);
                }
            }

            if (value.Value == 0)
            {
                return "True";
            }

            return "False";
        }

        /// <summary>
        /// Check if all cameras have any IVA Pro Pack
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if all devices have any IVA Pro Pack; false otherwise.</returns>
        public static string GPV_hasIVAPacks(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ok = false;
            foreach (Camera camera in Cameras(iResourceView))
            {
                if (!camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    return "False";
                }

                if (camera.Device.SWVersionInt < 0x00000891)
                {
                    return "False";
                }

                if (!rcpp.IVAPackList.Valid())
                {
                    return "False";
                }
                ok = true;
            }

            if (ok)
            {
                return "True";
            }

            return "False";
        }

        /// <summary>
        /// Check if all cameras have perimeter pack
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if all cameras have perimeter pack</returns>
        public static string GPV_hasPerimeterPack(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ok = false;
            foreach (Camera camera in Cameras(iResourceView))
            {
                if (!camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    return "False";
                }

                if (camera.Device.SWVersionInt < 0x00000891)
                {
                    return "False";
                }

                if (!rcpp.IVAPackList.Valid() || !rcpp.IVAPackList.PerimeterPackAvailable)
                {
                    return "False";
                }
                ok = true;
            }

            if (ok)
            {
                return "True";
            }

            return "False";
        }

        /// <summary>
        /// Gets list of available IVA Pro Pack option packages to use
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if all devices have any IVA Pro Pack; false otherwise.</returns>
        public static string GPV_IVAPacks(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool ok = true;
            bool ok1 = true;
            bool ok2 = true;
            bool ok3 = true;
            bool ok4 = true;
            bool ok5 = true;
            bool ok6 = true;
            bool ok7 = true;
            bool ok8 = true;
            bool ok9 = true;

            foreach (Camera camera in Cameras(iResourceView))
            {
                if (!camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    return "";
                }

                if (!rcpp.IVAPackList.Valid())
                {
                    return "";
                }

                if (camera.IsThermalVideo)
                {
                    ok3 = false;
                    ok5 = false;
                    ok4 = false;
                }
                else
                {
                    if (!rcpp.IVAPackList.VisualGunDetectionPackAvailable)
                    {
                        ok3 = false;
                    }

                    if (!rcpp.IVAPackList.AppearancePackAvailable)
                    {
                        ok5 = false;
                    }

                    if (!rcpp.IVAPackList.PPEPackAvailable)
                    {
                        ok4 = false;
                    }
                }

                if (!rcpp.IVAPackList.BuildingsPackAvailable)
                {
                    ok = false;
                }

                if (!rcpp.IVAPackList.TrafficDetectorPackAvailable)
                {
                    ok1 = false;
                }

                if (!rcpp.IVAPackList.PerimeterPackAvailable)
                {
                    ok2 = false;
                }

                if (!rcpp.IVAPackList.LPRPackAvailable)
                {
                    ok6 = false;
                }

                if (!rcpp.IVAPackList.LitePackAvailable)
                {
                    ok7 = false;
                }

                if (!rcpp.IVAPackList.TunnelPackAvailable)
                {
                    ok8 = false;
                }

                if (!rcpp.IVAPackList.ContextEdgePackAvailable)
                {
                    ok9 = false;
                }
            }

            StringBuilder iva_arguments = new StringBuilder();
            if (ok)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_build", tr("IVA Pro Buildings"));
            }

            if (ok2)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_perimeter", tr("IVA Pro Perimeter"));
            }
            else
            {
                //  viproc_s_lite
                if (ok7)
                {
                    if (iva_arguments.Length > 0)
                    {
                        iva_arguments.Append("|");
                    }

                    iva_arguments.AppendFormat("{0}={1}", "viproc_s_lite", tr("IVA Lite"));
                }
            }

            if (ok1)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_traffic", tr("IVA Pro Traffic"));
            }

            if (ok3)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_weapon", tr("IVA Pro Visual Gun Detection"));
            }

            if (ok4)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_ppe", tr("IVA Pro PPE"));
            }

            if (ok5)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_appearance", tr("IVA Pro Appearance"));
            }

            if (ok8)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_s_tunnel", tr("IVA Pro Tunnel"));
            }

            if (ok6)
            {
                if (iva_arguments.Length > 0)
                {
                    iva_arguments.Append("|");
                }

                iva_arguments.AppendFormat("{0}={1}", "viproc_lpr", tr("IVA LPR MMR DGS"));
            }

            return iva_arguments.ToString();
        }

        /// <summary>
        /// Gets SoD availability
        /// <para>If any condition fails, False is returned</para>
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns "True" if SoD is present and enabled; - otherwise, returns "False"</returns>
        public static string GPV_sodAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);
            Dictionary<Camera, RcpPlusValue> cachedValues = new Dictionary<Camera, RcpPlusValue>();

            foreach (Camera camera in cameras)
            {
                RcpPlusValue value = camera.Device.GetDeviceValue(ConfServiceMgrPart.OPC_SMGR_MAIN);
                RcpPlusValue vcaAlgorithms = camera.Device.GetDeviceValue(ConfServiceMgrPart.OPC_SMGR_VCA_ALGO);

                cachedValues.Add(camera, vcaAlgorithms);
            }

            bool enabled = true;
            foreach (Camera camera in cameras)
            {
                if (camera.Device.SWVersionInt < 1616)
                {
                    return "False";
                }

                if (!camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    return "False";
                }

                if (!rcpp.SodDetectionAvailable)
                {
                    return "False";
                }

                if (!camera.VCAAlgorithm.StartsWith("viproc_s"))
                {
                    return "False";
                }

                if (!cachedValues.TryGetValue(camera, out RcpPlusValue vcaAlgorithm))
                {
                    return "False";
                }

                if (vcaAlgorithm.TryGetValue((UInt16)camera.ID, out object value1))
                {
                    byte algo = (byte)vcaAlgorithm.GetInt((UInt16)camera.ID);
                    enabled &= (algo > 0) && (algo <= maxStreams);
                }
            }

            if (!enabled)
            {
                return "False";
            }

            return "True";
        }

        /// <summary>
        /// Gets fire detection availability
        /// <para>If any condition fails, False is returned</para>
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns "True" if Fire detection is present and enabled; - otherwise, returns "False"</returns>
        public static string GPV_fireDetection(ArrayList devices, IResourceView iResourceView, string key)
        {
            return FireDetection(devices, iResourceView.Targets).ToString();
        }

        /// <summary>
        /// Gets fire detection mode
        /// <para>If any condition fails, False is returned</para>
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns "1" if Fire detection is used as trouble; - otherwise, returns "0" if Fire detection is used as VCA</returns>
        public static string GPV_fireMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1889)
            {
                return "0";
            }

            StringValueContainer globalFireMode = new StringValueContainer();
            foreach (IDevice iDevice in iResourceView.Targets.Devices)
            {
                if (iDevice != null && iDevice.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    globalFireMode.Value = ((byte)rcpp.FireDetection).ToString();
                }
                else
                {
                    globalFireMode.Value = "0";
                }
            }
            // If "globalFireMode" does not have the same
            // FireDetection-Mode (0/1)for all selected cameras, the <multiple }-var is set:
            if (globalFireMode.MultipleValue)
            {
                return "<multiple>";
            }

            return globalFireMode.Value;
        }

        /// <summary>
        /// Check if fire detection is available
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if fire detection is configured; - otherwise, returns false</returns>
        public static bool FireDetection(IEnumerable devices, IIoTarget target)
        {
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1889)
            {
                return false;
            }

            IEnumerable<Camera> cameras = VCACameras(target);
            Dictionary<Camera, RcpPlusValue> cachedValues = new Dictionary<Camera, RcpPlusValue>();

            foreach (Camera camera in cameras)
            {
                if (!cachedValues.ContainsKey(camera))
                {
                    cachedValues[camera] = camera.Device.GetDeviceValue(ConfServiceMgrPart.OPC_SMGR_VCA_ALGO);
                }
            }

            foreach (Camera camera in cameras)
            {
                IDevice device = camera.Device;
                if (!device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    return false;
                }

                if ((Byte)rcpp.FireDetection == (byte)GlobalFireMode.Off)
                {
                    return false;
                }

                if (camera.VirtualLine)
                {
                    return false;
                }

                if (!cachedValues.TryGetValue(camera, out RcpPlusValue vcaAlgorithm))
                {
                    return false;
                }

                if (vcaAlgorithm.TryGetValue((UInt16)camera.ID, out object value))
                {
                    {
                        byte algo = (byte)vcaAlgorithm.GetInt((UInt16)camera.ID);
                        if (algo == 0xFD) // == OFF
                        {
                            return false;
                        }
                    }
                }
            }

            return (cameras.Count() > 0);
        }

        /// <summary>
        /// Gets information if device has a fixed IVA Pro profile configuration
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns True (Fixed VCA profile) or False (Indiv. VCA profiles)</returns>
        public static string GPV_fixedProfile(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool fixedProfile = true;
            if (VersionTools.GetFirmwareType(devices) == DTPlatform.CPP5)
            {
                return fixedProfile.ToString();
            }
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            foreach (Camera camera in cameras)
            {
                RcpPlusValue value = camera.Device.GetDeviceValue(ConfServiceMgrPart.OPC_SMGR_VCA_ALGO);
                if (value.TryGetValue((UInt16)camera.ID, out object val))
                {
                    byte algorithm = (byte)val;
                    if (algorithm == maxStreams || algorithm == 254) // algogithm == 255
                    {
                        fixedProfile = false;
                        break;
                    }
                }
            }

            return fixedProfile.ToString();
        }

        /// <summary>
        /// Check if cameras are configured for IVA Lite/Pro
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if cameras are configured for IVA Lite/Pro; - otherwise, returns false</returns>
        public static string GPV_isMotionAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);
            if (cameras.Count() == 0)
            {
                return false.ToString();
            }

            foreach (Camera camera in cameras)
            {
                if (camera.VCAAlgorithm != "viproc")
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if IVA Pro LPR is available for atleast one device
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if loaded FW allows LPR</returns>
        public static string GPV_lprAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.Devices == null)
            {
                return false.ToString();
            }

            foreach (IDevice device in iResourceView.Targets.Devices)
            {
                if (device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp) && rcpp.IVAPackList.LPRPackAvailable)
                {
                    return true.ToString();
                }
            }

            return false.ToString();
        }

        /// <summary>
        /// Gets configured VCA algorithm for device.
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns the VCA algorithm if all VCA cameras are configured for the same one; - otherwise, returns empty string</returns>
        public static string GPV_VCAAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);
            if (cameras.Count() == 0)
            {
                return string.Empty;
            }

            string vca = cameras.First().VCAAlgorithm;
            foreach (Camera camera in cameras)
            {
                if (vca != camera.VCAAlgorithm)
                {
                    return string.Empty;
                }
            }

            return vca;
        }

        /// <summary>
        /// Check if cameras are configured for Mobotix Video Analytics
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if cameras are configured for Mobotix VA; - otherwise, returns false</returns>
        public static string GPV_isMOBAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);
            if (cameras.Count() == 0)
            {
                return false.ToString();
            }

            foreach (Camera camera in cameras)
            {
                if (camera.VCAAlgorithm != "viproc_m")
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if cameras are configured for Fire Detection Analytics
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if cameras are configured for Fire Detection; - otherwise, returns false</returns>
        public static string GPV_isFireAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            if (cameras.Count() == 0)
            {
                return false.ToString();
            }

            foreach (Camera camera in cameras)
            {
                if (!camera.VCAAlgorithm.StartsWith("viproc_f") &&
                   camera.Device.Type != DeviceType.ModelDINION_thermal_8000_RM)
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if device has an IR or illuminator.
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if IR configuration is supported; - otherwise, returns false</returns>
        static string GPV_isIRavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return false.ToString();
            }

            foreach (IDevice device in devices)
            {
                if (!IlluminatorSetup(device))
                {
                    return false.ToString();
                }
            }
            return true.ToString();
        }

        /// <summary>
        /// Check if device has an IR or visible light (dual illuminator) setup.
        /// </summary>
        /// <param name="device">Device</param>
        /// <returns> Returns true if IR or dual illuminator configuration is supported; - otherwise, returns false</returns>
        static bool IlluminatorSetup(IDevice device)
        {
            if (device.RcppDeviceClass != null && device.GetBiComValue("bicom:0004041201us") !=
                                                                null && device.Capabilities.TryGetBiCom(out BiComDeviceProperties bicom))
            {
                IlluminatorSetupEn setup = bicom.IlluminatorSetup;
                if (setup == IlluminatorSetupEn.Infrared ||
                    setup == IlluminatorSetupEn.IR_VL ||
                    setup == IlluminatorSetupEn.ILx300_ILM)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if device is configured to be a ILx300 device.
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if ILx300 configuration is supported; - otherwise, returns false</returns>
        static string GPV_isILx300(ArrayList devices, IResourceView iResourceView, string key)
        {

            foreach (IDevice device in devices)
            {
                if (device.RcppDeviceClass != null && device.GetBiComValue("bicom:0004041201us") !=
                                                                    null && device.Capabilities.TryGetBiCom(out BiComDeviceProperties bicom))
                {
                    if (bicom.IlluminatorSetup == IlluminatorSetupEn.ILx300_ILM)
                    {
                        continue;
                    }
                    else
                    {
                        return false.ToString();
                    }
                }
                else
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if device is configured to be an encrypted connection.
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device has a encrypted connection; - otherwise, returns false</returns>
        static string GPV_ishttps(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                if (device.URL.Protocol != "https")
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if device has an partner device setup.
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if partner device exists; - otherwise, returns false</returns>
        static string GPV_contains_oem_device(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.IsOEM)
                {
                    return true.ToString();
                }
            }

            return false.ToString();
        }

        /// <summary>
        /// Check if device has not have an IR but visual light (dual illuminator) setup.
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if dual illuminator configuration is supported; - otherwise, returns false</returns>
        static string GPV_isVLavailable(ArrayList devices, IResourceView iResourceView, string key)
        {

            foreach (IDevice device in devices)
            {
                if (device.RcppDeviceClass != null && device.GetBiComValue("bicom:0004041201us") !=
                                                                    null && device.Capabilities.TryGetBiCom(out BiComDeviceProperties bicom))
                {
                    IlluminatorSetupEn setup = bicom.IlluminatorSetup;
                    if (setup == IlluminatorSetupEn.VisibleLight ||
                        setup == IlluminatorSetupEn.IR_VL ||
                        setup == IlluminatorSetupEn.ILx300_ILM)
                    {
                        continue;
                    }
                    else
                    {
                        return false.ToString();
                    }
                }
                else
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if device has a video content analytics (VCA) support
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if VCA is supported; - otherwise, returns false</returns>
        static string GPV_isvcaavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return IsVCAAvailable(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Check if device has a audio support
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if audio is supported; - otherwise, returns false</returns>
        static string GPV_isaudioavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return IsAudioAvailable(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Check if address book is supported
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if address book is supported; - otherwise, returns false</returns>
        static string GPV_isipmatrixavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return IsIpMatrixAvailable(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Check if device is sender
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device is a sender; - otherwise, returns false</returns>
        static string GPV_issender(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Encoder).ToString();
        }

        /// <summary>
        /// Check if device is receiver
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device is a receiver; - otherwise, returns false</returns>
        static string GPV_isreceiver(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Decoder).ToString();
        }

        /// <summary>
        /// Check if selection consists of cameras
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if all devices are cameras; - otherwise, returns false</returns>
        static string GPV_iscamera(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                return "true";
            }

            return DeviceTools.IsCamera(devices).ToString();
        }

        /// <summary>
        /// Check if selection consists of Panoramic device
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true Panoramic device; - otherwise, returns false</returns>
        static string GPV_isPanoramic(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (iResourceView.Targets.Devices.Where(d => d.TypeInfo.DeviceClass == DeviceClassEn.PanoramicCamera).Count() > 0).ToString();
        }

        /// <summary>
        /// Check if device is encoder
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device is an encoder; - otherwise, returns false</returns>
        static string GPV_isencoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Encoder).ToString();
        }

        /// <summary>
        /// Check if device is transcoder
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device is a transcoder; - otherwise, returns false</returns>
        static string GPV_istranscoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Transcoder).ToString();
        }

        /// <summary>
        /// Check if device is decoder
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device is a decoder; - otherwise, returns false</returns>
        static string GPV_isdecoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Decoder).ToString();
        }

        /// <summary>
        /// Get true if device has calibration support
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if device has calibration support; - otherwise, returns false</returns>
        static string GPV_hascalibration(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
            {
                return false.ToString();
            }

            // check multiselect
            if (devices.Count == 0)
            {
                return false.ToString();
            }

            // check firmware version
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600)
            {
                return false.ToString();
            }
            // check camera
            IEnumerable<Camera> cameras = Cameras(iResourceView);
            bool oneCamaera = false;
            foreach (Camera camera in cameras)
            {
                if (camera.Device.IsPTZCamera && RcppUtil.GetMinimalFirmwareVersion(devices) < 1808)
                {
                    oneCamaera = (camera.ID == 1);
                }
                else if (camera.Device.ConfVirtualLines != null)
                {
                    oneCamaera = !camera.VirtualLine;
                }
                else
                {
                    oneCamaera = true;
                }

                if (oneCamaera)
                {
                    return true.ToString();
                }
            }
            return false.ToString();
        }

        /// <summary>
        /// Get true if calibration is not needed
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if calibration is not needed; - otherwise, returns false</returns>
        static string GPV_nocalibrationrequired(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
            {
                return false.ToString();
            }

            // check multiselect
            if (devices.Count != 1)
            {
                return true.ToString();
            }

            // check firmware version
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600)
            {
                return false.ToString();
            }
            // check camera
            IEnumerable<Camera> cameras = Cameras(iResourceView);
            foreach (Camera camera in cameras)
            {
                if (camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcpp))
                {
                    if (rcpp.IVAPackList.Valid() && rcpp.IVAPackList.NumPacksAvailable == 1 && rcpp.IVAPackList.BuildingsPackAvailable)
                    {
                        return true.ToString();
                    }
                }
            }
            return false.ToString();
        }

        /// <summary>
        /// Get true if a device is online
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if a device is online; - otherwise, returns false</returns>
        static string GPV_deviceisonline(ArrayList devices, IResourceView iResourceView, string key)
        {
            return DeviceIsOnline(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Check if at least dual streaming configuration is supported
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if dual streaming configuration is supported; - otherwise, returns false</returns>
        static string GPV_dualstream(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return false.ToString();
            }

            foreach (IDevice device in devices)
            {
                if (device.Capabilities.TryGetCommon(out ConfCapabilityList capabilities))
                {
                    if (!capabilities.DualStream)
                    {
                        return false.ToString();
                    }
                }
                else
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        /// <summary>
        /// Check if stream priority configuration is supported
        /// </summary>
        /// <param name="devices">List of selected devices</param>
        /// <param name="target">List of selected devices and channales</param>
        /// <returns> Returns true if stream priority configuration is supported; - otherwise, returns false</returns>
        static string GPV_streamPriority(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return false.ToString();
            }

            foreach (IDevice device in devices)
            {
                if (device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities capabilities))
                {
                    if (capabilities.StreamPriorityStreams == StreamPriorityStreams.None)
                    {
                        return false.ToString();
                    }
                }
                else
                {
                    return false.ToString();
                }
            }

            return true.ToString();
        }

        #endregion
    }
}
