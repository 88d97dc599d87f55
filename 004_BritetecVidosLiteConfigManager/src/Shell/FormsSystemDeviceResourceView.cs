/*
 * The Forms face of the system database's device view that the main
 * window hosts (IMainViewResource.SystemDeviceResourceView): a filter box over the device tree in the
 * system-database style, and the device pages of the selection (FormsDeviceConfigView).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class FormsSystemDeviceResourceView : SystemDeviceResourceView, IFormsResourceView, IDisposable
    {
        private readonly NSTreeListView m_treeListView;
        private readonly UserControl m_formsControl = new UserControl();
        private readonly FilterControl m_filterControl = new FilterControl(true, true, false);
        private readonly SynchronizationContext m_uiContext = SynchronizationContext.Current;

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
            m_filterControl.selectAllRequested += (sender, e) => m_treeListView.SelectAllDevices(null);
            m_treeListView.treeFiltered += visible => UpdateStatusBar(m_treeListView);
            AddSystemDatabaseMenuItems();

            GlobalState.Instance.MainViewConfig?.AddConfigControl(FormsConfigView, CM_Resource.SystemDevices);
            ConnectEvents();
            // the tree shows the root system database: refilled when it opens, closes or changes
            SystemConfigCollection.connectionStateChanged += OnRootConnectionStateChanged;
            SystemConfigCollection.dbChangedAggregated += OnChangesAggregated;
            SystemConfigCollection.scDBChanged += OnDatabaseChanged;
        }

        protected override void RemoveTreeEvents()
        {
            SystemConfigCollection.connectionStateChanged -= OnRootConnectionStateChanged;
            SystemConfigCollection.dbChangedAggregated -= OnChangesAggregated;
            SystemConfigCollection.scDBChanged -= OnDatabaseChanged;
        }

        private void OnRootConnectionStateChanged(string srvID, SCConnectEventArgs e)
        {
            if (!e.IsRootConfig)
                return;
            // each version of the root database the program opens is kept as its backup
            if (e.Status == Config.DbStatus.Opened)
                e.RootSystemConfig?.MakeBackup();
            if (e.RootSystemConfig is SystemConfigFile file)
            {
                file.scCheckRestoreDone -= OnCheckDone;
                file.scCheckRestoreDone += OnCheckDone;
            }
            RefillTree();
            OnUiThread(_ => ShowOpenError(e));
        }

        private void OnChangesAggregated(Dictionary<string, Dictionary<SCNodeType, bool>> changes)
        {
            RefillTree();
        }

        private void OnDatabaseChanged(string srvID, SCDBChangedEventArgs e)
        {
            if (srvID == SystemConfigCollection.RootSystemConfig?.ID)
                RefillTree();
        }

        protected override void OnSelectionCompleted()
        {
            base.OnSelectionCompleted();
            UpdateStatusBar(m_treeListView);
        }

        /// <summary>
        /// The tree's context-menu items on the root system database: add a device by address,
        /// new and remove pool (offered where the root is a server's store, which holds the pools),
        /// remove the selected devices, the database viewer. They join the tree's context menu when
        /// it has one.
        /// </summary>
        private void AddSystemDatabaseMenuItems()
        {
            ContextMenuStrip menu = m_treeListView.ContextMenuStrip ?? (m_treeListView.ContextMenuStrip = new ContextMenuStrip());
            if (menu.Items.Count > 0)
                menu.Items.Add(new ToolStripSeparator());
            Func<IEnumerable<SCTreeNode>> selected = () => m_treeListView.SelectedNodes.OfType<SCTreeNode>();
            Func<SCDevice> selectedDevice = () => selected().Select(n => n.ScElement).OfType<SCDevice>().FirstOrDefault();
            Func<string> rootID = () => SystemConfigCollection.RootSystemConfig?.ID ?? string.Empty;
            // the selected pool row's pool, else the selected device's pool (-1 for none)
            Func<int> selectedPoolID = () => int.TryParse(selected().Select(n => n.ScElement).OfType<SCPool>().FirstOrDefault()?.ID, out int id) ? id : selectedDevice()?.PoolID ?? -1;
            menu.Items.Add(tr("Add device..."), null, (sender, e) =>
                DeviceTools.NewDevice(rootID(), selected().Where(n => !(n.ScElement is SCPool)).Select(n => n.ScElement is SCDevice device ? device.Group : n.ScElement?.ID ?? n.Name).FirstOrDefault() ?? string.Empty, selectedPoolID()));
            ToolStripItem newPool = menu.Items.Add(tr("New pool..."), null, (sender, e) => DeviceTools.NewPool(rootID(), string.Empty));
            ToolStripItem removePool = menu.Items.Add(tr("Remove pool"), null, (sender, e) =>
            {
                if (selectedPoolID() >= 0)
                    DeviceTools.DeletePool(SystemConfigCollection.RootSystemConfig, selectedPoolID());
            });
            menu.Opening += (sender, e) => newPool.Visible = removePool.Visible = SystemConfigCollection.RootSystemConfig?.Type == SCDBType.Server;
            menu.Items.Add(tr("Remove device"), null, (sender, e) => DeviceTools.Delete(selected().Where(n => n.ScElement is SCDevice)
                .Select(n => new KeyValuePair<IDevice, SCDevice>(n.DBSourceObject as IDevice, (SCDevice)n.ScElement)).ToList(), SystemConfigCollection.RootSystemConfig));
            menu.Items.Add(tr("Database viewer..."), null, (sender, e) => DatabaseViewer.ShowDatabaseViewer(SystemConfigCollection.RootSystemConfig));
        }

        private void RefillTree()
        {
            OnUiThread(_ =>
            {
                // the rows selected before stay selected, so the page of the selection stays open
                var selected = new HashSet<string>(m_treeListView.SelectedNodes.OfType<SCTreeNode>().Select(RowKey));
                m_treeListView.LockSelectedIndexChangedEvent = true;
                SCTreeView.Fill(m_treeListView, SystemConfigCollection.RootSystemConfig);
                foreach (SCTreeNode node in m_treeListView.GetNodes(null, (uint)SCTreeNodeType.Device).Concat(m_treeListView.GetNodes(null, (uint)SCTreeNodeType.Group)).OfType<SCTreeNode>())
                {
                    if (selected.Contains(RowKey(node)))
                        m_treeListView.SelectedNodes.Add(node);
                }
                m_treeListView.LockSelectedIndexChangedEvent = false;
                Filter();
                m_treeListView.SendSelectionChangedEvent();
            });
        }

        /// <summary>What a row shows, the same across refills: the kind and ID of its element (a device's URL ID), else its folder path.</summary>
        private static string RowKey(SCTreeNode node)
        {
            return node.ScElement?.GetType().Name + "|" + (node.ScElement is SCDevice device ? device.URL.ID : node.ScElement?.ID ?? node.Name);
        }

        /// <summary>
        /// The consistency check of the root database ended: the rows of the devices it did not find
        /// on the network say so in their tool tip, and the status line names them.
        /// </summary>
        private void OnCheckDone(string databaseID)
        {
            List<SCDevice> notFound = (SystemConfigCollection.Get(databaseID) as SystemConfigFile)?.NotFound.ToList();
            if (notFound == null || databaseID != SystemConfigCollection.RootSystemConfig?.ID)
                return;
            OnUiThread(_ =>
            {
                foreach (SCTreeNode node in m_treeListView.GetNodes(null, (uint)SCTreeNodeType.Device).OfType<SCTreeNode>())
                    m_treeListView.SetTooltipText(node, tr("Not found on the network"), notFound.Contains(node.ScElement) ? ((SCDevice)node.ScElement).URL.ID : null, null);
                if (notFound.Count > 0)
                    SendStatusMessage(0, tr("Not found on the network:") + " " + string.Join(", ", notFound.Select(d => d.Name)));
            });
        }

        private void OnUiThread(SendOrPostCallback action)
        {
            if (m_uiContext != null)
                m_uiContext.Post(action, null);
            else
                action(null);
        }

        /// <summary>
        /// Shows why the root database did not open. A file store that could not be read (an
        /// encrypted vdb.xml) first asks for its password and, given one, opens again with it.
        /// </summary>
        private void ShowOpenError(SCConnectEventArgs e)
        {
            if (e.Status == Config.DbStatus.Opened || e.Status == Config.DbStatus.Closed || string.IsNullOrEmpty(e.Message))
                return;
            if (e.RootSystemConfig?.Type == SCDBType.File && e.Status == Config.DbStatus.UnknownError)
            {
                // a password given before did not open it: the prompt again says so
                string wrong = Britetec.SystemData.SystemDataFileClient.Password != null ? tr("Invalid password") + "\n" : string.Empty;
                using (var dialog = new StringInputDialog(string.Empty, wrong + tr("Enter password for the database:"), tr("Authentication")) { PasswordChar = '*' })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        Britetec.SystemData.SystemDataFileClient.Password = SecureStringTools.SecureString(dialog.Value, true);
                        SystemConfigCollection.ReconnectRootServer();
                        return;
                    }
                }
            }
            TopMostMessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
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
