/*
 * Shows network-scanned devices in a multi-select tree list with check boxes, where each top-level
 * node is a device, its children are its video inputs or linked sub-devices, and each column is
 * filled from a device property. The device list is loaded through GetDevicesFromDeviceManager or
 * merged through Update, and both paths build nodes in AddDeviceToListView. Devices whose linked
 * sub-devices are not yet known are tracked in a locked set and subscribed to their initial-values
 * event until the sub-devices can be added or Shutdown detaches them. The Platform and PCN columns
 * depend on static flags read from the application config, so every instance shares them.
 */
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using Mivotra.Config.ConfigManager.WebAppsHost;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using Britetec.VidosLite.ConfigManager.VdnAppearance;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices {
    public class NSTreeListView : DBTreeListView {
        public enum HeaderStyleEn { 
            Detailed,
            Short
        }
        #region Properties

        /// <summary>
        /// Setting this re-aligns the name column at once, so turning it on takes effect without
        /// waiting for the next resize.
        /// </summary>
        public bool AlignColumnHeadWidthOnResize
        {
            get { return m_alignColumnHeadWidthOnResize; }
            set
            {
                m_alignColumnHeadWidthOnResize = value;
                AlignColumnHeadWidth();
            }
        }

        /// <summary>
        /// Returns the nodes that have their "check box" set
        /// </summary>
        public NodeCollection CheckedNodes {
            // Walks every top-level node depth-first under the enumerator lock, so parents come
            // before their children in the result and nested checked nodes are included.
            get {
                NodeCollection collection = new NodeCollection();
                lock (m_enumeratorLock) {
                    foreach (Node node in Nodes)
                        AddCheckedNode(node, collection);
                }
                return collection;
            }
        }

        #endregion

        #region Ctor
        public static string tr(string text) {
            return Translator.Translate("NSTreeListView", text);

        }

        /// <summary>
        /// Uses the device view style and the detailed header set, so all columns that the config
        /// allows are created.
        /// </summary>
        public NSTreeListView(ResourceView resourceView, int[] columnsWidth = null)
            : this(resourceView, SCTreeView.ViewStyleEn.Devices, HeaderStyleEn.Detailed, columnsWidth) {
        }

        /// <summary>
        /// Config flags must be read before the headers are built, because CreateColumnHeaders
        /// decides on the Platform and PCN columns from those static flags.
        /// </summary>
        public NSTreeListView(ResourceView resourceView, SCTreeView.ViewStyleEn mode, HeaderStyleEn headerStyle, int[] columnsWidth = null) : base(resourceView, true, true) {
            m_headerStyle = headerStyle;
            m_viewStyle = mode;
            m_columnsWidth = columnsWidth;

            MultiSelect = true;
            MultiSelectRule = eMultiSelectRule.AnyNode;
            DragDropEnabled = false;
            ToolTipEnabled = true;

            CheckBoxImageChecked = Appearance.GetImage("CheckBox_Checked_Hover.png");
            CheckBoxImageUnChecked = Appearance.GetImage("CheckBox_Unchecked_Normal.png");

            // Passes every non-iSCSI device, and an iSCSI device only when it is its own
            // controller.
            addDevicePermitted = d => {
                //skip onvif iscsi recording (for onvif nvrs)
                IscsiDevice iscsi = d as IscsiDevice;
                return iscsi == null || iscsi == iscsi.Controller;
            };

            UpdateColumHeadersVisibility();
            CreateColumnHeaders();

            ImageList = IconList.List;
            Resize += NSTreeListView_Resize;
            // This static subscription must be removed again, which Shutdown does; Dispose calls
            // it so a disposed view is not left subscribed.
            DeviceManager.deviceReplaced += Replace;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Shutdown guards itself with m_shutdown too, so an explicit Shutdown followed by Dispose
        /// detaches handlers only once.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!m_shutdown)
                Shutdown();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Detaches the replace handler and the initial-values handler of every device still
        /// waiting for linked sub-devices, then empties the pending set under its own lock.
        /// </summary>
        public void Shutdown () {
            if (m_shutdown)
                return;
            m_shutdown = true;
            DeviceManager.deviceReplaced -= Replace;
            lock (m_pendingLinkedDevices) {
                foreach (var pending in m_pendingLinkedDevices)
                    pending.initialValuesReceived -= Device_initialValuesReceived;
                m_pendingLinkedDevices.Clear();
            }
        }
        #endregion

        #region Tree View Manipulation
        /// <summary>
        /// Builds one top-level node for a device, adds its child nodes in device view style, fills
        /// each descriptor-tagged column and appends it to the root; returns null and adds nothing
        /// for a null device.
        /// </summary>
        DBTreeListViewNode AddDeviceToListView(IDevice device, bool markAsNew) {
            if (device == null)
                return null;

            DBTreeListViewNode _node = new DBTreeListViewNode(device);
            _node.Type = 4;
            _node.GroupID = 4;
            _node.SelectGroupID = 4;
            _node.ImageIndex = _node.IconID;
            _node.CheckBoxAlignment = DevComponents.AdvTree.eCellPartAlignment.Default;
            _node.CheckBoxStyle = DevComponents.DotNetBar.eCheckBoxStyle.CheckBox;

            // Child nodes exist only in the device view style and only when ShowVideoInputs allows
            // it for this device.
            if ( m_viewStyle == SCTreeView.ViewStyleEn.Devices && this.ShowVideoInputs(device)) {

                if (_node.HasChildNodes)
                    _node.Nodes.Clear();

                // A device with exactly one camera entry gets no video input children; only two or
                // more inputs are listed separately.
                if (device.Camera.Count() > 1) {
                    foreach (var input in device.Camera) {
                        var camera = input.Value as Camera;
                        if (camera != null) {
                            DBTreeListViewNode inputNode = CreateNodeVideoInput(_node, camera, input.Key);
                            // Video input nodes all share one type, group and select group value,
                            // distinct from the value 4 used for device and sub-device nodes.
                            inputNode.Type = (2 << 16) + 0;
                            inputNode.GroupID = (2 << 16) + 0;
                            inputNode.SelectGroupID = (2 << 16) + 0;
                            AddNode(_node, inputNode);
                        }
                    }
                }

                // When linked devices are already connected the sub-devices are added now;
                // otherwise the node waits for the device's initial values, unless those have
                // already finished, in which case no sub-devices are added.
                if (device.SupportLinkedDevice) {
                    if (device.LinkedDeviceConnected)
                        AddSubDevices(device, _node);
                    else {
                        var state = device.InitialValuesState;
                        if (state != InitialValuesState.ConnectedAndSucceeded &&
                            state != InitialValuesState.ConnectedAndFailed) {
                            // Removing before adding keeps a single subscription when the same
                            // device is added to the tree more than once.
                            device.initialValuesReceived -= Device_initialValuesReceived;
                            device.initialValuesReceived += Device_initialValuesReceived;
                            lock (m_pendingLinkedDevices)
                                m_pendingLinkedDevices.Add(device);
                        }
                    }
                }

            }

            //Fill columns
            foreach (DevComponents.AdvTree.ColumnHeader header in Columns) {
                // Only columns created with a ColumnsDescriptor tag get text; the cell index is
                // the header's position in Columns.
                ColumnsDescriptor cd = header.Tag as ColumnsDescriptor;
                if (cd != null)
                    _node.GetCellInfo(Columns.IndexOf(header)).Text = GetColumnPropertyValue(device, cd.Property);
            }

            // New devices are shown bold; UnHighlight clears that style again for selected nodes.
            if (markAsNew) {
                _node.ModifyStyleItem(ElementStyleEn.Bold, markAsNew);
                _node.UpdateNodeStyle();
            }
            AddNode(null, _node);
            return _node;
        }

        /// <summary>
        /// Adds one child node per sub-device, typed like a device node and with its columns filled
        /// from the sub-device's own properties.
        /// </summary>
        private void AddSubDevices(IDevice device, DBTreeListViewNode parentNode) {
            if (device == null || parentNode == null)
                return;

            foreach (var subDevice in device.SubDevices) {
                DBTreeListViewNode node = new DBTreeListViewNode(subDevice.Value.Name);
                node.SetDataSource(subDevice.Value);
                node.Type = 4;
                node.GroupID = 4;
                node.SelectGroupID = 4;
                node.ImageIndex = node.IconID;

                //Fill columns
                foreach (DevComponents.AdvTree.ColumnHeader header in Columns) {
                    ColumnsDescriptor cd = header.Tag as ColumnsDescriptor;
                    if (cd != null)
                        node.GetCellInfo(Columns.IndexOf(header)).Text = GetColumnPropertyValue(subDevice.Value, cd.Property);
                }

                AddNode(parentNode, node);
            }
        }

        /// <summary>
        /// An unnamed camera gets its default name first so the node text is never empty.
        /// </summary>
        DBTreeListViewNode CreateNodeVideoInput(DBTreeListViewNode nodeParent, Camera camera, int line) {
            if (string.IsNullOrEmpty(camera.Name))
                camera.ForceDefaultName();

            DBTreeListViewNode node = new DBTreeListViewNode(camera.Name);
            node.SetDataSource(camera);
            node.ImageIndex = node.IconID;
            node.UpdateAdvTreeCells();
            return node;
        }

        protected override void OnAfterCheck(AdvTreeCellEventArgs e) {
            base.OnAfterCheck(e);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Recursive preorder collection used by CheckedNodes.
        /// </summary>
        void AddCheckedNode(Node node, NodeCollection nodeCollection) {
            if (node.Checked)
                nodeCollection.Add(node);

            if (node.HasChildNodes) {
                foreach (Node childNode in node.Nodes)
                    AddCheckedNode(childNode, nodeCollection);
            }
        }

        /// <summary>
        /// Only the devices of the target are used for selection.
        /// </summary>
        public override void SelectTargets(IIoTarget targets) {
            SelectDevices(targets.Devices);
        }

        /// <summary>
        /// Unselect all nodes and select ones corresponding to the devices in the
        /// input list.
        /// </summary>
        /// <param name="devices">list of devices to select in the tree view</param>
        void SelectDevices(IEnumerable<IDevice> devices) {
            // Per-node selection events are held back while nodes change, and one
            // selection-changed event is sent at the end.
            LockSelectedIndexChangedEvent = true;
            lock (m_enumeratorLock) {
                SelectedNodes.Clear();

                // selecting by device will cause the child nodes to be selected also
                foreach (DBTreeListViewNode node in Nodes) {
                    // Only top-level nodes are compared, and by reference, so a device object
                    // equal in data but not identical is not selected.
                    IDevice c = (IDevice)node.Tag;
                    if (c != null) {

                        foreach (var device in devices) {
                            if (c == device) {
                                node.Selected = true;
                                break;
                            }
                        }
                    }
                }
            }
            LockSelectedIndexChangedEvent = false;
            SendSelectionChangedEvent();
        }

        /// <summary>
        /// Rebuilds the tree from scratch with all permitted devices; none are marked new because
        /// the tree was just cleared.
        /// </summary>
        public void GetDevicesFromDeviceManager() {
            ClearTree();
            var devices = DeviceManager.Devices;
            ManagedBeginUpdate();
            foreach (var device in devices) {
                if (!AddDevicePermitted(device))
                    continue;
                AddDeviceToListView(device, false);
            }
            ManagedEndUpdate();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gives the name column the width left over after all other columns; it needs at least
        /// three columns and alignment enabled. Example: Width 800 with other columns 90, 160, 110,
        /// 80 and 80 leaves 280, which is at least 200, so the name column gets 250; a remainder of
        /// 150 is raised to 200 instead.
        /// </summary>
        public void AlignColumnHeadWidth() {
            if (!m_alignColumnHeadWidthOnResize)
                return;

            if (Columns.Count < 3)
                return;

            int columnHeadNameWidth = Width;
            for (int i = 1; i < Columns.Count; i++) {
                columnHeadNameWidth -= Columns[i].Width.Absolute;
            }

            if (columnHeadNameWidth < s_defaultColumnHeadNameWidth)
                columnHeadNameWidth = s_defaultColumnHeadNameWidth;
            else
                columnHeadNameWidth -= 30;
            Columns[0].Width.Absolute = columnHeadNameWidth;
        }

        /// <summary>
        /// Each column takes the current index for its comparer and width slot, and index++ then
        /// moves to the next slot, so m_columnsWidth is read in column order: Name, URL, Type, then
        /// the detailed columns in the order they are added.
        /// </summary>
        void CreateColumnHeaders() {

            int index = 0;

            AdvTreeColumnHeader _colName = new AdvTreeColumnHeader();
            _colName.SortingEnabled = false;
            _colName.SortComparer = new StringAdvTreeComparer(_colName, index);
            AddColumnHead(DBProperty.Name, tr("Name"), ColumnWidth(index++, m_columnsWidth, s_defaultColumnHeadNameWidth), true, _colName);

            AdvTreeColumnHeader _colURL = new AdvTreeColumnHeader();
            _colURL.SortingEnabled = false;
            _colURL.SortComparer = new IpAddressAdvTreeComparer(_colURL, index);
            AddColumnHead(DBProperty.UrlID, "URL", ColumnWidth(index++, m_columnsWidth, 90), false, _colURL);

            AdvTreeColumnHeader _colType = new AdvTreeColumnHeader();
            _colType.SortingEnabled = false;
            // Unlike the other columns, the Type comparer also receives the header's previous
            // comparer.
            _colType.SortComparer = new StringAdvTreeComparer(_colType, index, _colType.SortComparer);
            AddColumnHead(DBProperty.Type, tr("Type"), ColumnWidth(index++, m_columnsWidth, 160), false, _colType);

            // The short style stops after Name, URL and Type; Platform and PCN are added only in
            // the detailed style and only when their config flag is set, which shifts the width
            // slot of HW version.
            switch (m_headerStyle) {
                case HeaderStyleEn.Detailed:
                    AdvTreeColumnHeader _colMAC = new AdvTreeColumnHeader();
                    _colMAC.SortingEnabled = false;
                    _colMAC.SortComparer = new StringAdvTreeComparer(_colMAC, index);
                    AddColumnHead(DBProperty.MacAddress, tr("MAC address"), ColumnWidth(index++, m_columnsWidth, 110), false, _colMAC);

                    AdvTreeColumnHeader _colSwVersion = new AdvTreeColumnHeader();
                    _colSwVersion.SortingEnabled = false;
                    _colSwVersion.SortComparer = new StringAdvTreeComparer(_colSwVersion, index);
                    AddColumnHead(DBProperty.SWVersion, tr("FW version"), ColumnWidth(index++, m_columnsWidth, 80), false, _colSwVersion);

                    if (s_showPlatform) {
                        AdvTreeColumnHeader _colPlatform = new AdvTreeColumnHeader();
                        _colPlatform.SortingEnabled = false;
                        _colPlatform.SortComparer = new StringAdvTreeComparer(_colPlatform, index);
                        AddColumnHead(DBProperty.Platform, "Platform", ColumnWidth(index++, m_columnsWidth, 160), false, _colPlatform);
                    }

                    if (s_showPCN) {
                        AdvTreeColumnHeader _colPCN = new AdvTreeColumnHeader();
                        _colPCN.SortingEnabled = false;
                        _colPCN.SortComparer = new StringAdvTreeComparer(_colPCN, index);
                        AddColumnHead(DBProperty.ProjectCodeName, "PCN", ColumnWidth(index++, m_columnsWidth, 160), false, _colPCN);
                    }

                    AdvTreeColumnHeader _colHwVersion = new AdvTreeColumnHeader();
                    _colHwVersion.SortingEnabled = false;
                    _colHwVersion.SortComparer = new StringAdvTreeComparer(_colHwVersion, index);
                    AddColumnHead(DBProperty.HWVersion, tr("HW version"), ColumnWidth(index++, m_columnsWidth, 80), false, _colHwVersion);
                 break;
                case HeaderStyleEn.Short:
                    break;
            }
        }

        /// <summary>
        /// Nodes are cleared before the columns because their cells are indexed by column; the tree
        /// is not refilled here, so a caller has to reload the devices afterwards.
        /// </summary>
        public void UpdateColumHeaders() {
            ClearTree();
            Columns.Clear();
            UpdateColumHeadersVisibility();
            CreateColumnHeaders();
        }

        /// <summary>
        /// Both flags default to false when the config key is absent.
        /// </summary>
        private void UpdateColumHeadersVisibility() {
            s_showPlatform = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/NetworkScanTree/Platform", false);
            s_showPCN = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/NetworkScanTree/ProjectCodeName", false);
        }

        /// <summary>
        /// Attached around the filter and sort steps in Update and detached while they run.
        /// </summary>
        void NSTreeListView_treeFiltered(int obj) {
            //scroll to top
            AutoScrollPosition = new Point(AutoScrollPosition.X, 0);
        }

        /// <summary>
        /// A video input node is filtered by the expression of the device that owns its camera.
        /// </summary>
        protected override bool FilterAS(string expression, DBTreeListViewNode node, FilterEventSource eventSource) {
            IDevice device = node.Tag as IDevice;
            if (device == null) {
                Camera camera = node.Tag as Camera;
                if (camera != null)
                    device = camera.Device;
            }

            if (IgnoreFilter(node, eventSource))
                return true;
            // a plain text passes the rows that show it (name, URL, type), as the tree without an expression does
            return FilterAS(expression, device) || base.FilterAS(expression, node, eventSource);
        }

        /// <summary>
        /// A filter started from the form is never overridden; other sources keep a device visible
        /// when it or one of its direct children is selected, and keep a video input visible only
        /// when it is selected itself.
        /// </summary>
        protected override bool IgnoreFilter(DevComponents.AdvTree.Node node, FilterEventSource eventSource) {
            if (eventSource == FilterEventSource.Form)
                return false;

            bool ret = false;

            //make sure device and its video inputs are visible when selected
            IDevice device = node.Tag as IDevice;
            if (device != null) {
                if (node.IsSelected || node.Nodes.OfType<Node>().Any(n => n.IsSelected))
                    ret = true;
            }

            //make video inputs visible when selected
            Camera camera = node.Tag as Camera;
            if (camera != null) {
                ret = node.IsSelected;
            }

            return ret;
        }

        /// <summary>
        /// Evaluates the expression against the device's properties; any result other than "0"
        /// includes the device, and a null device is always excluded.
        /// </summary>
        protected bool FilterAS(string expression, IDevice device) {
            bool include = false;
            if (device != null) {
                FastExpression fe = new FastExpression(new ExpressionSolver(device));
                include = fe.EvaluateSecure(expression) != "0";
            }
            return include;
        }

        /// <summary>
        /// Merges a scan result into the tree: unselected nodes whose devices reached their zombie
        /// limit are removed, new devices are added once each, then the filter, sort and scroll
        /// position are reapplied.
        /// </summary>
        public void Update(IEnumerable<IDevice> devices) {
            m_selectionChangedSuspended = true;
            var nodesToRemove = new List<DBTreeListViewNode>();
            var selectedDevicesMac = new List<string>();
            foreach (DBTreeListViewNode node in Nodes) {
                // Nodes that are selected, or have a selected child, are never removed and their
                // keys are not collected, so a device with the same key may be added again beside
                // them.
                if (!node.IsSelected && !node.Nodes.OfType<Node>().Any(n => n.IsSelected)) {
                    IDevice device = node.DBSourceObject as IDevice;
                    if (device != null) {
                    // The key is URL, MAC address and GUID, falling back to serial number when
                    // GUID is empty.
                    selectedDevicesMac.Add($"{device.URL}_{device.MacAddress}_{(string.IsNullOrEmpty(device.GUID) ? device.SerialNumber : device.GUID)}");

                        if (device.ZombieTTL >= device.MaxTTL) {
                            nodesToRemove.Add(node);
                        }
                    }
                }
            }
            m_selectionChangedSuspended = false;

            ManagedBeginUpdate();
            ReloadFlag = true;
            var autoScrollPoint = this.AutoScrollPosition;

            if (Math.Abs(this.AutoScrollPosition.Y) > this.AutoScrollMinSize.Height) {
                autoScrollPoint.Y = 0;
            }

            // Saves the scroll offset as a fraction of the scrollable height so it can be restored
            // after the content height changes. Example: offset 250 of height 1000 gives 0.25; a
            // later height of 2000 restores an offset of 500.
            var autoScrollPercentageY = this.AutoScrollMinSize.Height == 0 ? 0 : Math.Abs(autoScrollPoint.Y) / (double)this.AutoScrollMinSize.Height;

            foreach (DBTreeListViewNode node in nodesToRemove) {
                Nodes.Remove(node);
                node.Dispose();
            }

            var addedDevicesToTree = new List<string>();
            if (devices.Count() > 0) {
                // Devices are marked new only when the tree already held nodes, so the first fill
                // shows nothing bold.
                bool markDevicesAsNew = Nodes.Count > 0;
                foreach (var device in devices) {
                    var node = GetNode(device);
                    bool show = AddDevicePermitted(device);
                    string key = $"{device.URL}_{device.MacAddress}_{(string.IsNullOrEmpty(device.GUID) ? device.SerialNumber : device.GUID)}";
                    if (node == null) {
                        // A device without its own node is skipped when an unselected node or a
                        // device added earlier in this pass has the same key, which keeps
                        // duplicates out of one update.
                        if (selectedDevicesMac.Contains(key) || addedDevicesToTree.Contains(key)) {
                            show = false;
                        }
                    }

                    // A device at or above its zombie limit is never added, even when it is
                    // permitted.
                    if(device.ZombieTTL >= device.MaxTTL) {
                        show = false;
                    }

                    if (node == null && show) {
                        addedDevicesToTree.Add(key);
                        AddDeviceToListView(device, markDevicesAsNew);
                    }
                }
            }

            ReloadFlag = false;

            ManagedEndUpdate();

            treeFiltered -= NSTreeListView_treeFiltered;
            if (m_filter != null)
                m_filter.Filter(FilterEventSource.Ohter, true);

            SortNodes(Nodes);
            RefreshItems();
            treeFiltered += NSTreeListView_treeFiltered;

            // When the content is shorter than the control the view goes to the top; otherwise the
            // saved fraction is applied to the new height.
            autoScrollPoint.Y = this.AutoScrollMinSize.Height < this.Height ? 0 : (int)(-1 * autoScrollPercentageY * this.AutoScrollMinSize.Height);
            this.AutoScrollPosition = autoScrollPoint;

            // Depends on m_targets, which GetTargets fills from the current selection.
            m_unconfiguredDeviceSelected = m_targets.Devices.Any(dev => dev.URL.ID == RcppDevice.NotConfiguredIP);
        }

        /// <summary>
        /// Sub-devices are added only once the device has a node and its linked devices are
        /// connected; until then the handler stays subscribed and the device stays pending for
        /// later events.
        /// </summary>
        void Device_initialValuesReceived(IDevice device, bool succeeded) {
            if (device == null)
                return;

            DBTreeListViewNode node = GetNode(device);
            if (node != null && device.LinkedDeviceConnected) {
                device.initialValuesReceived -= Device_initialValuesReceived;
                lock (m_pendingLinkedDevices)
                    m_pendingLinkedDevices.Remove(device);
                AddSubDevices(device, node);
            }
        }        

        /// <summary>
        /// Open ADD system dialog
        /// </summary>
        public void AddToSystem() {
            // The iSCSI dialog opens only when every selected device is iSCSI; an empty selection
            // also satisfies All, and the dialog then receives null from FirstOrDefault.
            var list = GetSelectedDevicesList();

            if (list.All(d => d.DeviceClassType == DeviceClassType.Iscsi)) {
                //iSCSI add:
                Ixdalin.StoreManagerUI.StorageResourceAddIscsi formAddIscsi =
                    new Ixdalin.StoreManagerUI.StorageResourceAddIscsi(
                        list.Cast<IscsiDevice>().Where(iscsi => iscsi != null )
                        .FirstOrDefault()
                        );
                // The handler is declared first so the lambda can remove itself before disposing
                // the form when it closes.
                EventHandler close = null;
                close = (s, a) => {
                    formAddIscsi.Closed -= close;
                    formAddIscsi.Dispose();
                    formAddIscsi = null;
                };
                formAddIscsi.Closed += close;
                formAddIscsi.Show();
            }
            
        }
        #endregion

        /// <summary>
        /// Clears the bold mark that AddDeviceToListView sets for new devices, but only on selected
        /// nodes.
        /// </summary>
        public void UnHighlight() {
            foreach (var node in SelectedNodes) {
                DBTreeListViewNode _node = node as DBTreeListViewNode;
                if (_node != null)
                    _node.ModifyStyleItem(ElementStyleEn.Bold, false);
            }
        }

        /// <summary>
        /// Builds the targets from the selected nodes in SCUtil.Sort order, gives devices with an
        /// empty username the default admin user for their type, and keeps the result in m_targets
        /// for Update.
        /// </summary>
        protected override IoTarget GetTargets(out string databaseID) {
            lock (this) {
                lock (m_enumeratorLock) {
                    m_targets = new IoTarget();
                    m_targets = base.GetTargets(SystemConfig.SCUtil.Sort(SelectedNodes), out databaseID);
                    foreach (var d in m_targets.Devices.Where(d => { return string.IsNullOrEmpty(d.URL.Username); })) {
                        d.URL.Username = DeviceTools.GetDefaultDeviceAdminUser(d.Type);
                    }
                }
            }
            return m_targets;
        }

        #region Local variables
        HeaderStyleEn m_headerStyle = 0;
        /// <summary>
        /// Optional widths by column position, passed to ColumnWidth when the headers are created.
        /// </summary>
        int[] m_columnsWidth = null;
        /// <summary>
        /// Default width of the name column and the lowest width AlignColumnHeadWidth gives it.
        /// </summary>
        const int s_defaultColumnHeadNameWidth = 200;
        bool m_alignColumnHeadWidthOnResize = false;

        bool m_unconfiguredDeviceSelected = false;
        /// <summary>
        /// Devices still subscribed to their initial-values event, locked on the set itself so
        /// Shutdown and the event handler do not race.
        /// </summary>
        readonly HashSet<IDevice> m_pendingLinkedDevices = new HashSet<IDevice>();
        #endregion

        /// <summary>
        /// Re-aligns the name column and re-marks odd and even rows after each size change.
        /// </summary>
        private void NSTreeListView_Resize(object sender, EventArgs e) {
            AlignColumnHeadWidth();
            MarkOddEven();
        }
        #region Local static variables
        /// <summary>
        /// Static, so reading the config in one instance changes the columns that every instance
        /// builds next.
        /// </summary>
        internal static bool s_showPlatform = false;
        internal static bool s_showPCN = false;
        #endregion
    }
}
