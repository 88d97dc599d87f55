// Replacement for Britetec.Forms.ImageButton (the maker's control library, not on NuGet): a Windows Forms
// button that shows an icon glyph (Icon, a symbol-font character) or an image of its ImageList, drawn in
// Colors[0] when given; a Checkable button toggles Checked on each click.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.Forms
{
    public class ImageButton : Button
    {
        private string m_icon;

        public string Icon
        {
            get { return m_icon; }
            set { m_icon = value; Invalidate(); }
        }

        public Color[] Colors { get; set; }

        public bool Checkable { get; set; }

        public bool Checked { get; set; }

        // an icon button is square (one glyph) until its user sizes it; the video buttons bar gives each button a
        // square of its panel
        protected override Size DefaultSize => new Size(24, 24);

        protected override void OnClick(EventArgs e)
        {
            if (Checkable)
                Checked = !Checked;
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (string.IsNullOrEmpty(m_icon))
                return;
            Color color = Colors != null && Colors.Length > 0 ? Colors[0] : ForeColor;
            TextRenderer.DrawText(pevent.Graphics, m_icon, Font, ClientRectangle, Enabled ? color : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
