/*
 * Holds a horizontal strip of equal-width tiles, loaded by resource name through TLAppearance or
 * set directly. It gives each tile's source rectangle and draws a tile by index.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	public class ImageSet
	{
		public ImageSet()
		{
		}

		public string ResourceName
		{
			get
			{
				return this.resourceName;
			}
			set
			{
				this.resourceName = value;
                this.imageSet = TLAppearance.GetImage(this.resourceName);

				// If no count was given, square tiles are assumed. Example: a 160 by 20 strip
				// gives 8 tiles. A strip no wider than it is tall keeps 0.
				if (this.ImageCount == 0 && this.imageSet != null && imageSet.Width > imageSet.Height)
				{
					this.ImageCount = imageSet.Width / imageSet.Height;
				}
			}
		}

		public Image RawImageSet
		{
			get { return imageSet; }
			set { imageSet = value; }
		}

		public bool IsEmpty
		{
			get
			{
				return (imageSet == null);
			}
		}

		[DefaultValue(0)]
		public int ImageCount = 0;

		public Size ImageSize
		{
			get
			{
				if (imageSet != null)
				{
					// A count of 0 is treated as one tile covering the whole strip.
					int count = ImageCount == 0 ? 1 : ImageCount;

					Size sample = imageSet.Size;
					sample.Width = sample.Width / count;

					return sample;
				}
				else
				{
					return new Size(0, 0);
				}
			}
		}

		public Rectangle ImageRectangle(int index)
		{
			// Tiles sit side by side from x = 0. Example: with 20-pixel tiles, index 5 starts at x
			// = 100.
			int width = ImageSize.Width;
			return new Rectangle(
                new Point(width * index, 0), 
				ImageSize);
		}

		public void Draw(Graphics g, int index)
		{
			// Draws the tile at the top-left corner of the target.
			Draw(g, new Point(0), index);
		}

		public void Draw(Graphics g, Point location, int index)
		{
			Rectangle source = ImageRectangle(index);
			Rectangle dest = new Rectangle(location, source.Size);
			g.DrawImage(imageSet, dest, source, GraphicsUnit.Pixel);
		}
		
		private Image imageSet = null;
		private string resourceName;
	}
}
