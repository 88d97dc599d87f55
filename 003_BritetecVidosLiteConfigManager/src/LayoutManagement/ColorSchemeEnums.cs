/*
 * Lookup keys for a colour scheme: each enum names the colourable parts or states of one kind of
 * themed control, and ColorSchemeEn names the two schemes, CM and ReactPrime.
 */
namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// Primary is zero, the default button type.
    /// </summary>
    public enum CSButtonType
    {
        Primary,
        InvertedPrimary,
        Secondary,
        Tertiary
    }

    /// <summary>
    /// Each member is its own bit from 0x0002 upward; none is zero or 0x0001, so
    /// default(CSCheckBoxItem) matches no named member.
    /// </summary>
    public enum CSCheckBoxItem
    {
        CheckBackgroundDefaultChecked   = 0x0002,
        CheckBackgroundDefaultUnchecked = 0x0004,
        CheckBackgroundDisabled         = 0x0008,
        CheckBackgroundHover            = 0x0010,
        CheckForegroundEnabled          = 0x0020,
        CheckForegroundDisabled         = 0x0040,
        TextForegroundEnabled           = 0x0080,
        TextForegroundDisabled          = 0x0100,
        BorderDefault                   = 0x0200,
        BorderHover                     = 0x0400,
        BorderDisabled                  = 0x0800,
        BorderError                     = 0x1000,
        BackgroundHoverUnchecked        = 0x2000
    }

    /// <summary>
    /// Same bit layout as CSCheckBoxItem, from 0x02 to 0x20, with no zero member.
    /// </summary>
    public enum CSColorItem
    {
        BackGround          = 0x02,
        DialogBackground    = 0x04,
        DialogFont          = 0x08,
        DialogDivider       = 0x10,
        DilogBorderColor    = 0x20
    }

    public enum CSDropDownListColor
    {
        BackColorNotSelected,
        BackColorSelected,
        BackColorHover,
        BackColorDisabled,
        ForeColorNotSelected,
        ForeColorSelected,
        ForeColorHover,
        ForeColorDisabled
    }

    public enum CSGroupItem
    {
        HeaderBackground,
        HeaderFont,
        Background
    }

    /// <summary>
    /// Default is last at six, not zero, so an unset CSIconColor reads as Red.
    /// </summary>
    public enum CSIconColor
    {
        Red,
        Green,
        Blue,
        Yellow,
        Orange,
        Gray,
        Default
    }

    /// <summary>
    /// Normal is zero, so an unset state is Normal.
    /// </summary>
    public enum CSImageControlColorState
    {
        Normal,
        Hover,
        Pressed,
        Disabled
    }

    /// <summary>
    /// Single bits from 0x02 to 0x80; the enum has no zero member.
    /// </summary>
    public enum CSInputSwitchItem
    {
        TrackBackgroundChecked      = 0x02,
        TrackBackgroundUnchecked    = 0x04,
        TrackBackgroundDisabled     = 0x08,
        TrackBackgroundHover        = 0x10,
        HandleColor                 = 0x20,
        HandleColorDisabled         = 0x40,
        FocusRingColor              = 0x80
    }

    /// <summary>
    /// Some members cover two states at once, such as FocusedHover or DisabledReadonly.
    /// </summary>
    public enum CSLinkLabelStateColor
    {
        DisabledReadonly,
        FocusedHover,
        MouseDown,
        DefaultVisited,
        DefaultNotVisited
    }

    public enum CSObjectItem
    {
        Background,
        Font,
        Border,
        Cursor
    }

    public enum CSPageItem
    {
        HeaderBackground,
        HeaderBackgroundDisabled,
        HeaderBackgroundNotSelected,
        HeaderBackgroundSelected,
        HeaderBackgroundMouseDown,
        HeaderBackgroundMouseHover,
        Background
    }

    public enum CSTabItem
    {
        HeaderBackgroundStandard,
        HeaderBackgroundOptional,
        Background,
        Text,
        BaseLine
    }

    /// <summary>
    /// Bits 0x02 to 0x10; as in the other bit-valued enums here, zero has no name.
    /// </summary>
    public enum CSTabState
    {
        Normal      = 0x02,
        Hover       = 0x04,
        Selected    = 0x08,
        Active      = 0x10
    }

    /// <summary>
    /// CM is zero and thus the default scheme value.
    /// </summary>
    public enum ColorSchemeEn
    {
        CM,
        ReactPrime
    }
}
