/*
 * The Windows Forms grid box of the privacy-mask page (IGridBox): shows the camera image and the
 * mask areas of Logic (grid cells 1..GridWidth, 1..GridHeight, scaled to the control; the page
 * logic keeps a device's 0-based corner as cell + 1) and lets the user draw the selected area
 * with the mouse; a mouse-down inside an area selects it. AreaChanged follows each drawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class FormsGridBox : Control, IGridBox
    {
        private Image m_image;
        private Point m_start;
        private bool m_drawing;

        public FormsGridBox()
        {
            DoubleBuffered = true;
            BackColor = Color.DimGray;
        }

        public event EventHandler AreaChanged;

        public GridBoxEditorLogic Logic { get; } = new GridBoxEditorLogic();

        /// <summary>Index in Logic.Area that the mouse draws.</summary>
        public int SelectedArea { get; set; }

        public Image Image
        {
            get { return m_image; }
            set { m_image = value; Invalidate(); }
        }

        private float ScaleX => Logic.GridWidth > 0 ? (float)Width / Logic.GridWidth : 1;

        private float ScaleY => Logic.GridHeight > 0 ? (float)Height / Logic.GridHeight : 1;

        /// <summary>The grid cell (from 1) under a pixel of the control.</summary>
        private static int Cell(int pixel, float scale, int cells)
        {
            int cell = Math.Max(1, 1 + (int)(pixel / scale));
            return cells > 0 ? Math.Min(cells, cell) : cell;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_image != null)
                e.Graphics.DrawImage(m_image, ClientRectangle);
            foreach (Area area in Logic.Area)
            {
                if (area == null || (area.X1 == area.X2 && area.Y1 == area.Y2))
                    continue;
                Rectangle r = Rectangle.FromLTRB((int)((Math.Min(area.X1, area.X2) - 1) * ScaleX), (int)((Math.Min(area.Y1, area.Y2) - 1) * ScaleY),
                    (int)(Math.Max(area.X1, area.X2) * ScaleX), (int)(Math.Max(area.Y1, area.Y2) * ScaleY));
                using (Pen pen = new Pen(area.Color, 2))
                    e.Graphics.DrawRectangle(pen, r);
                using (Brush brush = new SolidBrush(area.Color))
                    e.Graphics.DrawString(area.Text, Font, brush, r.Location);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int x = Cell(e.X, ScaleX, Logic.GridWidth), y = Cell(e.Y, ScaleY, Logic.GridHeight);
            for (int i = 0; i < Logic.Area.Length; i++)
            {
                Area a = Logic.Area[i];
                if (a != null && x >= Math.Min(a.X1, a.X2) && x <= Math.Max(a.X1, a.X2) && y >= Math.Min(a.Y1, a.Y2) && y <= Math.Max(a.Y1, a.Y2))
                {
                    SelectedArea = i;
                    return;
                }
            }
            m_start = e.Location;
            m_drawing = SelectedArea < Logic.Area.Length && Logic.Area[SelectedArea] != null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!m_drawing)
                return;
            Area a = Logic.Area[SelectedArea];
            a.X1 = Cell(Math.Min(m_start.X, e.X), ScaleX, Logic.GridWidth);
            a.Y1 = Cell(Math.Min(m_start.Y, e.Y), ScaleY, Logic.GridHeight);
            a.X2 = Cell(Math.Max(m_start.X, e.X), ScaleX, Logic.GridWidth);
            a.Y2 = Cell(Math.Max(m_start.Y, e.Y), ScaleY, Logic.GridHeight);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!m_drawing)
                return;
            m_drawing = false;
            AreaChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
