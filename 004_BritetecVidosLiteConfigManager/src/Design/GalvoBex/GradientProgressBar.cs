/*
 * A progress bar (Value 0..100) drawn as a filled track whose filled
 * part runs from GradientStartColor over GradientMiddleColor to GradientEndColor; with
 * TextVisible the percentage is written on it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
	/// <summary>
	/// A value outside 0..100 is clamped, so 150 gives a full bar and -5 an empty one. Each
	/// assignment repaints the bar, even when the value is unchanged.
	/// </summary>
	public class GradientProgressBar : Control
	{
		private int m_value = 0;
		private bool m_textVisible = false;

		public GradientProgressBar()
		{
			// OnPaint draws the whole control through a buffer, which avoids flicker. ResizeRedraw
			// repaints it on resize, because the filled width depends on Width.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
		}

		public int Value
		{
			get { return m_value; }
			set
			{
				m_value = Math.Max(0, Math.Min(100, value));
				Invalidate();
			}
		}

		public bool TextVisible
		{
			get { return m_textVisible; }
			set
			{
				m_textVisible = value;
				Invalidate();
			}
		}

		public Color TrackColor { get; set; } = IxdalinColors.IxdalinGray25;
		public Color GradientStartColor { get; set; } = Color.White;
		public Color GradientMiddleColor { get; set; } = Color.Gray;
		public Color GradientEndColor { get; set; } = Color.Black;

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			var track = ClientRectangle;
			using (var brush = new SolidBrush(TrackColor))
			{
				g.FillRectangle(brush, track);
			}
			// The multiply comes before the divide, so integer division keeps precision: a 200-px
			// track at 33 gives 6600 / 100 = 66 px. Dividing first would give 0.
			int filled = track.Width * m_value / 100;
			// The gradient is skipped when nothing would be filled. A gradient brush cannot be
			// built on a zero-sized rectangle.
			if (filled > 0 && track.Height > 0)
			{
				// The brush spans the whole track, not just the filled part, so each colour stays
				// at a fixed place. At 50 only the run from the start colour to the middle colour
				// is visible.
				using (var brush = new LinearGradientBrush(track, GradientStartColor, GradientEndColor, LinearGradientMode.Horizontal))
				{
					var blend = new ColorBlend(3);
					blend.Colors = new[] { GradientStartColor, GradientMiddleColor, GradientEndColor };
					blend.Positions = new[] { 0f, 0.5f, 1f };
					brush.InterpolationColors = blend;
					g.FillRectangle(brush, new Rectangle(track.Left, track.Top, filled, track.Height));
				}
			}
			if (m_textVisible)
			{
				// The text is drawn last so it sits over both the track and the fill. It is
				// centred in the whole track, not in the filled part.
				TextRenderer.DrawText(g, m_value + " %", Font, track, ForeColor,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}
	}
}
