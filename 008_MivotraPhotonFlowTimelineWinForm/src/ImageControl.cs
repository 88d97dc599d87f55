/*
 * Base control that paints one tile of an ImageSet strip, chosen by ImageIndex. It either sizes
 * itself to a tile or clips itself to a region built from the strip. Changes to the strip go
 * through OnImagesChanged, which updates the region or size and repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	[ToolboxBitmap(typeof(System.Windows.Forms.PictureBox))]
	public class ImageControl : System.Windows.Forms.Control
	{
		protected ImageSet images = new ImageSet();

		public ImageControl()
		{
			// Opaque together with AllPaintingInWmPaint means the background is not erased
			// separately; OnPaint covers the whole client area.
			SetStyle(
				ControlStyles.Opaque | 
				ControlStyles.FixedWidth | 
				ControlStyles.FixedHeight |
				ControlStyles.AllPaintingInWmPaint, 
				true);
		}

		[DefaultValue(false)]
		public bool HasRegion
		{
			get { return hasRegion; }
			set { hasRegion = value; UpdateRegion(); }
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		[Editor(typeof(ImageEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Resourcename of a imagestrip")]
		public string Images
		{
			get
			{
                return this.images.ResourceName;
			}

			set
			{
                this.images.ResourceName = value;

				OnImagesChanged();
			}
		}

		public int ImageCount
		{
			get
			{
                return this.images.ImageCount;
			}

			set
			{
                this.images.ImageCount = value;

				OnImagesChanged();
			}
		}

		protected void OnImagesChanged()
		{
			UpdateRegion();

			Invalidate();
		}

		protected void UpdateRegion()
		{
			// With no strip loaded, the region and size are left as they are.
			if (this.images.IsEmpty)
				return;

			if (HasRegion)
			{
				// The region is built from the last tile, with Magenta passed as the colour key.
				// Without a region, the control takes the size of one tile.
				this.Region = BitmapToRegion.Convert((Bitmap)this.images.RawImageSet, this.images.ImageRectangle(this.ImageCount-1), Color.Magenta);
			}
			else
			{
				this.Region = null;
				this.Size = images.ImageSize;
			}
		}

		[DefaultValue(0)]
		public int ImageIndex 
		{
			get { return imageIndex; }
			set 
			{
				if (value != imageIndex)
				{
					imageIndex = value;

					// Negative values are stored as 0. The comparison uses the value before
					// clamping, so setting -1 when the index is already 0 still repaints.
					if (imageIndex < 0)
						imageIndex = 0;
					
					Invalidate();
				}
			}
		}
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			if (this.images.IsEmpty)
			{
				// Without a strip, a box filled with the back colour and outlined in the fore
				// colour is drawn instead.
				using (SolidBrush brush = new SolidBrush(this.BackColor))
					pe.Graphics.FillRectangle(brush, this.ClientRectangle);
				using (Pen pen = new Pen(this.ForeColor))
					pe.Graphics.DrawRectangle(pen, this.ClientRectangle);
				return;
			}

			this.images.Draw(pe.Graphics, ImageIndex);
		}

		// fields
		private bool hasRegion = false;
		private int imageIndex = 0;
	}
}
