/*
 * The time ruler above the timeline rows. It holds the visible range (m_time) and the playback
 * position, converts between times and x positions for everything the TLArea paints, and turns
 * mouse input into scrolling (drag) and zooming (wheel around the pointer). A drag raises Scroll
 * with the pixel distance, so the TLArea can shift what it has already drawn. While the user has
 * not touched the scale for ten seconds, a playback position outside the range recentres it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	internal class TLScale : Control
	{
		public delegate void ScrollEvent(int x);
		public new event ScrollEvent Scroll;

		private static readonly TimeSpan[] s_steps =
		{
			TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10),
			TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2),
			TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30),
			TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(3), TimeSpan.FromHours(6),
			TimeSpan.FromHours(12), TimeSpan.FromDays(1), TimeSpan.FromDays(2), TimeSpan.FromDays(7)
		};
		private static readonly TimeSpan s_minLength = TimeSpan.FromSeconds(10);
		private static readonly TimeSpan s_maxLength = TimeSpan.FromDays(31);

		private TLArea m_area;
		private TLAppearance m_appearance;

		/// <summary>Visible range; TLArea reads it directly while painting.</summary>
		public TimeInterval m_time;
		/// <summary>False until the first playback position arrives.</summary>
		public bool m_positionValid = false;
		private DateTime m_position;
		private DateTime m_actionStart = DateTime.MinValue;
		private bool m_dragging;
		private int m_dragX;

		public TLScale(TLArea area, TLAppearance appearance)
		{
			m_area = area;
			m_appearance = appearance;
			DateTime now = DateTime.UtcNow;
			m_time = new TimeInterval(now.AddHours(-1), now);
			Height = 28;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public TimeInterval ActualRange
		{
			get { return m_time; }
		}

		/// <summary>Sets the visible range (zoom); a range shorter than 10 s or longer than 31
		/// days is widened or shortened around its centre.</summary>
		public TimeInterval Range
		{
			get { return m_time; }
			set
			{
				TimeSpan length = value.Length;
				if (length < s_minLength)
					length = s_minLength;
				else if (length > s_maxLength)
					length = s_maxLength;
				m_time = length == value.Length ? value : TimeInterval.FromCenterLength(value.Center, length);
				Invalidate();
			}
		}

		/// <summary>Time of the last user action on the timeline; recentring waits ten seconds
		/// after it.</summary>
		public DateTime ActionStart
		{
			get { return m_actionStart; }
			set { m_actionStart = value; }
		}

		public DateTime Position
		{
			get { return m_position; }
			set
			{
				m_position = value;
				m_positionValid = true;
				if (!m_time.Contains(value) && (DateTime.Now - m_actionStart).TotalSeconds > 10)
				{
					m_time = TimeInterval.FromCenterLength(value, m_time.Length);
				}
				Invalidate();
			}
		}

		public int toX(DateTime time)
		{
			double x = (time - m_time.begin).Ticks * (double)Math.Max(1, Width) / Math.Max(1, m_time.Length.Ticks);
			return (int)Math.Max(int.MinValue / 2, Math.Min(int.MaxValue / 2, Math.Floor(x)));
		}

		public DateTime toTime(int x)
		{
			return m_time.begin.AddTicks((long)(x * (double)m_time.Length.Ticks / Math.Max(1, Width)));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				m_dragging = true;
				m_dragX = e.X;
				m_actionStart = DateTime.Now;
			}
			base.OnMouseDown(e);
		}

		/// <summary>Dragging right shows earlier times: the range moves by the dragged distance.</summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (m_dragging && e.X != m_dragX)
			{
				int dx = e.X - m_dragX;
				m_time = m_time.Add(TimeSpan.FromTicks(-(long)(dx * (double)m_time.Length.Ticks / Math.Max(1, Width))));
				m_dragX = e.X;
				m_actionStart = DateTime.Now;
				if (Scroll != null)
					Scroll(-dx);
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_dragging = false;
			base.OnMouseUp(e);
		}

		/// <summary>Each notch halves (forward) or doubles (back) the range, keeping the time under
		/// the pointer in place.</summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			DateTime anchor = toTime(e.X);
			double factor = e.Delta > 0 ? 0.5 : 2.0;
			long length = (long)(m_time.Length.Ticks * factor);
			if (length < s_minLength.Ticks || length > s_maxLength.Ticks)
				return;
			double share = e.X / (double)Math.Max(1, Width);
			DateTime begin = anchor.AddTicks(-(long)(length * share));
			m_time = new TimeInterval(begin, TimeSpan.FromTicks(length));
			m_actionStart = DateTime.Now;
			Invalidate();
			base.OnMouseWheel(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			TLAppearanceProvider provider = m_area.TLAppearanceProvider;
			g.FillRectangle(provider.BackgroundBrush, ClientRectangle);
			g.DrawLine(provider.SeparatorPen, 0, Height - 1, Width, Height - 1);

			// The tick step is the smallest one that leaves at least 70 pixels between labels.
			TimeSpan step = s_steps[s_steps.Length - 1];
			foreach (TimeSpan candidate in s_steps)
			{
				if (toX(m_time.begin + candidate) - toX(m_time.begin) >= 70)
				{
					step = candidate;
					break;
				}
			}
			string format = step < TimeSpan.FromMinutes(1) ? "HH:mm:ss" : step < TimeSpan.FromDays(1) ? "HH:mm" : "yyyy-MM-dd";
			DateTime tick = new DateTime(m_time.begin.Ticks - m_time.begin.Ticks % step.Ticks, m_time.begin.Kind);
			using (Pen tickPen = new Pen(Color.Gray))
			{
				for (; tick <= m_time.end; tick += step)
				{
					int x = toX(tick);
					g.DrawLine(tickPen, x, Height - 8, x, Height - 1);
					g.DrawString(DateTime.SpecifyKind(tick, DateTimeKind.Utc).ToLocalTime().ToString(format),
						provider.CameraAreaTextFont, provider.CameraAreaTextBrush, x + 2, 2);
				}
			}

			if (m_positionValid && m_time.Contains(m_position))
			{
				int x = toX(m_position);
				g.FillPolygon(provider.HarilineBrush, new[] { new Point(x - 5, Height - 8), new Point(x + 5, Height - 8), new Point(x, Height - 1) });
			}
			base.OnPaint(e);
		}
	}
}
