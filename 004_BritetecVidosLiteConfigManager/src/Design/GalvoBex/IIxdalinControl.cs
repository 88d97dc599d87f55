/*
 * What the program's own
 * controls offer to the layout code: their style and label, whether they draw a status area, the
 * shown status, and the events of the underlying control.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    public interface IIxdalinControl
    {
        IxdalinStyle Style { get; }
        string Label { get; set; }
        bool HasStatusArea { get; }

        event EventHandler GotFocus;
        event EventHandler LostFocus;
        event MouseEventHandler MouseDown;
        event MouseEventHandler MouseUp;
        event MouseEventHandler MouseMove;
        event EventHandler MouseLeave;
        event EventHandler MouseEnter;
        event EventHandler EnabledChanged;
    }

    public interface IStatus
    {
        ControlStatus Status { get; }
        void SetDisplayStatus(ControlStatus state, string message);
    }
}
