/*
 * A user-painted label that draws its text either horizontally, inset 4 pixels from the left and
 * centred vertically, or rotated by 270 degrees so that it reads upward from the bottom. A
 * one-pixel gray border is drawn in both modes. The text is black while the control is enabled and
 * light gray when it is disabled. Assigning Text stores it, copies it into a tooltip that stays
 * inactive until ToolTipActive is set, and repaints at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Label, das seinen Text horizontal oder vertikal zeichnet.
    /// </summary>
    public class SLabel : UserControl
    {
        /// <summary>
        /// Selects which of the two drawing branches in OnPaint is used.
        /// </summary>
        public enum TextAlignmentEn { Horizontal, Vertical }

        private string m_text = "";
        private ToolTip m_toolTip;
        private TextAlignmentEn m_textAlignment;
        private System.ComponentModel.Container components;

        public TextAlignmentEn TextAlignment
        {
            get { return m_textAlignment; }
            // No Refresh here, so a new alignment only appears at the next paint, such as after a
            // resize or a Text assignment.
            set { m_textAlignment = value; }
        }

        public override string Text
        {
            get { return m_text; }
            set
            {
                // The tooltip always carries the same string as the drawn text, which helps when
                // the text is clipped.
                m_toolTip.SetToolTip(this, value);
                m_text = value;
                Refresh();
            }
        }

        public bool ToolTipActive
        {
            get { return m_toolTip.Active; }
            set { m_toolTip.Active = value; }
        }

        public SLabel()
            : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // ResizeRedraw is needed because the text position is computed from Width and Height
            // on every paint.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            m_toolTip = new ToolTip();
            m_toolTip.Active = false;
            // The size is in pixels, so Font.Height is measured in the same pixel units as the
            // centring arithmetic in OnPaint.
            Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((Byte)(0)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (m_toolTip != null)
                {
                    m_toolTip.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Name = "SLabel";
            this.Size = new System.Drawing.Size(150, 16);
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            SolidBrush brush = null;
            if (Enabled)
            {
                brush = new SolidBrush(Color.Black);
            }
            else
            {
                brush = new SolidBrush(Color.LightGray);
            }

            StringFormat sf = new StringFormat();

            if (m_textAlignment == TextAlignmentEn.Horizontal)
            {
                int x = 4;
                // Integer division, e.g. default Height 16 and a font height of 14 give y = 8 - 7
                // = 1.
                int y = Height / 2 - Font.Height / 2;

                using (Pen pen = new Pen(Color.Gray, 1))
                {
                    // The rectangle is Height tall, so its bottom edge falls just below the client
                    // area and only the top, left and right lines show.
                    g.DrawRectangle(pen, 0, 0, Width - 1, Height);
                    g.DrawString(m_text, Font, brush, x, y, sf);
                }
            }
            else
            {
                using (Pen pen = new Pen(Color.Gray, 1))
                {
                    g.DrawRectangle(pen, 0, 0, Width, Height - 1);

                    // Origin sits near the bottom and horizontally centred, e.g. Width 20, Height
                    // 100, font height 14 give x = 96 and y = 10 - 7 = 3.
                    float x = Height - 4;
                    float y = Width / 2 - Font.Height / 2;

                    g.TranslateTransform(y, x);
                    // After translating to (y, x), a 270-degree rotation makes text drawn at (0,
                    // 0) run upward from that point.
                    g.RotateTransform(270);
                    g.DrawString(m_text, Font, brush, 0, 0, sf);
                }
            }
            // The brush and format are not in using blocks, so they are released by hand after
            // both branches.
            brush.Dispose();
            sf.Dispose();
        }

        /// <summary>
        /// Always null for this control.
        /// </summary>
        public IDynControl DynControl { get { return null; } }

    }
}
