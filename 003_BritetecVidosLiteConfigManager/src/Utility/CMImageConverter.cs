/*
 * Scales a bitmap to fit inside a target box while keeping its aspect ratio, drawing it with
 * bicubic interpolation onto a new 32-bit canvas that takes the source resolution only when both
 * values are positive. The second method converts a bitmap to another pixel format by cloning its
 * full area. Both methods return new bitmaps that the caller owns.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Britetec.VidosLite.ConfigManager.Utility;

public class CMImageConverter
{
    public static Bitmap Resize(Bitmap image, int width, int height)
    {
        int imgWidth = image.Width;
        int imgHeight = image.Height;

        int startX = 0;
        int startY = 0;

        float resizeFactor = 0;
        float widthFactor = 0;
        float heightFactor = 0;

        widthFactor = (float)width / (float)imgWidth;
        heightFactor = (float)height / (float)imgHeight;
        // The smaller factor wins so both sides fit: an 800x600 image into a 400x400 box gives a
        // width factor of 0.5 and a height factor of about 0.667, so 0.5 is used and the result is
        // 400x300; equal factors take the width factor.
        if (heightFactor < widthFactor)
            resizeFactor = heightFactor;
        else
            resizeFactor = widthFactor;

        // The casts truncate, so fractional pixels are dropped rather than rounded.
        int newWidth = (int)(imgWidth * resizeFactor);
        int newHeight = (int)(imgHeight * resizeFactor);

        // 32-bit RGB: Mono's GDI+ paints a 24-bit bitmap drawn in memory as transparent on the screen
        Bitmap resizedImg = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppRgb);
        // Mono reports 0 dpi for a copied bitmap or a JPEG without a stated density, which SetResolution refuses
        if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
            resizedImg.SetResolution(image.HorizontalResolution, image.VerticalResolution);

        Graphics graphics = Graphics.FromImage(resizedImg);
        graphics.Clear(Color.Transparent);
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        // The whole source, read from startX and startY, which stay zero, is stretched over the
        // full new canvas.
        graphics.DrawImage(
            image,
            new Rectangle(0, 0, newWidth, newHeight),
            new Rectangle(startX, startY, imgWidth, imgHeight),
            GraphicsUnit.Pixel);
        graphics.Dispose();
        return resizedImg;
    }

    public static Bitmap ConvertFormat(Bitmap image, PixelFormat format)
    {
        // Clone copies every pixel into a new bitmap of the requested format.
        return image.Clone(new Rectangle(0, 0, image.Width, image.Height), format);
    }
}
