/*
 * The base panel of the design
 * system's framed controls; it keeps the border style it was created with (the callers use None:
 * no border).
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class CustomBorder : UserControl
    {
        public enum BorderStyleEn
        {
            None
        }

        public CustomBorder(BorderStyleEn borderStyle)
        {
            BorderStyleCustom = borderStyle;
        }

        public BorderStyleEn BorderStyleCustom { get; private set; }
    }
}
