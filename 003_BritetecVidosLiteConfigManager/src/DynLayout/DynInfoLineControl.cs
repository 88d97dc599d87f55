/*
 * A one-line message with an icon in
 * front (InfoLineIcon) on a coloured background, as the Remote Portal login dialog shows its errors
 * and notes. A clickable line shows the hand cursor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class DynInfoLineControl : Control
	{
		private string m_message = string.Empty;
		private InfoLineIcon m_icon = InfoLineIcon.None;

		public DynInfoLineControl(bool clickable)
		{
			// User painting with double buffering, and a redraw on every resize so the icon and
			// text are laid out again.
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			Cursor = clickable ? Cursors.Hand : Cursors.Default;
		}

		public string Message
		{
			get => m_message;
			// Null is stored as an empty string, so painting always has text to draw.
			set { m_message = value ?? string.Empty; Invalidate(); }
		}

		public InfoLineIcon Icon
		{
			get => m_icon;
			set { m_icon = value; Invalidate(); }
		}

		public Color CustomBackColor
		{
			get => BackColor;
			set => BackColor = value;
		}

		/// <summary>
		/// Pairs of enum values share one system icon. None, or any unlisted value, gives null, and
		/// then no icon is drawn.
		/// </summary>
		private static Icon SystemIcon(InfoLineIcon icon)
		{
			switch (icon)
			{
				case InfoLineIcon.Asterix:
				case InfoLineIcon.Information:
					return SystemIcons.Information;
				case InfoLineIcon.Error:
				case InfoLineIcon.Stop:
					return SystemIcons.Error;
				case InfoLineIcon.Exclamation:
				case InfoLineIcon.Warning:
					return SystemIcons.Warning;
				case InfoLineIcon.Question:
					return SystemIcons.Question;
				default:
					return null;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int left = 4;
			Icon icon = SystemIcon(m_icon);
			if (icon != null)
			{
				// The icon is at most 24 pixels square and vertically centred. Example: Height 20
				// gives size 16 at y 2, and the text then starts at 4 + 16 + 6 = 26.
				int size = System.Math.Min(Height - 4, 24);
				e.Graphics.DrawIcon(icon, new Rectangle(left, (Height - size) / 2, size, size));
				left += size + 6;
			}
			// The text fills the rest of the width, wraps, and is cut with an ellipsis when it
			// does not fit.
			TextRenderer.DrawText(e.Graphics, m_message, Font, new Rectangle(left, 0, Width - left, Height), ForeColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
		}
	}
}
