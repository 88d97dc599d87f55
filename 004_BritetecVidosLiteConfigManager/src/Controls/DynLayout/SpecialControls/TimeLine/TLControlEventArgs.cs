using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    /// <summary>
    /// One user or playback action on the timeline control (which control, what happened) with the
    /// control's state at that moment.
    /// </summary>
    public class TLControlEventArgs : EventArgs
    {
        public TLControlEventArgs(ControlEn control, ControlActionEn action, TLStatus status)
        {
            Control = control;
            Action = action;
            Status = status;
        }

        public ControlEn Control { get; }
        public ControlActionEn Action { get; }
        public TLStatus Status { get; }
    }
}
