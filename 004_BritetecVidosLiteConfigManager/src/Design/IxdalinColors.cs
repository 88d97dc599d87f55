/*
 * The named colours of the
 * program's look (IxdalinColors2 with lighter "W" and darker "B" steps of each colour) and the
 * font families its texts use (system families stand in for the house fonts, which do not ship).
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public static class IxdalinColors
    {
        public static readonly Color IxdalinWhite = Color.FromArgb(255, 255, 255);
        public static readonly Color IxdalinGray25 = Color.FromArgb(191, 192, 194);
    }

    public static class IxdalinColors2
    {
        public static readonly Color IxdalinWhite = Color.FromArgb(255, 255, 255);
        public static readonly Color IxdalinBlack = Color.FromArgb(0, 0, 0);
        public static readonly Color IxdalinDarkBlue = Color.FromArgb(0, 62, 100);
        public static readonly Color IxdalinLightBlue = Color.FromArgb(0, 142, 207);
        public static readonly Color IxdalinLightBlueB25 = Color.FromArgb(0, 106, 155);
        public static readonly Color IxdalinLightGray = Color.FromArgb(191, 192, 194);
        public static readonly Color IxdalinLightGrayW25 = Color.FromArgb(207, 208, 209);
        public static readonly Color IxdalinLightGrayW50 = Color.FromArgb(223, 224, 225);
        public static readonly Color IxdalinLightGrayW75 = Color.FromArgb(239, 239, 240);
        public static readonly Color IxdalinDarkBlueW75 = Color.FromArgb(191, 207, 216);
        public static readonly Color IxdalinDarkGray = Color.FromArgb(82, 95, 107);
        public static readonly Color IxdalinRed = Color.FromArgb(234, 0, 22);
        public static readonly Color IxdalinRedW75 = Color.FromArgb(250, 191, 197);
        public static readonly Color IxdalinRed_Error = IxdalinRed;
        public static readonly Color IxdalinLightGreen_OK = Color.FromArgb(120, 190, 32);
    }

    public static class IxdalinFonts
    {
        /// <summary>The family of that name, a sans-serif family for the house fonts, or null when the system has none.</summary>
        public static FontFamily GetFontFamily(string family)
        {
            try
            {
                if (family != null && family.StartsWith("Ixdalin"))
                    return FontFamily.GenericSansSerif;
                return new FontFamily(family);
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
    }
}
