/*
 * The basic input controls of
 * the layouts: "textbox" (attributes maxlength, password), "label" (icon, textforecolor, cursor;
 * sendeventonclick: a click reports a change), "checkbox", "combobox"
 * (attribute valuemap "value=text|value=text"), "numeric" (minval, maxval, decimalplaces). A value
 * set by the program does not count as a change; a value the user enters does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>Base of the controls that show one value in a WinForms control.</summary>
    public abstract class DynValueControl<T> : DynControl<T> where T : Control
    {
        protected bool m_settingValue;

        protected DynValueControl(T control) : base(control) { }

        /// <summary>Shows the value without marking it as changed.</summary>
        protected void SetShown(Action show)
        {
            m_settingValue = true;
            try { show(); }
            finally { m_settingValue = false; }
        }

        protected void OnUserChanged(object sender, EventArgs e)
        {
            if (m_settingValue || State == ControlState.Loading || State == ControlState.Freeze) return;
            SetValueChanged();
        }

        public override string ToolTipText
        {
            get { return base.ToolTipText; }
            set
            {
                base.ToolTipText = value;
                if (DControl != null) new ToolTip().SetToolTip(DControl, value);
            }
        }
    }

    /// <summary>The program's text box as DynTextBox shows it: it shows the control's status (AddButton puts a button at its right end).</summary>
    public class DynTextBoxControl : Design.GalvoBex.TextBox
    {
    }

    /// <summary>The text box of the grid view (web) variant.</summary>
    public class WebDynTextBoxControl : DynTextBoxControl
    {
    }

    /// <summary>What text boxes of every variant share.</summary>
    public abstract class DynTextBoxBase<T> : DynValueControl<T> where T : TextBox
    {
        public static readonly string InvalidIP = DynLayoutTools.tr("DynTextBox", "Invalid IP address");

        protected DynTextBoxBase(T control) : base(control) { }
    }

    public class DynTextBox : DynTextBoxBase<DynTextBoxControl>
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynTextBox(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("textbox", CreateDynControl);
                m_classInfo.SetProperties(DCProperties.ValueString);
            }
            return m_classInfo;
        }

        public DynTextBox() : base(new DynTextBoxControl { Width = 200 })
        {
            DControl.TextChanged += OnUserChanged;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override string ValueString
        {
            get { return DControl.Text; }
            set { SetShown(() => DControl.Text = value ?? string.Empty); }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            int n;
            if (key == "maxlength" && int.TryParse(val, out n)) DControl.MaxLength = n;
            if (key == "password" && IsTrue(val)) DControl.UseSystemPasswordChar = true;
        }

        protected override void SetControlEnabled(bool enabled)
        {
            DControl.ReadOnly = !enabled;
        }
    }

    public class DynLabel : DynValueControl<Label>
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynLabel(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("label", CreateDynControl) { createWebControl = WebDynLabel.CreateDynControl };
                m_classInfo.SetProperties(DCProperties.ValueString);
            }
            return m_classInfo;
        }

        /// <summary>Whether a click on the label reports a change (attribute sendeventonclick).</summary>
        private bool m_sendEventOnClick;
        /// <summary>The icon shown before the text (attribute icon), or null.</summary>
        private System.Drawing.Icon m_icon;

        public DynLabel() : base(new Label { AutoSize = true, Margin = new Padding(3, 6, 3, 3) })
        {
            DControl.Click += (s, e) => { if (m_sendEventOnClick) SendEventValueChanged(); };
            DControl.Paint += (s, e) => { if (m_icon != null) e.Graphics.DrawIcon(m_icon, new System.Drawing.Rectangle(0, (DControl.Height - 16) / 2, 16, 16)); };
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override string ValueString
        {
            get { return DControl.Text; }
            set { DControl.Text = value ?? string.Empty; }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "text":
                    DControl.Text = DynLayoutTools.tr(Info.TranslationContext, val);
                    break;
                case "sendeventonclick":
                    m_sendEventOnClick = IsTrue(val);
                    break;
                case "icon":
                    // the icons of the info messages by name ("information", "exclamation", ...); another name shows none
                    m_icon = Enum.TryParse(val, true, out SpecialControls.InfoMessageIcon icon) ? SpecialControls.FormsInfoMessageControl.GetIcon(icon) : null;
                    DControl.Padding = new Padding(m_icon != null ? 20 : 0, 0, 0, 0);
                    DControl.Invalidate();
                    break;
                case "textforecolor":
                    // ARGB, hex digits
                    if (int.TryParse(val, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int argb)) DControl.ForeColor = System.Drawing.Color.FromArgb(argb);
                    break;
                case "cursor":
                    DControl.Cursor = val == "hand" ? Cursors.Hand : Cursors.Default;
                    break;
            }
        }

        public override void SaveValues() { }
    }

    public class DynCheckBox : DynValueControl<CheckBox>, IDynCheckBox
    {
        private static ClassInfo m_classInfo;
        private bool m_numeric = true;

        public static IDynControl CreateDynControl(Attributes a) { return new DynCheckBox(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("checkbox", CreateDynControl);
            }
            return m_classInfo;
        }

        public DynCheckBox() : base(new CheckBox { AutoSize = true })
        {
            DControl.CheckedChanged += OnUserChanged;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public bool Checked
        {
            get { return DControl.Checked; }
            set { DControl.Checked = value; }
        }

        /// <summary>"1"/"0", or "true"/"false" when the value read was given so.</summary>
        public override string ValueString
        {
            get { return DynCheckBoxMap.map[DControl.Checked][m_numeric ? 0 : 1]; }
            set
            {
                bool b;
                m_numeric = !bool.TryParse(value, out b);
                if (m_numeric) b = value != null && value.Trim() != "0" && value.Trim().Length > 0;
                SetShown(() => DControl.Checked = b);
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "text") DControl.Text = DynLayoutTools.tr(Info.TranslationContext, val);
        }
    }

    public class DynComboBox : DynValueControl<ComboBox>
    {
        private static ClassInfo m_classInfo;
        private ValueMap m_valueMap = new ValueMap(string.Empty);
        private string m_value;

        public static IDynControl CreateDynControl(Attributes a) { return new DynComboBox(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("combobox", CreateDynControl);
            }
            return m_classInfo;
        }

        private HashSet<string> m_disabled = new HashSet<string>();
        private Dictionary<string, string> m_tooltips = new Dictionary<string, string>();
        private readonly ToolTip m_toolTip = new ToolTip();

        public DynComboBox() : base(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, DrawMode = DrawMode.OwnerDrawFixed })
        {
            DControl.SelectedIndexChanged += OnSelectedIndexChanged;
            DControl.DrawItem += OnDrawItem;
        }

        /// <summary>The entries with these values ("2|3|5") are shown grey and cannot be chosen.</summary>
        public void SetDisabledMap(string values)
        {
            m_disabled = new HashSet<string>((values ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            DControl.Invalidate();
        }

        /// <summary>Tooltips by shown text ("text=tooltip|..."); the combo box shows the one of its entry.</summary>
        public void SetTooltipMap(string map)
        {
            m_tooltips = ValueMapCreator.ParseValueMap(map);
            ShowToolTip();
        }

        private bool IsDisabled(int index)
        {
            return index >= 0 && index < m_valueMap.Count && m_disabled.Contains(m_valueMap[index].Value);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_settingValue && IsDisabled(DControl.SelectedIndex))
            {
                SetSelectedItem(m_value);
                return;
            }
            ShowToolTip();
            OnUserChanged(sender, e);
        }

        private void ShowToolTip()
        {
            string tip = null;
            if (DControl.SelectedItem != null) m_tooltips.TryGetValue(DControl.SelectedItem.ToString(), out tip);
            m_toolTip.SetToolTip(DControl, tip);
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                System.Drawing.Color color = IsDisabled(e.Index) ? System.Drawing.SystemColors.GrayText : e.ForeColor;
                TextRenderer.DrawText(e.Graphics, DControl.Items[e.Index].ToString(), e.Font, e.Bounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public ComboBox.ObjectCollection Items { get { return DControl.Items; } }

        public ValueMap ValueMap { get { return m_valueMap; } }

        public void SetValueMap(string valueMap)
        {
            m_valueMap = new ValueMap(valueMap ?? string.Empty);
            SetShown(() =>
            {
                DControl.Items.Clear();
                foreach (var item in m_valueMap) DControl.Items.Add(DynLayoutTools.tr(Info.TranslationContext, item.DisplayString));
            });
            SetSelectedItem(m_value);
        }

        public void SetSelectedItem(string value)
        {
            m_value = value;
            int index = m_valueMap.FindIndex(i => i.Value == value);
            SetShown(() => DControl.SelectedIndex = index);
        }

        /// <summary>The value (key of the value map) of the selected entry.</summary>
        public override string ValueString
        {
            get
            {
                int i = DControl.SelectedIndex;
                return i >= 0 && i < m_valueMap.Count ? m_valueMap[i].Value : m_value;
            }
            set { SetSelectedItem(value); }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "valuemap") SetValueMap(val);
        }
    }

    public class DynNumeric : DynValueControl<NumericUpDown>, IDynNumeric
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynNumeric(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("numeric", CreateDynControl);
            }
            return m_classInfo;
        }

        public DynNumeric() : base(new NumericUpDown { Minimum = int.MinValue, Maximum = int.MaxValue, Width = 120 })
        {
            DControl.ValueChanged += OnUserChanged;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override string ValueString
        {
            get { return DControl.Value.ToString(CultureInfo.InvariantCulture); }
            set
            {
                decimal d;
                if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                    SetShown(() => DControl.Value = Math.Min(DControl.Maximum, Math.Max(DControl.Minimum, d)));
            }
        }

        public decimal Value
        {
            get { return DControl.Value; }
            set { DControl.Value = value; }
        }

        public override bool IsValidData()
        {
            return DControl.Value >= DControl.Minimum && DControl.Value <= DControl.Maximum;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            decimal d;
            int n;
            if (key == "minval" && decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) DControl.Minimum = d;
            if (key == "maxval" && decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) DControl.Maximum = d;
            if (key == "decimalplaces" && int.TryParse(val, out n)) DControl.DecimalPlaces = n;
        }
    }
}
