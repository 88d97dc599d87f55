namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Utility;
    using System.ComponentModel;

    public interface IOnvifSettings
    {
        /// <summary>
        /// Disposes the control
        /// </summary>
        void Dispose();
        /// <summary>
        /// Initializes the Control
        /// </summary>
        void Init();
        void LoadValues();
        void SaveValues();
        void Reset();
        void SetValue(string id, object val,
                ValueOptions vo);
        void ValueWritten(string id, ValueOptions vo);
        bool RWError(string id, ValueOptions vo);
        void Freeze(bool on);
        void OnValueChanged(IDynControl idc);
        void OnValueChanged(IDynControl idc, string key = null);
        void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs);
        bool OnValuesReceived(bool successful);
        void OnValuesSaved(bool successful);
        void RegisterControl(IDynControl iDynControl, string attibuteName, string key);
        void DeregisterControl(IDynControl iDynControl, string attibuteName, string key);
        /// <summary>
        /// Indicates whether the parent page is valid
        /// </summary>
        /// <param name="message">The error message</param>
        /// <returns>True if the content is valid, else false</returns>
        bool IsValidData(ref string message);
    }
}
