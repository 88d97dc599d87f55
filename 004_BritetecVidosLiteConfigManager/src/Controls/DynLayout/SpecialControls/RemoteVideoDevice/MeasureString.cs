/*
 * The size a text needs when drawn
 * in a font (GDI+ measure, without the padding GDI+ adds around it).
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
    public static class MeasureString
    {
        public static SizeF MeasureStringAndFont(string text, Font font)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
                return g.MeasureString(text ?? string.Empty, font, PointF.Empty, StringFormat.GenericTypographic);
        }
    }
}
