/*
 * The group box of a page
 * (layout name "groupbox", the default for groups) and the parts that place controls: a group box
 * lays out its controls in rows of label and control; DynTableLayoutHelper places a control in a
 * table layout named by its attribute tlplocation="cid,column,row".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>The WinForms group box: a titled frame with a two-column table (label, control).</summary>
    public class FormsDynGroupBox : GroupBox
    {
        public FormsDynGroupBox()
        {
            Padding = new Padding(6, 4, 6, 6);
            Table = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                Location = new System.Drawing.Point(Padding.Left, Padding.Top + Font.Height)
            };
            Table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Table.SizeChanged += (s, e) => FitToTable();
            Controls.Add(Table);
            FitToTable();
        }

        /// <summary>The group box takes the size of its table (AutoSize of a GroupBox does not follow its children everywhere).</summary>
        private void FitToTable()
        {
            Size = new System.Drawing.Size(Math.Max(Table.Right + Padding.Right, 100), Table.Bottom + Padding.Bottom);
        }

        public TableLayoutPanel Table { get; private set; }

        /// <summary>The margin of a row's label.</summary>
        public static readonly Padding LabelMargin = new Padding(3, 6, 12, 3);

        /// <summary>Adds a row: the label (may be null) and the control; a control without label spans both columns.</summary>
        public Label AddRow(string label, Control control)
        {
            int row = Table.RowCount;
            Table.RowCount = row + 1;
            Table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Label l = null;
            if (!string.IsNullOrEmpty(label))
            {
                l = new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = LabelMargin };
                Table.Controls.Add(l, 0, row);
                Table.Controls.Add(control, 1, row);
            }
            else
            {
                KeepWidth(control);
                Table.Controls.Add(control, 0, row);
                Table.SetColumnSpan(control, 2);
                control.SizeChanged += (s, e) => KeepWidth(control);
            }
            return l;
        }

        /// <summary>Mono's table layout leaves a control that spans both columns out of the AutoSize column widths (it
        /// would get width 0): the table is kept at least as wide as each such control.</summary>
        private void KeepWidth(Control control)
        {
            int width = (control.AutoSize ? control.PreferredSize.Width : control.Width) + control.Margin.Horizontal;
            if (width > Table.MinimumSize.Width)
                Table.MinimumSize = new System.Drawing.Size(width, 0);
        }
    }

    public class DynGroupBox : DynControl<FormsDynGroupBox>, IDynControlGroup
    {
        private static ClassInfo m_classInfo;
        private readonly List<IDynControl> m_children = new List<IDynControl>();
        private List<IDynControl> m_rows = new List<IDynControl>();

        public static IDynControl CreateDynControl(Attributes a) { return new DynGroupBox(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("groupbox");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public DynGroupBox() : base(new FormsDynGroupBox()) { }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public IEnumerable<IDynControl> Children { get { return m_children; } }

        public override void FinishControlCreation()
        {
            DControl.Text = Info.Label ?? string.Empty;
        }

        /// <summary>
        /// A value map given to the group box (by a control manager: the layout names it valuemap="cm:&lt;key&gt;")
        /// makes one row of its "*" children per entry (LogicDynTabPage.SetRows).
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "valuemap" && !ControlManagerTools.IsCmID(val) && Info.IDynParentControl != null)
            {
                m_children.RemoveAll(m_rows.Contains);
                m_rows = Info.IDynParentControl.SetRows(this, m_rows, new ValueMap(val ?? string.Empty));
            }
        }

        public virtual void AddControl(IDynControl control)
        {
            if (control == null || m_children.Contains(control)) return;
            m_children.Add(control);
            if (control.Control == null) return;
            control.Control.Margin = control.DefaultMargin;
            // The video view fits itself to the width it is given while it has no parent (DynSnapshotViewControl.FitVideoSize,
            // later to its table column, which takes its width from the view): without a width of its own in the layout it
            // gets the page's width beside its label.
            if (control.Control is IDynSnapshotViewControl view && control.Info.IDynParentControl is FormsDynTabPage page
                && control.Info.ConfigXmlNode?.Attributes.ContainsKey("width") != true)
            {
                int width = Math.Max(1, page.TabPage.ClientSize.Width - SystemInformation.VerticalScrollBarWidth
                    - DControl.Margin.Horizontal - DControl.Padding.Horizontal - control.Control.Margin.Horizontal - (string.IsNullOrEmpty(control.Info.Label)
                    ? 0 : TextRenderer.MeasureText(control.Info.Label, DControl.Font).Width + FormsDynGroupBox.LabelMargin.Horizontal));
                view.MaxWidth = width;
                control.Control.Width = width;
            }
            var label = DControl.AddRow(control is IDynControlGroup ? null : control.Info.Label, control.Control);
            if (label != null)
            {
                label.Visible = control.Visible;
                control.Control.VisibleChanged += (s, e) => label.Visible = control.Visible;
                control.Info.LabelChanged += () => label.Text = control.Info.Label;
                // a row the page takes away (SetRows) takes its label with it
                control.Control.Disposed += (s, e) => label.Dispose();
            }
        }

        /// <summary>A group is loaded by its children; it only shows their errors.</summary>
        public override void LoadValues()
        {
            SetState(ControlState.Loaded);
            SendEventValueReceived();
        }

        public override void SaveValues() { }

        public override void AddErrorMessage(string message)
        {
            base.AddErrorMessage(message);
        }
    }

    /// <summary>A value without GUI (layout name "valuecontainer"): read, kept and saved like any control.</summary>
    public class DynValueContainer : DynControl<object>
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynValueContainer(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("valuecontainer", CreateDynControl);
            }
            return m_classInfo;
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "value") ValueString = val;
        }
    }

    /// <summary>A table layout of a page (layout name "tablelayout", attributes columns and rows).</summary>
    /// <summary>The WinForms table of DynTableLayoutPanel.</summary>
    public class DynTableLayoutPanelControl : TableLayoutPanel
    {
        /// <summary>The columns that hold row labels (attribute collabels "0,2"), and how many there are.</summary>
        public static int GetColLabelsCount(string colLabels, out List<int> columns)
        {
            columns = new List<int>();
            foreach (string part in (colLabels ?? string.Empty).Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(part.Trim(), out int column) && !columns.Contains(column)) columns.Add(column);
            }
            return columns.Count;
        }
    }

    public class DynTableLayoutPanel : DynControl<DynTableLayoutPanelControl>, IDynControlGroup
    {
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a) { return new DynTableLayoutPanel(); }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo("tablelayout", CreateDynControl);
            }
            return m_classInfo;
        }

        public DynTableLayoutPanel() : base(new DynTableLayoutPanelControl { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink }) { }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            int n;
            if (key == "columns" && int.TryParse(val, out n)) DControl.ColumnCount = n;
            if (key == "rows" && int.TryParse(val, out n)) DControl.RowCount = n;
        }

        public void AddControl(IDynControl control)
        {
            if (control?.Control != null && control.Control.Parent == null) DControl.Controls.Add(control.Control);
        }

        public void AddControl(IDynControl control, int column, int row)
        {
            if (control?.Control == null) return;
            if (DControl.ColumnCount <= column) DControl.ColumnCount = column + 1;
            if (DControl.RowCount <= row) DControl.RowCount = row + 1;
            DControl.Controls.Add(control.Control, column, row);
        }

        public override void LoadValues()
        {
            SetState(ControlState.Loaded);
        }

        public override void SaveValues() { }
    }

    public static class DynTableLayoutHelper
    {
        /// <summary>
        /// Places the control in the table layout given by its attribute tlplocation="cid,column,row";
        /// the cid is resolved from the control's parent. Without such a table it goes to its parent group.
        /// </summary>
        public static void AttachControl(IDynControl control)
        {
            string attr = null;
            control.Info.ConfigXmlNode?.Attributes.TryGetValue("tlplocation", out attr);
            var parts = (attr ?? string.Empty).Split(',');
            int column, row;
            DynTableLayoutPanel table = null;
            if (parts.Length == 3 && int.TryParse(parts[1], out column) && int.TryParse(parts[2], out row))
            {
                var page = control.Info.IDynParentControl;
                string baseCid = control.ParentControl?.Info.AbsoluteCID ?? control.Info.AbsoluteCID;
                string abs = DynControlInstanceInfo.ToAbsoluteCID(baseCid, parts[0].Trim());
                table = page?.DynControls.OfType<DynTableLayoutPanel>().FirstOrDefault(t =>
                    t.Info.AbsoluteCID == abs || t.Info.ControlID == parts[0].Trim());
                if (table != null)
                {
                    table.AddControl(control, column, row);
                    return;
                }
            }
            control.ParentControl?.AddControl(control);
        }
    }
}
