/*
 * Declares a mode control with an int ID. It is initialised and reset, takes values by string id
 * with ValueOptions, checks and saves them, reacts to device messages and VCA state changes, and
 * is ended through Kill.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using PhotonFlowLib;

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

        /// <summary>
        /// message is passed by ref, so the implementation can assign it a new string alongside the
        /// bool result.
        /// </summary>
        bool IsValidData(ref string message);

        // VCA Events
        void MessageReceived(IDevice device, OpCode opcode, ushort num, object val);
        void VcaStateChanged(VcaConfigStateEnum state);

        // Function
        void Kill();
    }
}
