/*
 * An
 * on/off toggle switch with a label to its right. A click flips Checked and raises CheckedChanged.
 * With AutoFitWidth, GetPreferredSize is wide enough for the track and the whole label.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
	public class InputSwitch : Control
	{
		private bool m_checked = false;
		private string m_label = "";

		public event EventHandler CheckedChanged;

		public InputSwitch()
		{
			// Painting is done entirely in OnPaint with double buffering. ResizeRedraw repaints on
			// resize so the track and label stay centred.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
		}

		public bool Checked
		{
			get { return m_checked; }
			set
			{
				// Assigning the current value does nothing, so CheckedChanged fires only on a real
				// change.
				if (m_checked == value) { return; }
				m_checked = value;
				Invalidate();
				CheckedChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public string Label
		{
			get { return m_label; }
			set
			{
				// Null is stored as "", so the measuring and drawing calls always get a string.
				m_label = value ?? "";
				Invalidate();
			}
		}

		public bool AutoFitWidth { get; set; }

		/// <summary>
		/// At scale 1 the track is 2.5 rem × 1.25 rem, which is 40 × 20 px.
		/// </summary>
		private int TrackWidth => WinUtil.REM_2 + WinUtil.REM_0_5;
		private int TrackHeight => WinUtil.REM_1 + WinUtil.REM_0_25;

		public override Size GetPreferredSize(Size proposedSize)
		{
			Size text = TextRenderer.MeasureText(m_label, Font);
			// At scale 1 with a 60-px label this gives 40 + 8 + 60 = 108. The height is the taller
			// of the track and the text, plus 4.
			int width = AutoFitWidth ? TrackWidth + WinUtil.REM_0_5 + text.Width : Width;
			return new Size(width, Math.Max(TrackHeight, text.Height) + WinUtil.REM_0_25);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// Taking focus lets a later Space press reach OnKeyDown.
			Focus();
			Checked = !Checked;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Space) { Checked = !Checked; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// The track is centred vertically: with Height 30 and a track 20 high, top is 5.
			int top = (Height - TrackHeight) / 2;
			var track = new Rectangle(0, top, TrackWidth, TrackHeight);
			Color trackColor = m_checked ? IxdalinColors2.IxdalinLightBlue : IxdalinColors.IxdalinGray25;
			if (!Enabled) { trackColor = IxdalinColors2.IxdalinLightGrayW50; }
			using (var path = new GraphicsPath())
			using (var brush = new SolidBrush(trackColor))
			{
				// Two half-circles, each with a diameter equal to the track height, make the
				// rounded ends. The left one sweeps 90°→270° and the right one 270°→90°.
				// CloseFigure joins them with straight edges.
				int d = track.Height;
				path.AddArc(track.Left, track.Top, d, d, 90, 180);
				path.AddArc(track.Right - d, track.Top, d, d, 270, 180);
				path.CloseFigure();
				g.FillPath(brush, path);
			}
			// The knob is inset 2 px on every side: a 20-px track gives a 16-px knob, at x = 22
			// when checked and x = 2 when not.
			int knob = TrackHeight - 4;
			int knobLeft = m_checked ? track.Right - knob - 2 : track.Left + 2;
			g.FillEllipse(Brushes.White, knobLeft, top + 2, knob, knob);
			// Math.Max keeps the label width at 0 or more when the control is narrower than the
			// track and gap.
			var textRect = new Rectangle(TrackWidth + WinUtil.REM_0_5, 0, Math.Max(0, Width - TrackWidth - WinUtil.REM_0_5), Height);
			TextRenderer.DrawText(g, m_label, Font, textRect, Enabled ? ForeColor : SystemColors.GrayText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}
}
