/*
 * Replacement (stand-in) for the FlatTabControl component, with the members the program uses: a
 * TabControl that draws its tab headers flat; a caller may hand pens and brushes for a tab
 * (CustomPaintTools), and the headers can be hidden (HeadersVisible).
 */
using System.Drawing;
using System.Windows.Forms;

namespace FlatTabControl
{
    public class FlatTabControl : TabControl
    {
        /// <summary>Pens and brushes to draw one tab header with.</summary>
        public class PaintTools
        {
            public Pen border;
            public Brush background;
            public Brush text;
        }

        public delegate PaintTools CustomPaintToolsDelegate(TabPage tabPage, bool tabSelected, bool tabInEditMode,
            bool mouseDown, bool isMouseHover);

        private bool m_headersVisible = true;
        private Size m_itemSize;

        public FlatTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            m_itemSize = ItemSize;
        }

        /// <summary>Gives the tools for a tab, or null for the default look.</summary>
        public CustomPaintToolsDelegate CustomPaintTools { get; set; }

        /// <summary>Size of a tab header.</summary>
        public Size TabRectSize
        {
            get { return TabCount > 0 ? GetTabRect(0).Size : ItemSize; }
        }

        public bool HeadersVisible
        {
            get { return m_headersVisible; }
            set
            {
                if (m_headersVisible == value) return;
                m_headersVisible = value;
                if (value)
                {
                    Appearance = TabAppearance.Normal;
                    SizeMode = TabSizeMode.Normal;
                    ItemSize = m_itemSize;
                }
                else
                {
                    m_itemSize = ItemSize;
                    Appearance = TabAppearance.FlatButtons;
                    SizeMode = TabSizeMode.Fixed;
                    ItemSize = new Size(0, 1);
                }
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (!m_headersVisible || e.Index < 0 || e.Index >= TabCount) return;
            var page = TabPages[e.Index];
            bool selected = e.Index == SelectedIndex;
            var tools = CustomPaintTools?.Invoke(page, selected, false, false, false);
            var bounds = GetTabRect(e.Index);
            using (var defBack = new SolidBrush(selected ? SystemColors.Window : SystemColors.Control))
            using (var defText = new SolidBrush(SystemColors.ControlText))
            {
                e.Graphics.FillRectangle(tools?.background ?? defBack, bounds);
                TextRenderer.DrawText(e.Graphics, page.Text, Font, bounds,
                    ((tools?.text as SolidBrush)?.Color) ?? defText.Color,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                if (tools?.border != null) e.Graphics.DrawRectangle(tools.border, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }
    }
}
