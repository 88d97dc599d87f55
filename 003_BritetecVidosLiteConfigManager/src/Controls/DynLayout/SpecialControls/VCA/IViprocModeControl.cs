using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public interface IViprocModeControl
    {
        int ID { get; }
        
        // Est
        void Activate(bool active);
        void AlwaysDisabled(bool disabled);

        // Features
        void Init();
        void Reset();
        void AddValue(string id, object val, ValueOptions vo); // ITEM id received
        void ValueWritten(string id, ValueOptions vo); // Values arrived after save

        bool CheckValues();
        void SaveValues();

        bool IsValidData(ref string message);

        // VCA Events
        void MessageReceived(IDevice device, Britetec.RcpPlus.OpCode opcode, ushort num, object val);
        void VcaStateChanged(VcaConfigStates state);

        // Function
        void Kill();
    }
}
