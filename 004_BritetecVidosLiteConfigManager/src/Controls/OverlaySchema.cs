/*
 * The overlay a snapshot-view page draws over its picture ("overlay" attribute), turned by Rotate
 * degrees about the picture's centre ("rotateoverlay"). The code gives no format for the attribute;
 * chosen here: points "x,y;x,y;..." in fractions (0..1) of the picture, drawn as one closed line.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class OverlaySchema
	{
		public List<PointF> Points { get; } = new List<PointF>();
		public int Rotate { get; set; }

		/// <summary>null when the text holds no point.</summary>
		public static OverlaySchema Parse(string text)
		{
			var schema = new OverlaySchema();
			foreach (string point in (text ?? string.Empty).Split(';'))
			{
				string[] xy = point.Split(',');
				if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
					&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
					schema.Points.Add(new PointF(x, y));
			}
			return schema.Points.Count == 0 ? null : schema;
		}

		public void Draw(Graphics g, Rectangle area)
		{
			if (Points.Count < 2)
				return;
			var state = g.Save();
			g.TranslateTransform(area.X + area.Width / 2f, area.Y + area.Height / 2f);
			g.RotateTransform(Rotate);
			var pts = Points.ConvertAll(p => new PointF((p.X - 0.5f) * area.Width, (p.Y - 0.5f) * area.Height)).ToArray();
			using (var pen = new Pen(Color.Yellow, 2))
				g.DrawPolygon(pen, pts);
			g.Restore(state);
		}
	}
}
