/*
 * The base of every hook library
 * (ConfigXmlLib, generated from the layout scripts or precompiled). ExecuteGeneratedMethod runs one
 * hook, HK_<hk>__<event>, for a control of a page: CID and Value are that control's AbsoluteCID and
 * value while it runs. The protected members are what the hooks call; a path names a control of the
 * page, absolute ("/Page/Group/Ctl") or relative to the hook's control ("Ctl", "../Group/Ctl"),
 * "$buttonset" names the page's save buttons. This file holds the control side; the device side is
 * in ConfigXmlLibBase.Device.cs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public abstract partial class ConfigXmlLibBase : IConfigXmlLib
    {
        public enum Status
        {
            OK,
            LOCAL,
            Error,
            EXEC_CTRLSCRIPT
        }

        public enum ActionType
        {
            GuiAction,
            Action
        }

        /// <summary>
        /// The texts are translated through LogicDynTabPage.tr in the "ConfigXmlLib" context anew
        /// at each read.
        /// </summary>
        public static class InfoText
        {
            public static string SettingToDefaults
            {
                get { return LogicDynTabPage.tr("ConfigXmlLib", "All settings of the device are set to their defaults. The device restarts. Continue?"); }
            }

            public static string ChangingMaxFrameRate
            {
                get { return LogicDynTabPage.tr("ConfigXmlLib", "Changing the maximum frame rate changes the encoder settings of the device. Continue?"); }
            }
        }

        /// <summary>
        /// A pseudo path that Enable maps to the page's save buttons instead of to a control.
        /// </summary>
        private const string ButtonSet = "$buttonset";
        /// <summary>
        /// Holds the action named by Abort in the running hook. Run clears it before each call and
        /// restores it afterwards, so nested ExecMethod calls each report only their own abort.
        /// </summary>
        private string m_abort;

        public abstract string Signature { get; }

        /// <summary>AbsoluteCID of the control the running hook belongs to.</summary>
        protected string CID { get; private set; } = "";

        /// <summary>Value of that control.</summary>
        protected string Value { get; private set; } = "";

        /// <summary>The page the running hook works on.</summary>
        protected LogicDynTabPage Page { get; private set; }

        #region IConfigXmlLib
        public ExecuteGeneratedMethodResult ExecuteGeneratedMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams)
        {
            // This entry and ExecuteMethod behave the same: the name is looked up by reflection on
            // this instance.
            return Run(parent, name, _params, execParams);
        }

        /// <summary>Runs the method name (HK_&lt;hk&gt;__&lt;name&gt; or a plain name) of this library.</summary>
        public ExecuteGeneratedMethodResult ExecuteMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams)
        {
            return Run(parent, name, _params, execParams);
        }

        public virtual void Shutdown()
        {
            // Drops the page reference; the next hook gets its page again from Run.
            Page = null;
        }
        #endregion

        private ExecuteGeneratedMethodResult Run(LogicDynTabPage parent, string name, object[] args, ExecParams execParams)
        {
            var result = new ExecuteGeneratedMethodResult();
            // Searches public and non-public instance methods by name, so hook names must not be
            // overloaded. An ambiguous name makes GetMethod throw AmbiguousMatchException, which
            // Run does not catch.
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                // An unknown name is not an error: the result comes back with Found unset, so the
                // caller can tell a missing hook from one that failed.
                return result;
            }
            result.Found = true;

            // The previous context is saved because a hook can call ExecMethod, which enters Run
            // again. The finally block restores it, so the outer hook continues with its own page,
            // CID, Value and abort.
            LogicDynTabPage oldPage = Page;
            string oldCID = CID, oldValue = Value, oldAbort = m_abort;
            m_abort = null;
            Page = parent;
            CID = execParams?.CID ?? "";
            Value = execParams?.Value ?? "";
            try
            {
                // An exception thrown inside the hook arrives wrapped in TargetInvocationException
                // and is returned as Error with the wrapper removed. Exceptions from FitArguments,
                // such as failed conversions, are not caught and leave Run.
                result.ReturnValue = method.Invoke(this, FitArguments(method, args));
            }
            catch (TargetInvocationException ex)
            {
                result.Error = ex.InnerException ?? ex;
            }
            finally
            {
                // Abort is read before m_abort is restored, so it reflects only this call.
                result.Abort = m_abort;
                m_abort = oldAbort;
                Page = oldPage;
                CID = oldCID;
                Value = oldValue;
            }
            return result;
        }

        /// <summary>The given arguments, cut or filled up with defaults to the method's parameters.</summary>
        private static object[] FitArguments(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var ret = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                // An argument that is present and not null is used as it is when its type fits.
                // Otherwise Convert.ChangeType converts it in the invariant culture, e.g. the
                // string "5" becomes 5 for an int parameter; a failing conversion throws.
                if (args != null && i < args.Length && args[i] != null)
                {
                    ret[i] = type.IsInstanceOfType(args[i]) ? args[i] : Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
                }
                else
                {
                    // A missing or null argument becomes the type's default, such as 0 or false
                    // for value types, so a hook called with fewer arguments still runs. Extra
                    // arguments are dropped.
                    ret[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            return ret;
        }

        #region paths and controls
        /// <summary>AbsoluteCID of path: absolute as it is, relative to the group of the hook's control.</summary>
        protected string ToAbsoluteCID(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // An empty path means the hook's own control.
                return CID;
            }
            if (path.StartsWith("/"))
            {
                return path;
            }
            int pos = CID.LastIndexOf('/');
            // A relative path is resolved against CID minus its last segment. For example, CID
            // "/P/G/C" and path "X" pass the base "/P/G" and "X" to
            // DynControlInstanceInfo.ToAbsoluteCID. A CID with no slash after its first character
            // gives an empty base.
            return DynControlInstanceInfo.ToAbsoluteCID(pos > 0 ? CID.Substring(0, pos) : "", path);
        }

        private IDynControl GetControl(string path)
        {
            // Null when there is no page or no control at the path; callers treat null as absent.
            return Page?.GetControlByCID(ToAbsoluteCID(path));
        }

        private IEnumerable<IDynControl> GetControls(string[] paths)
        {
            // A null paths array counts as empty. Paths without a control are skipped without
            // error, so the setters never fail on a missing control.
            foreach (string path in paths ?? new string[0])
            {
                IDynControl ctrl = GetControl(path);
                if (ctrl != null)
                {
                    yield return ctrl;
                }
            }
        }

        private static string ToText(object value)
        {
            // Booleans become "1" or "0" so that they match numeric control values. Other values
            // are formatted in the invariant culture, e.g. 1.5 gives "1.5" under any system
            // locale, and null gives "".
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }
        #endregion

        #region values
        /// <summary>True when the page holds a control at every path.</summary>
        protected bool Exists(params string[] paths)
        {
            // Called with no paths it returns true, because All over an empty array is true.
            return paths.All(p => GetControl(p) != null);
        }

        protected string Get(string path)
        {
            // A missing control reads as empty text.
            return GetControl(path)?.ValueString ?? "";
        }

        /// <summary>The value column (a named part) of the control at path.</summary>
        protected string Get(string path, string column)
        {
            return Convert.ToString(GetControl(path)?.Get(column), CultureInfo.InvariantCulture) ?? "";
        }

        protected int GetInt(string path)
        {
            return ConvertToInt32(Get(path));
        }

        protected bool GetBool(string path)
        {
            return ConvertToBool(Get(path));
        }

        protected bool GetBool(string path, string column)
        {
            return ConvertToBool(Get(path, column));
        }

        protected double GetDouble(string path)
        {
            double d;
            // Unparsable text, including an empty value, gives 0.
            return double.TryParse(Get(path), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        protected decimal GetDecimal(string path)
        {
            decimal d;
            return decimal.TryParse(Get(path), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>The value of a byte-array control (hex text) as bytes.</summary>
        protected byte[] GetByteArr(string path)
        {
            // Non-hex characters such as spaces or dashes are dropped first, e.g. "0A-FF" becomes
            // "0AFF" and then the bytes 0x0A, 0xFF. A trailing odd digit is ignored because the
            // length is halved.
            string hex = new string(Get(path).Where(Uri.IsHexDigit).ToArray());
            var ret = new byte[hex.Length / 2];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            return ret;
        }

        /// <summary>Byte index of a byte-array value; index -1 takes the value as one number.</summary>
        protected byte GetByte(string path, int index)
        {
            if (index < 0)
            {
                // A negative index reads the whole value through GetInt and keeps its low byte,
                // e.g. 300 gives 44.
                return (byte)GetInt(path);
            }
            byte[] bytes = GetByteArr(path);
            // An index past the end gives 0 instead of throwing.
            return index < bytes.Length ? bytes[index] : (byte)0;
        }

        protected bool GetBitFromIntValue(string path, int bit)
        {
            // Bit 0 is the lowest bit; for example, value 5 has bits 0 and 2 set.
            return (GetInt(path) & (1 << bit)) != 0;
        }

        protected IList<ushort> GetUshortList(byte[] data)
        {
            var ret = new List<ushort>();
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                // Each pair is read with its high byte first, e.g. bytes 0x01, 0x02 give 258. An
                // odd last byte is ignored.
                ret.Add((ushort)((data[i] << 8) | data[i + 1]));
            }
            return ret;
        }

        /// <summary>The value last read from the devices for path (before any change on the page).</summary>
        protected string GetResponse(string path)
        {
            return Get(path, "response");
        }

        protected bool IsLoaded(string path)
        {
            IDynControl ctrl = GetControl(path);
            // The control counts as loaded whenever it exists and is in any state other than
            // Loading.
            return ctrl != null && ctrl.State != ControlState.Loading;
        }

        /// <summary>True when the selected devices hold different values for path.</summary>
        protected bool MultipleValue(string path)
        {
            return GetControl(path)?.MultipleValue ?? false;
        }

        protected bool MultipleBits(string path, int index, int bit, int count)
        {
            return MultipleValue(path);
        }

        protected bool ValueIsNullOrEmpty(string path)
        {
            return string.IsNullOrEmpty(Get(path));
        }

        protected bool Changed(params string[] paths)
        {
            // True as soon as any existing control among the paths is changed. No paths, or no
            // existing controls, give false.
            return GetControls(paths).Any(c => c.IsValueChanged);
        }

        #endregion

        #region set and show
        protected void Set(object value, params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                // Every control gets the same text from ToText, so true is written as "1".
                ctrl.ValueString = ToText(value);
            }
        }

        protected void SetMultipleValue(params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.ValueString = DynLayoutTools.MultipleText_tr;
            }
        }

        protected void SetByte(object value, string path, int index)
        {
            byte[] bytes = GetByteArr(path);
            if (index >= 0 && index < bytes.Length)
            {
                bytes[index] = ConvertToByte(value);
                // The changed bytes are written back as uppercase hex without separators, e.g. "0a
                // ff" with index 1 and value 1 becomes "0A01". An index out of range leaves the
                // control untouched.
                Set(string.Concat(bytes.Select(b => b.ToString("X2"))), path);
            }
        }

        protected void SetBit(ref byte value, int bit, bool set)
        {
            // Setting ORs the bit in and clearing ANDs with its complement; for example, value
            // 0x05 with bit 1 set gives 0x07.
            value = set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
        }

        protected void SetBit(ref int value, int bit, bool set)
        {
            value = set ? value | (1 << bit) : value & ~(1 << bit);
        }

        protected void SetBitToIntValue(string path, int bit, bool set)
        {
            int value = GetInt(path);
            // The value is read, one bit is changed, and the result is written back as decimal
            // text; for example, 5 with bit 0 cleared becomes "4".
            Set(set ? value | (1 << bit) : value & ~(1 << bit), path);
        }

        /// <summary>Sets the part key of the controls at paths (IDynControl.Set) to value.</summary>
        protected void SetByKey(object value, string key, params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.Set(key, value);
            }
        }

        protected void SetAttribute(object value, string attribute, params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.SetAttribute(attribute, ToText(value));
            }
        }

        protected void SetValueMap(string map, params string[] paths)
        {
            SetAttribute(map, "valuemap", paths);
        }

        protected void SetLabel(string text, string path)
        {
            SetAttribute(text, "label", path);
        }

        protected void SetMax(object value, params string[] paths)
        {
            SetAttribute(value, "maxval", paths);
        }

        protected void SetMin(object value, params string[] paths)
        {
            SetAttribute(value, "minval", paths);
        }

        protected void SetWarningMessage(string message, string path)
        {
            SetAttribute(message, "msg", path);
        }

        /// <summary>Makes the control read-only with message as its reason, or writable again.</summary>
        protected void Lock(bool locked, string message, string path)
        {
            // Unlocking also clears msg, so a message set earlier by SetWarningMessage is removed
            // as well.
            SetAttribute(locked ? "true" : "false", "readonly", path);
            SetAttribute(locked ? message : "", "msg", path);
        }

        protected void SetChanged(bool changed, params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.IsValueChanged = changed;
            }
        }

        protected void Enable(object enable, params string[] paths)
        {
            // enable can be any value ConvertToBool accepts, so "0" disables.
            bool enabled = ConvertToBool(enable);
            // "$buttonset" switches the page's save buttons. It is filtered out before the
            // remaining paths get the "enabled" attribute, so it never reaches the control lookup.
            if (paths != null && paths.Contains(ButtonSet) && Page != null)
            {
                Page.ButtonSetEnabled = enabled;
            }
            SetAttribute(enabled ? "true" : "false", "enabled", paths?.Where(p => p != ButtonSet).ToArray());
        }

        protected void Enable(string path, object enable)
        {
            Enable(enable, new[] { path });
        }

        protected void Visible(bool visible, params string[] paths)
        {
            // Visibility is set on the control directly, not through an attribute as Enable does.
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.Visible = visible;
            }
        }
        #endregion

        #region actions
        /// <summary>Writes the values of the controls at paths to the devices.</summary>
        protected void Save(params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.SaveValues();
            }
        }

        /// <summary>Reads the values of the controls at paths from the devices again.</summary>
        protected void Reload(params string[] paths)
        {
            foreach (IDynControl ctrl in GetControls(paths))
            {
                ctrl.LoadValues();
            }
        }

        /// <summary>Reads the values again after delayMs milliseconds.</summary>
        protected void Reload(int delayMs, params string[] paths)
        {
            // The controls are resolved now, while CID still belongs to this hook, because Run
            // restores the old CID afterwards and relative paths would resolve differently later.
            // The timer then reloads them once, on the UI thread.
            IDynControl[] controls = GetControls(paths).ToArray();
            var timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, delayMs) };
            timer.Tick += (s, e) =>
            {
                timer.Dispose();
                foreach (IDynControl ctrl in controls)
                {
                    ctrl.LoadValues();
                }
            };
            timer.Start();
        }

        /// <summary>Runs the script method name of the control at path (HK_&lt;hk&gt;__name) and returns its result.</summary>
        protected object ExecMethod(string path, string name, params object[] args)
        {
            string absCID = ToAbsoluteCID(path);
            // The hook name is built as "HK_" + ComputeHK(absolute CID, name) + "__" + name. The
            // target control's CID and its current value become the context of the nested Run.
            ExecuteGeneratedMethodResult result = Run(Page, "HK_" + ConfigXmlCsSrc.ComputeHK(absCID, name) + "__" + name, args,
                new ExecParams(absCID, GetControl(absCID)?.ValueString ?? ""));
            if (result.Error != null)
            {
                // A missing hook returns null without error. A failing hook is rethrown wrapped,
                // so the outer Run reports this wrapper as its Error, with the nested hook's
                // exception inside.
                throw new TargetInvocationException(result.Error);
            }
            return result.ReturnValue;
        }

        /// <summary>Runs the script method name of the hook's own control.</summary>
        protected object ExecMethod(string name)
        {
            return ExecMethod(CID, name);
        }

        protected object ExecMethod(string name, object[] args)
        {
            return ExecMethod(CID, name, args);
        }

        /// <summary>Stops the action (e.g. "SAVE") that runs the hook; the caller reads it from the result.</summary>
        protected void Abort(string action)
        {
            // Only the last call during a run counts; Run hands it out as result.Abort.
            m_abort = action;
        }

        protected object CallMethodInternal(string name, params object[] args)
        {
            // Unlike ExecMethod, this calls the method directly, in the current context with the
            // same CID and Value. It returns null when no method has that name, and exceptions
            // from the method stay wrapped in TargetInvocationException.
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke(this, FitArguments(method, args));
        }

        protected string tr(string text)
        {
            return LogicDynTabPage.tr("ConfigXmlLib", text);
        }
        #endregion

        #region conversion
        protected int ConvertToInt32(object value)
        {
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            string text = ToText(value).Trim();
            int i;
            // Text with a "0x" prefix is read as hex, e.g. "0x1F" gives 31.
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out i) ? i : 0;
            }
            double d;
            // Plain integers are tried first. After that, any number is truncated toward zero,
            // e.g. "2.9" gives 2 and "-2.9" gives -2. Anything else, including empty text, gives
            // 0.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i
                : double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        protected bool ConvertToBool(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            string text = ToText(value).Trim();
            bool b;
            // bool.TryParse accepts "true" and "false" in any case. Other text counts as true when
            // its number is not zero.
            return bool.TryParse(text, out b) ? b : ConvertToInt32(text) != 0;
        }

        protected byte ConvertToByte(object value)
        {
            // Keeps the low 8 bits, e.g. 256 gives 0.
            return (byte)ConvertToInt32(value);
        }

        protected int MathCeiling(double value)
        {
            // Rounds up, e.g. 2.1 gives 3 and -2.1 gives -2.
            return (int)Math.Ceiling(value);
        }

        protected bool BitSet(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>The display text of value in the value map ("value=display|...").</summary>
        protected string GetFromValueMap(object value, string map)
        {
            string display;
            // The map is parsed on every call. The value is looked up by its ToText form, so true
            // matches the key "1". Values not in the map give "".
            return ValueMapCreator.ParseValueMap(map).TryGetValue(ToText(value), out display) ? display : "";
        }
        #endregion
    }
}
