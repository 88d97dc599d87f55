/*
 * The tree-grid of devices and other
 * rows (DBTreeListViewNode) over the AdvTree control. It adds what its users call: columns that show
 * a known device property, nested update brackets, filtering by the filter control's text, sorting by
 * a column, the selection handed on as targets (devices and video inputs), node lookup and counts,
 * and the grid-view helpers (fixed columns, header hit test, hosted edit control).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using ColumnHeader = DevComponents.AdvTree.ColumnHeader;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class DBTreeListView : AdvTree, ISupportInitialize
    {
        /// <summary>Who asked for filtering.</summary>
        public enum FilterEventSource
        {
            FilterControl,
            Form,
            Ohter
        }

        /// <summary>The control hosted over a cell while the cell is edited.</summary>
        public class EditControlInfo
        {
            public EditControlInfo(Cell cell, Control control)
            {
                Cell = cell;
                Control = control;
            }

            public Cell Cell { get; }
            public Control Control { get; }
            public int MinWidth { get; set; }
        }

        protected readonly object m_enumeratorLock = new object();
        protected FilterControl m_filter;
        protected bool m_selectionChangedSuspended;
        protected bool m_shutdown;
        protected IoTarget m_targets = new IoTarget();
        protected SCTreeView.ViewStyleEn m_viewStyle = SCTreeView.ViewStyleEn.Devices;
        protected Func<IDevice, bool> addDevicePermitted;

        private readonly ResourceView m_resourceView;
        private readonly ToolTip m_toolTip = new ToolTip();
        private Cell m_toolTipCell;
        private Node m_toolTipNode;
        private readonly Dictionary<Node, string> m_nodeToolTips = new Dictionary<Node, string>();
        private int m_managedUpdateCount;
        private string m_filterText = string.Empty;

        public DBTreeListView(bool headerVisible, bool sortingEnabled)
        {
            HeaderVisible = headerVisible;
            SortingEnabled = sortingEnabled;
            SelectionChanged += OnTreeSelectionChanged;
        }

        public DBTreeListView(ResourceView resourceView, bool headerVisible, bool sortingEnabled) : this(headerVisible, sortingEnabled)
        {
            m_resourceView = resourceView;
        }

        #region Events and properties

        /// <summary>Raised after filtering, with the number of visible device rows.</summary>
        public event Action<int> treeFiltered;

        /// <summary>Raised when the selection changed, with the selected targets and the database they come from.</summary>
        public event Action<IIoTarget, string> selectionChanged;

        public bool HeaderVisible { get; }
        public bool SortingEnabled { get; }
        public bool ToolTipEnabled { get; set; }
        public bool LockSelectedIndexChangedEvent { get; set; }
        public bool ReloadFlag { get; set; }

        /// <summary>The tree shows a grid view (layout columns right of the fixed columns).</summary>
        public bool GridView { get; set; }

        /// <summary>Number of leading columns that are the tree's own (not grid-view columns).</summary>
        public int FixColumnsCount { get; set; }

        public int SortColumnIndex { get; set; }
        public eSortDirection ColumnHeaderSortDirection { get; set; } = eSortDirection.Ascending;

        /// <summary>Returns the control being edited in a cell (set by the grid view while editing).</summary>
        public Func<EditControlInfo> ActiveEditControl { get; set; }

        /// <summary>The rows (with their parents expanded) that lie in the visible part of the tree.</summary>
        public List<DBTreeListViewNode> DisplayedNodes
        {
            get
            {
                List<DBTreeListViewNode> result = new List<DBTreeListViewNode>();
                Rectangle view = new Rectangle(-AutoScrollPosition.X, -AutoScrollPosition.Y + ColumnHeaderHeight, ClientSize.Width, ClientSize.Height);
                lock (m_enumeratorLock)
                {
                    // the rows' bounds as the next paint lays them out (rows added or refilled since have none yet)
                    RecalcLayout();
                    foreach (DBTreeListViewNode node in AllNodes(Nodes, true))
                    {
                        if (!node.Bounds.IsEmpty && node.Bounds.IntersectsWith(view))
                            result.Add(node);
                    }
                }
                return result;
            }
        }

        #endregion

        #region Columns

        public ColumnHeader AddColumnHead(string text, int width, bool absolute, bool sortColumn = false)
        {
            return AddColumnHead(DBProperty.Undefined, text, width, absolute, sortColumn, null);
        }

        public ColumnHeader AddColumnHead(DBProperty property, string text, int width, bool sortColumn, AdvTreeColumnHeader header = null)
        {
            return AddColumnHead(property, text, width, true, sortColumn, header);
        }

        /// <summary>
        /// Adds a column showing text in the header. The width is in pixels when absolute, else in
        /// percent of the tree's width. A column of a known property is filled from the rows' sources.
        /// With sortColumn the rows are sorted by this column.
        /// </summary>
        public ColumnHeader AddColumnHead(DBProperty property, string text, int width, bool absolute, bool sortColumn, AdvTreeColumnHeader header = null)
        {
            if (header == null)
                header = new AdvTreeColumnHeader();
            header.Text = text;
            header.Property = property;
            if (property != DBProperty.Undefined)
                header.Tag = new ColumnsDescriptor { Header = header };
            if (absolute)
                header.Width.Absolute = width;
            else
                header.Width.Relative = width;
            header.SortingEnabled = SortingEnabled && header.SortingEnabled;
            Columns.Add(header);
            if (sortColumn)
                SortColumnIndex = Columns.IndexOf(header);
            return header;
        }

        /// <summary>The configured width of a column (widths[index] when given and positive).</summary>
        protected static int ColumnWidth(int index, int[] widths, int defaultWidth)
        {
            if (widths != null && index >= 0 && index < widths.Length && widths[index] > 0)
                return widths[index];
            return defaultWidth;
        }

        /// <summary>The known device property a column shows (Undefined for other columns).</summary>
        public DBProperty GetColumnProperty(int index)
        {
            if (index < 0 || index >= Columns.Count)
                return DBProperty.Undefined;
            ColumnHeader header = Columns[index];
            ColumnsDescriptor descriptor = header.Tag as ColumnsDescriptor;
            if (descriptor != null)
                return descriptor.Property;
            AdvTreeColumnHeader advHeader = header as AdvTreeColumnHeader;
            return advHeader != null ? advHeader.Property : DBProperty.Undefined;
        }

        /// <summary>The values of a device for the columns that show a known property (the CSV export writes them escaped).</summary>
        public string[] GetCellValues(IDevice device)
        {
            List<string> values = new List<string>();
            for (int i = 0; i < Columns.Count; i++)
            {
                ColumnsDescriptor descriptor = Columns[i].Tag as ColumnsDescriptor;
                if (descriptor != null && descriptor.Property != DBProperty.Undefined)
                    values.Add(GetColumnPropertyValue(device, descriptor.Property));
            }
            return values.ToArray();
        }

        /// <summary>The text of a known property of a device, video input or sub-device.</summary>
        public string GetColumnPropertyValue(object source, DBProperty property)
        {
            IDeviceBase item = source as IDeviceBase;
            if (item == null)
                return string.Empty;
            IDevice device = item as IDevice;
            switch (property)
            {
                case DBProperty.Name:
                    return item.Name ?? string.Empty;
                case DBProperty.Type:
                    return item.TypeStringOEM ?? string.Empty;
                case DBProperty.URL:
                    return item.URL?.ToString() ?? string.Empty;
                case DBProperty.UrlID:
                    return item.URL?.ID ?? string.Empty;
                case DBProperty.MacAddress:
                    return item.MacAddress ?? string.Empty;
                case DBProperty.HWVersion:
                    return item.HWVersion ?? string.Empty;
                case DBProperty.SWVersion:
                    return item.SWVersion ?? string.Empty;
                case DBProperty.CTN:
                    return item.CTN ?? string.Empty;
                case DBProperty.Platform:
                    return device?.TypeInfo?.PlatformGuiString ?? string.Empty;
                case DBProperty.ProjectCodeName:
                    return device?.TypeInfo?.ProjectCodeName ?? string.Empty;
                default:
                    return string.Empty;
            }
        }

        public bool TryGetHeaderText(ColumnsDescriptor descriptor, ColumnsDescriptor.HeaderLevel level, out string text)
        {
            text = null;
            if (descriptor != null)
            {
                switch (level)
                {
                    case ColumnsDescriptor.HeaderLevel.Group:
                        text = descriptor.GroupHeader;
                        break;
                    case ColumnsDescriptor.HeaderLevel.Aux:
                        text = descriptor.AuxHeader;
                        break;
                }
            }
            return !string.IsNullOrEmpty(text);
        }

        /// <summary>Height of one line of the column header.</summary>
        public int HeaderRowHeight()
        {
            return Font.Height + 6;
        }

        /// <summary>
        /// The column under x (content coordinates of the control); isInHeader when y is in the header,
        /// afterLastHeader when x lies right of the last visible column (the last column is returned).
        /// </summary>
        public ColumnHeader FindHeader(int x, int y, out bool isInHeader, out bool afterLastHeader)
        {
            isInHeader = y >= 0 && y < ColumnHeaderHeight;
            afterLastHeader = false;
            ColumnHeader column = GetColumnAt(x);
            if (column == null)
            {
                ColumnHeader last = Columns.Cast<ColumnHeader>().LastOrDefault(c => c.Visible);
                if (last != null && x >= last.Bounds.Right + AutoScrollPosition.X)
                {
                    afterLastHeader = true;
                    column = last;
                }
            }
            return column;
        }

        public void RemoveColumn(int index)
        {
            if (index < 0 || index >= Columns.Count)
                return;
            Columns.Remove(Columns[index]);
            lock (m_enumeratorLock)
            {
                foreach (Node node in AllNodes(Nodes, false))
                {
                    if (node.Cells.Count > index)
                        node.Cells.Remove(node.Cells[index]);
                }
            }
            if (FixColumnsCount > index)
                FixColumnsCount--;
            Invalidate();
        }

        public void SetColumnVisible(int index, bool visible)
        {
            if (index >= 0 && index < Columns.Count)
                Columns[index].Visible = visible;
        }

        public void SetColumnWidth(int index, int width)
        {
            if (index >= 0 && index < Columns.Count)
                Columns[index].Width.Absolute = width;
        }

        /// <summary>Places an edit control over a cell.</summary>
        public void MoveHostedControl(Control control, Cell cell)
        {
            if (control == null || cell == null)
                return;
            Rectangle bounds = cell.Bounds;
            control.Location = new Point(bounds.X + AutoScrollPosition.X, bounds.Y + AutoScrollPosition.Y);
            int minWidth = ActiveEditControl?.Invoke()?.MinWidth ?? 0;
            control.Width = Math.Max(bounds.Width, minWidth);
        }

        /// <summary>A press that begins a cell edit places the edit control over its cell and gives it the focus.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            EditControlInfo edit = ActiveEditControl?.Invoke();
            if (edit?.Control == null)
                return;
            MoveHostedControl(edit.Control, edit.Cell);
            edit.Control.Select();
        }

        #endregion

        #region Nodes

        public void ManagedBeginUpdate()
        {
            if (m_managedUpdateCount++ == 0)
                BeginUpdate();
        }

        public void ManagedEndUpdate()
        {
            if (m_managedUpdateCount == 0)
                return;
            if (--m_managedUpdateCount == 0)
                EndUpdate();
        }

        void ISupportInitialize.BeginInit() => ManagedBeginUpdate();
        void ISupportInitialize.EndInit() => ManagedEndUpdate();

        /// <summary>Adds a node under parent (the root when null), at index (the end when -1); the row is filled from its source.</summary>
        public void AddNode(Node parent, Node node, bool expand = false, int index = -1)
        {
            if (node == null)
                return;
            lock (m_enumeratorLock)
            {
                NodeCollection nodes = parent == null ? Nodes : parent.Nodes;
                if (index < 0 || index > nodes.Count)
                    nodes.Add(node);
                else
                    nodes.Insert(index, node);
                if (expand && parent != null)
                    parent.Expand();
            }
            (node as DBTreeListViewNode)?.UpdateAdvTreeCells();
        }

        public void RemoveNode(Node node)
        {
            if (node == null)
                return;
            lock (m_enumeratorLock)
            {
                if (node.IsSelected)
                    SelectedNodes.Remove(node);
                node.Remove();
            }
        }

        public void ClearTree()
        {
            lock (m_enumeratorLock)
            {
                SelectedNodes.Clear();
                Nodes.Clear();
            }
            Invalidate();
        }

        /// <summary>A copy of the tree rows of a collection, safe to walk while the tree changes.</summary>
        public List<DBTreeListViewNode> GetSafeList(NodeCollection nodes)
        {
            lock (m_enumeratorLock)
            {
                return nodes.OfType<DBTreeListViewNode>().ToList();
            }
        }

        public DBTreeListViewNode GetNode(IDevice device)
        {
            if (device == null)
                return null;
            lock (m_enumeratorLock)
            {
                return AllNodes(Nodes, false).OfType<DBTreeListViewNode>().FirstOrDefault(n => n.DBSourceObject == device);
            }
        }

        /// <summary>The rows of a group (DBTreeListViewNode.GroupID) under parent (the whole tree when null).</summary>
        public List<DBTreeListViewNode> GetNodes(Node parent, uint groupID)
        {
            lock (m_enumeratorLock)
            {
                return AllNodes(parent == null ? Nodes : parent.Nodes, false).OfType<DBTreeListViewNode>()
                    .Where(n => n.GroupID == groupID).ToList();
            }
        }

        /// <summary>Counts the rows of a group under parent; visible gets how many of them are not filtered out.</summary>
        public int GetNodesCount(Node parent, uint groupID, ref int visible)
        {
            List<DBTreeListViewNode> nodes = GetNodes(parent, groupID);
            visible = nodes.Count(IsShown);
            return nodes.Count;
        }

        private static bool IsShown(Node node)
        {
            for (Node n = node; n != null; n = n.Parent)
            {
                if (!n.Visible)
                    return false;
            }
            return true;
        }

        /// <summary>All nodes below the collection, depth first; with expandedOnly, children of collapsed or hidden nodes are skipped.</summary>
        protected static IEnumerable<Node> AllNodes(NodeCollection nodes, bool expandedOnly)
        {
            foreach (Node node in nodes.Cast<Node>().ToList())
            {
                if (expandedOnly && !node.Visible)
                    continue;
                yield return node;
                if (!expandedOnly || node.Expanded)
                {
                    foreach (Node child in AllNodes(node.Nodes, expandedOnly))
                        yield return child;
                }
            }
        }

        protected bool AddDevicePermitted(IDevice device)
        {
            return device != null && (addDevicePermitted == null || addDevicePermitted(device));
        }

        /// <summary>A device gets one row per video input when it has more than one.</summary>
        protected bool ShowVideoInputs(IDevice device)
        {
            return device?.Camera != null && device.Camera.Count() > 1;
        }

        /// <summary>A device took the place of another (DeviceManager.deviceReplaced): its row shows the new one.</summary>
        protected void Replace(IDevice oldDevice, IDevice newDevice)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<IDevice, IDevice>(Replace), oldDevice, newDevice);
                return;
            }
            DBTreeListViewNode node = GetNode(oldDevice);
            if (node == null)
                return;
            node.SetDataSource(newDevice);
            node.UpdateAdvTreeCells();
        }

        /// <summary>Fills all rows again from their sources.</summary>
        public void RefreshItems()
        {
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in AllNodes(Nodes, false).OfType<DBTreeListViewNode>())
                    node.UpdateAdvTreeCells();
            }
            MarkOddEven();
        }

        /// <summary>Gives every second shown top row a shaded background.</summary>
        public void MarkOddEven()
        {
            int row = 0;
            lock (m_enumeratorLock)
            {
                foreach (Node node in AllNodes(Nodes, true))
                {
                    Color back = row++ % 2 == 1 ? Color.FromArgb(245, 245, 245) : Color.Empty;
                    if (node.Style == null && back.IsEmpty)
                        continue;
                    if (node.Style == null)
                        node.Style = new DevComponents.DotNetBar.ElementStyle();
                    node.Style.BackColor = back;
                }
            }
            Invalidate();
        }

        #endregion

        #region Sorting

        /// <summary>Sorts the rows (and, with recursive, their children) by SortColumnIndex in ColumnHeaderSortDirection.</summary>
        public void SortNodes(NodeCollection nodes, bool recursive = true)
        {
            if (nodes == null || SortColumnIndex < 0 || SortColumnIndex >= Columns.Count)
                return;
            ColumnHeader header = Columns[SortColumnIndex];
            header.SortDirection = ColumnHeaderSortDirection;
            IComparer comparer = header.SortComparer ?? new CellTextComparer(SortColumnIndex, ColumnHeaderSortDirection);
            lock (m_enumeratorLock)
            {
                SortNodes(nodes, comparer, recursive);
            }
            Invalidate();
        }

        private static void SortNodes(NodeCollection nodes, IComparer comparer, bool recursive)
        {
            nodes.Sort(comparer);
            if (!recursive)
                return;
            foreach (Node node in nodes)
            {
                if (node.HasChildNodes)
                    SortNodes(node.Nodes, comparer, true);
            }
        }

        private class CellTextComparer : IComparer
        {
            private readonly int m_column;
            private readonly int m_order;

            public CellTextComparer(int column, eSortDirection direction)
            {
                m_column = column;
                m_order = direction == eSortDirection.Descending ? -1 : 1;
            }

            public int Compare(object x, object y)
            {
                return m_order * string.Compare(Text(x as Node), Text(y as Node), StringComparison.CurrentCultureIgnoreCase);
            }

            private string Text(Node node)
            {
                return node != null && node.Cells.Count > m_column ? node.Cells[m_column].Text : string.Empty;
            }
        }

        #endregion

        #region Filter

        /// <summary>Shows only the rows that pass the filter text (an empty text shows all) and raises treeFiltered.</summary>
        public void Filter(FilterControl sender, string text, bool scroll, FilterEventSource eventSource)
        {
            m_filter = sender;
            m_filterText = text ?? string.Empty;
            ManagedBeginUpdate();
            lock (m_enumeratorLock)
            {
                foreach (Node node in Nodes)
                    ApplyFilter(node, eventSource);
            }
            ManagedEndUpdate();
            if (scroll)
                AutoScrollPosition = new Point(0, 0);
            int visible = 0;
            GetNodesCount(null, (uint)SCTreeNodeType.Device, ref visible);
            treeFiltered?.Invoke(visible);
        }

        private bool ApplyFilter(Node node, FilterEventSource eventSource)
        {
            bool childShown = false;
            foreach (Node child in node.Nodes)
                childShown |= ApplyFilter(child, eventSource);
            DBTreeListViewNode dbNode = node as DBTreeListViewNode;
            bool shown = dbNode == null || string.IsNullOrWhiteSpace(m_filterText) || childShown
                || FilterAS(m_filterText, dbNode, eventSource);
            node.Visible = shown;
            return shown;
        }

        /// <summary>True when the row passes the filter expression: here, when a cell contains the text.</summary>
        protected virtual bool FilterAS(string expression, DBTreeListViewNode node, FilterEventSource eventSource)
        {
            if (IgnoreFilter(node, eventSource))
                return true;
            foreach (Cell cell in node.Cells)
            {
                if (cell.Text != null && cell.Text.IndexOf(expression.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>True when a row is to stay shown whatever the filter says.</summary>
        protected virtual bool IgnoreFilter(Node node, FilterEventSource eventSource)
        {
            return false;
        }

        #endregion

        #region Selection and targets

        private void OnTreeSelectionChanged(object sender, EventArgs e)
        {
            if (LockSelectedIndexChangedEvent || m_selectionChangedSuspended)
                return;
            SendSelectionChangedEvent();
        }

        public void SendSelectionChangedEvent()
        {
            IoTarget targets = GetTargets(out string databaseID);
            selectionChanged?.Invoke(targets, databaseID);
        }

        /// <summary>The targets of the selection.</summary>
        protected virtual IoTarget GetTargets(out string databaseID)
        {
            lock (m_enumeratorLock)
            {
                m_targets = GetTargets(SCUtil.Sort(SelectedNodes), out databaseID);
            }
            return m_targets;
        }

        public IoTarget GetTargets(DBTreeListViewNode node, out string databaseID)
        {
            return GetTargets(new Node[] { node }, out databaseID);
        }

        /// <summary>
        /// The devices and video inputs of the rows; rows of a video input make the target one of
        /// video inputs. databaseID is the ID of the system configuration of the first row with one.
        /// </summary>
        public IoTarget GetTargets(IEnumerable<Node> nodes, out string databaseID)
        {
            databaseID = string.Empty;
            IoTarget target = new IoTarget();
            bool cameras = false;
            foreach (DBTreeListViewNode node in nodes.OfType<DBTreeListViewNode>())
            {
                IDevice device = node.DBSourceObject as IDevice;
                ISubDevice camera = node.DBSourceObject as ISubDevice;
                if (device != null)
                    target.AddDevice(device);
                else if (camera != null)
                {
                    target.AddCamera(camera);
                    cameras = true;
                }
                if (string.IsNullOrEmpty(databaseID))
                    databaseID = SCTreeView.GetSystemConfig(node, false)?.ID ?? string.Empty;
            }
            target.SelectionMode = cameras ? TargetMode.VideoInputs : TargetMode.Devices;
            return target;
        }

        public List<IDevice> GetSelectedDevicesList()
        {
            return GetTargets(out string databaseID).Devices.ToList();
        }

        /// <summary>Selects the rows whose source is one of the targets' devices or video inputs.</summary>
        public virtual void SelectTargets(IIoTarget targets)
        {
            if (targets == null)
                return;
            LockSelectedIndexChangedEvent = true;
            lock (m_enumeratorLock)
            {
                SelectedNodes.Clear();
                bool videoInputs = targets.SelectionMode == TargetMode.VideoInputs;
                foreach (DBTreeListViewNode node in AllNodes(Nodes, false).OfType<DBTreeListViewNode>())
                {
                    object source = node.DBSourceObject;
                    if ((!videoInputs && source is IDevice && targets.Devices.Contains((IDevice)source))
                        || (videoInputs && source is ISubDevice && targets.Cameras.Contains((ISubDevice)source)))
                        SelectedNodes.Add(node);
                }
            }
            LockSelectedIndexChangedEvent = false;
            Invalidate();
            SendSelectionChangedEvent();
        }

        /// <summary>Selects all shown device rows under parent (the whole tree when null).</summary>
        public void SelectAllDevices(Node parent)
        {
            LockSelectedIndexChangedEvent = true;
            lock (m_enumeratorLock)
            {
                SelectedNodes.Clear();
                foreach (DBTreeListViewNode node in GetNodes(parent, (uint)SCTreeNodeType.Device))
                {
                    if (IsShown(node))
                        SelectedNodes.Add(node);
                }
            }
            LockSelectedIndexChangedEvent = false;
            Invalidate();
            SendSelectionChangedEvent();
        }

        #endregion

        #region Tool tips

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!ToolTipEnabled)
                return;
            Cell cell = GetCellAt(e.X, e.Y);
            Node row = GetNodeAt(e.X, e.Y);
            if (cell == m_toolTipCell && row == m_toolTipNode)
                return;
            m_toolTipCell = cell;
            m_toolTipNode = row;
            DBTreeListViewNode node = cell?.Parent as DBTreeListViewNode;
            string text = node?.TryGetCellInfo(node.Cells.IndexOf(cell))?.ToolTip;
            if (string.IsNullOrEmpty(text) && row != null)
                m_nodeToolTips.TryGetValue(row, out text);
            m_toolTip.SetToolTip(this, text ?? string.Empty);
        }

        /// <summary>Sets the tool tip of a row (title line and text); an empty text removes it.</summary>
        public void SetTooltipText(Node node, string title, string text, Image image)
        {
            if (node == null)
                return;
            if (string.IsNullOrEmpty(text))
                m_nodeToolTips.Remove(node);
            else
                m_nodeToolTips[node] = string.IsNullOrEmpty(title) ? text : title + Environment.NewLine + text;
            m_toolTipNode = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_shutdown = true;
                m_toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
