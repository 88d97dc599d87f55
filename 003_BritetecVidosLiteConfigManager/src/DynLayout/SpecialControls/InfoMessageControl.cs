/*
 * Enums for operations, message icons, message styles and privacy mask page elements, plus the
 * contract for an info message control that holds a current and a second InfoMessageItem and can
 * be reset or initialised.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Controls.DynLayout.SpecialControls;
    using DynLayout;
    using Logging;
    using Resources;
    using Resources.Devices;
    using Utility;

    /// <summary>
    /// None is the first member and so the zero default.
    /// </summary>
    public enum OperationEn
    {
        None,
        Check,
        Browse,
        Authenticate
    }

    /// <summary>
    /// Icon shown in an info message
    /// </summary>
    public enum InfoMessageIcon
    {
        None,
        Asterix,
        Error,
        Exclamation,
        Information,
        Question,
        Stop,
        Warning,
        Help,
        Wrench,
        SecureConnection
    }

    /// <summary>
    /// Display style of an info message
    /// </summary>
    public enum InfoMessageStyle
    {
        /// <summary>
        /// Old is zero, so an unset style reads as Old.
        /// </summary>
        Old,
        New
    }

    /// <summary>
    /// The <see cref="UserControl"/> control for <see cref="DynLayout.SpecialControls.InfoMessageControl"/> <br/>
    /// </summary>
    public interface IInfoMessageControl : Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl
    {
        InfoMessageItem InfoMessageItem { get; set; }
        InfoMessageItem TmpImi { get; set; }

        void Reset();
        void Init();
    }

    /// <summary>
    /// Names the privacy mask page parts that IPrivacyMasksPage methods take to pick which control
    /// to read or change.
    /// </summary>
    public enum PageElements
    {
        AMCheckBox,

        IVABehindMasksLabel,

        IVABehindMasksCheckBox,

        ZoomThresholdCheckBox,

        PrivacyMaskCheckBox,

        HideMasksCheckBox,

        LiveVideoButton,

        ClearAllButton,

        PrivacyMaskComboBox,

        PatternItemsComboBox,

        PrivacyMaskPanel,

        ActiveMasksPanel,

        ActiveMasksLabel,

        ZoomThresholdLabel,

        HideMasksLabel,

        PrivacyMaskLabel,

        /// <summary>
        /// Values are implicit and follow declaration order, so AMCheckBox0 is 16 and AMCheckBox7
        /// is 23; inserting a member renumbers every later one.
        /// </summary>
        AMCheckBox0,

        AMCheckBox1,

        AMCheckBox2,

        AMCheckBox3,

        AMCheckBox4,

        AMCheckBox5,

        AMCheckBox6,

        AMCheckBox7,

        GridEditor,

        SnapShotView,

    }
}
