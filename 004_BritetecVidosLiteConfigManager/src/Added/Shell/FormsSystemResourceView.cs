/*
 * Added class (shell, issue 4): the Forms face of the preferences view that the main window hosts
 * (IMainViewResource.SystemResourceView, CM_Resource.Preferences). It has no device tree and no
 * pages view of its own yet: its control stays empty.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class FormsSystemResourceView : ResourceView, IFormsResourceView, IDisposable
    {
        private readonly UserControl m_formsControl = new UserControl { Name = "SystemResourceView" };

        public event SendStatusMsgEvent sendStatusMsg;

        public override CM_Resource Resource => CM_Resource.Preferences;
        public IFormsConfigView FormsConfigView => null;
        public UserControl FormsControl => m_formsControl;
        public DBTreeListView Tree => null;
        public FilterControl FilterControl => null;
        public bool FilterOverTree { set { } }

        public void ShowDeviceAllocationEditor()
        {
            throw new NotSupportedException();
        }

        public void Filter()
        {
        }
    }
}
