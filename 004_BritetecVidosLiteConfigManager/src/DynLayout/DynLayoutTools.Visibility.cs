/*
 * Decides whether dynamic configuration pages and controls are shown by combining layout
 * attributes with a shared table of named placeholder delegates. Each delegate computes a
 * "True"/"False"-style string from the selected devices, the resource view and application
 * settings. Visible and Permitted evaluate visibleif, showif and hideif expressions through
 * FastExpression. GetPlaceholderValue looks a name up in the table first and falls back to
 * reflection. SetFilters temporarily forces chosen placeholders to True and remembers the replaced
 * delegates so the next call can restore them, while the remaining helpers parse attribute and
 * placement strings and test web apps, firmware, VCA, audio, storage and PTZ state.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        /// <summary>
        /// Application config key read by CheckWebApp; when it is true (default false), the simple
        /// configuration web app is offered regardless of the devices' password mode.
        /// </summary>
        internal const string UnrestrictedQuickConfig = "/config/ConfigManager/Advanced/webapphost/unrestrictedquickconfig";
        /// <summary>
        /// Web app key that CheckWebApp treats specially; only this app is subject to the
        /// unrestricted-quick-config setting and the forced-password check.
        /// </summary>
        internal const string WebAppSimpleconfiguration = "vs-webapp-simple-configuration";

        /// <summary>
        /// Replaces the active filter set: earlier overrides are always undone first, so null or an
        /// empty string simply removes every filter. Example: SetFilters("expert") followed by
        /// SetFilters("debug") leaves only debug forced to True, and expert is back on its original
        /// delegate.
        /// </summary>
        public static void SetFilters(string filter)
        {
            ClearExcludeFilters();

            if (!string.IsNullOrEmpty(filter))
            {
                // Keys are lower-cased inside SetExcludeFilter, so the case used by the caller
                // does not matter.
                SetExcludeFilter(filter);
            }
        }

        /// <summary>
        /// Undoes SetExcludeFilter from delegatesBackup: a saved delegate is put back, and a null
        /// entry means the key did not exist before the filter, so it is removed again.
        /// </summary>
        private static void ClearExcludeFilters()
        {
            foreach (var kvp in delegatesBackup)
            {
                // Keys removed since the filter was set, for example by Clear or
                // RemovePlaceholderValues, are skipped and stay absent rather than being restored.
                if (m_getPlaceholderValue.ContainsKey(kvp.Key))
                {
                    if (kvp.Value == null)
                    {
                        m_getPlaceholderValue.Remove(kvp.Key);
                    }
                    else
                    {
                        m_getPlaceholderValue[kvp.Key] = kvp.Value;
                    }
                }
            }
            // Emptying the backup keeps a later call from restoring stale delegates over ones
            // registered afterwards.
            delegatesBackup.Clear();
        }

        /// <summary>
        /// Forces each comma-separated key to GPV_True and records what it replaced. Entries are
        /// lower-cased but not trimmed, so "expert, debug" targets "expert" and " debug".
        /// </summary>
        private static void SetExcludeFilter(string filter)
        {
            foreach (var key in (from v in filter.ToLower().Split(',')
                                 select v).ToList())
            {

                GetPlaceholderValueDelegate gpvdbackup = null;
                if (m_getPlaceholderValue.TryGetValue(key, out gpvdbackup))
                {
                    // A key listed twice in one filter string makes this Add throw, because
                    // delegatesBackup already holds it; the override made for its first occurrence
                    // stays in place.
                    delegatesBackup.Add(key, gpvdbackup);
                    m_getPlaceholderValue[key] = GPV_True;
                }
                else
                {
                    // A null backup marks a key that the filter created, so ClearExcludeFilters
                    // deletes it instead of restoring it.
                    delegatesBackup.Add(key, null);
                    m_getPlaceholderValue.Add(key, GPV_True);
                }
            }
        }

        /// <summary>
        /// Wipes the whole placeholder table, including filter overrides, but leaves
        /// delegatesBackup as is; ClearExcludeFilters later skips the keys that are now missing.
        /// </summary>
        public static void Clear()
        {
            m_getPlaceholderValue.Clear();
        }

        /// <summary>
        /// Registers each comma-separated, lower-cased key as always True. A key that already has a
        /// delegate keeps it, so this cannot override a computed placeholder the way SetFilters
        /// does.
        /// </summary>
        public static void AddPlaceholderValues(string val)
        {
            foreach (var key in (from v in val.ToLower().Split(',')
                                 select v).ToList())
            {
                if (!m_getPlaceholderValue.ContainsKey(key))
                {
                    m_getPlaceholderValue.Add(key, GPV_True);
                }
            }
        }

        /// <summary>
        /// Deletes each comma-separated, lower-cased key from the table whatever delegate it had,
        /// and ignores unknown keys. A removed key afterwards goes through the reflection fallback
        /// in GetPlaceholderValue.
        /// </summary>
        public static void RemovePlaceholderValues(string val)
        {
            foreach (var key in (from v in val.ToLower().Split(',')
                                 select v).ToList())
            {
                if (m_getPlaceholderValue.ContainsKey(key))
                {
                    m_getPlaceholderValue.Remove(key);
                }
            }
        }

        /// <summary>
        /// Splits each entry at its first '=' and stores everything after it as the value, so
        /// "a=b=c" yields the value "b=c". Entries without '=' or starting with '=' are skipped,
        /// and a repeated key makes Hashtable.Add throw.
        /// </summary>
        public static Hashtable ParseAttributes(StringCollection attributes)
        {
            Hashtable ret = new Hashtable();
            for (int i = 0; i < attributes.Count; i++)
            {
                int pos = attributes[i].IndexOf('=');
                if (pos > 0)
                {
                    ret.Add(attributes[i].Substring(0, pos), attributes[i].Substring(pos + 1));
                }
            }
            return ret;
        }

        public static bool CheckWebApp(string webapp, IResourceView iResourceView)
        {
            IWebAppsHost webAppsHost = MainStartup.Options.WebAppHost.WebServer;
            // A missing web server or one not in READY state means no web app is offered.
            bool vWebAppsHostConfigsPresent = (webAppsHost != null && webAppsHost.Status == WebServerStatus.Ready);
            if (!vWebAppsHostConfigsPresent) { return false; }

            // The app must be registered in the server's WebApps table; every registered app other
            // than the simple configuration one is then accepted.
            if (!webAppsHost.WebApps.TryGetValue(webapp, out SecureString webapppin))
            {
                return false;
            }

            // Exact, case-sensitive comparison with the simple configuration key.
            if (webapp == WebAppSimpleconfiguration)
            {
                if (Config.GetBoolValue(Config.ConfigFile.AppConfig, UnrestrictedQuickConfig, false))
                {
                    return true;
                }

                // Without the config override, the app is offered only if at least one target
                // device has no capabilities yet or is in forced-password mode; an empty device
                // list gives false.
                return iResourceView.Targets.Devices.Any(d => d.Capabilities == null || d.Capabilities.IsInForcePwdMode);
            }
            return true;
        }

        public static bool Visible(Attributes attributes, IResourceView iResourceView)
        {
            // Evaluates against all devices of the view's current targets.
            return Visible(attributes, iResourceView.Targets, iResourceView);
        }

        public static bool Visible(Attributes attributes, IIoTarget target, IResourceView iResourceView)
        {
            // Flattens the target's devices so that the ArrayList overload does the evaluation.
            ArrayList devices = target.Devices.ToArrayList();

            return Visible(attributes, devices, iResourceView);
        }

        /// <summary>
        /// "visible" wins over "visibleif": a parsable "visible" returns its value, while an
        /// unparsable one falls through to true without looking at visibleif. A visibleif
        /// expression hides the control only when FastExpression returns exactly "0", and with
        /// neither attribute the control is visible.
        /// </summary>
        public static bool Visible(Attributes attributes, ArrayList devices, IResourceView iResourceView)
        {
            string val = "";
            if (attributes.TryGetValue("visible", out val))
            {
                if (bool.TryParse(val, out bool visible))
                {
                    return visible;
                }
            }
            else if (attributes.TryGetValue("visibleif", out val))
            {

                // No parent control is passed here, unlike in the Permitted overload that accepts
                // one.
                FastExpression fe = new FastExpression(new FastExpressionProvider(devices, iResourceView, null));

                return fe.EvaluateSecure(val) != "0";
            }

            return true;
        }

        /// <summary>
        /// Parses "anchor x y" with exactly three space-separated tokens, for example "topright 10
        /// 20" gives Top|Right at (10, 20). Any other token count, including one caused by double
        /// spaces, returns false with None and Point.Empty.
        /// </summary>
        public static bool TryParseAbsoluteLocation(string alignstyle, out AnchorStyles anchor, out Point location)
        {
            location = Point.Empty;
            anchor = AnchorStyles.None;
            try
            {
                string[] token = alignstyle.Split(' ');
                if (token.Length == 3)
                {
                    switch (token[0])
                    {
                        // An unknown anchor word falls back to top-left instead of failing.
                        case "topleft":
                        default:
                            anchor = AnchorStyles.Top | AnchorStyles.Left;
                            break;
                        case "topright":
                            anchor = AnchorStyles.Top | AnchorStyles.Right;
                            break;
                    }
                    // If ToInt throws, the catch returns false, but anchor has already been set by
                    // then.
                    location = new Point(ToInt(token[1]), ToInt(token[2]));
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// First filters by the target's selection mode, then passes the target's devices to the
        /// expression checks. In Devices mode, a control is hidden only when showOnTargetMode is
        /// "videoinputs". In VideoInputs mode, it needs showOnTargetMode "all" or "videoinputs", or
        /// else a target attribute equal to "videoinput" ignoring case.
        /// </summary>
        public static bool Permitted(Attributes attributes, IResourceView iResourceView, IIoTarget iotarget, PermmitedLevels level)
        {
            string showOn = "";
            string showOnAttr;
            if (attributes.TryGetValue("showOnTargetMode", out showOnAttr))
            {
                // Any other value is ignored and leaves showOn empty, as if the attribute were
                // absent.
                if (showOnAttr.Equals("all") || showOnAttr.Equals("videoinputs"))
                {
                    showOn = showOnAttr;
                }
            }

            // Selection modes other than these two skip the mode filter entirely.
            switch (iotarget.SelectionMode)
            {
                case TargetMode.Devices:
                    if (showOn.Length > 0 && !(showOn.Equals("all") || showOn.Equals("devices")))
                    {
                        return false;
                    }
                    break;
                case TargetMode.VideoInputs:
                    if (!showOn.Equals("all") && !showOn.Equals("videoinputs"))
                    {
                        // Without a target attribute, the control is hidden in video-input mode.
                        if (!attributes.ContainsKey("target"))
                        {
                            return false;
                        }

                        if (!attributes["target"].Equals("videoinput", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                    break;
            }

            return Permitted(attributes, iotarget.Devices.ToArrayList(), iResourceView, level);
        }

        public static bool Permitted(Attributes attributes, IResourceView iResourceView, PermmitedLevels level)
        {
            // Uses the view's current targets, so the selection-mode filter applies.
            return Permitted(attributes, iResourceView, iResourceView.Targets, level);
        }

        public static bool Permitted(Attributes attributes, IDevice device, IResourceView iResourceView)
        {
            // Defaults the level to Other.
            return Permitted(attributes, device, iResourceView, PermmitedLevels.Other);
        }

        public static bool Permitted(Attributes attributes, IDevice device, IResourceView iResourceView, PermmitedLevels level)
        {
            // Wraps the single device in a list so that the shared list-based checks run.
            ArrayList devices = new ArrayList();
            devices.Add(device);

            return Permitted(attributes, devices, iResourceView, level);
        }

        public static bool Permitted(Attributes attributes, ArrayList devices, IResourceView iResourceView)
        {
            return Permitted(attributes, devices, iResourceView, PermmitedLevels.Other);
        }

        public static bool Permitted(Attributes attributes, IEnumerable<IDevice> devices, IResourceView iResourceView, PermmitedLevels level, IDynControl parentControl)
        {
            return Permitted(attributes, new ArrayList((devices ?? Enumerable.Empty<IDevice>()).ToList()), iResourceView, level, parentControl);
        }

        /// <summary>
        /// Applies the gates in order. First, a showif of "expert" outside expert mode, or of
        /// "debug", hides at once. Then the showif expression must not evaluate to "0", and a
        /// hideif expression must evaluate to "0". Example: showif="expert" in expert mode passes
        /// the first gate and is then evaluated as an expression like any other. With no
        /// attributes, the control is permitted.
        /// </summary>
        public static bool Permitted(Attributes attributes, ArrayList devices, IResourceView iResourceView, PermmitedLevels level, IDynControl parentControl)
        {
            string val = "";
            if (attributes.TryGetValue("showif", out val))
            {
                if (val == "expert"
                    && !Settings.Settings.ExpertMode)
                {
                    return false;
                }

                // A "debug" showif always hides, whatever the settings.
                if (val == "debug")
                {
                    return false;
                }
            }

            // One evaluator, built for these devices, this view and the parent control, serves
            // both showif and hideif.
            FastExpression fe = new FastExpression(new FastExpressionProvider(devices, iResourceView, parentControl));

            // Reads showif again because the first lookup only handled the two literal keywords.
            if (attributes.TryGetValue("showif", out val)
                && fe.EvaluateSecure(val) == "0")
            {
                return false;
            }

            if (attributes.TryGetValue("hideif", out val)
                && fe.EvaluateSecure(val) != "0")
            {
                return false;
            }

            return true;
        }

        public static bool Permitted(Attributes attributes, ArrayList devices, IResourceView iResourceView, PermmitedLevels level)
        {
            // Runs without a parent control.
            return Permitted(attributes, devices, iResourceView, level, null);
        }

        /// <summary>
        /// Handles a two-argument firmware test written as comma-separated, optionally
        /// double-quoted values. Returns true as soon as any device's SWVersion passes
        /// VersionTools.IsFirmwareVersion with those arguments. An empty device list, fewer than
        /// two arguments or an empty argument gives false, and arguments after the second are
        /// ignored.
        /// </summary>
        static bool ReplaceFunctionIsFirmwareVersion(ArrayList devices, string _params)
        {
            string[] values = _params.Split(',');

            if (values == null
                || values.Length < 2
                || values[0].Length == 0
                || values[1].Length == 0)
            {
                return false;
            }

            // Both arguments lose surrounding double quotes, but only the first is also passed
            // through StringTools.ConvertFromXML.
            values[0] = StringTools.ConvertFromXML(values[0].Trim(new char[] { '\"' }));
            values[1] = values[1].Trim(new char[] { '\"' });
            bool ret = false;
            // Each entry is cast to Device, so the list must hold only Device instances.
            foreach (Device device in devices)
            {
                if (VersionTools.IsFirmwareVersion(device.SWVersion, values[0], values[1]))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// A registered delegate is always used, and the method then reports true. Otherwise
        /// GetPlaceholderValueByReflection fills val, and its result tells whether the key was
        /// known.
        /// </summary>
        public static bool GetPlaceholderValue(ArrayList devices, IResourceView iResourceView, string key, ref string val)
        {
            if (!m_getPlaceholderValue.ContainsKey(key))
            {
                return GetPlaceholderValueByReflection(devices, iResourceView, key, ref val);
            }
            else
            {
                // The delegate also receives the key, so one delegate can serve several keys.
                val = m_getPlaceholderValue[key](devices, iResourceView, key);
            }

            return true;
        }
        /// <summary>
        /// Same lookup against all devices of the view's current targets; returns null when neither
        /// the table nor reflection knows the key.
        /// </summary>
        public static string GetPlaceholderValue(IResourceView iResourceView, string key)
        {
            if (!m_getPlaceholderValue.ContainsKey(key))
            {
                string val = "";
                if (GetPlaceholderValueByReflection(iResourceView.Targets.Devices.ToArrayList(), iResourceView, key, ref val))
                {
                    return val?.ToString();
                }
                return null;
            }
            else
            {
                return m_getPlaceholderValue[key](iResourceView.Targets.Devices.ToArrayList(), iResourceView, key);
            }
        }

        /// <summary>
        /// Evaluates with an empty device list and no resource view.
        /// </summary>
        public static string GetPlaceholderValue(string key)
        {
            return GetPlaceholderValue(new ArrayList(), key);
        }
        /// <summary>
        /// Works on a copy of the caller's list and passes a null resource view.
        /// GPV_onecameraselected returns False in that case, while delegates that read the view,
        /// such as GPV_vrm_proxy, need one of the overloads that takes a view.
        /// </summary>
        public static string GetPlaceholderValue(ArrayList devices, string key)
        {
            if (!m_getPlaceholderValue.ContainsKey(key))
            {
                string val = "";
                if (GetPlaceholderValueByReflection(new ArrayList(devices), null, key, ref val))
                {
                    return val?.ToString();
                }
                return null;
            }
            else
            {
                return m_getPlaceholderValue[key](new ArrayList(devices), null, key);
            }
        }

        /// <summary>
        /// Placeholder delegates render a bool with ToString, giving "True" or "False"; the simple
        /// ones here ignore the key, and several ignore all their arguments.
        /// </summary>
        private static string GPV_bvms(ArrayList devices, IResourceView iResourceView, string key) { return false.ToString(); }
        /// <summary>
        /// Case-sensitive match of the OEM name; a null or empty name gives False.
        /// </summary>
        private static string GPV_rtec(ArrayList devices, IResourceView iResourceView, string key) { return (string.IsNullOrEmpty(CommonDefs.OemName) ? false : CommonDefs.OemName == "rtec").ToString(); }
        private static string GPV_expert(ArrayList devices, IResourceView iResourceView, string key) { return Settings.Settings.ExpertMode.ToString(); }
        private static string GPV_updates_disabled(ArrayList devices, IResourceView iResourceView, string key) { return false.ToString(); }
        private static string GPV_debug(ArrayList devices, IResourceView iResourceView, string key) { return false.ToString(); }
        private static string GPV_TesterMode(ArrayList devices, IResourceView iResourceView, string key) { return Settings.Settings.TesterMode.ToString(); }
        /// <summary>
        /// Counts the devices passed in, whereas GPV_onecameraselected counts the view's target
        /// cameras instead.
        /// </summary>
        private static string GPV_onedeviceselected(ArrayList devices, IResourceView iResourceView, string key) { return (devices.Count == 1 ? true : false).ToString(); }
        private static string GPV_multipledeviceselected(ArrayList devices, IResourceView iResourceView, string key) { return (devices.Count > 1 ? true : false).ToString(); }
        /// <summary>
        /// A null view or null targets give False rather than throwing.
        /// </summary>
        private static string GPV_onecameraselected(ArrayList devices, IResourceView iResourceView, string key) { return (iResourceView == null || iResourceView.Targets == null) ? false.ToString() : iResourceView.Targets.Cameras.Count().Equals(1).ToString(); }
        private static string GPV_configmanager(ArrayList devices, IResourceView iResourceView, string key) { return CommonDefs.IsConfigManager.ToString(); }
        /// <summary>
        /// Major Windows version, or 0 on any non-NT platform.
        /// </summary>
        private static string GPV_majorOS(ArrayList devices, IResourceView iResourceView, string key) { var os = Environment.OSVersion; return ((os != null && os.Platform == PlatformID.Win32NT) ? os.Version.Major : 0).ToString(); }
        /// <summary>
        /// Returns the ClusterID shared by the RcppDevice entries as text and ignores other device
        /// types. An empty list, or IDs for which the container reports MultipleValue, give an
        /// empty string.
        /// </summary>
        private static string GPV_cluster_id(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return "";
            UInt32ValueContainer clusterId = new UInt32ValueContainer();
            foreach (IDevice device in devices)
            {
                if (device is RcppDevice)
                    clusterId.Value = (device as RcppDevice).ClusterID;
            }
            return clusterId.MultipleValue ? "" : clusterId.String;
        }
        /// <summary>
        /// IsClusterId's result for clusters 0, 1 and 2 respectively, as "True" or "False".
        /// </summary>
        private static string GPV_cluster_id_0(ArrayList devices, IResourceView iResourceView, string key) { return IsClusterId(devices, 0).ToString(); }
        private static string GPV_cluster_id_1(ArrayList devices, IResourceView iResourceView, string key) { return IsClusterId(devices, 1).ToString(); }
        private static string GPV_cluster_id_2(ArrayList devices, IResourceView iResourceView, string key) { return IsClusterId(devices, 2).ToString(); }
        /// <summary>
        /// True only when every device has VCA; an empty list gives false, so an empty selection
        /// never counts as VCA-capable.
        /// </summary>
        public static bool IsVCAAvailable(ArrayList devices)
        {
            return IsVCAAvailable(devices, null, null);
        }

        public static bool IsVCAAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return false;
            foreach (object o in devices)
            {
                if (!IsVCAAvailable(o as Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, iResourceView, key)) return false;
            }
            return true;
        }

        /// <summary>
        /// Monitor wall types, standard and HD, must also report VCA through their BiCom
        /// properties; any other type depends only on the VCA feature flag. A monitor wall without
        /// BiCom properties is rejected before the flag is read.
        /// </summary>
        public static bool IsVCAAvailable(IDevice device, IResourceView iResourceView, string key)
        {
            if (device.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.MONITOR_WALL ||
                                device.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.MONITOR_WALL_HD)
            {
                BiComDeviceProperties bicomDeviceProperties;
                if (!device.Capabilities.TryGetBiCom(out bicomDeviceProperties)
                    || !bicomDeviceProperties.IsVCAAvailable())
                {
                    return false;
                }
            }

            return device.TypeInfo.FeatureSet.HasFlag(Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceFeature.VCA);
        }

        /// <summary>
        /// Every device needs at least one audio input or output. One device with zero of both
        /// fails the whole list, and an empty list gives false.
        /// </summary>
        public static bool IsAudioAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return false;

            foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in devices)
            {
                if (device.Capabilities.AudioInputCount == 0 && device.Capabilities.AudioOutputCount == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every device must have the bit with value 32 set in the last byte of its feature mask.
        /// Example: a last byte of 0x24 passes because 0x24 &amp; 32 is 32, while 0x04 fails.
        /// </summary>
        public static bool IsIpMatrixAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return false;

            RcpPlusValue deviceFeatureMask = null;

            foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in devices)
            {
                // The firmware threshold only selects which of two opcodes supplies the mask; the
                // bit test below is the same for both.
                if (device.SWVersionInt >= 1587)
                {
                    deviceFeatureMask = device.GetDeviceValue((OpCode)0x0C4A0C30);
                }
                else
                {
                    deviceFeatureMask = device.GetDeviceValue((OpCode)0x09E00C30);
                }

                byte[] values = deviceFeatureMask.GetByteArray(0);
                // A missing or empty mask counts as unavailable rather than being skipped.
                if (values == null
                    || values.Length == 0)
                {
                    return false;
                }

                if ((values[values.Length - 1] & 32) != 32)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only if every device has StatusAvailable set; an empty list gives false.
        /// </summary>
        public static bool DeviceIsOnline(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return false;

            foreach (object o in devices)
            {
                if (!(o as Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice).StatusAvailable)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// These variants differ only in the number passed to RcppUtil.IsDeviceFamily; the first
        /// passes none.
        /// </summary>
        private static string GPV_vipx(ArrayList devices, IResourceView iResourceView, string key) { return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX).ToString(); }
        private static string GPV_vipx_v2(ArrayList devices, IResourceView iResourceView, string key) { return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 512).ToString(); }
        private static string GPV_vipx_v25(ArrayList devices, IResourceView iResourceView, string key) { return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 592).ToString(); }
        private static string GPV_vipx_v3(ArrayList devices, IResourceView iResourceView, string key) { return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 768).ToString(); }
        private static string GPV_vipx_v4(ArrayList devices, IResourceView iResourceView, string key) { return RcppUtil.IsDeviceFamily(devices, VersionTools.DeviceFamilyType.VIPX, 1024).ToString(); }

        /// <summary>
        /// Reads the view's target devices rather than the devices argument, so it needs a non-null
        /// view.
        /// </summary>
        private static string GPV_vrm_proxy(ArrayList devices, IResourceView iResourceView, string key) { return (DeviceTools.CommonPlatform(iResourceView.Targets.Devices) == DTPlatform.VRM_Proxy).ToString(); }

        /// <summary>
        /// Compares the lowest firmware version with 768. For a storage-manager system config, it
        /// checks only that server's device instead of the selection. Returns lower-case
        /// "true"/"false", unlike the bool.ToString values of most placeholders.
        /// </summary>
        private static string GPV_vrm_version_be_v3(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.IsStorageManagerFamily)
            {
                return RcppUtil.GetMinimalFirmwareVersion(new ArrayList { (iResourceView.CurrentISystemConfig as SystemConfigServer).Device }) >= 768 ? "true" : "false";
            }

            return RcppUtil.GetMinimalFirmwareVersion(devices) >= 768 ? "true" : "false";
        }

        /// <summary>
        /// Same rule as GPV_vrm_version_be_v3, with a threshold of 880.
        /// </summary>
        private static string GPV_vrm_version_be_v370(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.IsStorageManagerFamily)
            {
                return RcppUtil.GetMinimalFirmwareVersion(new ArrayList { (iResourceView.CurrentISystemConfig as SystemConfigServer).Device }) >= 880 ? "true" : "false";
            }

            return RcppUtil.GetMinimalFirmwareVersion(devices) >= 880 ? "true" : "false";
        }

        /// <summary>
        /// True only when every device lists at least one SD-type storage entry, and an empty list
        /// gives True. A device without an RcppDeviceClass makes the result False at once.
        /// </summary>
        private static string GPV_hasSDCard(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in devices)
            {
                if (device.RcppDeviceClass == null)
                    return false.ToString();

                RcpPlusValue sdMap = device.GetDeviceValue((OpCode)0x09D40C30);
                // Set to true once an SD-type entry is found for this device; if it stays false,
                // the whole list fails.
                bool noSDCardExists = false;
                byte[] sdMapValue = sdMap.GetByteArray(0);

                if (sdMapValue != null)
                {
                    foreach (byte value in sdMapValue)
                    {
                        // Zero bytes are skipped before mapping.
                        if (value == 0)
                            continue;

                        // Each non-zero byte v is a bit position mapped to the flag 1 << v; for
                        // example, a byte of 3 becomes the flag value 8 and is then compared with
                        // the four SD cases below.
                        StorageList.StorageDescriptor.StorageMap mappedStorage = (StorageList.StorageDescriptor.StorageMap)(1 << value);

                        switch (mappedStorage)
                        {
                            case StorageList.StorageDescriptor.StorageMap.SD:
                            case StorageList.StorageDescriptor.StorageMap.SECOND_SD:
                            case StorageList.StorageDescriptor.StorageMap.SD_NOT_INSERTED:
                            case StorageList.StorageDescriptor.StorageMap.SECOND_SD_NOT_INSERTED:
                                // Inserted and not-inserted SD slots both count, so an empty slot
                                // still satisfies the check.
                                noSDCardExists = true;
                                break;
                        }
                        if (noSDCardExists == true)
                            break;
                    }
                }

                if (noSDCardExists == false)
                    return false.ToString();
            }

            return true.ToString();
        }

        /// <summary>
        /// True as soon as any device has the Thermal feature flag; an empty list gives False.
        /// </summary>
        private static string GPV_containsThermalCamera(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (object o in devices)
            {
                if ((o as IDevice).TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal))
                {
                    return "True";
                }
            }

            return "False";
        }

        /// <summary>
        /// Hides VCA pages for a protected view or when any target device has the LPR pack. A
        /// camera whose second-opcode value at index 0 is true while its first-opcode value for its
        /// ID is 0 also hides them. Otherwise the collected PTZ modes decide: modes that differ
        /// across cameras, or a common mode of 0 or 253, hide the pages. Example: two cameras both
        /// in mode 252 give one value, so the pages stay shown.
        /// </summary>
        public static string GPV_hideVcaPages(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Protected)
                return bool.TrueString;

            IEnumerable<Camera> cameras = Cameras(iResourceView);
            // The three values are read per camera up front, so the later loop only looks them up.
            Dictionary<Camera, Dictionary<OpCode, RcpPlusValue>> valueMapping = new Dictionary<Camera, Dictionary<OpCode, RcpPlusValue>>();
            foreach (Camera camera in cameras)
            {
                if (!valueMapping.ContainsKey(camera))
                    valueMapping[camera] = new Dictionary<OpCode, RcpPlusValue>();

                valueMapping[camera].Add((OpCode)0x0A3B0830, camera.Device.GetDeviceValue((OpCode)0x0A3B0830));
                valueMapping[camera].Add((OpCode)0x0A510030, camera.Device.GetDeviceValue((OpCode)0x0A510030));
                valueMapping[camera].Add((OpCode)0x0A650130, camera.Device.GetDeviceValue((OpCode)0x0A650130));
            }

            // LPR availability on any target device hides the pages before any PTZ mode is
            // considered.
            if (iResourceView.Targets.Devices != null)
            {
                foreach (IDevice device in iResourceView.Targets.Devices)
                {
                    ConfDeviceCapabilities confCapabilities;
                    if (device.Capabilities.TryGetRcpp(out confCapabilities) && confCapabilities.IVAPackList.LPRPackAvailable)
                    {
                        return bool.TrueString;
                    }
                }
            }

            // Gathers the PTZ mode of every camera; its MultipleValue and Value drive the final
            // decision.
            ByteValueContainer deviceMode = new ByteValueContainer();
            foreach (Camera camera in cameras)
            {
                Dictionary<OpCode, RcpPlusValue> ovp;
                RcpPlusValue tmp;
                // Cameras lacking any of the three values are skipped and add nothing to
                // deviceMode.
                if (valueMapping.TryGetValue(camera, out ovp)
                    && ovp.TryGetValue((OpCode)0x0A3B0830, out tmp)
                    && ovp.TryGetValue((OpCode)0x0A510030, out RcpPlusValue rpvExtDevRec)
                    && ovp.TryGetValue((OpCode)0x0A650130, out RcpPlusValue rpvPtzMode))
                {
                    tmp.TryGetValue((ushort)camera.ID, out object second);
                    rpvExtDevRec.TryGetValue(0, out object extDevRec);
                    // Get current ptz mode as byte and handle arrays indices out of bounds
                    if (rpvPtzMode.TryGetValue((ushort)camera.ID, out object third))
                    {
                        // Reads the mode by camera ID and truncates it to a byte.
                        byte ptzMode = (byte)rpvPtzMode.GetInt((ushort)camera.ID);
                        bool isVsdP60StreamingCam = camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities idc) && idc.IsPTZInVCD;
                        // A zero mode on firmware at or above 1600 with IsPTZInVCD is rewritten to
                        // 252 (256 - 4), so such cameras do not fall under the hide-on-zero rule
                        // below.
                        if (ptzMode == 0 && RcppUtil.IsDeviceFirmwareVersion(camera.Device, ">=", 1600) && isVsdP60StreamingCam)
                        {
                            ptzMode = 256 - 4;
                        }

                        deviceMode.Value = ptzMode;
                    }

                    // Checked per camera, so one matching camera hides the pages even when the
                    // others would show them.
                    if (rpvExtDevRec.GetBool(0) && tmp.GetInt((ushort)camera.ID) == 0)
                        return bool.TrueString;
                }
            }

            // Mixed modes across cameras hide the pages, as does a shared mode of 0 or 253.
            if (deviceMode.MultipleValue || deviceMode.Value == 0 || deviceMode.Value == 253)
            {
                return bool.TrueString;
            }

            return bool.FalseString;
        }
        /// <summary>
        /// Requires every selected device to be at or above firmware 1888, and every camera in the
        /// view to support reference orientation through its RCPP capabilities. A camera without
        /// those capabilities returns False. Only then does GPV_vcaHasCapability, called with 9 and
        /// false, give the answer.
        /// </summary>
        public static string GPV_supportReferenceOrientation(ArrayList devices, IResourceView iResourceView, string key)
        {
            // The comparison is turned into lower-case text and tested as a string; below 1888 the
            // method stops here.
            var deviceFirmwareVersion = RcppUtil.GetMinimalFirmwareVersion(devices) >= 1888 ? "true" : "false";
            if (deviceFirmwareVersion == "false")
            {
                return false.ToString();
            }

            var value = new ByteValueContainer();
            // With no cameras, this loop does nothing, and the decision goes straight to
            // GPV_vcaHasCapability.
            var cameras = Cameras(iResourceView);
            foreach (Camera camera in cameras)
            {
                ConfDeviceCapabilities confCapabilities;
                if (!camera.Device.Capabilities.TryGetRcpp(out confCapabilities))
                {
                    return false.ToString();
                }

                if (!confCapabilities.SupportReferenceOrientation)
                {
                    return false.ToString();
                }
            }

            return GPV_vcaHasCapability(devices, iResourceView, key, 9, false);
        }
    }
}
