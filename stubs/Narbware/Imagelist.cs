// Replacement for Narbware.Imagelist (not served by NuGet): adds an image or an image file to a Windows Forms
// ImageList as a 32-bit image, so its alpha channel is kept, scaled to the list's image size.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Narbware
{
    public static class Imagelist
    {
        /// <summary>Appends the image; width/height -1 take the list's image size.</summary>
        public static void AddFromImage(Image image, ImageList imageList, int width, int height)
        {
            int w = width > 0 ? width : imageList.ImageSize.Width;
            int h = height > 0 ? height : imageList.ImageSize.Height;
            Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, new Rectangle(0, 0, w, h));
            }
            imageList.Images.Add(bitmap);
        }

        /// <summary>Appends the icon (.ico) or picture file at the list's image size.</summary>
        public static void AddFromFile(string path, ImageList imageList)
        {
            if (string.Equals(Path.GetExtension(path), ".ico", System.StringComparison.OrdinalIgnoreCase))
            {
                using (Icon icon = new Icon(path, imageList.ImageSize))
                using (Bitmap bitmap = icon.ToBitmap())
                    AddFromImage(bitmap, imageList, -1, -1);
                return;
            }
            using (Image image = Image.FromFile(path))
                AddFromImage(image, imageList, -1, -1);
        }
    }
}
