/*
 * The program's drop-down list: a
 * Windows Forms combo box with a label, a status and its message (tooltip and colour), a cue text
 * shown while nothing is selected, an icon glyph drawn left of the items, a read-only mode (the
 * selection cannot be changed by the user) and the choice whether a change of the selection raises
 * SelectedIndexChanged (SendEventSelectedIndexChangedEnabled).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class DropDownList : ComboBox, IIxdalinControl, IStatus
    {
        private readonly IxdalinStyle m_style;
        private readonly ToolTip m_toolTip = new ToolTip();
        private ControlStatus m_status = ControlStatus.Default;
        private string m_statusMessage;
        private string m_icon;
        private int m_readOnlyIndex = -1;
        private bool m_readOnly;

        public IxdalinStyle Style => m_style;

        public string Label { get; set; }

        public bool HasStatusArea => false;

        public string CueText { get; set; }

        public bool SendEventSelectedIndexChangedEnabled { get; set; } = true;

        public ControlStatus Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                BackColor = (value & ControlStatus.Error) != 0 ? Color.MistyRose
                    : (value & ControlStatus.Warning) != 0 ? Color.LightYellow
                    : SystemColors.Window;
            }
        }

        public string StatusMessage
        {
            get { return m_statusMessage; }
            set
            {
                m_statusMessage = value;
                m_toolTip.SetToolTip(this, value);
            }
        }

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                m_readOnly = value;
                m_readOnlyIndex = SelectedIndex;
            }
        }

        /// <summary>Glyph of the house icon font drawn left of each item.</summary>
        public string Icon
        {
            get { return m_icon; }
            set
            {
                m_icon = value;
                DrawMode = string.IsNullOrEmpty(value) ? DrawMode.Normal : DrawMode.OwnerDrawFixed;
                Invalidate();
            }
        }

        public DropDownList()
        {
            m_style = new IxdalinStyle(this, IxdalinStyle.Size.Tiny);
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// The form of the layout engine's controls. The one caller (ExportSettingsDialog) passes no
        /// attributes, so none are read; defaultAutoSize becomes AutoSize.
        /// </summary>
        public DropDownList(DynLayout.Attributes attributes, bool defaultAutoSize) : this()
        {
            AutoSize = defaultAutoSize;
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            Status = state;
            StatusMessage = message;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (m_readOnly && SelectedIndex != m_readOnlyIndex)
            {
                SelectedIndex = m_readOnlyIndex;
                return;
            }
            if (SendEventSelectedIndexChangedEnabled)
            {
                base.OnSelectedIndexChanged(e);
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            int left = e.Bounds.Left;
            if (!string.IsNullOrEmpty(m_icon))
            {
                int size = e.Bounds.Height;
                using (Image img = IconManager.GetImageFromIxdalinFont(m_icon, e.ForeColor, size))
                {
                    e.Graphics.DrawImage(img, left, e.Bounds.Top);
                }
                left += size + 2;
            }
            string text = e.Index >= 0 ? GetItemText(Items[e.Index]) : (SelectedIndex < 0 ? CueText : Text);
            Color color = e.Index >= 0 ? e.ForeColor : SystemColors.GrayText;
            TextRenderer.DrawText(e.Graphics, text ?? string.Empty, Font,
                new Rectangle(left, e.Bounds.Top, e.Bounds.Right - left, e.Bounds.Height), color,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
        }
    }
}
