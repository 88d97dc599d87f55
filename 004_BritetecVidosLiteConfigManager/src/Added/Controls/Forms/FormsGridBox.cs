/*
 * The Windows Forms grid box of the privacy-mask page (IGridBox): shows the camera image and the
 * mask areas of Logic (grid units, scaled to the control) and lets the user draw the selected
 * area with the mouse; a mouse-down inside an area selects it. AreaChanged follows each drawing.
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

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_image != null)
                e.Graphics.DrawImage(m_image, ClientRectangle);
            foreach (Area area in Logic.Area)
            {
                if (area == null || (area.X1 == area.X2 && area.Y1 == area.Y2))
                    continue;
                Rectangle r = Rectangle.FromLTRB((int)(Math.Min(area.X1, area.X2) * ScaleX), (int)(Math.Min(area.Y1, area.Y2) * ScaleY),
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
            int x = (int)(e.X / ScaleX), y = (int)(e.Y / ScaleY);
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
            int x = Math.Max(0, Math.Min(Width, e.X)), y = Math.Max(0, Math.Min(Height, e.Y));
            a.X1 = (int)(Math.Min(m_start.X, x) / ScaleX);
            a.Y1 = (int)(Math.Min(m_start.Y, y) / ScaleY);
            a.X2 = (int)(Math.Max(m_start.X, x) / ScaleX);
            a.Y2 = (int)(Math.Max(m_start.Y, y) / ScaleY);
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
