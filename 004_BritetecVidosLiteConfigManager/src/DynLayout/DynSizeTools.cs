/*
 * Sizes Windows Forms controls from layout "width" and "height" attributes. Width is given in
 * character units and multiplied by a font size. Height is taken as pixels, and zero or negative
 * values are ignored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynSizeTools
    {
        public const string AttrWidth = "width";
        public const string AttrHeight = "height";

        /// <summary>
        /// Read once from the standard content style. SetWidth uses it instead of the control's own
        /// font.
        /// </summary>
        static readonly float defaultFontSize = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font.Size;

        /// <summary>
        /// Width only grows. With a font size of 9 and width "20", the width becomes 180, but a
        /// control already 200 wide stays 200. A positive width also turns AutoSize off, and
        /// AutoSize is always written to the control as a side effect.
        /// </summary>
        public static Size GetSize(Attributes attrs, Control control, int defaultHeight = -1, bool defaultAutoSize = true)
        {
            Size ret = new Size(0, 0);
            if (control == null)
                return ret;
            int width = IxdalinStyle.GetControlWidth(control);
            int height = (defaultHeight == -1 ? control.Height : defaultHeight);
            bool autoSize = defaultAutoSize;
            if (attrs != null)
            {
                // width
                string val = null;
                if (attrs.TryGetValue(AttrWidth, out val))
                {
                    int iVal = DynLayoutTools.ToInt(val);
                    if (iVal > 0)
                    {
                        autoSize = false;
                        int wF = (int) (control.Font.Size*iVal);
                        if (wF > width) width = wF;
                    }
                }
                // height
                if (attrs.TryGetValue(AttrHeight, out val))
                {
                    int iVal = DynLayoutTools.ToInt(val, -1);
                    if (iVal > 0)
                    {
                        height = iVal;
                    }
                }
            }
            control.AutoSize = autoSize;
            ret = new Size(width, height);
            return ret;
        }

        public static void SetWidth(Attributes attrs, Control control)
        {
            if (control == null)
                return;
            if (attrs == null)
            {
                return;
            }
            var val = String.Empty;
            attrs.TryGetValue(AttrWidth, out val);
            SetWidth(val, control);
        }

        /// <summary>
        /// Replaces the width, so the control can shrink. With a font size of 9 and "10", the width
        /// is 90, and a SpinBox adds its content padding plus one icon and two offsets per button.
        /// </summary>
        public static void SetWidth(string attr, Control control)
        {
            if (control == null)
                return;
            int iVal = DynLayoutTools.ToInt(attr);
            int width = IxdalinStyle.GetControlWidth(control);
            if (iVal > 0)
            {
                width = (int)(defaultFontSize * iVal);
                if (control is SpinBox sb)
                {
                    width += sb.Style.PaddingContent.Left + sb.Style.PaddingContent.Right; //padding
                    width += (IxdalinStyle.IconSize + IxdalinStyle.IconOffset * 2) * sb.m_buttonStates.Length; //button width + offset
                }
            }
            // AutoSize is switched off only when the width actually changes.
            if (control != null && control.Width != width)
            {
                control.Width = width;
                control.AutoSize = false;
            }
        }

        public static void SetHeight(string value, Control control)
        {
            if (control == null)
                return;
            int iVal = DynLayoutTools.ToInt(value, -1);
            if (iVal > 0)
            {
                control.Height = iVal;
            }
        }
    }
}
