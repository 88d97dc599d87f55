/*
 * The program's icons. The icon of
 * the windows is the program file's own icon; glyph images are drawn from the house icon font
 * (IxdalinFonts gives a system family where that font is not installed). No named icon files
 * ship with the program, so a named icon is the program icon and a named image is none.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.Icons
{
    public static class IconManager
    {
        private static Icon s_cmIcon;

        public static Icon CmIcon
        {
            get
            {
                if (s_cmIcon == null)
                {
                    try
                    {
                        s_cmIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                    }
                    catch (Exception)
                    {
                    }
                    s_cmIcon = s_cmIcon ?? SystemIcons.Application;
                }
                return s_cmIcon;
            }
        }

        public static Icon GetIcon(string name)
        {
            return CmIcon;
        }

        public static Image GetImage(string name)
        {
            return null;
        }

        public static Image GetImageFromIxdalinFont(string glyph, int size = 16)
        {
            return GetImageFromIxdalinFont(glyph, SystemColors.ControlText, size);
        }

        public static Image GetImageFromIxdalinFont(string glyph, Color color, int size = 16)
        {
            Bitmap bmp = new Bitmap(size, size);
            FontFamily family = IxdalinFonts.GetFontFamily("IxdalinIcons") ?? FontFamily.GenericSansSerif;
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(family, size * 0.75f, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                g.DrawString(glyph, font, brush, new RectangleF(0, 0, size, size), format);
            }
            return bmp;
        }
    }
}
