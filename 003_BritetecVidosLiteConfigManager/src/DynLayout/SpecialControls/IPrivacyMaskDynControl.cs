/*
 * Contract for a privacy mask control group that holds pages keyed by int, exposes shared values
 * and sends commands to the device.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Controls.DynLayout.SpecialControls.PrivacyMasks;
    
    public interface IPrivacyMaskDynControl : IDynControlGroup
    {
        void SaveValues(bool autoReload);
        PMSharedValues SharedValues { get; }
        bool Init { get; }
        System.Collections.Generic.Dictionary<int, IPrivacyMasksPage> Pages { get; }
        void SetValueChanged();
        /// <summary>
        /// continueWith defaults to null and is a device response callback; this overload sends a
        /// value, and the next one sends only the command.
        /// </summary>
        void SendValue(string cmd, object val,
                                Resources.Devices.Device.ValueResponseEvent continueWith = null);
        void SendValue(string cmd,
                                Resources.Devices.Device.ValueResponseEvent continueWith = null);
        void ActivatePages(int currentIndex);
        void ValueWritten(string id, Utility.ValueOptions vo);

        int LoadSelectedSettings(int index);
    }
}
