/*
 * The Forms face of the preferences view that the main window hosts
 * (IMainViewResource.SystemResourceView, CM_Resource.Preferences). It has no device tree: its
 * pages are the preferences layouts (conf/SystemConfig), shown by a configuration view beside the
 * other resources' pages; their xpath: values are the program's own settings.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class FormsSystemResourceView : ResourceView, IFormsResourceView, IDisposable
    {
        private readonly UserControl m_formsControl = new UserControl { Name = "SystemResourceView" };

        public event SendStatusMsgEvent sendStatusMsg;

        public override CM_Resource Resource => CM_Resource.Preferences;
        public IFormsConfigView FormsConfigView => m_configView as IFormsConfigView;
        public UserControl FormsControl => m_formsControl;
        public DBTreeListView Tree => null;
        public FilterControl FilterControl => null;
        public bool FilterOverTree { set { } }

        public FormsSystemResourceView()
        {
            ConfigXmlCollectionFactory.Instance.Load(CollectionType.Preferences, false, null);
            m_configView = new FormsDeviceConfigView(this);
            FormsConfigView.FormsControl.Hide();
            GlobalState.Instance.MainViewConfig?.AddConfigControl(FormsConfigView, CM_Resource.Preferences);
        }

        public void ShowDeviceAllocationEditor()
        {
            throw new NotSupportedException();
        }

        public void Filter()
        {
        }
    }
}
