/*
 * The device side of the hook base class (see ConfigXmlLibBase.cs). System
 * values ("$name") and device facts are the placeholders and functions of the layout expressions
 * (DynLayoutTools.FastExpressionProvider) for the devices the page shows; commands go to those
 * devices with IDevice.WriteDeviceValue.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public abstract partial class ConfigXmlLibBase
    {
        /// <summary>
        /// Devices are read from the page's resource view anew on each access, so a hook sees the
        /// device set of the moment it runs. A missing page, view or target list gives an empty
        /// array, and then the command loops below do nothing.
        /// </summary>
        private IDevice[] Devices
        {
            get { return Page?.IResourceView?.Targets?.Devices?.ToArray() ?? new IDevice[0]; }
        }

        /// <summary>
        /// A new provider is built over the current Devices and the page's resource view on every
        /// read. Nothing is cached between calls, so each system value or fact is evaluated against
        /// the devices of that moment.
        /// </summary>
        private DynLayoutTools.FastExpressionProvider Facts
        {
            get { return new DynLayoutTools.FastExpressionProvider(new ArrayList(Devices), Page?.IResourceView, null); }
        }

        /// <summary>
        /// The values are joined with commas into the provider's argument text, e.g. ids 1 and 2
        /// give "1,2". Any result other than "0" counts as true.
        /// </summary>
        private bool Fact(string function, IEnumerable values)
        {
            return Facts.EvaluateFunction(function, string.Join(",", values.Cast<object>())) != "0";
        }

        #region system values
        /// <summary>Placeholder value "$name" of the page's devices ("0" when unknown).</summary>
        protected string GetSysVal(string name)
        {
            // The leading '$' is removed before the key is built, so "$name" and "name" address
            // the same placeholder.
            return Facts.EvaluateConstant(FastExpression.PlaceholderKey(name.TrimStart('$')));
        }

        /// <summary>Placeholder "$name" as a flag; defaultValue when it has no value.</summary>
        protected bool GetSysVal(string name, bool defaultValue)
        {
            string val = GetSysVal(name);
            // An empty or null answer counts as unset and yields defaultValue. Anything else goes
            // through ConvertToBool, so "true", "1" or "0x1" give true, and "0" or unparsable text
            // give false.
            return string.IsNullOrEmpty(val) ? defaultValue : ConvertToBool(val);
        }

        protected bool GetSysValBool(string name)
        {
            // Unlike the two-argument overload, an empty value gives false, because ConvertToInt32
            // turns empty text into 0.
            return ConvertToBool(GetSysVal(name));
        }

        protected int GetSysValInt(string name)
        {
            // Empty or unparsable values give 0; "0x10" gives 16 and "2.7" gives 2 through
            // ConvertToInt32.
            return ConvertToInt32(GetSysVal(name));
        }

        /// <summary>Placeholder key of the device at url ("$device": the first device of the page).</summary>
        protected string GetDevVal(string url, string key)
        {
            // "$device" takes the first device of the page without any URL check. Any other url
            // must equal the device URL's ToString text exactly, and devices without a URL are
            // skipped.
            IDevice device = url == "$device" ? Devices.FirstOrDefault() : Devices.FirstOrDefault(d => d.URL != null && d.URL.ToString() == url);
            if (device == null)
            {
                // When no device matches, the result is an empty string and the provider is not
                // asked.
                return "";
            }
            // The key is evaluated by a provider built over only this one device, so only that
            // device's facts are used.
            return new DynLayoutTools.FastExpressionProvider(new ArrayList { device }, Page?.IResourceView, null).EvaluateConstant(FastExpression.PlaceholderKey(key));
        }

        /// <summary>Value map of a capability ("BiComDeviceCapabilities.X") or of the control at path.</summary>
        protected string GetValueMap(string path, params string[] args)
        {
            // A dot marks a capability name, which the provider's getCaps function answers. A path
            // without a dot is read as the valuemap column of the control, through Get.
            if (path.Contains("."))
            {
                return Facts.EvaluateFunction("getCaps", path);
            }
            return Get(path, "valuemap");
        }

        protected string GetValueMap(string[] paths)
        {
            // Only the first path is used. An empty array passes "", which ToAbsoluteCID turns
            // into the hook's own control.
            return GetValueMap(paths.FirstOrDefault() ?? "");
        }

        /// <summary>Range "min-max" of a capability, null when the devices give none.</summary>
        protected RangeInt GetMinMax(string path)
        {
            // The value map is split on '-', '|' and ','; the first and last pieces become min and
            // max. For example, "0-100" gives 0..100, and "0|50|100" also gives 0..100.
            string[] parts = GetValueMap(path).Split(new[] { '-', '|', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int min, max;
            // Fewer than two pieces, or a first or last piece that is not an integer, gives null,
            // so callers must handle a missing range.
            if (parts.Length < 2 || !int.TryParse(parts[0], out min) || !int.TryParse(parts[parts.Length - 1], out max))
            {
                return null;
            }
            return new RangeInt(min, max);
        }

        protected string CreateValueMap(string values, string cmd)
        {
            var vm = new ValueMapCreator();
            // Each piece separated by '|' or ',' becomes an entry whose display text is its
            // translation through tr and whose value is the raw text. Empty pieces are dropped.
            foreach (string v in values.Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                vm.Add(tr(v), v);
            }
            return vm.Create(1);
        }
        #endregion

        #region device facts
        protected bool FwVersionBE(uint version)
        {
            // The version is passed as uppercase hex without a prefix, e.g. 255 becomes "FF". Any
            // result other than "0" means the fw_version_be check holds.
            return Facts.EvaluateFunction("fw_version_be", version.ToString("X")) != "0";
        }

        protected bool FwVersionBE(int version)
        {
            // The cast reinterprets the int's bits as unsigned, so -1 is passed on as "FFFFFFFF".
            return FwVersionBE((uint)version);
        }

        protected bool IsFirmwareVersion(string op, string version)
        {
            // Both arguments are wrapped in double quotes and joined with a comma, e.g. op ">="
            // and version "5.0" give ">=","5.0".
            return Facts.EvaluateFunction("isfirmwareversion", "\"" + op + "\",\"" + version + "\"") != "0";
        }

        protected bool ContainsDeviceTypeID(params ushort[] ids)
        {
            return Fact("containsdevicetypeid", ids);
        }

        protected bool ContainsProductID(params int[] ids)
        {
            return Fact("ContainsProductID", ids);
        }

        protected bool ContainsDevicePlatform(string platform)
        {
            return Fact("containsplatform", new[] { platform });
        }

        protected bool AllDeviceTypeIDsMatch(params ushort[] ids)
        {
            return Fact("alldevicetypeidsmatch", ids);
        }

        protected bool AllDeviceVariantIDsMatch(params uint[] ids)
        {
            return Fact("alldevicevariantidsmatch", ids);
        }

        protected bool AllBicomDeviceTypesMatch(params int[] types)
        {
            // Each type is formatted as "0x" plus eight uppercase hex digits before Fact joins
            // them, e.g. 26 becomes "0x0000001A".
            return Fact("allbicomdevicetypesmatch", types.Select(t => "0x" + t.ToString("X8")));
        }

        protected bool GetImagePipeFeature(string name)
        {
            // Unlike IsFirmwareVersion, the feature name is passed without quotes.
            return Facts.EvaluateFunction("GetImagePipeFeature", name) != "0";
        }
        #endregion

        #region commands
        /// <summary>Sends the command id (rcpp:/bicom: form) without a value to the page's devices.</summary>
        protected void Send(string cmd)
        {
            // Passes null as the value, through the same per-device write that SendVal uses.
            SendVal(null, cmd);
        }

        protected void Send(string[] cmds)
        {
            foreach (string cmd in cmds)
            {
                Send(cmd);
            }
        }

        /// <summary>Writes value with the command id to the page's devices.</summary>
        protected void SendVal(object value, string cmd)
        {
            // Every device of the page gets the same command and value with fresh default
            // ValueOptions. SendVal itself returns nothing.
            foreach (IDevice device in Devices)
            {
                device.WriteDeviceValue(cmd, value, new ValueOptions());
            }
        }

        protected void SendVal(object value, string cmd, bool wait)
        {
            SendVal(value, cmd);
        }

        protected void SendVal(object value, string cmd, string tag)
        {
            SendVal(value, cmd);
        }

        protected void ResetDevice(int delayMs)
        {
            // The device list is captured now, so the reset reaches the devices shown when the
            // hook ran, even if the page changes before the timer fires.
            IDevice[] devices = Devices;
            // A WinForms timer ticks on the UI thread. The interval is held at 1 ms or more
            // because Timer rejects intervals below 1.
            var timer = new Timer { Interval = Math.Max(1, delayMs) };
            timer.Tick += (s, e) =>
            {
                // Disposing the timer in its first tick stops it, so the reset runs only once.
                timer.Dispose();
                foreach (IDevice device in devices)
                {
                    device.ResetHardware(true);
                }
            };
            timer.Start();
        }

        protected void SetDeviceToDefaults()
        {
            foreach (IDevice device in Devices)
            {
                device.SetHardwareToDefaults();
            }
        }

        protected void AskFactoryDefault()
        {
            // Factory defaults are set only after the user answers Yes. The question text is the
            // same as the tooltip from GetTooltipStringFactoryDefault.
            if (MessageBox.Show(GetTooltipStringFactoryDefault(), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                foreach (IDevice device in Devices)
                {
                    device.SetHardwareToFactoryDefaults();
                }
            }
        }

        protected void Reconnect()
        {
            foreach (IDevice device in Devices)
            {
                device.Reconnect();
            }
        }

        protected void ReconnectRootServer()
        {
            // Behaves the same as Reconnect: every device of the page reconnects.
            Reconnect();
        }

        protected void ShowResetDevicesMessage()
        {
            // Does nothing when the hook has no page.
            Page?.ShowResetDevicesMessage();
        }
        #endregion

        #region dialogs and pages
        /// <summary>"MessageBox": text, caption, buttons and icon by name; returns the DialogResult.</summary>
        protected DialogResult ShowDialog(string name, params object[] args)
        {
            // Only "MessageBox" is handled. Any other name throws NotSupportedException, which Run
            // returns as the hook's Error.
            if (name != "MessageBox")
            {
                throw new NotSupportedException("Dialog " + name);
            }
            string text = args.Length > 0 ? Convert.ToString(args[0]) : "";
            string caption = args.Length > 1 ? Convert.ToString(args[1]) : "";
            MessageBoxButtons buttons;
            MessageBoxIcon icon;
            // Button and icon names are parsed as enum member names, e.g. "YesNo" and "Question".
            // When parsing fails, TryParse leaves the default values, OK and None.
            Enum.TryParse(args.Length > 2 ? Convert.ToString(args[2]) : "OK", out buttons);
            Enum.TryParse(args.Length > 3 ? Convert.ToString(args[3]) : "None", out icon);
            return MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>
        /// The page id gets a leading "/" because page AbsoluteCIDs have that form. Nothing happens
        /// when the tab control is not a LogicDynTabControl.
        /// </summary>
        protected void SelectPage(string id)
        {
            (Page?.DynTabControl as LogicDynTabControl)?.ActivatePage("/" + id);
        }

        protected void ShowPage(string id)
        {
            // Behaves the same as SelectPage.
            SelectPage(id);
        }

        protected void OpenInBrowser(string url)
        {
            // Process.Start hands the url to the shell, which opens it with its default handler.
            System.Diagnostics.Process.Start(url);
        }

        protected void OpenInBrowser(string url, string page)
        {
            // A trailing slash of url is trimmed so that exactly one "/" separates it from page,
            // e.g. "host/" and "a.htm" give "host/a.htm".
            OpenInBrowser(url.TrimEnd('/') + "/" + page);
        }

        protected void ExecApp(string name)
        {
            throw new NotSupportedException("Application " + name);
        }

        protected string GetLensWizardURL()
        {
            // Built from the $device_http_url placeholder after any trailing slash is removed.
            return GetSysVal("$device_http_url").TrimEnd('/') + "/lenswizard.htm";
        }

        protected string GetTooltipStringRestoreSettings()
        {
            return tr("Restores the settings of this page from the device.");
        }

        protected string GetTooltipStringFactoryDefault()
        {
            return tr("Sets the device to its factory defaults; all settings are lost.");
        }
        #endregion

        #region camera maps
        // The camera rules these maps encode (frame rates per base frame rate and video format,
        // I-frame distances, SD resolutions, stream limits, white balance modes, hardware version)
        // are not in the tree; a hook that calls one stops with this error.
        private static Exception CameraRuleMissing(string name)
        {
            return new NotSupportedException(name + ": camera rule not available");
        }

        protected int GetHwVerId()
        {
            throw CameraRuleMissing(nameof(GetHwVerId));
        }

        protected string GetFpsMap(string baseFramerate, string format = null, string options = null, int maxFps = 0)
        {
            throw CameraRuleMissing(nameof(GetFpsMap));
        }

        protected string GetIFrameDistnaceMap(string prefix, string baseFramerate, string frameRate, string format = null, string options = null, int maxFps = 0)
        {
            throw CameraRuleMissing(nameof(GetIFrameDistnaceMap));
        }

        protected string SdVideoResolutions(string format)
        {
            throw CameraRuleMissing(nameof(SdVideoResolutions));
        }

        protected string GetStreamLimitsMap()
        {
            throw CameraRuleMissing(nameof(GetStreamLimitsMap));
        }

        protected string GetWhiteBalanceModesMap()
        {
            throw CameraRuleMissing(nameof(GetWhiteBalanceModesMap));
        }
        #endregion
    }
}
