/*
 * The colour scheme the program's
 * controls and dialogs paint with (its enums are 003 LayoutManagement/ColorSchemeEnums.cs). CM is
 * the flat look; ReactPrime the newer one with rounded borders and a focus ring. ActiveScheme is read on every paint, so switching it repaints in the
 * other scheme.
 */
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    public static class ColorScheme
    {
        public static ColorSchemeEn ActiveScheme { get; set; } = ColorSchemeEn.CM;

        private static bool Prime => ActiveScheme == ColorSchemeEn.ReactPrime;

        public static Color BackGroundColor => Prime ? Color.FromArgb(247, 248, 250) : IxdalinColors2.IxdalinWhite;
        public static Color DialogBackgroundColor => Prime ? Color.FromArgb(247, 248, 250) : IxdalinColors2.IxdalinWhite;
        public static Color GroupBoxBackColor => Prime ? IxdalinColors2.IxdalinWhite : IxdalinColors2.IxdalinLightGrayW75;
        public static Color TabPageBackgroundColor => Prime ? IxdalinColors2.IxdalinWhite : IxdalinColors2.IxdalinWhite;
        public static Color TextDisabled => IxdalinColors2.IxdalinLightGray;
        public static Color FocusRing => IxdalinColors2.IxdalinLightBlue;
        public static int FocusRingWidth => Prime ? 1 : 0;
        public static int BorderRadius => Prime ? 4 : 0;

        /// <summary>Colour that shows a control's status; baseColor when the status shows none.</summary>
        public static Color IconColorDefault => IxdalinColors2.IxdalinDarkGray;
        public static Color IconColorBlue => IxdalinColors2.IxdalinLightBlue;
        public static Color IconColorRed => IxdalinColors2.IxdalinRed;
        public static Color DeviceConfigViewTabBackground => TabPageBackgroundColor;

        /// <summary>A colour of a control in that state.</summary>
        public static Color GetControlColor(IxdalinStyle.ControlState state, IxdalinStyle.ControlColors color)
        {
            return color == IxdalinStyle.ControlColors.Font ? IxdalinColors2.IxdalinBlack : BackGroundColor;
        }

        public static Color GetControlStatusColor(ControlStatus status, Color baseColor)
        {
            status &= ~ControlStatus.ChangedFromDefault;
            if ((status & ControlStatus.Error) != 0) return Color.FromArgb(234, 0, 22);
            if ((status & ControlStatus.Warning) != 0) return Color.FromArgb(255, 207, 0);
            if ((status & ControlStatus.Validated) != 0) return Color.FromArgb(0, 136, 74);
            if ((status & (ControlStatus.Locked | ControlStatus.Disabled)) != 0) return TextDisabled;
            return baseColor;
        }
    }
}
