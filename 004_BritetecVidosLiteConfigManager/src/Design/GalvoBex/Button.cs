/*
 * Windows Forms button that takes its colors, height, padding and font from a ButtonStyle and
 * paints itself in one of two ways chosen by ColorScheme.ActiveScheme on every paint. The classic
 * path lets the base flat button paint and adds a border. The ReactPrime path draws a rounded
 * shape, image, status dot and text itself. Mouse overrides only set hover and press flags and
 * repaint. SetDisplayStatus recolors through SetColor and supplies the message that turns on the
 * status dot. With AdjustSize on, every text change can raise MinimumSize to fit the measured
 * text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Debug = System.Diagnostics.Debug;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
	/// <summary>
	/// The explicit interface members at the end forward to the base control, so handlers added
	/// through IIxdalinControl or IControl land on the normal control events.
	/// </summary>
	public class Button : System.Windows.Forms.Button, IIxdalinControl, IControl, IStatus
	{
		/// <summary>
		/// Null only until the constructor runs; GetCsButtonType still checks for null.
		/// </summary>
		private ButtonStyle m_style = null; //will be initialized by the constructor
		private bool m_readOnly = false;
		/// <summary>
		/// Shared backing value for Text and Label; both push it into base.Text through UpdateText.
		/// </summary>
		private string m_text = "";
		private bool m_autosize = false;
		/// <summary>
		/// ReactPrime painting draws the status dot only when this is non-empty, whatever Status
		/// holds.
		/// </summary>
		private string m_validationMessage = "";
		private readonly ToolTip m_statusToolTip = new ToolTip() { ShowAlways = true };
		private ControlStatus m_status = ControlStatus.NoStatus;
		/// <summary>
		/// The hover and press flags are read by GetCurrentControlState.
		/// </summary>
		private bool m_isHovered = false;
		private bool m_isPressed = false;

		public event EventHandler ReadOnlyChanged;

		/// <summary>
		/// ermöglicht das dynamische setzen der defaultchars im designer
		/// </summary>
		private int m_defaultChars = -1;

		/// <summary>
		/// Alignment of the image within the button's client area.
		/// Default is MiddleCenter.
		/// </summary>
		private ContentAlignment m_imageAlign = ContentAlignment.MiddleCenter;

		/// <summary>
		/// The setter first drops the minimum width to 0 and then reruns the sizing, because
		/// Button_TextChanged on its own only ever raises MinimumSize.Width.
		/// </summary>
		public int DefaultChars
		{
			get { return m_defaultChars; }
			set
			{
				m_defaultChars = value;
				this.MinimumSize = new Size(0, this.MinimumSize.Height);
				Button_TextChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Writing base.Text raises TextChanged, which runs Button_TextChanged for auto sizing.
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				m_text = value;
				UpdateText();
			}
		}

		public IxdalinStyle Style
		{
			get { return m_style; }
		}

		/// <summary>
		/// updates the control's text according to the button's set text
		/// </summary>
		private void UpdateText()
		{
			base.Text = m_text;
		}

		/// <summary>
		/// Same effect as setting Text, plus an explicit repaint.
		/// </summary>
		public string Label
		{
			get { return m_text; }
			set
			{
				m_text = value;
				UpdateText();
				Invalidate();
			}
		}

		/// <summary>
		/// The event and the repaint happen only when the value actually changes.
		/// </summary>
		public bool ReadOnly
		{
			get { return m_readOnly; }
			set
			{
				if (value != m_readOnly)
				{
					m_readOnly = value;
					ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The private setter recolors at once through SetColor; outside code changes it only via
		/// SetDisplayStatus.
		/// </summary>
		public ControlStatus Status
		{
			get { return m_status; }
			private set
			{
				m_status = value;
				SetColor();
			}
		}

		public bool HasStatusArea
		{
			get { return false; }
		}

		/// <summary>
		/// These hide the base properties: the getters report fixed values and the setters ignore
		/// input. The constructor sets the real base values, and code that goes through a
		/// System.Windows.Forms.Button reference still reaches the base properties.
		/// </summary>
		public new bool UseVisualStyleBackColor { get { return false; } set { return; } }
		public new FlatStyle FlatStyle { get { return FlatStyle.Flat; } set { return; } }
		/// <summary>
		/// Setting the value reruns the text sizing; turning it off does not shrink an already
		/// raised MinimumSize.
		/// </summary>
		public bool AdjustSize
		{
			get { return m_autosize; }
			set
			{
				m_autosize = value;
				Button_TextChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Show focus rectangle only in ReactPrime color scheme.
		/// </summary>
		protected override bool ShowFocusCues
		{
			get { return ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime; }
		}

		/// <summary>
		/// Gets or sets the alignment of the image within the button's client area.
		/// Uses standard .NET ContentAlignment enum.
		/// Default is MiddleCenter.
		/// </summary>
		public ContentAlignment ImageAlign
		{
			get { return m_imageAlign; }
			set
			{
				m_imageAlign = value;
				Invalidate();
			}
		}

		public Button() : this(ButtonStyle.ButtonType.Secondary, IxdalinStyle.Size.Tiny) { }

		/// <summary>
		/// The ButtonStyle must exist before Height and Font are read from it and before the
		/// TextChanged handler, which reads m_style, is attached. UserPaint hands all drawing to
		/// OnPaint.
		/// </summary>
		public Button(ButtonStyle.ButtonType type = ButtonStyle.ButtonType.Secondary, IxdalinStyle.Size size = IxdalinStyle.Size.Tiny)
			: base()
		{
			base.UseVisualStyleBackColor = false;
			base.FlatStyle = FlatStyle.Flat;

			TextAlign = ContentAlignment.MiddleCenter;

			m_style = new ButtonStyle(this, type, size);
			// Any later style change recolors the button through SetColor.
			m_style.SetStyleChangedhandler((s) => { SetColor(); });
			Height = this.m_style.Height;
			Font = m_style.FontContent.Font;

			TextChanged += Button_TextChanged;

			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Walks up the Parent chain recursively and returns the first ContainerControl, or null
		/// when the top is reached without one.
		/// </summary>
		private ContainerControl GetCC(Control control)
		{
			if (control == null) return null;
			if (control is ContainerControl) return control as ContainerControl;
			return GetCC(control.Parent);
		}

		/// <summary>
		/// The checks run in priority order: a button that is pressed while read-only reports
		/// ReadOnly, and one that is disabled reports Disabled whatever the other flags hold.
		/// </summary>
		private IxdalinStyle.ControlStateFlags GetCurrentControlState()
		{
			if (!Enabled)
			{
				return IxdalinStyle.ControlStateFlags.Disabled;
			}

			if (ReadOnly)
			{
				return IxdalinStyle.ControlStateFlags.ReadOnly;
			}

			if (m_isPressed)
			{
				return IxdalinStyle.ControlStateFlags.Active;
			}

			if (m_isHovered)
			{
				return IxdalinStyle.ControlStateFlags.Hover;
			}

			return IxdalinStyle.ControlStateFlags.Normal;
		}

		/// <summary>
		/// Maps the internal ButtonStyle.ButtonType to the ColorScheme's CSButtonType.
		/// </summary>
		private CSButtonType GetCsButtonType()
		{
			// A missing style and any unlisted type both map to Secondary.
			if (m_style == null) return CSButtonType.Secondary;
			switch (m_style.m_buttonType)
			{
				case ButtonStyle.ButtonType.Primary:
					return CSButtonType.Primary;
				case ButtonStyle.ButtonType.Secondary:
					return CSButtonType.Secondary;
				case ButtonStyle.ButtonType.Tertiary:
					return CSButtonType.Tertiary;
				default:
					return CSButtonType.Secondary;
			}
		}

		/// <summary>
		/// Gets the color for the current status (used for status indicator).
		/// </summary>
		private Color GetStatusColor(Color baseColor)
		{
			// The ChangedFromDefault bit is masked off, so a status carrying only that bit counts
			// as NoStatus and keeps the base color.
			ControlStatus status = m_status & ~ControlStatus.ChangedFromDefault;
			if (status == ControlStatus.NoStatus)
				return baseColor;
			
			return ColorScheme.GetControlStatusColor(status, baseColor);
		}

		/// <summary>
		/// Calculates the rectangle for drawing the image based on the button's client area,
		/// image size, and the configured alignment.
		/// </summary>
		/// <param name="clientRect">The button's client rectangle.</param>
		/// <param name="imageSize">The size of the image.</param>
		/// <returns>A Rectangle specifying where to draw the image.</returns>
		private Rectangle GetImageRectangle(Rectangle clientRect, Size imageSize)
		{
			// Integer division floors the centered offsets. For example, a 100x30 client with a
			// 16x16 image and MiddleRight gives x = 100 - 16 = 84 and y = (30 - 16) / 2 = 7. An
			// image larger than the client gets negative offsets.
			int imageX = clientRect.X, imageY = clientRect.Y; // Initialize to top-left

			// Horizontal Alignment
			switch (m_imageAlign)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					imageX = clientRect.X;
					break;
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					imageX = clientRect.X + (clientRect.Width - imageSize.Width) / 2;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					imageX = clientRect.Right - imageSize.Width;
					break;
			}

			// Vertical Alignment
			switch (m_imageAlign)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					imageY = clientRect.Y;
					break;
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					imageY = clientRect.Y + (clientRect.Height - imageSize.Height) / 2;
					break;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					imageY = clientRect.Bottom - imageSize.Height;
					break;
			}

			return new Rectangle(imageX, imageY, imageSize.Width, imageSize.Height);
		}

		/// <summary>
		/// Setting the mouse-down and mouse-over colors equal to BackColor keeps the base flat
		/// painting from shading on hover or press. The border color follows the final fore color,
		/// and the classic path draws its border with it.
		/// </summary>
		private void SetColor()
		{
			BackColor = m_style.BackColor;
			FlatAppearance.BorderSize = 0; // Keep border size 0, our custom drawing will handle border
			FlatAppearance.CheckedBackColor = Color.Transparent;
			FlatAppearance.MouseDownBackColor = BackColor;
			FlatAppearance.MouseOverBackColor = BackColor;

			// Determine the foreground color based on state, prioritizing custom status
			Color foreColor = m_style.ForeColor;
			// As in GetStatusColor, only a real status overrides the style's fore color.
			ControlStatus status = m_status & ~ControlStatus.ChangedFromDefault; // Mask out internal flags for display choice

			if (status != ControlStatus.NoStatus)
			{
				foreColor = IxdalinStyle.ColorByState(status, foreColor);
			}

			ForeColor = foreColor;
			FlatAppearance.BorderColor = foreColor;

			// At the end, trigger a repaint to apply the new styles
			Invalidate();
		}

		/// <summary>
		/// this method sets the display status and a status message that that will be shown in a tooltip,
		/// is called parent container control
		/// </summary>
		/// <param name="state"></param>
		/// <param name="message"></param>
		public void SetDisplayStatus(ControlStatus state, string message)
		{
			// Status is set first, so the recolor runs before the message that enables the status
			// dot is stored.
			Status = state;
			m_validationMessage = message;
			m_statusToolTip.SetToolTip(this, message);
			this.Invalidate();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			m_isHovered = true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_isHovered = false;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			base.OnMouseDown(mevent);
			m_isPressed = true;
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			base.OnMouseUp(mevent);
			m_isPressed = false;
			Invalidate();
		}

		/// <summary>
		/// Only ReactPrime shows focus cues, so only there does a focus change need a repaint.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime)
			{
				Invalidate();
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			if (ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime)
			{
				Invalidate();
			}
		}

		/// <summary>
		/// With AdjustSize on, the width is the measured text plus horizontal padding, raised to a
		/// floor. For example, Font.Size 10 gives a floor of 125; text measuring 60 with padding 8
		/// and 8 gives 76, so MinimumSize becomes 125 wide and the style height tall.
		/// </summary>
		private void Button_TextChanged(object sender, EventArgs e)
		{
			if (AdjustSize)
			{
				int w = (int)Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice.MeasureString.MeasureStringAndFont(Text, Font).Width + m_style.PaddingContent.Left + m_style.PaddingContent.Right;

				int defaultwidth = (int)(12.5 * Font.Size); //not might be invalid if languages have drastically different text sizes

				if (DefaultChars > 0)
				{
					// A positive DefaultChars replaces the 12.5-character floor with the width
					// WinUtil reports for that many characters.
					float chars; WinUtil.TryGetSizeFloat(DefaultChars + "chars", out chars);
					defaultwidth = (int)chars;
				}

				w = Math.Max(w, defaultwidth); //min width should be around 12.5 characters

				//settings min size to max width if current width ist smaller
				if (MinimumSize.Width < w)
				{
					MinimumSize = new Size(w, m_style.Height);
				}
			}
		}

		/// <summary>
		/// The scheme is checked on every paint, so switching schemes takes effect at the next
		/// repaint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pevent)
		{
			// Handle ReactPrime scheme
			if (ColorScheme.ActiveScheme == ColorSchemeEn.ReactPrime)
			{
				PaintReactPrime(pevent);
				return;
			}

			// Original classic implementation (REACT blue)
			PaintClassic(pevent);
		}

		/// <summary>
		/// Original classic button rendering (REACT blue)
		/// </summary>
		private void PaintClassic(PaintEventArgs pevent)
		{
			// An enabled button is painted by the base flat painting with the FlatAppearance
			// colors from SetColor. A disabled one is cleared and its text is drawn by hand below.
			if (Enabled)
			{
				// Let base class paint the button
				base.OnPaint(pevent);
			}
			else
			{
				// If disabled, we manually clear the background
				pevent.Graphics.Clear(BackColor);
			}

			// Disabled and Secondary buttons get a 1-pixel border. Width and height minus 1 keep
			// the right and bottom edges inside the client area.
			if (!Enabled || m_style.m_buttonType == ButtonStyle.ButtonType.Secondary)
			{
				// Draw a simple dark rectangle as border
				using (Pen borderPen = new Pen(FlatAppearance.BorderColor, 1))
				{
					Rectangle rect = new Rectangle(
						0,
						0,
						Size.Width - 1,
						Size.Height - 1);
					pevent.Graphics.DrawRectangle(borderPen, rect);
				}
			}

			if (!Enabled)
			{
				Rectangle newtargetrect = new Rectangle(ClientRectangle.Location, ClientRectangle.Size);
				// Inflate grows the rectangle by 2 pixels on every side, so centered text stays
				// centered while getting a little more room to wrap.
				newtargetrect.Inflate(2, 2); //offset text a little bit
				TextRenderer.DrawText(pevent.Graphics, Text, Font, newtargetrect, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
			}
		}

		/// <summary>
		/// REACT Prime rendering with professional, subtle styling
		/// Maintains classic colors and borders, adds subtle focus ring and refined shapes
		/// </summary>
		private void PaintReactPrime(PaintEventArgs pevent)
		{
			// The background is cleared to the effective parent color, then the rounded fill,
			// border, image, status dot and text are drawn in that order, each later layer on top.
			Graphics g = pevent.Graphics;

			// Enable anti-aliasing for smooth edges
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

			// ColorScheme-controlled button styling
			Color backGroundColor = m_style.BackColor;
			Color borderColor = m_style.BorderColor;
			int borderRadius = ColorScheme.BorderRadius;

			// Define the button rectangle (with padding for focus ring)
			Rectangle buttonRect = new Rectangle(0, 0, Width - 1, Height - 1);

			// Check if we should show focus ring (only when Focused and theme allows it)
			bool isFocused = this.Focused && ColorScheme.FocusRingWidth > 0;

			// Fill background with parent color first (clear)
			g.Clear(GetEffectiveParentBackground());

			// Draw focus ring ONLY if theme allows it
			if (isFocused)
			{
				// The ring rectangle extends the button by the ring width on each side, and the
				// radius grows by the same amount so the curve keeps the same center as the
				// button's corners.
				int focusRingWidth = ColorScheme.FocusRingWidth;
				Rectangle focusRingRect = new Rectangle(
					buttonRect.X - focusRingWidth,
					buttonRect.Y - focusRingWidth,
					buttonRect.Width + focusRingWidth * 2,
					buttonRect.Height + focusRingWidth * 2);

				using (GraphicsPath focusPath = CreateRoundedRectanglePath(focusRingRect, borderRadius + focusRingWidth))
				{
					using (Pen focusPen = new Pen(ColorScheme.FocusRing, focusRingWidth * 2))
					{
						g.DrawPath(focusPen, focusPath);
					}
				}
			}

			// Draw rounded rectangle background
			if (backGroundColor != Color.Transparent)
			{
				using (GraphicsPath buttonPath = CreateRoundedRectanglePath(buttonRect, borderRadius))
				{
					using (SolidBrush backgroundBrush = new SolidBrush(backGroundColor))
					{
						g.FillPath(backgroundBrush, buttonPath);
					}
				}
			}

			// Draw subtle border
			if (borderColor != Color.Transparent)
			{
				using (GraphicsPath buttonPath = CreateRoundedRectanglePath(buttonRect, borderRadius))
				{
					using (Pen borderPen = new Pen(borderColor,1))
					{
						g.DrawPath(borderPen, buttonPath);
					}
				}
			}

            // Draw Image if set, positioned according to ImageAlign
            if (Image != null)
            {
                // The image is placed in the full client rectangle, not the 1-pixel-smaller button
                // outline.
                Rectangle imageRect = GetImageRectangle(ClientRectangle, Image.Size);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                if (Enabled)
                {
                    g.DrawImage(Image, imageRect);
                }
                else
                {
                    // When disabled, the image is drawn through ControlPaint.DrawImageDisabled
                    // against the button's background color.
                    ControlPaint.DrawImageDisabled(g, Image, imageRect.X, imageRect.Y, backGroundColor);
                }
            }

            // Draw status indicator (small colored circle for validation status)
            if (!string.IsNullOrEmpty(m_validationMessage))
            {
                DrawStatusIndicator(g, buttonRect, borderRadius);
            }

            // Draw text centered within the button bounds
            Rectangle newtargetrect = new Rectangle(ClientRectangle.Location, ClientRectangle.Size);
            newtargetrect.Inflate(2, 2); //offset text a little bit
            // Unlike the classic disabled text, text that does not fit here is cut off with an
            // ellipsis.
            TextRenderer.DrawText(pevent.Graphics, Text, Font, newtargetrect, ForeColor,
                TextFormatFlags.EndEllipsis |
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

		/// <summary>
		/// Calculate text rectangle with padding
		/// </summary>
		private Rectangle CalculateTextRectWithPadding(Padding basePadding, Font font, string text)
		{
			// Apply padding
			Padding padding = basePadding;

			// Return Rectangle with x and y at padding top-left, width minus horizontal padding, height minus vertical padding
			if (Height < m_style.Height)
			{
				// A button shorter than its style height drops vertical padding. For example, a
				// 100x20 client with padding 8 left and right and 4 top and bottom gives (8, 4,
				// 84, 12), or (8, 0, 84, 20) when the padding is dropped.
				padding.Top = 0;
				padding.Bottom = 0;
			}
			return new Rectangle(ClientRectangle.X + padding.Left, ClientRectangle.Y + padding.Top, ClientRectangle.Width - padding.Horizontal, ClientRectangle.Height - padding.Vertical);
		}

		/// <summary>
		/// Gets the effective background color by traversing the parent container hierarchy.
		/// This is critical for WinForms transparent controls - they must match their container's color.
		/// </summary>
		private Color GetEffectiveParentBackground()
		{
			// The first pass returns the nearest ancestor with a fully opaque BackColor. The type
			// and name checks are reached only when no ancestor has one, and the scheme's main
			// background is the last resort.
			Control current = this.Parent;

			// Walk up the hierarchy to find the first opaque background
			while (current != null)
			{
				if (current.BackColor != Color.Transparent && current.BackColor.A == 255)
				{
					return current.BackColor; // Opaque background found
				}

				current = current.Parent;
			}

			// Check for GroupBox and TabPage
			current = this.Parent;
			while (current != null)
			{
                if (current is GroupBox || current.GetType().Name.Contains("GroupBox"))
                {
                    return ColorScheme.GroupBoxBackColor;
                }
                if (current is TabPage || current.GetType().Name.Contains("TabPage"))
                {
                    return ColorScheme.TabPageBackgroundColor;
                }

                current = current.Parent;
            }

			// Fallback to main background
			return ColorScheme.BackGroundColor;
		}

		/// <summary>
		/// Draws a small validation status indicator (colored circle)
		/// </summary>
		private void DrawStatusIndicator(Graphics g, Rectangle bounds, int borderRadius)
		{
			// An 8-pixel circle inset 4 pixels from the top-right corner. For example, bounds 0 to
			// 99 wide give x = 99 - 8 - 4 = 87 and y = 4. Unlike GetStatusColor, this passes the
			// full Status with Gray as the base color.
			int statusSize = 8;
			int statusMargin = 4;
			Rectangle statusRect = new Rectangle(
				bounds.Right - statusSize - statusMargin,
				bounds.Top + statusMargin,
				statusSize,
				statusSize);

			using (SolidBrush statusBrush = new SolidBrush(
				ColorScheme.GetControlStatusColor(Status, Color.Gray)))
			{
				g.FillEllipse(statusBrush, statusRect);
			}
		}

		/// <summary>
		/// Creates a rounded rectangle GraphicsPath using 90-degree arc segments
		/// </summary>
		private System.Drawing.Drawing2D.GraphicsPath CreateRoundedRectanglePath(
			Rectangle bounds, int radius)
		{
			// A radius of 0 or less yields a plain rectangle. Otherwise the diameter is capped at
			// the width and height, so a radius of 20 on a 29-pixel-high rectangle gives a
			// diameter of 29 and fully round ends. The arcs start at 180, 270, 0 and 90 degrees
			// and run clockwise, and CloseFigure joins the last arc back to the first.
			System.Drawing.Drawing2D.GraphicsPath path =
				new System.Drawing.Drawing2D.GraphicsPath();

			if (radius <= 0)
			{
				path.AddRectangle(bounds);
				return path;
			}

			int diameter = radius * 2;
			if (diameter > bounds.Width) diameter = bounds.Width;
			if (diameter > bounds.Height) diameter = bounds.Height;

			// Top-left corner
			path.AddArc(bounds.X, bounds.Y, diameter, diameter, 180, 90);
			
			// Top-right corner
			path.AddArc(bounds.Right - diameter, bounds.Y, diameter, diameter, 270, 90);
			
			// Bottom-right corner
			path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
			
			// Bottom-left corner
			path.AddArc(bounds.X, bounds.Bottom - diameter, diameter, diameter, 90, 90);
			
			path.CloseFigure();

			return path;
		}

		/// <summary>
		/// Gets the color array index for the given button state
		/// </summary>
		private int GetStateIndex(IxdalinStyle.ControlStateFlags state)
		{
			// Map ControlStateFlags to color array indices
			switch (state)
			{
				// Normal, Hover, Active, Disabled and ReadOnly map to 0 to 4; any other value
				// falls back to 0.
				case IxdalinStyle.ControlStateFlags.Normal:
					return 0;
				case IxdalinStyle.ControlStateFlags.Hover:
					return 1;
				case IxdalinStyle.ControlStateFlags.Active:
					return 2;
				case IxdalinStyle.ControlStateFlags.Disabled:
					return 3;
				case IxdalinStyle.ControlStateFlags.ReadOnly:
					return 4;
				default:
					return 0;
			}
		}

		#region Explicit Interface Implementations
		/// <summary>
		/// Each explicit event adds and removes handlers on the matching base event.
		/// </summary>
		event EventHandler IIxdalinControl.GotFocus { add { base.GotFocus += value; } remove { base.GotFocus -= value; } }
		event EventHandler IIxdalinControl.LostFocus { add { base.LostFocus += value; } remove { base.LostFocus -= value; } }
		event MouseEventHandler IIxdalinControl.MouseDown { add { base.MouseDown += value; } remove { base.MouseDown -= value; } }
		event MouseEventHandler IIxdalinControl.MouseUp { add { base.MouseUp += value; } remove { base.MouseUp -= value; } }
		event MouseEventHandler IIxdalinControl.MouseMove { add { base.MouseMove += value; } remove { base.MouseMove -= value; } }
		event EventHandler IIxdalinControl.MouseLeave { add { base.MouseLeave += value; } remove { base.MouseLeave -= value; } }
		event EventHandler IIxdalinControl.MouseEnter { add { base.MouseEnter += value; } remove { base.MouseEnter -= value; } }
		event EventHandler IIxdalinControl.EnabledChanged { add { base.EnabledChanged += value; } remove { base.EnabledChanged -= value; } }
		event EventHandler IControl.TextChanged { add { base.TextChanged += value; } remove { base.TextChanged -= value; } }
		event EventHandler IControl.Click { add { base.Click += value; } remove { base.Click -= value; } }
		/// <summary>
		/// The explicit properties read and write the base control's values directly.
		/// </summary>
		bool IControl.Enabled { get { return base.Enabled; } set { base.Enabled = value; } }
		int IControl.Height { get { return base.Height; } set { base.Height = value; } }
		int IControl.Left { get { return base.Left; } set { base.Left = value; } }
		string IControl.Name { get { return base.Name; } set { base.Name = value; } }
		int IControl.Top { get { return base.Top; } set { base.Top = value; } }
		int IControl.Width { get { return base.Width; } set { base.Width = value; } }
		#endregion
	}
}
