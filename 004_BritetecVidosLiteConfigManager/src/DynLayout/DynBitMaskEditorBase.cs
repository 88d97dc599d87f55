/*
 * Edits a run of bits inside a 32-bit device setting, with one checkbox per bit starting at a
 * configurable start bit. Layout attributes set the bit count, start bit and columns, and
 * subclasses build and place the checkboxes through the empty Create/Remove/Align hooks. The value
 * moves as a decimal string (ValueString), as a uint (ValueUInt32) or as a comma list of 1s and 0s
 * (GuiValue). SaveValues snapshots the checkbox state, reads each target device's current value
 * for the setting, merges the two with GetValue and writes the result back, optionally to a second
 * opcode as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynBitMaskEditorBase<T> : DynControl<T>, IDynBitMaskEditor, IDynControl, IAttributes, IDynControlGroup, IControlGroup
        where T : class, new()
    {
        /// <summary>
        /// Number of checkbox columns; only a value below m_bitsCount triggers realignment in
        /// SetAttribute.
        /// </summary>
        protected int m_cols;
        protected int m_bitsCount;
        /// <summary>
        /// Bit position of the first checkbox, so checkbox i maps to bit m_startBit + i in
        /// ValueUInt32 and GuiValue.
        /// </summary>
        protected int m_startBit;

        /// <summary>
        /// Shared by every editor with the same T, because a static field in a generic class exists
        /// once per type argument; GetClassInfo builds it lazily.
        /// </summary>
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Snapshot taken by InitValuesToRead; GetValue ORs it into each device's value.
        /// </summary>
        private uint m_currentValue;
        /// <summary>
        /// Snapshot of which checkboxes hold mixed values; bit i stands for checkbox i, counted
        /// from bit 0 without the start-bit shift.
        /// </summary>
        private uint m_currentValueMultipleMask;

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public override string ValueString
        {
            get
            {
                return Convert.ToString(ValueUInt32);
            }
            set
            {
                uint newValue = 0;
                // Empty or non-numeric text, and numbers beyond the uint range, leave 0 because
                // the conversion exception is swallowed; so "abc" clears every checkbox.
                if (value.Length > 0)
                {
                    try
                    {
                        newValue = Convert.ToUInt32(value);
                    }
                    catch
                    {
                    }
                }
                ValueUInt32 = newValue;
            }
        }

        public override bool MultipleValue
        {
            get
            {
                // True as soon as one checkbox is in the multiple-value state; false while the
                // checkbox array is empty.
                return m_checkBox.Any(cb => cb.MultipleValue);
            }
            set
            {
                m_multipleValue = value;
                foreach (IDynCheckBox dcb in m_checkBox)
                {
                    dcb.MultipleValue = value;
                }
            }
        }

        public override bool AlwaysDisabled
        {
            set
            {
                base.AlwaysDisabled = value;
                // Disabling is passed on to every existing checkbox, so the bits follow the
                // editor's state.
                foreach (IDynCheckBox dcb in m_checkBox)
                {
                    dcb.AlwaysDisabled = value;
                }
            }
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("bitmaskeditor");
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createControl = DynBitMaskEditor.CreateDynControl;
            }
            return m_classInfo;
        }

        public override string GuiValue
        {
            get
            {
                // A single-bit editor returns its checkbox's own GuiValue instead of the comma
                // list.
                if (m_bitsCount == 1)
                {
                    return m_checkBox[0].GuiValue;
                }

                // Convert the UInt32 value to a string of 1's and 0's

                uint v = Convert.ToUInt32(ValueString);
                uint mask = 1;
                string str = "";
                // Start at the first edited bit. Example: start bit 2, three checkboxes and value
                // 20 (binary 10100) test the masks 4, 8 and 16 and yield "1,0,1".
                mask <<= m_startBit;

                for (int i = 0; i < m_checkBox.Length; i++)
                {
                    if (str.Length > 0)
                    {
                        str += ",";
                    }

                    if ((v & mask) != 0)
                    {
                        str += "1";
                    }
                    else
                    {
                        str += "0";
                    }

                    mask *= 2;
                }

                return str;
            }
            set
            {
                if (m_bitsCount == 1)
                {
                    m_checkBox[0].GuiValue = value;
                }

                // Value can be: "0,1,0,1,1,1"

                string[] items = value.Split(",".ToCharArray());

                // Items map to checkboxes by position; extra items are ignored and checkboxes
                // without an item keep their state, so "1,0" on a four-bit editor changes only the
                // first two.
                for (int i = 0; i < items.Length; i++)
                {
                    if (m_checkBox.Length > i)
                    {
                        m_checkBox[i].GuiValue = items[i];
                    }
                }
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "bitscount":
                    // A value such as "$count" is looked up as a placeholder of the parent's
                    // resource view before it is converted.
                    if (val.StartsWith("$"))
                    {
                        val = DynLayoutTools.GetPlaceholderValue(Info.IDynParentControl.IResourceView, val.Substring(1));
                    }
                    // Set through the property so that the checkbox array is realigned for the new
                    // count.
                    BitsCount = DynLayoutTools.ToInt(val);
                    break;

                case "startbit":
                    // Only stored here; it shifts the masks the next time the value is read or
                    // written.
                    m_startBit = DynLayoutTools.ToInt(val);
                    break;

                case "cols":
                    m_cols = DynLayoutTools.ToInt(val);
                    // If cols arrives before bitscount, m_bitsCount is still 0 and nothing is
                    // realigned here; the BitsCount setter realigns later.
                    if (m_cols < m_bitsCount)
                    {
                        AlignCheckBoxArray();
                    }
                    break;

                case "readonly":
                    if (DynLayoutTools.ToBool(val))
                    {
                        AlwaysDisabled = true;
                    }
                    break;

                default:
	                // Keys of the form "index;attribute", e.g. "2;text", pass the attribute on to
	                // checkbox 2.
	                if (key.IndexOf(';') != -1)
	                {
		                string[] parts = key.Split(";".ToCharArray());
		                
		                int i = 0;
		
		                if ((parts == null) || (parts.Length != 2))
		                {
			                return;
		                }

		                if (!int.TryParse(parts[0], out i))
		                {
			                return;
		                }
		
		                // Indexes outside the current array are ignored, so with the initial empty
		                // array every such key has no effect.
		                if ((i < 0) || (i >= m_checkBox.Length))
		                {
			                return;
		                }

		                m_checkBox[i].SetAttribute(parts[1], val);
	                }
	                break;
            }
        }

        public uint ValueUInt32
        {
            get
            {
                uint v = 0;
                uint mask = 1;
                mask <<= m_startBit;

                for (int i = 0; i < m_checkBox.Length; i++)
                {
                    // Checkboxes in the mixed state add nothing, so a mixed bit reads as 0 here
                    // and GetValue takes that bit from the device value instead.
                    if ((!m_checkBox[i].MultipleValue) && string.Equals(m_checkBox[i].ValueString, "True", StringComparison.OrdinalIgnoreCase))
                    {
                        v += mask;
                    }
                    mask *= 2;
                }

                return v;
            }
            set
            {
                uint v = value;
                uint mask = 1;
                mask <<= m_startBit;

                for (int i = 0; i < m_checkBox.Length; i++)
                {
                    // Each checkbox receives "True" or "False" for its bit through AddValue;
                    // CheckReceiveStatus runs once after all bits are set.
                    m_checkBox[i].AddValue(null, ((v & mask) != 0) ? "True" : "False");
                    mask *= 2;
                }
                CheckReceiveStatus();
            }
        }

        private uint ValueUInt32MultipleMask
        {
            get
            {
                uint v = 0;
                uint mask = 1;

                // Unlike ValueUInt32, the mask starts at bit 0: with checkboxes 1 and 3 mixed the
                // result is 10 (binary 1010) whatever the start bit is.
                for (int i = 0; i < m_checkBox.Length; i++)
                {
                    if (m_checkBox[i].MultipleValue)
                    {
                        v += mask;
                    }
                    mask *= 2;
                }

                return v;
            }
        }

        public int BitsCount
        {
            get
            {
                return m_bitsCount;
            }
            set
            {
                m_bitsCount = value;
                AlignCheckBoxArray();
            }
        }

        /// <summary>
        /// Starts empty, so every loop over the bits runs zero times until a subclass fills the
        /// array.
        /// </summary>
        protected IDynCheckBox[] m_checkBox = new IDynCheckBox[0];

        protected List<IDynControl> m_childControls = new List<IDynControl>();
        private string m_secondId = "";

        protected DynBitMaskEditorBase()
        {
            m_control = new T();
        }

        /// <summary>
        /// Save the current value of the editor and the mask of its bits with multiple values
        /// </summary>
        public void InitValuesToRead()
        {
            m_currentValue = ValueUInt32;
            m_currentValueMultipleMask = ValueUInt32MultipleMask;
        }

        protected virtual void CreateCheckBoxArray()
        {
        }

        protected virtual void RemoveCheckBoxArray()
        {
        }

        protected virtual void AlignCheckBoxArray()
        {
        }

        /// <summary>
        /// Keeps the device's bits where the mixed mask is set, clears all its other bits and ORs
        /// in the editor's set bits. Example with start bit 0: device 10 (1010), mixed mask 2
        /// (0010) and editor 5 (0101) give 2 | 5 = 7. InitValuesToRead must run first, as it does
        /// in SaveValues.
        /// </summary>
        public uint GetValue(uint origValue)
        {
            return (origValue & (m_currentValueMultipleMask << m_startBit)) | m_currentValue;
        }

        public override void SaveValues()
        {
            // The snapshot is taken once per save, so every device is merged with the same editor
            // bits.
            InitValuesToRead();

            uint opCode = 0;
            uint secondOpCode = 0;

            ushort tagCode = 0;
            ushort index = 0;
            ushort secondIndex = 0;

            // An id that cannot be parsed ends the save before any write.
            if (!RcpPlusValue.ParseControlId(Info.ID, ref opCode, ref index)) return;
            if (m_secondId.Length > 0)
            {
                if (!RcpPlusValue.ParseControlId(m_secondId, ref secondOpCode, ref secondIndex))
                    return;
            }

            tagCode = RcpPlusValue.GetRcppTagCode((MivoTra.VideoSystems.RcppNet.Abstractions.OpCode)opCode);

            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            // the save counts the device writes issued (one or two for each device that has a value for the tag)
            BeginSave();
            foreach (IDevice idevice in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                if (idevice != null)
                {
                    // Devices without a value for the tag are skipped and are not counted.
                    RcpPlusValue rv = idevice.GetDeviceValue(tagCode);

                    if (rv != null)
                    {
                        // The merge starts from the device's uint at index; the same result is
                        // also written to the second target below.
                        uint v = GetValue(RcppUtil.GetUInt32(rv, index));

                        m_requestCount++;
                        idevice.WriteDeviceValue(
                            RcppDevice.ConvertOpCodeToWrite(opCode),
                            index, 
                            v,
                            GetValueOptions(null));

                        if (secondOpCode != 0)
                        {
                            m_requestCount++;
                            idevice.WriteDeviceValue(
                                RcppDevice.ConvertOpCodeToWrite(secondOpCode),
                                secondIndex, 
                                v,
                                GetValueOptions(null));
                        }
                    }
                }
            }
            EndSave();
        }

        protected void OnValueChanged(IDynControl idc)
        {
            // Any change marks the whole editor as changed; the control passed in is not
            // inspected.
            IsValueChanged = true;
        }

        protected void this_KeyDown(object sender, KeyEventArgs e)
        {
            CheckControlKey(e.KeyCode, this);
        }

        public override void Reset()
        {
            // The base state is reset first, then each bit's checkbox.
            base.Reset();
            
            for (int i = 0; i < m_checkBox.Length; i++)
            {
                m_checkBox[i].Reset();
            }
        }

        public IEnumerable<IDynControl> ChildControls
        {
            get
            {
                return m_childControls;
            }
        }

        public void AddControl(IDynControl control)
        {
            // Duplicates are ignored, so adding the same control twice keeps one entry.
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }
    }
}
