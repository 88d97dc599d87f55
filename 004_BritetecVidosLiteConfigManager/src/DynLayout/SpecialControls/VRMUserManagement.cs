/*
 * Wraps the VRM user management panel as a dynamic UI control. A static ClassInfo, registered
 * under the name "vrmusermanagement", creates instances through CreateDynControl, and each
 * instance builds its panel in the constructor and forwards values, write confirmations and
 * read/write errors to it. Saving hands the panel a token from a fresh cancellation source, and
 * freezing cancels that source, so a save still running can notice the freeze. Loading is skipped
 * while frozen, and a failed load sets ReadWriteError instead of moving to the Loaded state.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Threading;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Dynamic UI Control for the VRM user management
    /// </summary>
    public class VRMUserManagement : DynControl<VRMUserManagementControl>
    {
        /// <summary>
        /// Info about this Dynamic UI Control
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// Cancelation token source to be used when sdk needs to be Freezed
        /// </summary>
        private System.Threading.CancellationTokenSource cancelationTokenSurce = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Metadata for Dynamic UI
        /// </summary>
        public override ClassInfo ClassInfo { get => GetClassInfo(); }

        /// <summary>
        /// VRMUserManagement
        /// </summary>
        /// <remarks>Constructor</remarks>
        public VRMUserManagement()
        {
            // The panel is built once per wrapper and gets this wrapper as its owner.
            m_control = new VRMUserManagementControl(this);
        }

        /// <summary>
        /// Required for initializing the Dyn. UI Control object
        /// </summary>
        /// <param name="a">Provided Attributes</param>
        /// <returns>Initialized Dyn UI Control for List</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are not used; every call returns a new, independent instance.
            return new VRMUserManagement();
        }

        /// <summary>
        /// Returns the local ClassInfo object. If not initialized it will get initialized may
        /// internal structures.
        /// </summary>
        /// <returns>Initialized Class Info object</returns>
        public static ClassInfo GetClassInfo()
        {
            // Built on the first request and cached in the static field, so all instances share
            // one ClassInfo.
            if (m_classInfo == null)
            {
                var ci = new ClassInfo();
                ci.SetName("vrmusermanagement");
                ci.createControl = CreateDynControl;
                m_classInfo = ci;
            }
            return m_classInfo;
        }

        /// <summary>
        /// AddValue
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="val">Value</param>
        /// <param name="vo">Options</param>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            this.DControl.SetValue(id, val, vo);
        }

        /// <summary>
        /// SaveValues
        /// </summary>
        public override void SaveValues()
        {
            // A new source is created for every save because a source that an earlier freeze
            // cancelled stays cancelled, and reusing it would cancel this save at once.
            cancelationTokenSurce = new CancellationTokenSource();
            this.DControl.SaveValues(cancelationTokenSurce.Token);
        }

        /// <summary>
        /// Freez
        /// </summary>
        /// <param name="on">On</param>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (on)
            {
                // Cancelling signals the token handed to the most recent save. Turning the freeze
                // off creates no new source; the next SaveValues does that.
                cancelationTokenSurce.Cancel();
            }
        }

        /// <summary>
        /// LoadValues
        /// </summary>
        public override void LoadValues()
        {
            // While frozen nothing is reset or reloaded, so the control keeps its current
            // contents.
            if (State == ControlState.Freeze)
            {
                return;
            }
            Reset();
            if (!DControl.LoadValues())
            {
                // After a failed load the state stays as Reset left it and is not set to Loaded.
                ReadWriteError = true;
                return;
            }
            SetState(ControlState.Loaded);
        }


        /// <summary>
        /// ValueWritten
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="vo">Options</param>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }


        /// <summary>
        /// RWError
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="vo">Options</param>
        public override void RWError(string id, ValueOptions vo)
        {
            this.DControl.RWError(id, vo);
        }
    }
}
