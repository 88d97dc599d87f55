/*
 * The look of one of the
 * program's controls: height, colours, font and inner padding, taken from its size class and,
 * for buttons, its kind (primary filled, secondary outlined, tertiary text only). A style calls
 * its change handler when the colour scheme it depends on changes (SetStyleChangedhandler).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public class IxdalinStyle
    {
        public enum Size
        {
            XS = -1,
            Tiny,
            Small,
            Standard,
            Large
        }

        [Flags]
        public enum ControlStateFlags
        {
            Normal = 0,
            Hover = 1,
            Active = 2,
            Disabled = 4,
            ReadOnly = 8
        }

        public enum ControlState
        {
            Normal
        }

        public enum ControlColors
        {
            BackgroundColor,
            Font
        }

        /// <summary>Size of a button glyph inside a control, and the space on either side of it.</summary>
        public static int IconSize => WinUtil.REM_1;
        public static int IconOffset => WinUtil.REM_0_25;

        /// <summary>The content font of that size class.</summary>
        public static FontInfo GetFontContent(Size size)
        {
            return new IxdalinStyle(null, size).FontContent;
        }

        /// <summary>The program's font in that style and size (layout units, like the content fonts).</summary>
        public static FontInfo GetFontInfo(FontStyle style, float size)
        {
            return new FontInfo(new Font(FontFamily.GenericSansSerif, WinUtil.LU(size), style, GraphicsUnit.Pixel));
        }

        /// <summary>The width a control takes in a layout when the layout gives none.</summary>
        public static int GetControlWidth(Control control)
        {
            return control?.Width ?? 0;
        }

        public class FontInfo
        {
            public Font Font { get; }
            public FontInfo(Font font) { Font = font; }
        }

        /// <summary>Space below a control that has no status area of its own, for the warning mark.</summary>
        public static int PaddingBottomWarningRect => WinUtil.REM_0_5;

        private Action<IxdalinStyle> m_styleChanged;

        protected readonly Control m_control;
        protected readonly Size m_size;

        public IxdalinStyle(Control control, Size size)
        {
            m_control = control;
            m_size = size;
        }

        public virtual int Height
        {
            get
            {
                switch (m_size)
                {
                    case Size.XS: return WinUtil.REM(1.75);
                    case Size.Tiny: return WinUtil.REM(2);
                    case Size.Small: return WinUtil.REM(2.25);
                    case Size.Large: return WinUtil.REM(3);
                    default: return WinUtil.REM(2.5);
                }
            }
        }

        public virtual Color BackColor => ColorScheme.BackGroundColor;
        public virtual Color ForeColor => IxdalinColors2.IxdalinBlack;
        public virtual Color BorderColor => IxdalinColors2.IxdalinLightGray;
        public virtual Padding PaddingContent => new Padding(WinUtil.REM_1, WinUtil.REM_0_25, WinUtil.REM_1, WinUtil.REM_0_25);

        public virtual FontInfo FontContent =>
            new FontInfo(new Font(FontFamily.GenericSansSerif, WinUtil.LU(m_size == Size.Large ? 16 : 14), GraphicsUnit.Pixel));

        public void SetStyleChangedhandler(Action<IxdalinStyle> handler)
        {
            m_styleChanged = handler;
        }

        protected void OnStyleChanged()
        {
            m_styleChanged?.Invoke(this);
        }

        /// <summary>Colour of a text in a control with that status; color when the status shows none.</summary>
        public static Color ColorByState(ControlStatus status, Color color)
        {
            return ColorScheme.GetControlStatusColor(status, color);
        }
    }

    public class ButtonStyle : IxdalinStyle
    {
        public enum ButtonType
        {
            Primary,
            Secondary,
            Tertiary
        }

        public ButtonType m_buttonType;

        public ButtonStyle(Control control, ButtonType type, Size size)
            : base(control, size)
        {
            m_buttonType = type;
        }

        public override Color BackColor
        {
            get
            {
                if (m_buttonType == ButtonType.Primary)
                    return m_control != null && !m_control.Enabled ? IxdalinColors2.IxdalinLightGray : IxdalinColors2.IxdalinLightBlue;
                return ColorScheme.BackGroundColor;
            }
        }

        public override Color ForeColor
        {
            get
            {
                if (m_control != null && !m_control.Enabled)
                    return ColorScheme.TextDisabled;
                return m_buttonType == ButtonType.Primary ? IxdalinColors2.IxdalinWhite : IxdalinColors2.IxdalinLightBlue;
            }
        }

        public override Color BorderColor => m_buttonType == ButtonType.Tertiary ? BackColor : ForeColor;
    }

    /// <summary>Colours of the page-group tool strips (renderers paint the rest themselves).</summary>
    public class PageGroupCT : ProfessionalColorTable
    {
        public override Color ToolStripGradientBegin => IxdalinColors2.IxdalinLightGrayW75;
        public override Color ToolStripGradientMiddle => IxdalinColors2.IxdalinLightGrayW75;
        public override Color ToolStripGradientEnd => IxdalinColors2.IxdalinLightGrayW75;
        public override Color ToolStripBorder => IxdalinColors2.IxdalinLightGrayW75;
        public override Color MenuStripGradientBegin => IxdalinColors2.IxdalinLightGrayW75;
        public override Color MenuStripGradientEnd => IxdalinColors2.IxdalinLightGrayW75;
    }
}
