/*
 * The index tab (layout name
 * "indextab"): one tab per entry of its value map (attribute valuemap "1=Camera 1|2=Camera 2").
 * Its controls stand once under the tabs; they address the index of the selected tab (their
 * IndexCtrl is the index tab, IdIndex its value) and load their values again when another tab is
 * chosen. A change of the selected tab can be cancelled by a handler of indexValueChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public delegate void ValueMapChangedEvent(ValueMap oldMap, ValueMap newMap);

    /// <summary>A control that chooses the index (number descriptor) its controls address.</summary>
    public interface IDynIndexControl : IDynControl
    {
        event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;
        int IdIndex { get; }
        ValueMap ValueMap { get; }
    }

    /// <summary>The WinForms part: the tabs, and one panel holding the controls below them.</summary>
    public class DynIndexTabControl : Panel
    {
        public DynIndexTabControl()
        {
            Tabs = new TabControl { Location = new System.Drawing.Point(0, 0), Size = new System.Drawing.Size(300, 24) };
            Content = new FlowLayoutPanel
            {
                Location = new System.Drawing.Point(0, 24),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false
            };
            Content.SizeChanged += (s, e) => FitToContent();
            Controls.Add(Content);
            Controls.Add(Tabs);
            FitToContent();
        }

        /// <summary>The panel takes the size of tabs and content (AutoSize does not follow them everywhere).</summary>
        private void FitToContent()
        {
            Size = new System.Drawing.Size(System.Math.Max(Tabs.Width, Content.Width), Content.Bottom);
        }

        public TabControl Tabs { get; private set; }
        public FlowLayoutPanel Content { get; private set; }

        public int SelectedIndex
        {
            get { return Tabs.SelectedIndex; }
            set { Tabs.SelectedIndex = value; }
        }

        public void SetTabEnabled(int index, bool enabled)
        {
            if (index >= 0 && index < Tabs.TabPages.Count) Tabs.TabPages[index].Enabled = enabled;
        }

        /// <summary>A small coloured badge with a text drawn before a tab's title.</summary>
        public class TabIcon
        {
            public TabIcon(System.Drawing.Color backColor, string text)
                : this(System.Drawing.Color.White, backColor, text)
            {
            }

            public TabIcon(System.Drawing.Color foreColor, System.Drawing.Color backColor, string text)
            {
                ForeColor = foreColor;
                BackColor = backColor;
                Text = text;
            }

            public System.Drawing.Color ForeColor { get; private set; }
            public System.Drawing.Color BackColor { get; private set; }
            public string Text { get; private set; }
        }

        public delegate TabIcon GetTabIconDelegate(int index, string key, string displayValue);

        /// <summary>Badge colours for numbered tabs (number n takes colour n-1).</summary>
        public static readonly System.Drawing.Color[] IxdalinIconColors =
        {
            System.Drawing.Color.FromArgb(0, 98, 155), System.Drawing.Color.FromArgb(0, 136, 74), System.Drawing.Color.FromArgb(190, 40, 40),
            System.Drawing.Color.FromArgb(145, 60, 150), System.Drawing.Color.FromArgb(215, 120, 0), System.Drawing.Color.FromArgb(0, 140, 150),
            System.Drawing.Color.FromArgb(120, 90, 60), System.Drawing.Color.FromArgb(90, 90, 90)
        };

        private GetTabIconDelegate m_getTabIcon;

        /// <summary>Gives the badge of a tab (null: none); set, the tabs are drawn with their badges.</summary>
        public GetTabIconDelegate GetTabIcon
        {
            get { return m_getTabIcon; }
            set
            {
                m_getTabIcon = value;
                Tabs.DrawMode = value == null ? TabDrawMode.Normal : TabDrawMode.OwnerDrawFixed;
                Tabs.DrawItem -= OnDrawTab;
                if (value != null) Tabs.DrawItem += OnDrawTab;
                Tabs.Invalidate();
            }
        }

        private void OnDrawTab(object sender, DrawItemEventArgs e)
        {
            TabPage page = Tabs.TabPages[e.Index];
            System.Drawing.Rectangle r = e.Bounds;
            TabIcon icon = m_getTabIcon?.Invoke(e.Index, page.Name, page.Text);
            if (icon != null)
            {
                var badge = new System.Drawing.Rectangle(r.X + 3, r.Y + 3, r.Height - 6, r.Height - 6);
                if (icon.Text != null && icon.Text.Length > 2) badge.Width = System.Math.Min(r.Width - 6, TextRenderer.MeasureText(icon.Text, e.Font).Width + 4);
                using (var brush = new System.Drawing.SolidBrush(icon.BackColor)) e.Graphics.FillRectangle(brush, badge);
                TextRenderer.DrawText(e.Graphics, icon.Text, e.Font, badge, icon.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                if (icon.Text == page.Text) return;
                r = new System.Drawing.Rectangle(badge.Right + 2, r.Y, r.Right - badge.Right - 2, r.Height);
            }
            TextRenderer.DrawText(e.Graphics, page.Text, e.Font, r, page.Enabled ? e.ForeColor : System.Drawing.SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    public class DynIndexTab : DynControl<DynIndexTabControl>, IDynIndexControl, IDynControlGroup
    {
        private static ClassInfo m_classInfo;
        private readonly List<IDynControl> m_children = new List<IDynControl>();
        private ValueMap m_valueMap = new ValueMap(string.Empty);
        private int m_lastIndex = -1;
        private bool m_settingTabs;

        public event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;
        public event ValueMapChangedEvent ValueMapChanged;

        public static IDynControl CreateDynControl(Attributes a) { return new DynIndexTab(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("indextab", CreateDynControl) { createWebControl = WebDynIndexTab.CreateDynControl };
            }
            return m_classInfo;
        }

        public DynIndexTab() : base(new DynIndexTabControl())
        {
            DControl.Tabs.Selecting += OnSelecting;
            DControl.Tabs.SelectedIndexChanged += OnSelectedIndexChanged;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public ValueMap ValueMap { get { return m_valueMap; } }

        /// <summary>The key of the selected tab as a number, -1 without tabs.</summary>
        public int IdIndex
        {
            get
            {
                int i = DControl.SelectedIndex, res;
                return i >= 0 && i < m_valueMap.Count && int.TryParse(m_valueMap[i].Value, out res) ? res : -1;
            }
        }

        public override string ValueString
        {
            get
            {
                int i = DControl.SelectedIndex;
                return i >= 0 && i < m_valueMap.Count ? m_valueMap[i].Value : string.Empty;
            }
            set
            {
                int i = m_valueMap.FindIndex(v => v.Value == value);
                if (i >= 0) DControl.SelectedIndex = i;
            }
        }

        public void SetValueMap(string valueMap)
        {
            var old = m_valueMap;
            m_valueMap = new ValueMap(valueMap ?? string.Empty);
            m_settingTabs = true;
            DControl.Tabs.TabPages.Clear();
            foreach (var item in m_valueMap)
                DControl.Tabs.TabPages.Add(item.Value, DynLayoutTools.tr(Info.TranslationContext, item.DisplayString));
            m_settingTabs = false;
            m_lastIndex = DControl.SelectedIndex;
            ValueMapChanged?.Invoke(old, m_valueMap);
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "valuemap") SetValueMap(val);
        }

        public void AddControl(IDynControl control)
        {
            if (control == null || m_children.Contains(control)) return;
            m_children.Add(control);
            control.IndexCtrl = this;
            if (control.Control == null || control.Control.Parent != null) return;
            // a value (a slave a manager without a window hands on) shows under its label, as in a group box
            if (!(control is IDynControlGroup) && !string.IsNullOrEmpty(control.Info.Label))
            {
                var label = new Label { Text = control.Info.Label, AutoSize = true, Visible = control.Visible };
                control.Control.VisibleChanged += (s, e) => label.Visible = control.Visible;
                control.Info.LabelChanged += () => label.Text = control.Info.Label;
                DControl.Content.Controls.Add(label);
            }
            DControl.Content.Controls.Add(control.Control);
        }

        private void OnSelecting(object sender, TabControlCancelEventArgs e)
        {
            if (m_settingTabs) return;
            var args = new CancelEventArgs();
            indexValueChanged?.Invoke(this, ValueChangedAction.Changed, args);
            e.Cancel = args.Cancel;
        }

        /// <summary>Another index: the controls below load the values of that index.</summary>
        private void OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_settingTabs || DControl.SelectedIndex == m_lastIndex) return;
            m_lastIndex = DControl.SelectedIndex;
            ExecuteScript(ConfigXmlLib.Methods.OnIndexChanged);
            foreach (var c in m_children.Where(c => c.IndexCtrl == this))
            {
                c.Reset();
                c.LoadValues();
            }
        }

        public override void LoadValues()
        {
            // nothing to read: loaded at once, and the page counts it as answered
            SetState(ControlState.Loaded);
            SendEventValueReceived();
        }

        public override void SaveValues() { }
    }
}
