/*
 * Builds a Region that covers every pixel in a bitmap area whose color differs from a transparency
 * color, so a window can take the bitmap's shape. Each row is scanned from left to right. Each run
 * of non-transparent pixels becomes a one-pixel-high rectangle in a GraphicsPath, and the path is
 * then turned into the Region.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    class BitmapToRegion
    {
        /// <summary>
        /// The private constructor blocks instances, so Convert is used only as a static call.
        /// </summary>
        private BitmapToRegion() { }

        public static Region Convert(Bitmap bitmap, Rectangle bounds, Color transparencyColor)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("Bitmap", "Bitmap cannot be null!");
            }
            int left = bounds.Left;
            int right = bounds.Right;
            int top = bounds.Top;
            int bottom = bounds.Bottom;
            GraphicsPath path = new GraphicsPath();

            for (int v = top; v < bottom; ++v)
            {
                for (int h = left; h < right; ++h)
                {
                    // Colors are compared as ARGB values, so a pixel whose alpha differs from the
                    // transparency color counts as opaque.
                    if (bitmap.GetPixel(h, v).ToArgb() != transparencyColor.ToArgb())
                    {
                        int x0 = h;
                        while (h < right && bitmap.GetPixel(h, v).ToArgb() != transparencyColor.ToArgb())
                        {
                            ++h;
                        }
                        // Coordinates are relative to bounds. With bounds at (10,5), a run from
                        // h=12 to h=14 on row v=7 ends with h=15 and gives rectangle (2,2,3,1).
                        // Because h already points past the run, the outer loop's ++h skips a
                        // pixel that is known to be transparent.
                        Rectangle rect = new Rectangle(x0 - left, v - top, h - x0, 1);
                        path.AddRectangle(rect);
                    }
                }
            }

            Region region = new Region(path);
            path.Dispose();
            return region;
        }
    }
}
