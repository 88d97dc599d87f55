/*
 * One row of the device tree-grid
 * (DBTreeListView). It shows a data source (a device, a video input or a sub-device: DBSourceObject)
 * or plain texts (AddCell). Cells are reached through CellInfo, which adds what the grid keeps per
 * cell beside the text (tool tip, message status, changed mark). Type/GroupID/SelectGroupID are the
 * node kinds the tree counts and selects by (4 = device, see SCTreeNodeType).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// A node of the DevComponents AdvTree whose Cells collection grows on demand. Per-cell extras
    /// are kept in m_cellInfos by column, and when a data source is set the row follows that
    /// source's change events to refill its cells.
    /// </summary>
    public class DBTreeListViewNode : Node
    {
        /// <summary>One cell of a row, by column index.</summary>
        public class CellInfo
        {
            /// <summary>
            /// These three values are read and written only through Own. So they hold data only in
            /// the CellInfo the node keeps for the column, or in this instance when it has no node
            /// or a negative column.
            /// </summary>
            private string m_toolTip;
            private ControlStatus m_messageType = ControlStatus.None;
            private bool m_changed;

            public CellInfo(DBTreeListViewNode node, int column)
            {
                Node = node;
                Column = column;
            }

            public DBTreeListViewNode Node { get; }
            public int Column { get; }

            /// <summary>
            /// Goes through GetCell, which appends empty cells until the column exists, so even
            /// reading Text or Enabled for a column past the row's end lengthens the row.
            /// </summary>
            public Cell Cell => Node == null ? null : Node.GetCell(Column);

            public string Text
            {
                get { return Cell?.Text; }
                set { if (Cell != null) Cell.Text = value; }
            }

            public bool Enabled
            {
                // Reads true when there is no cell, that is with no node or a negative column.
                get { return Cell == null || Cell.Enabled; }
                set { if (Cell != null) { Cell.Enabled = value; UpdateStyle(); } }
            }

            public string ToolTip
            {
                get { return Own.m_toolTip; }
                set { Own.m_toolTip = value; }
            }

            public ControlStatus MessageType
            {
                get { return Own.m_messageType; }
                set { Own.m_messageType = value; UpdateStyle(); }
            }

            public bool Changed
            {
                get { return Own.m_changed; }
                set { Own.m_changed = value; UpdateStyle(); }
            }

            // the per-cell values live in the one CellInfo the node keeps for the column
            private CellInfo Own => Node == null || Column < 0 ? this : Node.GetCellInfo(Column);

            /// <summary>
            /// The colour is chosen in order: grey when disabled, then red for Error, then dark
            /// orange for Warning. For example, an enabled cell with Error and Warning both set
            /// turns red, because Error is tested first. A changed mark adds a bold font on top of
            /// that colour.
            /// </summary>
            private void UpdateStyle()
            {
                Cell cell = Cell;
                if (cell == null)
                    return;
                CellInfo own = Own;
                Color color = Color.Empty;
                if (!cell.Enabled)
                    color = SystemColors.GrayText;
                else if (own.m_messageType.HasFlag(ControlStatus.Error))
                    color = Color.Red;
                else if (own.m_messageType.HasFlag(ControlStatus.Warning))
                    color = Color.DarkOrange;
                // With no colour and no changed mark, the cell drops its own style and falls back
                // to the row's style.
                if (color.IsEmpty && !own.m_changed)
                {
                    cell.StyleNormal = null;
                }
                else
                {
                    // Reuses the cell's existing style, so its other settings are kept. A cell
                    // that is only marked changed gets Color.Empty as its text colour.
                    ElementStyle style = cell.StyleNormal ?? new ElementStyle();
                    style.TextColor = color;
                    Control tree = Node.TreeControl;
                    Font font = tree != null ? tree.Font : Control.DefaultFont;
                    // The bold font is built from the tree's font, or from the default control
                    // font while the node is in no tree. A null font leaves the font to the
                    // style's default.
                    style.Font = own.m_changed ? new Font(font, FontStyle.Bold) : null;
                    cell.StyleNormal = style;
                }
                Node.TreeControl?.Invalidate();
            }
        }

        /// <summary>
        /// Entries are made by GetCellInfo and removed by Clear, so a cleared column loses its tool
        /// tip, status and changed mark.
        /// </summary>
        private readonly Dictionary<int, CellInfo> m_cellInfos = new Dictionary<int, CellInfo>();
        /// <summary>
        /// Because this is a set, adding Bold twice has the same effect as adding it once.
        /// UpdateNodeStyle builds the row style from it.
        /// </summary>
        private readonly HashSet<ElementStyleEn> m_styleItems = new HashSet<ElementStyleEn>();

        public DBTreeListViewNode(string text) : base(text)
        {
        }

        /// <summary>
        /// The source is bound first so that UpdateAdvTreeCells sees DBSourceObject. A node that
        /// has just been built is in no tree, so here only ImageIndex and Text (the name) get set.
        /// </summary>
        public DBTreeListViewNode(object source) : base(string.Empty)
        {
            SetDataSource(source);
            UpdateAdvTreeCells();
        }

        /// <summary>The device, video input or sub-device this row shows (null for a text row).</summary>
        public IDeviceBase DBSourceObject { get; private set; }

        /// <summary>
        /// IsType compares this value with SCTreeNodeType.
        /// </summary>
        public int Type { get; set; }
        public int GroupID { get; set; }
        public int SelectGroupID { get; set; }

        /// <summary>
        /// Gives -1 for a text row; UpdateAdvTreeCells uses this value as ImageIndex.
        /// </summary>
        public int IconID => DBSourceObject == null ? -1 : DBSourceObject.IconID;

        public int CellCount => Cells.Count;

        public bool IsType(SCTreeNodeType type)
        {
            return Type == (int)type;
        }

        public bool Selected
        {
            get { return IsSelected; }
            // Does nothing when the node is in no tree or is already in the requested state, so
            // the node is never added to SelectedNodes twice.
            set
            {
                AdvTree tree = TreeControl;
                if (tree == null || value == IsSelected)
                    return;
                if (value)
                    tree.SelectedNodes.Add(this);
                else
                    tree.SelectedNodes.Remove(this);
                tree.Invalidate();
            }
        }

        /// <summary>
        /// Unsubscribes from the previous source before switching, so an old device stops
        /// refreshing this row. Tag keeps any object, while DBSourceObject stays null when that
        /// object is not an IDeviceBase. Dispose passes null here to detach.
        /// </summary>
        public void SetDataSource(object source)
        {
            if (DBSourceObject != null)
            {
                DBSourceObject.propertyChanged -= OnPropertyChanged;
                DBSourceObject.propertiesChanged -= OnPropertiesChanged;
            }
            Tag = source;
            DBSourceObject = source as IDeviceBase;
            if (DBSourceObject != null)
            {
                DBSourceObject.propertyChanged += OnPropertyChanged;
                DBSourceObject.propertiesChanged += OnPropertiesChanged;
            }
        }

        private void OnPropertyChanged(IDeviceBase source, DBProperty property)
        {
            OnPropertiesChanged(source, new[] { property });
        }

        /// <summary>
        /// The list of changed properties is ignored and every cell is refilled. When the event
        /// comes from another thread, the refill is posted to the tree's UI thread with BeginInvoke
        /// and runs later. The handler is skipped when the node is in no tree or the tree is
        /// disposed.
        /// </summary>
        private void OnPropertiesChanged(IDeviceBase source, DBProperty[] properties)
        {
            AdvTree tree = TreeControl;
            if (tree == null || tree.IsDisposed)
                return;
            if (tree.InvokeRequired)
                tree.BeginInvoke(new Action(UpdateAdvTreeCells));
            else
                UpdateAdvTreeCells();
        }

        /// <summary>Fills the cells from the data source: the columns of the tree that show a known property, else the name.</summary>
        public void UpdateAdvTreeCells()
        {
            // Text rows, which have no source, are left unchanged.
            if (DBSourceObject == null)
                return;
            ImageIndex = IconID;
            DBTreeListView tree = TreeControl as DBTreeListView;
            bool nameSet = false;
            if (tree != null)
            {
                for (int i = 0; i < tree.Columns.Count; i++)
                {
                    // Columns whose property is Undefined are skipped. For example, with column 0
                    // Undefined and column 1 mapped, only cell 1 gets a value and nameSet stays
                    // false, so Text receives the name.
                    DBProperty property = tree.GetColumnProperty(i);
                    if (property == DBProperty.Undefined)
                        continue;
                    GetCellInfo(i).Text = tree.GetColumnPropertyValue(DBSourceObject, property);
                    // nameSet becomes true only when column 0 has a property; in that case cell 0
                    // already holds that property's value and the name is not written over it.
                    nameSet |= i == 0;
                }
            }
            if (!nameSet)
                Text = DBSourceObject.Name;
            tree?.Invalidate();
        }

        /// <summary>
        /// A negative column gives null. Otherwise the row is padded: a row with one cell that is
        /// asked for column 3 gains empty cells 1, 2 and 3.
        /// </summary>
        internal Cell GetCell(int column)
        {
            if (column < 0)
                return null;
            while (Cells.Count <= column)
                Cells.Add(new Cell(string.Empty));
            return Cells[column];
        }

        public CellInfo GetCellInfo(int column)
        {
            if (column < 0)
                return null;
            // The cell is made first so it exists before its info does. Only one CellInfo is
            // created per column, so values set through any CellInfo for that column are shared.
            GetCell(column);
            if (!m_cellInfos.TryGetValue(column, out CellInfo info))
            {
                info = new CellInfo(this, column);
                m_cellInfos[column] = info;
            }
            return info;
        }

        /// <summary>The cell's info when the row has that cell, else null.</summary>
        public CellInfo TryGetCellInfo(int column)
        {
            // Unlike GetCellInfo, this never lengthens the row, though it still creates the
            // dictionary entry for an existing cell.
            if (column < 0 || column >= Cells.Count)
                return null;
            return GetCellInfo(column);
        }

        /// <summary>Redraws the tree showing the row.</summary>
        public void Invalidate()
        {
            TreeControl?.Invalidate();
        }

        public void SetText(int column, string text)
        {
            GetCellInfo(column).Text = text;
        }

        public void AddCell(string text)
        {
            // A null text is stored as an empty string.
            Cells.Add(new Cell(text ?? string.Empty));
        }

        public void AddCell(Control hostedControl)
        {
            Cell cell = new Cell(string.Empty);
            cell.HostedControl = hostedControl;
            Cells.Add(cell);
        }

        /// <summary>Sort key of a column: the cell text.</summary>
        public string GetSortValue(int column)
        {
            if (column >= 0 && column < Cells.Count)
                return Cells[column].Text ?? string.Empty;
            return string.Empty;
        }

        /// <summary>Removes the cells' contents (not the first, which holds the row's text).</summary>
        public void Clear()
        {
            // Then drops every info, column 0's included, whereas Clear(n) keeps the infos below
            // its start column.
            Clear(1);
            m_cellInfos.Clear();
        }

        /// <summary>Removes the contents of the cells from column fixedColumnsCount on (the grid's line columns).</summary>
        public void Clear(int fixedColumnsCount)
        {
            // Math.Max keeps cell 0 even for a count of 0 or less. For example, Clear(3) on five
            // cells empties cells 3 and 4. Only the text is cleared; hosted controls and cell
            // styles stay in place.
            for (int i = Math.Max(1, fixedColumnsCount); i < Cells.Count; i++)
            {
                Cells[i].Text = string.Empty;
                m_cellInfos.Remove(i);
            }
        }

        public void ModifyStyleItem(ElementStyleEn item, bool set)
        {
            if (set)
                m_styleItems.Add(item);
            else
                m_styleItems.Remove(item);
            // The new style is applied at once.
            UpdateNodeStyle();
        }

        public void UpdateNodeStyle()
        {
            // With no marks the row goes back to the default style. Bold is the only mark read
            // here.
            if (m_styleItems.Count == 0)
            {
                Style = null;
            }
            else
            {
                Control tree = TreeControl;
                Font font = tree != null ? tree.Font : Control.DefaultFont;
                ElementStyle style = Style ?? new ElementStyle();
                style.Font = m_styleItems.Contains(ElementStyleEn.Bold) ? new Font(font, FontStyle.Bold) : null;
                Style = style;
            }
            TreeControl?.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches this row from the source's events.
            if (disposing)
                SetDataSource(null);
            base.Dispose(disposing);
        }
    }
}
