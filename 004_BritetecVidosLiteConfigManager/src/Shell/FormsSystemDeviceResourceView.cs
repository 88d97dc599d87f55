/*
 * The Forms face of the system database's device view that the main
 * window hosts (IMainViewResource.SystemDeviceResourceView): a filter box over the device tree in the
 * system-database style, and the device pages of the selection (FormsDeviceConfigView).
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class FormsSystemDeviceResourceView : SystemDeviceResourceView, IFormsResourceView, IDisposable
    {
        private readonly NSTreeListView m_treeListView;
        private readonly UserControl m_formsControl = new UserControl();
        private readonly FilterControl m_filterControl = new FilterControl(true, true, false);
        private readonly SynchronizationContext m_uiContext = SynchronizationContext.Current;

        public event SendStatusMsgEvent sendStatusMsg;

        public IFormsConfigView FormsConfigView => m_deviceConfigViewSystemDevices as IFormsConfigView;
        public UserControl FormsControl => m_formsControl;
        public DBTreeListView Tree => m_treeListView;
        public FilterControl FilterControl => m_filterControl;

        public FormsSystemDeviceResourceView()
        {
            FormsSystemDeviceResourceView = this;
            m_treeListView = new NSTreeListView(this, SCTreeView.ViewStyleEn.Devices, NSTreeListView.HeaderStyleEn.Short);
            // the tree shows the root database: a selection without rows (e.g. after a refill) stays in it
            m_treeListView.selectionChanged += (targets, databaseID) => OnSelect(targets, string.IsNullOrEmpty(databaseID) ? SystemConfigCollection.RootSystemConfig?.ID ?? string.Empty : databaseID);
            DeviceTreeContextMenu.Attach(m_treeListView);
            m_configView = m_deviceConfigViewSystemDevices = new FormsDeviceConfigView(this);
            if (FormsConfigView?.FormsControl != null)
            {
                FormsConfigView.FormsControl.Hide();
                FormsConfigView.FormsControl.Dock = DockStyle.Fill;
            }

            m_formsControl.Name = "SystemDeviceResourceView";
            m_formsControl.BackColor = Color.White;
            m_filterControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_filterControl.Width = m_formsControl.Width;
            m_formsControl.Controls.Add(m_filterControl);
            m_treeListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_treeListView.Location = new Point(0, m_filterControl.Bottom);
            m_treeListView.Size = new Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);
            m_formsControl.Controls.Add(m_treeListView);
            m_filterControl.textChangedEvent += OnFilter;

            GlobalState.Instance.MainViewConfig?.AddConfigControl(FormsConfigView, CM_Resource.SystemDevices);
            ConnectEvents();
            // the tree shows the root system database: refilled when it opens, closes or changes
            SystemConfigCollection.connectionStateChanged += (srvID, e) => { if (e.IsRootConfig) RefillTree(); };
            SystemConfigCollection.dbChangedAggregated += changes => RefillTree();
        }

        private void RefillTree()
        {
            SendOrPostCallback fill = _ => SCTreeView.Fill(m_treeListView, SystemConfigCollection.RootSystemConfig);
            if (m_uiContext != null)
                m_uiContext.Post(fill, null);
            else
                fill(null);
        }

        private void OnFilter(FilterControl sender, string text, bool scroll, DBTreeListView.FilterEventSource eventSource)
        {
            m_treeListView.Filter(sender, text, scroll, eventSource);
        }

        public void UpdateTreeHeaders()
        {
            m_treeListView.UpdateColumHeaders();
        }

        public void Filter()
        {
            m_treeListView.Filter(m_filterControl, m_filterControl.Value, false, DBTreeListView.FilterEventSource.Ohter);
        }

        public bool FilterOverTree
        {
            set
            {
                int top = value ? 0 : m_filterControl.Bottom + 2;
                m_treeListView.Location = new Point(0, top);
                m_treeListView.Height = m_formsControl.Height - top;
            }
        }

        public void ShowDeviceAllocationEditor()
        {
            throw new NotSupportedException();
        }
    }
}
