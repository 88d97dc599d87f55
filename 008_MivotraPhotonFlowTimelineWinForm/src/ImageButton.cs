/*
 * Draws a button from an image strip whose tile is chosen by state. Tiles 0 to 3 are normal,
 * hover, pressed and disabled, and tiles 4 to 7 are the same states while checked. Mouse handlers
 * update mouseDown, mouseOver and mouseHover. UpdateState turns these into ButtonDown and ButtonUp
 * events on entering or leaving the pressed state, and UpdateImage sets ImageIndex on the
 * ImageControl base. Checkable buttons toggle Checked on a completed click.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	[ToolboxBitmap(typeof(System.Windows.Forms.Button))]
	public class ImageButton : ImageControl, System.Windows.Forms.IButtonControl
	{
		#region Construction

		public ImageButton()
			: base()
		{
			// Disabling the standard click styles leaves clicks to OnMouseUp, which calls OnClick
			// only when the press ends over the button.
			this.SetStyle(ControlStyles.StandardDoubleClick, false);
			this.SetStyle(ControlStyles.StandardClick, false);
		}

		public ImageButton(Image image, Image icon, int tileCount)
			: this()
		{
			// The strip is cloned before the icon is drawn on it, so the caller's image is not
			// changed; without an icon the image is used as is.
			if (icon != null)
			{
				this.images.RawImageSet = (Image)image.Clone();
				// Setting ImageCount resizes the control to one tile, so Width below is the tile
				// width. Example: a 160-pixel strip of 8 tiles and a 16-pixel icon give x = 2,
				// then 22, 42 and so on.
				ImageCount = tileCount;
				
				Graphics g = Graphics.FromImage(this.images.RawImageSet);
				int x = (this.Width - icon.Width) / 2;
				int y = (this.Height - icon.Height) / 2;

				for (int i = 0; i < tileCount; i++)
				{
					// Tile 2 (pressed) and tiles 5 to 7 (checked hover, pressed and disabled) draw
					// the icon one pixel down and right.
					int offset = (i == 2 || i > 4) ? 1:0;

					g.DrawImage(icon, x + offset, y + offset);
					x += this.Width;
				}
				g.Dispose();
			} 
			else
			{
				this.images.RawImageSet = image;
				ImageCount = tileCount;
			}
		}

		protected override void Dispose(bool disposing)
		{
            base.Dispose(disposing);
        }

		public Image ImageSet
		{
			get { return this.images.RawImageSet; }
			// Setting the strip recomputes the region or size.
			set { this.images.RawImageSet = value; UpdateRegion(); }
		}

		#endregion

		#region Enumeration

		protected enum ButtonState
		{
			Normal,
			Hover,
			Pressed,
			Disabled
		}


		#endregion

		#region Abilities

		[DefaultValue(false)]
		public bool Checkable
		{
			get { return checkable; }
			set 
			{
				checkable = value;
				// Turning Checkable off also clears Checked.
				if (!checkable)
				{
					this.Checked = false;
				}
			}
		}

		[DefaultValue(false)]
		public bool Checked
		{
			get { return buttonChecked; }
			set 
			{ 
				// A non-checkable button is never checked.
				if (this.Checkable)
				{
					if (buttonChecked != value)
					{
						buttonChecked = value;
						
						UpdateImage();
						Invalidate();
					}
				}
				else
				{
					buttonChecked = false;
				}
			}
		}

		#endregion

		#region Events

        public event System.EventHandler ButtonDown;
		public event System.EventHandler ButtonUp;

		#endregion

		#region Event handlers

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// The check state at press time lets OnMouseUp and OnClick work out the toggle.
				checkStateOnMouseDown = Checked;

				mouseDown = true;
				mouseOver = true;

				UpdateState();
			}

			base.OnMouseDown(e);
		}

        /// <summary>
        /// Ends a press without a click; this raises ButtonUp if the button was shown pressed and
        /// is not checked.
        /// </summary>
        public void Release()
        {
            this.mouseDown = false;
            this.mouseOver = false;

            UpdateState();
        }

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				if (this.Checkable)
				{
					// If nothing changed Checked during the press, it is cleared here, and a
					// completed click then sets it to the opposite of the press-time state.
					// Example: pressed while unchecked gives false here, then true from OnClick;
					// pressed while checked gives false, which stays false.
					if (checkStateOnMouseDown == this.Checked)
					{
						this.Checked = false;
					}
				}

				if (mouseDown && mouseOver)
				{
					OnClick(EventArgs.Empty);
				}

				mouseDown = false;
				mouseOver = false;

				UpdateState();
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// Only while the button is held does leaving or re-entering it change mouseOver, and
			// so the pressed look. A non-rectangular Region is tested when one is set.
			if (mouseDown)
			{
				bool oldState = mouseOver;

				if (Region == null)
				{
					mouseOver = ClientRectangle.Contains(e.X, e.Y);
				}
				else
				{
					mouseOver = Region.IsVisible(e.X, e.Y);
				}

				if (mouseOver != oldState)
				{
					UpdateState();
				}
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			mouseHover = true;

			base.OnMouseEnter(e);

			UpdateState();
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			mouseHover = false;

			base.OnMouseLeave(e);

			UpdateState();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);

			UpdateState();
		}
        #endregion

        #region Invokations
        protected virtual void OnButtonDown()
        {
            if (ButtonDown != null)
                ButtonDown(this, EventArgs.Empty);
        }

        protected virtual void OnButtonUp()
        {
            if (ButtonUp != null)
                ButtonUp(this, EventArgs.Empty);
        }

		#endregion

		#region Virtual methods

		protected ButtonState State
		{
			// Pressed depends on mouseOver, which is set only while the left button is down, so
			// hovering alone gives Hover.
			get
			{
				if (!Enabled)
				{
					return ButtonState.Disabled;
				}

				if (mouseOver)
				{
					return ButtonState.Pressed;
				}

				if (mouseHover)
				{
					return ButtonState.Hover;
				}

				return ButtonState.Normal;
			}
		}


		private void UpdateState()
		{
			// Events fire only when State changes from its value at the last call, and are
			// suppressed while a checkable button is checked.
			if (oldState != ButtonState.Pressed && State == ButtonState.Pressed)
			{
				if (!Checkable || !Checked)
				{
					OnButtonDown();
				}
			}
			else if (oldState == ButtonState.Pressed && State != ButtonState.Pressed)
			{
				if (!Checkable || !Checked)
				{
					OnButtonUp();
				}
			}

			oldState = State;
			this.UpdateImage();
		}

		protected override void OnClick(EventArgs e)
		{
			if (Checkable)
			{
				// Checked comes from the state saved at the last mouse press.
				Checked = !checkStateOnMouseDown;
			}

			base.OnClick (e);
		}

		#endregion

		#region Updating image 

		protected void UpdateImage()
		{
			// The enum order matches the tile order, and checked states add 4. Example: checked
			// and hovered gives 1 + 4 = 5.
			int tmpImageIndex = (int)State;

			if (Checked)
			{
				tmpImageIndex += 4;
			}

			ImageIndex = tmpImageIndex;
		}
		#endregion

		#region Fields

		// State
		private bool checkable = false;
		private bool buttonChecked = false;
		private bool mouseDown = false;
		private bool mouseOver = false;
		private bool mouseHover = false;
		private bool checkStateOnMouseDown = false;
		private ButtonState oldState = ButtonState.Normal;
		#endregion

		#region IButtonControl Members

		public DialogResult DialogResult
		{
			get
			{
				// The button never closes a dialog, and setting DialogResult is ignored.
				return DialogResult.None;
			}
			set
			{    
				// do nothing
			}
		}

		public void PerformClick()
		{
			checkStateOnMouseDown = Checked;
			this.OnClick(EventArgs.Empty);
		}

		public void NotifyDefault(bool value)
		{
			// do nothing
		}

		#endregion
	}
}
