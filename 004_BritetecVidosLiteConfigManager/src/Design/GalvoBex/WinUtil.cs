/*
 * The sizes of the program's
 * layout. One rem is 16 layout units and one layout unit (LU) is one pixel at 96 PPI times
 * Scale.ScaleFactor (the screen's PPI against 96, times the application scale). TryGetSize reads
 * sizes written as "2rem", "10px"/"10lu", "12chars" (average character width = half a rem) or a
 * plain number of layout units; with a unit apart, a text's length in that unit.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public static class WinUtil
    {
        private static double s_screenPPI;

        public static double ScreenPPI
        {
            get
            {
                if (s_screenPPI <= 0)
                {
                    try
                    {
                        using (Bitmap bmp = new Bitmap(1, 1))
                        using (Graphics g = Graphics.FromImage(bmp))
                            s_screenPPI = g.DpiX > 0 ? g.DpiX : 96;
                    }
                    catch (Exception)
                    {
                        s_screenPPI = 96;
                    }
                }
                return s_screenPPI;
            }
        }

        public static int LU(double units) => (int)Math.Round(units * Scale.ScaleFactor);

        public static int REM(double rem) => LU(rem * 16);

        public static int REM_0_125 => REM(0.125);
        public static int REM_0_25 => REM(0.25);
        public static int REM_0_375 => REM(0.375);
        public static int REM_0_5 => REM(0.5);
        public static int REM_0_75 => REM(0.75);
        public static int REM_1 => REM(1);
        public static int REM_1_5 => REM(1.5);
        public static int REM_2 => REM(2);
        public static int REM_2_5 => REM(2.5);
        public static int REM_3_0 => REM(3);
        public static int REM_3_125 => REM(3.125);
        public static int REM_3_5 => REM(3.5);
        public static int ICON_SIZE => REM(1.5);

        public static bool TryGetSizeDouble(string text, out double size)
        {
            size = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string t = text.Trim().ToLowerInvariant();
            double factor;
            if (t.EndsWith("rem")) { factor = 16; t = t.Substring(0, t.Length - 3); }
            else if (t.EndsWith("chars")) { factor = 8; t = t.Substring(0, t.Length - 5); }
            else if (t.EndsWith("px") || t.EndsWith("lu")) { factor = 1; t = t.Substring(0, t.Length - 2); }
            else factor = 1;
            double v;
            if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return false;
            size = v * factor * Scale.ScaleFactor;
            return true;
        }

        /// <summary>The size of a text as long as its characters count in the given unit ("chars": the width it takes).</summary>
        public static bool TryGetSizeDouble(string text, string unit, out double size)
        {
            return TryGetSizeDouble((text ?? string.Empty).Length.ToString(CultureInfo.InvariantCulture) + unit, out size);
        }

        public static bool TryGetSizeFloat(string text, out float size)
        {
            double d;
            bool ok = TryGetSizeDouble(text, out d);
            size = (float)d;
            return ok;
        }

        public static bool TryGetSize(string text, out int size)
        {
            double d;
            bool ok = TryGetSizeDouble(text, out d);
            size = (int)Math.Round(d);
            return ok;
        }
    }
}
