/*
 * Edits a binary settings block field by field and writes it to a camera under a numbered profile.
 * SetAttribute collects the command, the profile number and a field layout string.
 * CreateStructInfoItems turns that layout into StructInfo entries keyed by field ID, each with a
 * data type, byte offset and length. SaveValues patches changed control values into the block held
 * for each target and, for video inputs, sends a profile start request. ValueWritten answers that
 * acknowledgement by sending the block and then a finish request. Counters shared with the base
 * class feed CheckSaveStatus, and RWError puts the error on every control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Struct control whose block is written inside a start/finish profile exchange instead of with
    /// a single write.
    /// </summary>
    public class DynProfileStructControl : DynStructControl
    {
        /// <summary>
        /// Opcodes that ValueWritten matches against acknowledged IDs. Start and finish bracket a
        /// profile write, and the info opcode is only counted.
        /// </summary>
        private const uint ProfileStartOpCode = 0x0A380831;
        private const uint ProfileFinishOpCode = 0x0A390831;
        private const uint ProfileInfoOpCode = 0x0A420C31;

        /// <summary>
        /// Shared by every instance and built on the first GetClassInfo call.
        /// </summary>
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Zero means no profile has been set, and SetAttribute then leaves the plain command as
        /// the control ID.
        /// </summary>
        protected uint m_profile = 0;
        public override ClassInfo ClassInfo => GetClassInfo();

        /// <summary>
        /// Always returns a new instance and does not read the attributes passed in.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynProfileStructControl();
        }

        /// <summary>
        /// Builds the class info lazily, once. The desktop and web factories both point at the same
        /// creator.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("profilestructcontrol");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Returns the profile as decimal text, so an unset or unparsable profile gives "0".
        /// </summary>
        public override object Get(string key)
        {
            if (key == "profile")
                return m_profile.ToString();
            return base.Get(key);
        }

        /// <summary>
        /// The base class sees every attribute first, before the profile-specific handling below.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            // Requiring an index above 5 ignores a 'p' near the start of the text. For example,
            // "rcpp:ABCDn0p2" has its last 'p' at index 11, so last becomes "2".
            int l = val.LastIndexOf("p");
            string last= "";
            if(l>5)
                last = val.Substring(l+1);  // last byte of opcode may contain register info
            switch (key)
            {
                case "cmd":
                    Info.ID = val;
                    if (m_profile > 0)
                    {
                        // The composite ID joins a fixed prefix, the profile as four hex digits,
                        // four characters from index 5 of the command, last, and a fixed suffix.
                        // With profile 3 and the command above, this gives the prefix, "0003",
                        // "ABCD", "2" and then the suffix.
                        Info.ID = "rcpp:0A420C30n0p0000" + m_profile.ToString("X4") + val.Substring(5, 4) + last + "000000000000";
                    }                        
                    break;
                case "profile":
                    // If parsing fails, m_profile becomes 0, so the ID below is not rebuilt.
                    uint.TryParse(val, out m_profile);
                    // Either attribute order gives the composite ID: whichever of cmd and profile
                    // arrives second finds the other already set. The register info is taken
                    // from the command here too.
                    if (!string.IsNullOrEmpty(CmCMD) && m_profile > 0)
                    {
                        l = CmCMD.LastIndexOf("p");
                        if (l > 5)
                            last = CmCMD.Substring(l + 1);
                        Info.ID = "rcpp:0A420C30n0p0000" + m_profile.ToString("X4") + CmCMD.Substring(5, 4) + last + "000000000000";
                    }                       
                    break;
                case "structinfo":
                    m_structInfo = val;
                    // Each structinfo attribute parses its layout into m_structInfoByKey.
                    CreateStructInfoItems();
                    break;
                default:
                    base.SetAttribute(key, val);
                    break;
            }
        }

        /// <summary>
        /// The layout has items separated by ';'. Each item has ','-separated key:value pairs that
        /// describe one field, and the field is stored under its cid.
        /// </summary>
        private void CreateStructInfoItems()
        {
            var items = m_structInfo.Split(";".ToCharArray());
            // A field without an ibyte follows the field before it; the first one starts after the reply's 8-byte head.
            var runningByte = 8;
            foreach (var item in items)
            {
                var subItems = item.Split(",".ToCharArray());
                if (subItems != null && subItems.Length > 0)
                {
                    var structInfo = new StructInfo();
                    foreach (var subItem in subItems)
                    {
                        var keyItems = subItem.Split(":".ToCharArray());
                        if (keyItems != null && keyItems.Length > 0)
                        {
                            var key = keyItems[0];
                            switch (key)
                            {
                                case "cid":
                                    structInfo.CID = keyItems[1];
                                    break;
                                case "dt":
                                    // Fixed-width types also set Lbyte. ascii, unicode and ip
                                    // leave it unset, so those fields need an explicit lbyte pair.
                                    switch (keyItems[1])
                                    {
                                        case "bool":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeBoolean;
                                            structInfo.Lbyte = 1;
                                            break;
                                        case "int8":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeInt8;
                                            structInfo.Lbyte = 1;
                                            break;
                                        case "uint8":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeUInt8;
                                            structInfo.Lbyte = 1;
                                            break;
                                        case "int16":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeInt16;
                                            structInfo.Lbyte = 2;
                                            break;
                                        case "uint16":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeUInt16;
                                            structInfo.Lbyte = 2;
                                            break;
                                        case "int32":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeInt32;
                                            structInfo.Lbyte = 4;
                                            break;
                                        case "uint32":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeUInt32;
                                            structInfo.Lbyte = 4;
                                            break;
                                        case "deg32":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeDegree32;
                                            structInfo.Lbyte = 4;
                                            break;
                                        case "uint64":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeUInt64;
                                            structInfo.Lbyte = 8;
                                            break;
                                        case "ascii":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeAscii;
                                            break;
                                        case "unicode":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeUnicode;
                                            break;
                                        case "ip":
                                            structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeIPv4;
                                            break;
                                        default:
                                            // Any type name that starts with "list" is handed to
                                            // KeyValueArrayParser and stored as an unsigned
                                            // varint. Other unknown names leave DataType
                                            // unchanged.
                                            if (keyItems[1].StartsWith("list"))
                                            {
                                                structInfo.Parser = new KeyValueArrayParser(keyItems[1]);
                                                structInfo.DataType = global::Mivotra.Config.ConfigManager.Shared.Enumerators.Data.DataType.TypeUVarInt;
                                            }
                                            break;
                                    }
                                    break;
                                case "ibyte":
                                    try
                                    {
                                        // For example, "ibyte:4" stores 12, so an item with any
                                        // valid ibyte has an Ibyte of at least 8. A number that
                                        // fails to parse leaves Ibyte unchanged.
                                        structInfo.Ibyte= Convert.ToInt32(keyItems[1]) + 8; // constantly 8 offset
                                    }
                                    catch
                                    {

                                    }
                                    continue;
                                case "lbyte":
                                    try
                                    {
                                        // Pairs are applied in order, so an lbyte that follows dt
                                        // overrides the width dt set. "dt:uint16,lbyte:4" gives a
                                        // width of 4, while "lbyte:4,dt:uint16" gives 2.
                                        structInfo.Lbyte = Convert.ToInt32(keyItems[1]);
                                    }
                                    catch
                                    {

                                    }
                                    continue;
                                case "ibit":
                                    try
                                    {
                                        structInfo.Ibit = Convert.ToInt32(keyItems[1]);
                                    }
                                    catch
                                    {

                                    }
                                    continue;
                                case "lbit":
                                    try
                                    {
                                        structInfo.Lbit = Convert.ToInt32(keyItems[1]);
                                    }
                                    catch
                                    {

                                    }
                                    continue;
                                case "prev":
                                    try
                                    {
                                        // Links the field to an item already parsed, looked up by
                                        // its cid. A name not yet registered is logged, and
                                        // Previous stays unset.
                                        structInfo.Previous = m_structInfoByKey[keyItems[1]];
                                    }
                                    catch
                                    {
                                        CmLog.Log(LoggingType.Error, "DynStructControl: unkown tag " + keyItems[1]);
                                    }
                                    break;
                            }
                        }
                    }
                    if (structInfo.Ibyte > 0)
                    {
                        runningByte = structInfo.Ibyte;
                    }
                    else if (structInfo.Previous == null) // a field with prev counts its ibyte from the end of that field
                    {
                        structInfo.Ibyte = runningByte;
                    }
                    runningByte += structInfo.Lbyte;
                    // replaces the field the base class parsed from the same layout (its offsets lack the reply's head)
                    m_structInfoByKey[structInfo.CID] = structInfo;
                }
            }
        }

        /// <summary>
        /// For each target, reads each field's current value from the stored block. Only fields
        /// whose control text differs are written back into the block. The block is then sent as
        /// the payload of a profile write.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            var error = false;
            lock (m_lock)
            {
                foreach (var kvp in m_valueByTarget)
                {
                    IDevice device = null;
                    Camera camera = null;
                    // A block whose device or camera is not among the targets is not sent.
                    if (!GetDeviceAndCamera(kvp.Key, ref device, ref camera))
                        continue;

                    var val = kvp.Value;
                    // Targets with no stored block have nothing to patch and are skipped.
                    if (val == null || val.Length <= 0)
                        continue;

                    foreach (var kvpCtl in m_registeredControlsByID)
                    {
                        // The control's ID is mapped to a layout cid. Disabled controls and
                        // controls with no matching layout entry are left out of the block.
                        var subId = ControlManagerTools.GetTarget(kvpCtl.Key);
                        if (string.IsNullOrEmpty(subId))
                            continue;
                        var ctl = kvpCtl.Value;
                        if (ctl == null || ctl.AlwaysDisabled || !m_structInfoByKey.ContainsKey(subId))
                            continue;
                        var si = m_structInfoByKey[subId];
                        var oldVal = "";
                        if (GetValue(val, si, 0, ref oldVal))
                        {
                            var newVal = kvpCtl.Value.ValueString;
                            if (oldVal != newVal)
                            {
                                // SetValue writes into val by reference, so later fields and the
                                // final send see each patched field. One failure stops patching
                                // this target.
                                if (!SetValue(ref val, si, 0, newVal))
                                {
                                    error = true;
                                    break;
                                }
                            }
                            // Clears the changed flag once the block value has been compared, even
                            // when it was equal.
                            kvpCtl.Value.IsValueChanged = false;
                        }
                    }

                    if (error)
                    {
                        break;
                    }

                    var devices = new List<IDevice> { device };
                    var target = new IoTarget();
                    target.Devices = devices;
                    if (TargetMode == TargetMode.VideoInputs)
                    {
                        target.Cameras = new List<ISubDevice> { camera };
                        var vo = this.GetValueOptions(null);
                        // Only the start opcode is sent here, with the profile number. The
                        // converted block travels in the options Tag, and ValueWritten sends it
                        // once the start is acknowledged.
                        vo.Tag = ConvertByteArrayToObject(val);
                        // Each request raises m_requestCount before it is issued, and each
                        // acknowledgement raises m_savedCount in ValueWritten.
                        m_requestCount++;
                        camera.Device.WriteDeviceValue((OpCode)ProfileStartOpCode, (ushort)camera.ID, (int)m_profile, vo);
                    }
                }
            }

            // A failed patch marks every registered control, not only the field that failed, and
            // flags the control as having a read/write error.
            if (error)
            {
                foreach (var kvp in m_registeredControlsByID)
                {
                    kvp.Value.AddErrorMessage("Error setting values");
                }
                ReadWriteError = true;
            }

            EndSave();
        }

        /// <summary>
        /// Called for each acknowledged write. IDs that do not parse as an opcode and channel are
        /// ignored without being counted.
        /// </summary>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            uint opCode = 0;
            ushort channel = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref channel))
            {
                return;
            }
            m_savedCount++;
            switch (opCode)
            {
                // The start acknowledgement drives the rest of the exchange. The command's opcode
                // is turned into its write form and sent with vo.Tag, where SaveValues placed the
                // block. The finish request carrying the profile number follows right away on the
                // same channel.
                case ProfileStartOpCode:
                    uint opCodeCmd = 0;
                    ushort channelCmd = 0;
                    if (!RcpPlusValue.ParseControlId(CmCMD, ref opCodeCmd, ref channelCmd))
                    {
                        return;
                    }
                    opCodeCmd = RcppDevice.ConvertOpCodeToWriteRUint(opCodeCmd);
                    m_requestCount++;
                    var vo1 = GetValueOptions(null);
                    vo.Device.WriteDeviceValue((OpCode)opCodeCmd, channel, vo.Tag, vo1);
                    m_requestCount++;
                    var vo2 = GetValueOptions(null);
                    vo.Device.WriteDeviceValue((OpCode)ProfileFinishOpCode, channel, m_profile, vo2);
                    break;
                case ProfileFinishOpCode: // Profile write has finished
                    break;
                case ProfileInfoOpCode:
                    break;
            }
            // Runs after every counted acknowledgement, so the save completes once all requests
            // have been answered.
            CheckSaveStatus();
        }

        /// <summary>
        /// Any failed read or write adds the device's error message to every registered control.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            lock (m_lock)
            {                
                foreach (var kvp in m_registeredControlsByID)
                {
                    var control = kvp.Value;
                    if (control != null)
                        control.AddErrorMessage(vo.ErrorMessage);
                }
            }
            // Depending on the direction of the failed operation, the read status or the save
            // status is rechecked.
            if (vo.IsReadOperation)
            {
                CheckReceiveStatus();
            }
            else
            {
                CheckSaveStatus();
            }
        }
    }
}
