/*
 * Extends IResourceView with Windows Forms parts: a user control, a tree, a filter control and a
 * forms config view. It adds a status message event, a set-only flag for the filter position, a
 * Filter call and a call that shows the allocation editor.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IFormsResourceView : IResourceView, IDisposable 
    {
        event SendStatusMsgEvent sendStatusMsg;

        IFormsConfigView FormsConfigView { get; }
        UserControl FormsControl { get; }
        DBTreeListView Tree { get; }
        FilterControl FilterControl { get; }

        bool FilterOverTree { set; }

        void ShowDeviceAllocationEditor();
        void Filter();
    }
}
