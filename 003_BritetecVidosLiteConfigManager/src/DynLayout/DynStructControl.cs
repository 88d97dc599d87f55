/*
 * Keeps one raw byte array per target, each holding a packed structure, and maps the fields of
 * that structure to registered child controls. The "structinfo" attribute is parsed into a table
 * of field layouts keyed by cid. GetValue and SetValue use that table to decode a field to text
 * and to encode text back, growing or shrinking the array for variable-length fields. Loading
 * requests the value, AddValue stores each returned array under its target key, and once loading
 * completes SetValueToRegisteredControls fills controls and attributes, flagging targets that
 * disagree. SaveValues writes changed control values back into each target's array and then sends
 * that array on. With createControls and itemLen set, the array is read as a run of equal-sized
 * items whose controls are keyed "row.field".
 */
using System.Collections.Generic;
using System;
using System.Collections.Concurrent;
using System.Text;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Data;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynStructControl : DynControlManager<object>
    {
        #region STATIC

        /// <summary>
        /// Created on the first GetClassInfo call and reused after that.
        /// </summary>
        static ClassInfo m_classInfo;

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// Registered in the class info as both the desktop and the web factory; the attributes are
        /// not read here, they arrive later through SetAttribute.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynStructControl();
        }

        /// <summary>
        /// Builds the class info under the name "structcontrol" on first call and returns the
        /// cached instance afterwards.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo != null)
                return m_classInfo;
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("structcontrol");
            m_classInfo.createControl = CreateDynControl;
            m_classInfo.createWebControl = CreateDynControl;
            return m_classInfo;
        }

        #endregion

        #region VARS

        protected string m_cmd = "";

        /// <summary>
        /// Value data type taken from the "id" attribute; it selects how ConvertObjectToByteArray
        /// and ConvertByteArrayToObject turn protocol values into arrays and back. The default -1,
        /// like any code without a case there, means the value already is a byte array.
        /// </summary>
        int m_valdt = -1;
        /// <summary>
        /// When true, values are keyed and saved per device (and camera); when false, the value is
        /// keyed by its id and saved through SaveValue.
        /// </summary>
        protected bool m_usedev = true;
        /// <summary>
        /// Raw layout string, parsed by CreateStructInfoItems as soon as the attribute is set.
        /// </summary>
        protected string m_structInfo = "";
		/// <summary>
		/// Field name whose per-row control receives the 1-based row number instead of struct data.
		/// </summary>
		protected string m_rowIndexControl = "";
        /// <summary>
        /// Size in bytes of one repeated item in row mode; row n starts at (n - 1) * m_itemLen.
        /// </summary>
        protected int m_itemLen;
        protected int m_itemsCount;
        /// <summary>
        /// Enables row mode, in which registered keys have the form "row.field".
        /// </summary>
        protected bool m_createControls;

        /// <summary>
        /// Targets taken from the resource view in LoadValues; GetDeviceAndCamera and the stream
        /// branch of SaveValues search it, so both need a prior load with m_usedev set.
        /// </summary>
        protected IoTarget m_target;

        /// <summary>
        /// Serializes saving, control registration and the pushing of values into controls.
        /// </summary>
        protected object m_lock = new Object();

        /// <summary>
        /// Field layouts keyed by cid; a field named by prev must already be in here when the
        /// referring item is parsed.
        /// </summary>
        protected Dictionary<string, StructInfo> m_structInfoByKey = new Dictionary<string, StructInfo>();

        /// <summary>
        /// Controls tracked by control ID, limited to those whose key names a known field; used
        /// outside row mode.
        /// </summary>
        protected ConcurrentDictionary<string, IDynControl> m_registeredControlsByID = new ConcurrentDictionary<string, IDynControl>();
        /// <summary>
        /// Raw struct bytes per target key: the device URL ID, the device URL ID followed by
        /// "[line]" in VideoInputs mode, or the value id when m_usedev is false.
        /// </summary>
        protected ConcurrentDictionary<string, byte[]> m_valueByTarget = new ConcurrentDictionary<string, byte[]>();

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Recomputed on every read by feeding each target's array into a ByteArrayValueContainer,
        /// so a value given to the setter only lasts until the next read.
        /// </summary>
        public override bool MultipleValue
        {
            get
            {
                ByteArrayValueContainer vc = new ByteArrayValueContainer();
                foreach (var pair in m_valueByTarget)
                    vc.Value = pair.Value;
                m_multipleValue = vc.MultipleValue;
                return m_multipleValue;
            }
            set { m_multipleValue = value; }
        }

        #endregion

        // constructor
        protected DynStructControl()
        {
            m_control = new Object();
        }

        #region PUBLIC

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "cmd":
                    // The command becomes the ID used for the LoadValue and SaveValue requests.
                    Info.ID = val;
                    return;
                case "id":
                    {
                        // Ids shorter than 13 characters leave m_valdt unchanged.
                        if (val.Length < 13)
                            break;

                        // Characters 9 and 10 are read as high and low digit of the data type,
                        // high times 16 plus low: "0" and "2" give 2, which
                        // ConvertObjectToByteArray stores as two bytes. A 'C' at index 10 gives
                        // 12, which has no case there and so passes the value through as a byte
                        // array.
                        if (val[10] == 'C' || val[10] == 'c')    //AsciiHex Command
                            m_valdt = 12;
                        else
                            m_valdt = ((val[9] - 48) * 16) + val[10] - 48;
                        return;
                    }
                case "usedev":
                    {
                        // An unparsable value is ignored and m_usedev keeps its previous setting.
                        try
                        {
                            m_usedev = System.Convert.ToBoolean(val);
                        }
                        catch { }
                        break;
                    }
                case "structinfo":
                    {
                        m_structInfo = val;
                        // Each call appends to m_structInfoByKey without clearing it, so a cid
                        // repeated within the string or across calls throws from Dictionary.Add.
                        CreateStructInfoItems();
                        break;
                    }
                case "itemLen":
                {
					// Unlike usedev, a conversion failure here or for createControls propagates to
					// the caller.
					m_itemLen = System.Convert.ToInt32(val);
					break;
				}
				case "createControls":
                {
					m_createControls = System.Convert.ToBoolean(val);
					break;
				}
				case "rowIndexControl":
				{
					m_rowIndexControl = val;
					break;
				}
            }
        }

        /// <summary>
        /// Clears the stored arrays and requests the value once; replies come back through
        /// AddValue, which counts them while loading. Nothing happens while the resource view has
        /// no device list.
        /// </summary>
        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;
            Reset();
            BeginLoad(m_usedev ? 1 : 0);
            if (m_usedev)
                m_target = new IoTarget(Info.IDynParentControl.IResourceView.Targets);
            else
                m_requestCount++; // Or else we will never complete
            LoadValue(Info.ID, GetValueOptions());
            EndLoad();
        }

        /// <summary>
        /// For each stored target, resolves its device and camera, writes the values of registered
        /// controls that differ into that target's array, converts the array with
        /// ConvertByteArrayToObject and sends it. The first failure stops the loop, but requests
        /// already sent for earlier targets stay sent, and every control in
        /// m_registeredControlsByID then gets the error message.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            bool error = false;
            lock (m_lock)
            {
                foreach (var pair in m_valueByTarget)
                {
                    IDevice device = null;
                    Camera camera = null;

                    // With a stream ID the key is split into device URL ID and video line; the
                    // line is translated with the device's RcppDeviceClass.GetVideoLineOfCoder,
                    // and the camera with that ID on the same device is picked. No match leaves
                    // device or camera null and is not counted as an error here.
                    if (Info.StreamID > 0)
                    {
                        string u;
                        int vl;

                        if (GetDeviceIDVideoLine(pair.Key, out u, out vl))
                        {
                            foreach (var dev in m_target.Devices)
                            {
                                if (dev.URL.ID != u)
                                    continue;
                                device = dev;
                                ushort camid = 0;
                                if (device.RcppDeviceClass != null)
                                    camid = device.RcppDeviceClass.GetVideoLineOfCoder((ushort)vl);
                                foreach (var cam in m_target.Cameras)
                                {
                                    if (cam.Device.URL.ID == device.URL.ID && cam.ID == camid)
                                    {
                                        camera = (Camera)cam;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else if (m_usedev)
                    {
                        // Without a stream ID, a key that matches no device or camera in m_target
                        // ends the whole save with an error.
                        if (!GetDeviceAndCamera(pair.Key, ref device, ref camera))
                        {
                            error = true;
                            break;
                        }
                    }

                    var valArr = pair.Value;

                    // Targets that have delivered no data are skipped.
                    if (valArr == null || valArr.Length == 0)
                        continue;

                    // Row mode: a key "3.gain" with itemLen 10 writes field gain of row 3 at
                    // offset (3 - 1) * 10 = 20. Keys without exactly one dot, unknown fields and
                    // controls marked AlwaysDisabled are skipped.
                    if (m_createControls && (m_itemLen > 0))
                    {
                        foreach (var pair1 in m_registeredControlsByKey)
                        {
                            if (pair1.Value.AlwaysDisabled == true)
                                continue;
                            var args = pair1.Key.Split('.');
                            if (args.Length == 2)
                            {
                                StructInfo si;
                                if (m_structInfoByKey.TryGetValue(args[1], out si))
                                {
                                    var offset = (GuardedConvert.ToInt32(args[0]) - 1) * m_itemLen;
                                    // A false return means SetValue failed; the break stops
                                    // writing further fields, and the error check below ends the
                                    // target loop.
                                    if (!CheckSetValue(ref valArr, pair1.Value, si, offset, ref error))
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                    foreach (var pair1 in m_registeredControlsByID)
                    {
                            // The field key is derived from the control ID through
                            // ControlManagerTools.GetTarget; controls that yield none are skipped.
                            string key = ControlManagerTools.GetTarget(pair1.Key);
                        if (!string.IsNullOrEmpty(key))
                        {
                                var ic = pair1.Value;
                                if (ic != null && ic.AlwaysDisabled != true)
                                {
                                    if (m_structInfoByKey.TryGetValue(key, out StructInfo si))
                                    {
                                        if (!CheckSetValue(ref valArr, pair1.Value, si, 0, ref error))
                                break;
                                    }
                                }
                        }
                    }
                    }

                    if (error)
                        break;

                    // valArr is non-empty here, which ConvertByteArrayToObject needs for its
                    // first-byte reads.
                    var obj = ConvertByteArrayToObject(valArr);

                    if (m_usedev)
                    {
                        // The request target holds only this one device, so every stored key
                        // produces its own request.
                        var devs = new List<IDevice>() { device };
                       
                        var target = new IoTarget();
                        target.Devices = devs;

                        // In VideoInputs mode the resolved camera is passed along; otherwise the
                        // target is completed with target.Update().
                        if (TargetMode == TargetMode.VideoInputs)
                        {
                            target.Cameras = new List<ISubDevice>() { (ISubDevice)camera };
                        }
                        else
                        {
                            target.Update();
                        }

                        target.SelectionMode = TargetMode;
                        var pm = Info.ProtocolManager();
                        // The counter is raised once per request actually sent; with no protocol
                        // manager this target is not saved and no error is raised.
                        if (pm != null)
                        {
                            m_requestCount++;
                            pm.SaveValue(obj, Info.ID, GetValueOptions(), target, this);
                        }
                    }
                    else
                    {
                        m_requestCount++;
                        // Without devices the value is saved through the base SaveValue with no
                        // target restriction.
                        SaveValue(Info.ID, obj, invalidTarget: null);
                    }

                }// foreach (var pair in m_valueByTarget)
            }

            if (error)
            {
                foreach (var pair in m_registeredControlsByID)
                {
                    pair.Value.AddErrorMessage("Error setting value");
                }
                ReadWriteError = true;
            }
            EndSave();
        }

        /// <summary>
        /// Writes one control's value into arr when it differs from what the array holds. An
        /// unreadable field counts as success and leaves the control as it is; only a failing
        /// SetValue sets error and returns false. IsValueChanged is cleared on the control whether
        /// or not bytes were written, but not in those two early exits.
        /// </summary>
        bool CheckSetValue(ref byte[] arr, IDynControl idc, StructInfo structInfo, int itemStartOffset, ref bool error)
        {
                            string val_old = "";
                            if (!GetValue(arr, structInfo, itemStartOffset, ref val_old))
                                return true;

                            string val = idc.ValueString;

                            // Decoded strings are compared, so "01" against a stored 1 in an
                            // integer field counts as a change and is rewritten with the same
                            // bytes.
                            if (val_old != val)
                            {
                                if (!SetValue(ref arr, structInfo, itemStartOffset, val))
                                {
                                    error = true;
                                    return false;
                                }
                            }

                            // no changes in value or has been done just before
                            idc.IsValueChanged = false;
            return true;
        }


        /// <summary>
        /// Drops all stored target arrays after the base reset, so the next load starts with no
        /// targets.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_valueByTarget.Clear();
        }

        /// <summary>
        /// Receives one loaded value. It is ignored while frozen, when null, without value options,
        /// when its control id cannot be parsed in VideoInputs mode, or when it cannot be converted
        /// to bytes. A newer value for the same key replaces the older one.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze)
                return;
            if (val == null)
                return;

            if (vo == null)
                return;

            string deviceURl = vo.Device.URL.ID;
            if (TargetMode == TargetMode.VideoInputs)
            {
                uint cid = 0;
                ushort clid = 0;
                if (!RcpPlusValue.ParseControlId(id, ref cid, ref clid))
                    return;
                deviceURl = deviceURl + "[" + clid.ToString() + "]";
            }

            byte[] valArr = null;

            if (!ConvertObjectToByteArray(val, ref valArr))
                return;

            if (m_usedev)
            {
                m_valueByTarget.AddOrUpdate(deviceURl, valArr, delegate (string k, byte[] v) { return valArr; });
            }
            else
            {
                m_valueByTarget.AddOrUpdate(id, valArr, delegate (string k, byte[] v) { return valArr; });
            }

            // During loading each value counts towards completion; after loading it is pushed
            // straight to the controls.
            if (State != ControlState.Loaded)
            {
                ReceivedCount++;
                CheckReceiveStatus();
            }
            else
            {
                SetValueToRegisteredControls();
            }
        }

        /// <summary>
        /// Reads one field at item offset 0 from every target. A key prefixed with "ismultiple:"
        /// returns "True" or "False" depending on whether targets disagree; without the prefix,
        /// disagreeing targets give null and agreeing ones the common value. Unknown fields give
        /// null, and targets with no data or an unreadable field add nothing.
        /// </summary>
        public override object Get(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            string ismultiple = "ismultiple:";
            bool isMultiple = false;

            if (key.StartsWith(ismultiple))
            {
                key = key.Substring(ismultiple.Length, key.Length - ismultiple.Length);
                isMultiple = true;
            }
            if (!m_structInfoByKey.ContainsKey(key))
                return null;
            StructInfo si = m_structInfoByKey[key];
            StringValueContainer vc = new StringValueContainer();

            foreach (var pair in m_valueByTarget)
            {
                byte[] valArr = pair.Value;

                if (valArr == null || valArr.Length == 0)
                    continue;

                string val = "";
                if (GetValue(valArr, si, 0, ref val))
                {
                    vc.Value = val;
                }
            }

            if (isMultiple)
                return vc.MultipleValue.ToString();

            if (vc.MultipleValue)
                return null;

            return vc.Value;
        }

        /// <summary>
        /// Writes the string form of val into the named field of each target whose stored text
        /// differs, and marks this control as changed.
        /// </summary>
        public override void Set(string key, object val)
        {
            if (string.IsNullOrEmpty(key))
                return;

            foreach (var pair in m_valueByTarget)
            {
                IDevice device = null;
                Camera camera = null;

                // When a target's device cannot be resolved the method returns, leaving that
                // target and all later ones unchanged while earlier ones keep their new bytes.
                if (m_usedev && !GetDeviceAndCamera(pair.Key, ref device, ref camera))
                    return;

                byte[] valArr = pair.Value;

                if (valArr == null || valArr.Length == 0)
                    continue;

                if (m_structInfoByKey.ContainsKey(key))
                {
                    StructInfo si = m_structInfoByKey[key];
                    string val_old = "";
                    if (!GetValue(valArr, si, 0, ref val_old))
                    {
                        continue;
                    }

                    if (val_old != val.ToString() && SetValue(ref valArr, si, 0, val.ToString()))
                    {
                        // ConcurrentDictionary allows this write during enumeration; the array is
                        // stored back because SetValue may hand back a resized one.
                        m_valueByTarget[pair.Key] = valArr;
                        IsValueChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// The base registration runs first in every case; the control is tracked here only once
        /// per control ID and only if its key, or the key derived with GetKey, names a known field.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            base.RegisterControl(iDynControl, attributeName, key);

            if (iDynControl == null)
                return;

            if (String.IsNullOrEmpty(key))
                key = GetKey(iDynControl);

            if (m_registeredControlsByID.ContainsKey(iDynControl.Info.ID))
                return;

            if (!m_structInfoByKey.ContainsKey(key))
                return;

            lock (m_lock)
            {
                m_registeredControlsByID.AddOrUpdate(iDynControl.Info.ID,
                    iDynControl,
                    (String oldKey, IDynControl oldValue) => iDynControl);
            }
        }

        /// <summary>
        /// Removes the control by ID; a control never tracked here is simply not found.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);

            if (String.IsNullOrEmpty(key))
                key = GetKey(iDynControl);

            IDynControl idc;
            m_registeredControlsByID.TryRemove(iDynControl.Info.ID, out idc);
        }

        /// <summary>
        /// Changes raised while State is Loading do not set IsValueChanged, so values filled in
        /// from loaded data are not counted as edits.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            if (State == ControlState.Loading)
                return;

            IsValueChanged = true;
        }

        #endregion

        #region PROTECTED

        /// <summary>
        /// Parses the layout string: items separated by ';', keys within an item separated by ',',
        /// each key written as name:value. Recognised names are cid, dt, ibyte, lbyte, ibit, lbit
        /// and prev, which refers to an item defined earlier in the string; other names are
        /// ignored.
        /// </summary>
        void CreateStructInfoItems()
        {
            string[] items = m_structInfo.Split(";".ToCharArray());
            // a field without an ibyte follows the field before it
            int IbyteNext = 0;
            foreach (string item in items)
            {
                string[] subItems = item.Split(',');
                if (subItems == null || subItems.Length == 0)
                    continue;

                StructInfo si = new StructInfo();
                foreach (string subItem in subItems)
                {
                    string[] args = subItem.Split(":".ToCharArray());
                    if (args == null || args.Length == 0)
                        continue;

                    // cid and dt read args[1] unguarded, so either one with no value after ':'
                    // throws; the numeric keys swallow bad numbers and keep the default.
                    var firstArg = args[0];
                    switch (firstArg)
                    {
                        case "cid":
                            {
                                si.CID = args[1];
                                break;
                            }
                        case "dt":
                            {
                                // Fixed-size types set Lbyte here, so an lbyte key must come after
                                // dt to override it. ascii, unicode, ip and rgb leave Lbyte at 0
                                // unless given, which StructItemLength treats as length measured
                                // from the data.
                                switch (args[1])
                                {
                                    case "bool":
                                        si.DataType = DataType.BOOL;
                                        si.Lbyte = 1;
                                        break;
                                    case "int8":
                                        si.DataType = DataType.INT8;
                                        si.Lbyte = 1;
                                        break;
                                    case "uint8":
                                        si.DataType = DataType.UINT8;
                                        si.Lbyte = 1;
                                        break;
                                    case "int16":
                                        si.DataType = DataType.INT16;
                                        si.Lbyte = 2;
                                        break;
                                    case "uint16":
                                        si.DataType = DataType.UINT16;
                                        si.Lbyte = 2;
                                        break;
                                    case "int32":
                                        si.DataType = DataType.INT32;
                                        si.Lbyte = 4;
                                        break;
                                    case "uint32":
                                        si.DataType = DataType.UINT32;
                                        si.Lbyte = 4;
                                        break;
                                    case "deg32":
                                        si.DataType = DataType.DEG32;
                                        si.Lbyte = 4;
                                        break;
                                    case "uint64":
                                        si.DataType = DataType.UINT64;
                                        si.Lbyte = 8;
                                        break;
                                    case "ascii":
                                        si.DataType = DataType.ASCII;
                                        break;
                                    case "unicode":
                                        si.DataType = DataType.UNICODE;
                                        break;
                                    case "ip":
                                        si.DataType = DataType.IP;
                                        break;
                                    case "rgb":
                                        si.DataType = DataType.RGB;
                                        break;
                                default:
                                    // Any type starting with "list" gets a KeyValueArrayParser
                                    // built from the whole type string; other unknown types keep
                                    // the default DataType.
                                    if (args[1].StartsWith("list"))
                                    {
                                        si.Parser = new KeyValueArrayParser(args[1]);
                                        si.DataType = DataType.CFTPARAMLIST_2BBB;
                                    }
                                    break;
                                }
                                break;
                            }
                        case "ibyte":
                            {
                                try
                                {
                                    si.Ibyte = Convert.ToInt32(args[1]);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "lbyte":
                            {
                                try
                                {
                                    si.Lbyte = Convert.ToInt32(args[1]);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "ibit":
                            {
                                try
                                {
                                    si.Ibit = Convert.ToInt32(args[1]);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "lbit":
                            {
                                try
                                {
                                    si.Lbit = Convert.ToInt32(args[1]);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "prev":
                            {
                                try
                                {
                                    // An unknown name throws KeyNotFoundException, which is logged
                                    // and leaves Previous null.
                                    si.Previous = m_structInfoByKey[args[1]];
                                }
                                catch
                                {
                                    CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Logging_Main, "DynStructControl: unkown tag " + args[1]);
                                }
                                break;
                            }
                    }
                }

                // Example: "cid:a,dt:uint16;cid:b,dt:uint8;cid:c,ibyte:8,dt:uint32;cid:d,dt:bool"
                // puts a at 0, b at 2, c at 8 and d at 12. Only values above zero count as
                // explicit, so ibyte:0 on a later field is replaced by the running offset.
                if (si.Ibyte > 0)
                    IbyteNext = si.Ibyte;
                else if (si.Previous == null) // a field with prev counts its ibyte from the end of that field
                    si.Ibyte = IbyteNext;
                IbyteNext += si.Lbyte;

                m_structInfoByKey.Add(si.CID, si);
            }
        }

        /// <summary>
        /// Fills controls and attributes from the stored arrays once loading has finished.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            SetValueToRegisteredControls();
        }

        /// <summary>
        /// Pushes decoded fields into controls, row by row in row mode or once per tracked control
        /// otherwise, then sets attributes registered against field keys. Runs under m_lock.
        /// </summary>
        void SetValueToRegisteredControls()
        {
            lock (m_lock)
            {
					if (m_createControls && (m_itemLen > 0))
					{
						SuspendLayout();

                    // determine number of items
						Int32ValueContainer vc = new Int32ValueContainer();
						// Example: arrays of 40 and 30 bytes with itemLen 10 give 4 and 3 items;
						// the container then reports multiple values, and the smaller count, 3, is
						// used.
						foreach (var pair in m_valueByTarget)
						{
							byte[] arr = pair.Value;
							vc.Value = arr.Length / m_itemLen;
						}

						m_itemsCount = vc.MultipleValue ? vc.ValueMin : vc.Value;
						// With no rows the method returns here, so the attribute section at the
						// end is not refreshed either.
						if (m_itemsCount == 0)
						{
							ResumeLayout();
							return;
						}

                    // set value map
						var valueMapCreator = new ValueMapCreator();
						valueMapCreator.AddRange(m_itemsCount, 1);

						// Only the first "valuemap" attribute registered under ValmapIPF receives
						// the row-number map.
						if (m_registredAttibutesByKey.TryGetValue("ValmapIPF", out var li))
						{
							foreach (var av in li)
	                    {
								if (av.AttributeName == "valuemap")
							{
									av.TargetIDynControl.SetAttribute(av.AttributeName, valueMapCreator.Create(1));
								break;
							}
						}
					}

                    // set the attibute values for each control
						for (int item = 1; item <= m_itemsCount; item++)
						{
							// Row keys are 1-based strings; the control "n.<rowIndexControl>" of
							// row n is given n as its value.
							string key = item.ToString();

                        // set the row index
							if (!string.IsNullOrEmpty(m_rowIndexControl))
								GetSlave($"{key}.{m_rowIndexControl}").ValueString = key;

							// All registered keys are scanned for every row, and only those whose
							// prefix equals the row number are filled; row 3 with itemLen 10 reads
							// from offset 20.
							foreach (var rc in m_registeredControlsByKey)
							{
                            // only controls registered with this key
								var args = rc.Key.Split(new char[] { '.' });
								if (args.Length != 2 ||
									args[0] != key ||
									args[1] == m_rowIndexControl)
									continue;

                            // set values from all devices
							if (!m_structInfoByKey.TryGetValue(args[1], out StructInfo si))
									continue;
							int itemStartOffset = (GuardedConvert.ToInt32(args[0]) - 1) * m_itemLen;
							SetValueToControl(si, itemStartOffset, rc.Value);
						}
                    }

						ResumeLayout();
                }
				else
				{
                    // Outside row mode every field is read at offset 0, and the field is looked up
                    // through GetKey of the control.
                    foreach (var pair in m_registeredControlsByID)
                    {
                        var ic = pair.Value;
                        if (ic == null)
							continue;
                        StructInfo si;
						if (!m_structInfoByKey.TryGetValue(GetKey(ic), out si))
							continue;
                        SetValueToControl(si, 0, pair.Value);
                    }
                }

                // Attributes bound to a field key take that field's text merged across targets:
                // value-map strings are combined into one map, plain strings are set only when all
                // targets agree. Keys that are not fields go through Get, which resolves
                // "ismultiple:<field>" keys to "True" or "False" and gives null for others.
                foreach (var pair in m_registredAttibutesByKey)
                {
                    if (m_structInfoByKey.ContainsKey(pair.Key))
                    {
                        StructInfo si = m_structInfoByKey[pair.Key];
                        foreach (AttributeInfo ai in pair.Value)
                        {
                            IDynControl idc = ai.TargetIDynControl;
                            if (idc == null)
                                continue;

                            ValueMapCreator vmc = null;
                            StringValueContainer svc = null;
                            foreach (var pair1 in m_valueByTarget)
                            {
                                var valArr = pair1.Value;

                                if (valArr == null || valArr.Length == 0)
                                    continue;

                                var val = "";
                                if (GetValue(valArr, si, 0, ref val))
                                {
                                    Dictionary<string, string> valMap = ValueMapCreator.ParseValueMap(val);
                                    if (valMap.Count > 0)
                                    {
                                        if (vmc == null)
                                            vmc = new ValueMapCreator();
                                        foreach (KeyValuePair<string, string> mapPair in valMap)
                                        {
                                            // Entries are added value first and key second,
                                            // swapping the order ParseValueMap returns them in.
                                            vmc.Add(mapPair.Value, mapPair.Key);
                                        }
                                    }
                                    else
                                    {
                                        if (svc == null)
                                            svc = new StringValueContainer();
                                        svc.Value = val;
                                    }
                                }
                            }

                            if (vmc != null)
                            {
                                // The map is created with the number of stored targets, including
                                // those without data.
                                idc.SetAttribute(ai.AttributeName, vmc.Create(m_valueByTarget.Count));
                            }
                            else
                            {
                                // Differing plain strings leave the attribute unchanged.
                                if (svc != null && svc.MultipleValue == false)
                                    idc.SetAttribute(ai.AttributeName, svc.Value);
                            }
                        }
                    }
                    else
                    {
                        var val = Get(pair.Key);
                        if (val != null)
                        {
                            foreach (AttributeInfo ai in pair.Value)
                                ai.TargetIDynControl.SetAttribute(ai.AttributeName, val as string);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the field at siStartOffset from every target with data. ValueString is set after
        /// each agreeing target; at the first disagreement the control is flagged MultipleValue and
        /// keeps the value it already received. If no target yields a readable value, the control
        /// is not touched.
        /// </summary>
        protected void SetValueToControl(StructInfo structInfo, int siStartOffset, IDynControl idc)
        {
            string val = null;
            foreach (var pair1 in m_valueByTarget)
            {
                var valArr = pair1.Value;

                if (valArr == null || valArr.Length == 0)
                    continue;

                var val1 = "";
                if (GetValue(valArr, structInfo, siStartOffset, ref val1))
                {
                    if (val == null)
                        val = val1;
                    else if (val != val1)
                    {
                        idc.MultipleValue = true;
                        val = null;
                        return;
                    }
                    if (val != null)
                        idc.ValueString = val;
                }
            }
        }

        /// <summary>
        /// Encodes val for the field and writes it into arr, returning false for empty or
        /// unparsable input or when the field does not fit. For fields without a fixed size whose
        /// encoded length differs from the current one, arr is replaced by a new array with the
        /// tail shifted, so callers must keep the returned reference.
        /// </summary>
        protected bool SetValue(ref byte[] arr, StructInfo structInfo, int siStartOffset, string val)
        {
            // The bound includes the row offset; fields with Lbyte 0 only need their start to fit.
            int countBytes = structInfo.Ibyte + structInfo.Lbyte + siStartOffset;
            if (countBytes > arr.Length)
                return false;

            byte[] convByte = null;
            switch (structInfo.DataType)
            {
                case DataType.BOOL:
                    convByte = new byte[structInfo.Lbyte];
                    // Only "true" and "True" give 1; any other text, including "TRUE", writes 0.
                    if (val == "true" || val == "True")
                        convByte[0] = 1;
                    else
                        convByte[0] = 0;
                    break;
                case DataType.INT8:
                    if (val == null || val.Length == 0)
                        return false;
                    convByte = new byte[structInfo.Lbyte];
                    try
                    {
                        // Parsed as signed and stored as the raw byte: "-1" becomes 0xFF.
                        convByte[0] = (byte)System.Convert.ToSByte(val);
                    }
                    catch
                    {
                        return false;
                    }
                    break;
                case DataType.UINT8:
                    if (val == null || val.Length == 0)
                        return false;
                    convByte = new byte[structInfo.Lbyte];
                        try
                        {
                            convByte[0] = System.Convert.ToByte(val);
                    }
                    catch
                    {
                        return false;
                    }
                    break;
                case DataType.INT16:
                        if (val == null || val.Length == 0)
                            return false;
                        try
                        {
                            convByte = ConvertArray.ToInt16Arr(System.Convert.ToInt16(val));
                        }
                        catch
                        {
                            return false;
                        }
                        break;
                case DataType.UINT16:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        convByte = ConvertArray.ToUInt16Arr(System.Convert.ToUInt16(val));
                    }
                    catch
                    {
                        return false;
                    }
                    break;
                case DataType.INT32:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        convByte = ConvertArray.ToInt32Arr(System.Convert.ToInt32(val));
                    }
                    catch
                    {
                        return false;
                    }
                    break;
                case DataType.UINT32:
                case DataType.DEG32:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        if (structInfo.DataType == DataType.UINT32)
                            convByte = ConvertArray.ToUInt32Arr(System.Convert.ToUInt32(val));
                        else
                            convByte = ConvertArray.ToUInt32Arr((uint)(System.Convert.ToDouble(val) * (4294967296.0 / 360)));
                    }
                    catch
                    {
                        return false;
                    }
                    break;
                case DataType.UINT64:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        convByte = ConvertArray.ToUInt64Arr(System.Convert.ToUInt64(val));
                    }
                    catch
                    {
                        return false;
                    }
                    break;
                case DataType.ASCII:
                    // The string's UTF-16 bytes are re-encoded as UTF-8, and one zero byte is
                    // added as the terminator StructItemLength looks for.
                    convByte = Encoding.Convert(System.Text.Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(val));
                    Array.Resize(ref convByte, convByte.Length + 1);
                    break;
                case DataType.UNICODE:
                    // Stored as big-endian UTF-16 followed by two zero bytes, the terminator
                    // StructItemLength and GetValue look for.
                    convByte = Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(val));
                    Array.Resize(ref convByte, convByte.Length + 2);
                    break;
                case DataType.IP:
                    convByte = ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(val));
                    // One zero byte is appended after the four address bytes.
                    Array.Resize(ref convByte, convByte.Length + 1);
                    break;
                case DataType.RGB:
                    if (val == null || val.Length < 6)
                        return false;
                    // Six hex digits are parsed directly; with eight, the first two are dropped,
                    // which accepts the "FF" prefix GetValue adds.
                    if (val.Length == 6)
                        convByte = Ut.ParseAsciiHexToByteArr(val);
                    else if (val.Length == 8)
                        convByte = Ut.ParseAsciiHexToByteArr(val.Substring(2));
                    else
                        return false;
                    break;
                case DataType.CFTPARAMLIST_2BBB:
                    {
                        var parser = structInfo.Parser;
                        var items = val.Split('|');
                        // The buffer holds a header with the item count, written countBytes wide,
                        // followed by one slot of itemHeaderSize per '|'-separated entry; only
                        // each entry's key, itemKeySize wide, is written.
                        convByte = new byte[parser.headerSize + items.Length * parser.itemHeaderSize];
                        parser.Write(convByte, 0, parser.countBytes, items.Length);
                        int offset = parser.headerSize;
                        foreach (var itemString in items)
                        {
                            parser.Write(convByte, offset, parser.itemKeySize, System.Convert.ToInt32(itemString));
                            offset += parser.itemHeaderSize;
                        }
                        break;
                    }
            }

            // A data type without a case above leaves convByte null and fails.
            if (convByte == null || convByte.Length == 0)
                return false;

            int byteStartIndex = StartPos(arr, structInfo) + siStartOffset;
            int len1 = StructItemLength(arr, byteStartIndex, structInfo);
            int src_len = len1;

            // For ascii with lbyte -1, the old length comes from the string GetStringSub finds,
            // and the whole encoded value, terminator included, is written.
            if (structInfo.DataType == DataType.ASCII && structInfo.Lbyte == -1)
            {
                var strFromArr = ConvertArray.GetStringSub(arr, byteStartIndex);
                if (strFromArr != null)
                    len1 = strFromArr.Length;
                src_len = convByte.Length;
            }

            // Example: old "AB" plus terminator (3 bytes) at index 4 of a 10-byte array, new
            // "ABCD" (5 bytes): the new array has 12 bytes, bytes 0-3 are copied, bytes 7-9 move
            // to 9-11, and the new bytes fill 4-8. Fields chained to it by prev then start later,
            // because StartPos measures the array.
            if (structInfo.Lbyte <= 0 && convByte.Length != len1)
            {
                src_len = convByte.Length;
                byte[] buff_new = new byte[arr.Length + src_len - len1];
                if (byteStartIndex > 0)
                    Array.Copy(arr, buff_new, byteStartIndex);
                Array.Copy(arr, byteStartIndex + len1, buff_new, byteStartIndex + src_len, arr.Length - byteStartIndex - len1);
                arr = buff_new;
            }

            // Ibit and Lbit are handed to ConvertArray.SetSub together with the byte range.
            ConvertArray.SetSub(ref arr, convByte, byteStartIndex, src_len, structInfo.Ibit, structInfo.Lbit, 0, src_len);

            return true;
        }

        /// <summary>
        /// Splits a target key such as "dev[2]" into "dev" and 2. A key without '[' is returned
        /// whole with line -1; non-numeric text between the brackets makes it return false.
        /// </summary>
        protected bool GetDeviceIDVideoLine(string id, out string deviceURL, out int videoLine)
        {
            deviceURL = "";
            videoLine = -1;

            int indexOpen = id.IndexOf('[');
            if (indexOpen != -1)
            {
                int indexOpen1 = id.IndexOf('[') + 1;
                int len = id.IndexOf(']') - indexOpen1;
                if (!int.TryParse(id.Substring(indexOpen1, len), out videoLine))
                    return false;

                deviceURL = id.Substring(0, id.IndexOf('['));
            }
            else
                deviceURL = id;

            return true;
        }

        /// <summary>
        /// Finds the device for a target key in m_target, and in VideoInputs mode the camera whose
        /// ID equals the parsed line. Returns false when nothing matches, leaving device as it was
        /// passed in and camera null.
        /// </summary>
        protected bool GetDeviceAndCamera(string id, ref IDevice device, ref Camera camera)
        {
            camera = null;

            int videoInput = -1;
            string id1 = "";
            GetDeviceIDVideoLine(id, out id1, out videoInput);
            id = id1;
            if (TargetMode == TargetMode.VideoInputs)
            {
                foreach (var cam in m_target.Cameras)
                {
                    if (cam.Device.URL.ID == id && cam.ID == videoInput)
                    {
                        device = cam.Device;
                        camera = (Camera)cam;
                        return true;
                    }
                }
            }
            else
            {
                foreach (var cam in m_target.Devices)
                {
                    if (cam.URL.ID == id)
                    {
                        device = cam;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes one field, at its start plus siStartOffset, into text. Returns false when the
        /// declared end Ibyte + Lbyte lies beyond the array or no bytes could be extracted, which
        /// callers treat as no value for that target.
        /// </summary>
        protected virtual bool GetValue(byte[] arr, StructInfo structInfo, int siStartOffset, ref string val)
        {
            int byteStartIndex = StartPos(arr, structInfo) + siStartOffset;
            int len1 = StructItemLength(arr, byteStartIndex, structInfo);

            int countBytes = structInfo.Ibyte + structInfo.Lbyte;
            if (countBytes > arr.Length)
                return false;

            byte[] substr = null;
            if (structInfo.DataType == DataType.ASCII && structInfo.Lbyte == -1)
            {
                substr = ConvertArray.GetStringSub(arr, byteStartIndex); ;
            }
            else
            {
                substr = ConvertArray.GetSub(arr, byteStartIndex, len1, structInfo.Ibit, structInfo.Lbit);
            }
            if (substr == null || substr.Length == 0)
                return false;

            switch (structInfo.DataType)
            {
                case DataType.BOOL:
                    val = ConvertArray.ToBool(substr, 0).ToString();
                    break;
                case DataType.INT8:
                    val = ((sbyte)substr[0]).ToString();
                    break;
                case DataType.UINT8:
                    val = substr[0].ToString();
                    break;
                case DataType.INT16:
                    val = ConvertArray.ToInt16(substr, 0).ToString();
                    break;
                case DataType.UINT16:
                    val = ConvertArray.ToUInt16(substr, 0).ToString();
                    break;
                case DataType.INT32:
                    val = ConvertArray.ToInt32(substr, 0).ToString();
                    break;
                case DataType.UINT32:
                    val = ConvertArray.ToUInt32(substr, 0).ToString();
                    break;
                case DataType.DEG32:
                    // Inverse of the DEG32 scaling in SetValue: 1073741824 gives "90.0", with one
                    // decimal in the current culture.
                    val = ((double)(ConvertArray.ToUInt32(substr, 0)) / (4294967296.0 / 360)).ToString("F1");
                    break;
                case DataType.UINT64:
                    val = ConvertArray.ToUInt64(substr, 0).ToString();
                    break;
                case DataType.ASCII:
                    val = System.Text.Encoding.ASCII.GetString(substr);
                    break;
                case DataType.UNICODE:
                    // A trailing pair of zero bytes is the terminator and is cut off before
                    // decoding.
                    int len = substr.Length;
                    if (substr[len - 2] == 0 && substr[len - 1] == 0)
                        len -= 2;
                    val = System.Text.Encoding.BigEndianUnicode.GetString(substr, 0, len);
                    break;
                case DataType.IP:
                    val = NetUtil.GetIpAddressString(ConvertArray.ToUInt32(substr, 0));
                    break;
                case DataType.RGB:
                    // The "FF" prefix makes eight characters, and SetValue drops the first two
                    // again.
                    val = "FF" + ConvertArray.ToBinAscii(substr);
                    break;
                case DataType.CFTPARAMLIST_2BBB:
                    {
                        var parser = structInfo.Parser;
                        int count = parser.GetCount(substr, 0);
                        // The header count is capped to what fits: if the header took 2 bytes,
                        // items 3 bytes and there were 11 bytes of data, a count of 5 would become
                        // (11 - 2) / 3 = 3.
                        if (count * parser.itemHeaderSize + parser.headerSize > substr.Length)
                            count = (substr.Length - parser.headerSize) / parser.itemHeaderSize;
                        var items = new ushort[count];
                        for (int i = 0; i < count; i++)
                            items[i] = (ushort)parser.GetItemKey(substr, parser.headerSize + parser.itemHeaderSize * i);
                        // Only item keys are returned, joined with '|', the same format SetValue
                        // splits.
                        val = string.Join("|", items);
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Layout of one field. Ibyte is the byte offset, counted from the end of Previous when
        /// that is set; Lbyte is the byte length, where 0 means measured from the data and -1 on
        /// ascii means up to the string end GetStringSub finds. Ibit and Lbit are passed to
        /// ConvertArray for bit ranges; Parser is set only for list types.
        /// </summary>
        protected class StructInfo
        {
            public string CID = "";
            public DataType DataType;
            public StructInfo Previous = null;
            public int Ibyte = 0;
            public int Lbyte = 0;
            public int Ibit = 0;
            public int Lbit = 0;
            public KeyValueArrayParser Parser = null;
        }

        /// <summary>
        /// Resolves a field's absolute start by walking the Previous chain and measuring each
        /// earlier field in the actual array. Example: a previous ascii field at 4 holding "AB"
        /// plus terminator is 3 bytes long, so a field with Ibyte 1 after it starts at 4 + 3 + 1 =
        /// 8.
        /// </summary>
        private int StartPos(byte[] arr, StructInfo si)
        {
            if (si.Previous == null)
                return si.Ibyte;

            int pos = StartPos(arr, si.Previous);
            return pos + StructItemLength(arr, pos, si.Previous) + si.Ibyte;
        }

        /// <summary>
        /// Returns Lbyte when it is nonzero; otherwise measures from pos. ascii runs up to and
        /// including the first zero byte, or to the array end when there is none, so "AB" then 0
        /// gives 3. unicode steps in two-byte units to a 00 00 pair and includes it. Lists take
        /// their size from the header count; other types measure 0.
        /// </summary>
        private int StructItemLength(byte[] arr, int pos, StructInfo si)
        {
            if (si.Lbyte != 0)
                return si.Lbyte;

            var start = pos;
            if (si.DataType == DataType.ASCII)
            {
                for (; pos < arr.Length - 1; pos++)
                {
                    if (arr[pos] == 0)
                        break;
                }
                pos++;
            }
            else if (si.DataType == DataType.UNICODE)
            {
                while (pos < arr.Length - 3)
                {
                    if (arr[pos] == 0 && arr[pos + 1] == 0)
                        break;
                    pos += 2;
                }
                pos += 2;
            }
            else if (si.DataType == DataType.CFTPARAMLIST_2BBB)
            {
                return (si.Parser.GetCount(arr, pos) * si.Parser.itemHeaderSize + si.Parser.headerSize);
            }

            return pos - start;
        }

        /// <summary>
        /// Turns a loaded value into bytes by m_valdt: 0 as one byte 1 or 0, 1 as one byte, 2 as
        /// two bytes, 4 and 8 as four bytes; any other code expects a byte array. A failed
        /// conversion or cast returns false, and AddValue then drops the value.
        /// </summary>
        protected bool ConvertObjectToByteArray(object val, ref byte[] valArr)
        {
            try
            {
                switch (m_valdt)
                {
                    case 0x00:
                        valArr = new byte[1];
                        if (System.Convert.ToBoolean(val))
                            valArr[0] = 1;
                        else
                            valArr[0] = 0;
                        break;
                    case 0x01:
                        valArr = new byte[1];
                        valArr[0] = System.Convert.ToByte(val);
                        break;
                    case 0x02:
                        valArr = new byte[2];
                        ConvertArray.FromUInt16(ref valArr, 0, System.Convert.ToUInt16(val));
                        break;
                    case 0x04:
                    case 0x08:
                        valArr = new byte[4];
                        ConvertArray.FromUInt32(ref valArr, 0, System.Convert.ToUInt32(val));
                        break;
                    default:
                        valArr = (byte[])val;
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverse for saving: 0 gives true only for a first byte of 1, 1 the first byte, 2 a
        /// signed 16-bit value, 4 and 8 a signed 32-bit value, any other code the array itself. The
        /// array must not be empty; SaveValues skips empty ones before calling.
        /// </summary>
        protected object ConvertByteArrayToObject(byte[] val)
        {
            switch (m_valdt)
            {
                case 0x00:
                    if (val[0] == 1)
                        return true;
                    return false;
                case 0x01:
                    return val[0];
                case 0x02:
                    return ConvertArray.ToInt16(val, 0);
                case 0x04:
                case 0x08:
                    int i = ConvertArray.ToInt32(val, 0);
                    return i;
                default:
                    return val;
            }
        }

        #endregion
    }
}
