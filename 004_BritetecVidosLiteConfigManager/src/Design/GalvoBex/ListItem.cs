/*
 * One row of the program's lists
 * and menus (navigation menu entries, the rows of SetBoxSelector): a text with an optional icon
 * glyph left and right, a selected state shown with the highlight colour, an optional border
 * (PaintBorder) and focus on click unless m_focusOnClick is cleared.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class ListViewItemStyle : IxdalinStyle
    {
        public enum ItemTypeEnum
        {
            Item
        }

        public ItemTypeEnum ItemType { get; }

        public ListViewItemStyle(Control control, ItemTypeEnum itemType, Size size) : base(control, size)
        {
            ItemType = itemType;
        }
    }

    /// <summary>Whether a collapsible menu shows its items.</summary>
    public enum ExpandedState
    {
        Collapsed,
        Expanded
    }

    /// <summary>
    /// The row's look comes from m_style, which is built from this control and its size class.
    /// </summary>
    public class ListItem : Control
    {
        public enum ThemeEnum
        {
            Dark
        }

        public enum ExpandDirection
        {
            Right
        }

        private bool m_selected;
        /// <summary>
        /// This is protected so derived rows can stop a mouse press from taking focus.
        /// </summary>
        protected bool m_focusOnClick = true;
        protected readonly ListViewItemStyle m_style;

        public virtual string IconLeft { get; set; }

        public virtual string IconRight { get; set; }

        public bool BorderAround { get; set; }

        /// <summary>
        /// Every assignment repaints, even when the value is unchanged.
        /// </summary>
        public bool Selected
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                Invalidate();
            }
        }

        public ListItem(string text, ListViewItemStyle.ItemTypeEnum itemType, string iconLeft, string iconRight, IxdalinStyle.Size size)
        {
            // The style must exist before Height and Font, which are read from it.
            m_style = new ListViewItemStyle(this, itemType, size);
            Text = text;
            IconLeft = iconLeft;
            IconRight = iconRight;
            // The height follows the size class, for example Tiny 2 rem and Standard 2.5 rem (32
            // and 40 px at scale 1).
            Height = m_style.Height;
            Font = m_style.FontContent.Font;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (m_focusOnClick)
            {
                Focus();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The whole client area is cleared first: with the highlight colour when selected,
            // else with the style's back colour.
            e.Graphics.Clear(Selected ? IxdalinColors2.IxdalinLightGrayW50 : m_style.BackColor);
            Padding pad = m_style.PaddingContent;
            // Each icon is a square as tall as the row minus its vertical padding. A 40-px row
            // with 4-px padding above and below gives 32-px icons.
            int icon = Height - pad.Vertical;
            int left = pad.Left;
            // A left icon pushes the text start past the icon plus another left padding: 16 + 32 +
            // 16 = 64 px.
            if (!string.IsNullOrEmpty(IconLeft))
            {
                // The image is made for this paint only and disposed once drawn.
                using (Image img = IconManager.GetImageFromIxdalinFont(IconLeft, m_style.ForeColor, icon))
                {
                    e.Graphics.DrawImage(img, left, pad.Top);
                }
                left += icon + pad.Left;
            }
            int right = Width - pad.Right;
            if (!string.IsNullOrEmpty(IconRight))
            {
                // A right icon sits flush against the right padding, and the text area ends where
                // the icon starts.
                right -= icon;
                using (Image img = IconManager.GetImageFromIxdalinFont(IconRight, m_style.ForeColor, icon))
                {
                    e.Graphics.DrawImage(img, right, pad.Top);
                }
            }
            // The text fills the span between the icons. Text too long for it is cut with an
            // ellipsis.
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(left, 0, right - left, Height), m_style.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            // The border is drawn after the content so nothing covers it.
            if (BorderAround)
            {
                PaintBorder(e);
            }
        }

        protected virtual void PaintBorder(PaintEventArgs e)
        {
            using (Pen pen = new Pen(m_style.BorderColor))
            {
                // The outline is 1 px smaller in each dimension so its right and bottom edges stay
                // inside the client area.
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
