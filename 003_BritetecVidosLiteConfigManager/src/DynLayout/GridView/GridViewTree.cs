/*
 * Turns a linked tree of devices into an editable grid. Each tree node with a device target gets a
 * Line holding that device's controls for the current config page, and each permitted config
 * element becomes a column to the right of the tree's fixed columns. Create builds the columns,
 * then LazyLoad queues the visible nodes. A background loop pairs a job slot (at most 30 at once)
 * with a queued node, waits for the device's initial values, builds the Line on the UI thread and
 * loads its values, and a debounced timer then recalculates column widths and visibility. Cell
 * editing, context menus, header dragging and Save all act on the same lines map, which is guarded
 * by m_linesLock.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.AdvTree;
using DevComponents.AdvTree.Display;
using DevComponents.DotNetBar;
using FlatTabControl;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using ColumnHeader = DevComponents.AdvTree.ColumnHeader;
using TextBox = System.Windows.Forms.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// One instance is linked to one tree at a time: LinkTree hooks its events and restyles its
    /// columns, and ReleaseTree restores columns, widths, styles and menus. Shutdown and Reload
    /// extend the ResourceView base behaviour.
    /// </summary>
    public class GridViewTree : ResourceView
    {
        /// <summary>
        /// Columns below Tree.FixColumnsCount belong to the tree itself. The generated columns
        /// after them each carry a ColumnsDescriptor in their Tag, and most handlers use that Tag
        /// to tell the two kinds apart.
        /// </summary>
        public DBTreeListView Tree;

        /// <summary>
        /// Value string of the edited control taken when editing starts. StopEditing with update
        /// false writes it back to cancel the edit, then sets it to null.
        /// </summary>
        private string m_editBackup;
        /// <summary>
        /// Owning view; supplies the index tab, custom view information, custom widths and header
        /// refreshes.
        /// </summary>
        internal GridView m_gridView;
        /// <summary>
        /// Page whose groups produced the current columns. Set by Create and set to null by
        /// LazyLoad when no node is visible.
        /// </summary>
        internal ConfigXmlPage CurrentPage;

        /// <summary>
        /// The tree's own context menu, captured in LinkTree. It is restored whenever a click does
        /// not land on a generated column, and again by ReleaseTree.
        /// </summary>
        private ContextMenuStrip m_defaultContextMenu;
        /// <summary>
        /// Holds one Line per loaded tree node. It stays null until the first TryGetLine. LazyLoad
        /// sets it back to null, so every reload creates fresh lines. It is read and written under
        /// m_linesLock.
        /// </summary>
        private Dictionary<DBTreeListViewNode, Line> m_linesByNodes;

        /// <summary>
        /// Hosted edit control plus its minimum width. The tree reads it through the
        /// GetEditControlInfo delegate while an edit is open.
        /// </summary>
        private DBTreeListView.EditControlInfo m_editcontrolInfo;

        /// <summary>
        /// Clone of the edited cell's control; null when no edit is open.
        /// </summary>
        internal IDynControl m_currentEditControl;
        /// <summary>
        /// Cell being edited, or the cell last right-clicked. The cell menu handlers act on it.
        /// </summary>
        private Cell m_currentCell;

        /// <summary>
        /// Header last right-clicked. The pin and remove handlers read it, and a mouse down on a
        /// node clears it.
        /// </summary>
        private ColumnHeader m_contextMenuHeader;

        /// <summary>
        /// Header pressed for a possible drag. The delayed start only proceeds while this field
        /// still holds the same header.
        /// </summary>
        private ColumnHeader m_headerToBeMoved;
        /// <summary>
        /// Header under the pointer during a drag; used as the drop target.
        /// </summary>
        private ColumnHeader m_activeHeader;
        /// <summary>
        /// Placeholder "..." column appended while dragging, so the pointer can aim past the last
        /// real column. OnModifyHeaderOrder removes it again.
        /// </summary>
        private ColumnHeader m_dummyHeader = new AdvTreeColumnHeader();

        /// <summary>
        /// Item visibility in the cell menu is decided on each right-click in Tree_NodeMouseDown.
        /// The header menu items are set in Tree_ColumnHeaderMouseDown.
        /// </summary>
        private ContextMenuStrip m_menuCell;
        private ContextMenuStrip m_menuColumnHeader;
        private ToolStripMenuItem m_menuColumnHeaderPin;
        private ToolStripMenuItem m_menuColumnHeaderRemove;
        private ToolStripMenuItem m_menuCellCopy;
        private ToolStripMenuItem m_menuCellPaste;
        private ToolStripMenuItem m_menuCellClearSelected;
        private ToolStripMenuItem m_menuCellSetSelected;

        /// <summary>
        /// Last IdIndex reported through IndexChanged, so the event fires only when the index
        /// actually changes.
        /// </summary>
        private string lastIndex;

        /// <summary>
        /// Guards m_linesByNodes, including the map being replaced by null.
        /// </summary>
        private readonly object m_linesLock = new object();

        /// <summary>
        /// Lines in these states count toward column width and visibility in OnUpdateColumnWidth.
        /// </summary>
        private static readonly List<PageState> allowedStates = new List<PageState>() {PageState.Loaded, PageState.Error};

        /// <summary>
        /// Maps a database property to the CIDs or IDs of elements on the "/Identification" page.
        /// GetKnownProperty matches a column's element against these lists. A matching column's
        /// cells are filled by SetKnownColumnProperty from the node's database object.
        /// </summary>
        public static Dictionary<DBProperty, List<string>> KnownColumns = new Dictionary<DBProperty, List<string>>()
        {
            { DBProperty.MacAddress, new List<string>() { "MacAddress", "dev:macAddress", "MAC_ADDRESS" } },
            { DBProperty.HWVersion, new List<string>() { "Hardware", "rcpp:002E1030n0", "onvif:/Device/GetDeviceInformation/HardwareId" } },
            { DBProperty.Type, new List<string>() { "DeviceType", "dev:deviceTypeAndPlatform" } },
            { DBProperty.SWVersion, new List<string>() { "Firmware", "rcpp:002F1030n0", "onvif:/Device/GetDeviceInformation/FirmwareVersion" } }
        };

        /// <summary>
        /// Text widths measured once and shared by all instances. A value of 0 means not measured
        /// yet.
        /// </summary>
        private static float s_ipv4Width;
        private static float s_ipv6Width;
        /// <summary>
        /// Set by Shutdown. The lazy-load paths and the initial-value callbacks return early once
        /// it is true.
        /// </summary>
        private bool m_shutdown;
        /// <summary>
        /// True while the pointer is over the dummy header, which means drop after the last column.
        /// </summary>
        private bool m_afterLastHeader;

        /// <summary>
        /// Widths of fixed columns 2 and up, keyed by column index, taken before LinkTree collapses
        /// those columns to 1 px. ReleaseTree writes them back.
        /// </summary>
        private Dictionary<int, int> m_columnsWidth = new Dictionary<int, int>();
        /// <summary>
        /// Cache of computed widths per absolute CID. CalcColumnWidth returns a cached entry
        /// directly, and OnUpdateColumnWidth updates it after measuring content.
        /// </summary>
        private Dictionary<string, ColumnInfo> m_columnWidthByCID = new Dictionary<string, ColumnInfo>();
        /// <summary>
        /// A false entry marks a column whose width is not fixed, so OnUpdateColumnWidth
        /// recalculates it from loaded cell text. Cleared by each Create.
        /// </summary>
        private Dictionary<int, bool> m_columnWidthSet = new Dictionary<int, bool>();
        /// <summary>
        /// Debounces width recalculation; see UpdateColumnWidth.
        /// </summary>
        private System.Windows.Forms.Timer m_updateColumnsTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Cancelled in Shutdown to end the LazyLoader loop.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();
        /// <summary>
        /// Nodes waiting to be loaded, consumed by the LazyLoader thread. Locking this object also
        /// guards `loading` and the refilling of jobSlots.
        /// </summary>
        internal BlockingCollection<DBTreeListViewNode> loadQueue = new BlockingCollection<DBTreeListViewNode>();
        /// <summary>
        /// Nodes a JobObject is currently loading. LoadNode will not queue them again while they
        /// are in this set.
        /// </summary>
        internal HashSet<DBTreeListViewNode> loading = new HashSet<DBTreeListViewNode>();

        /// <summary>
        /// Lines whose save is still pending; OnLineSaved moves them to m_linesSaved. Both lists
        /// are guarded by locking m_linesToBeSaved.
        /// </summary>
        private List<Line> m_linesToBeSaved = new List<Line>();
        private List<Line> m_linesSaved = new List<Line>();
        /// <summary>
        /// Union of the devices and cameras of all created lines. TryGetLine appends to it and
        /// ReleaseTree empties it.
        /// </summary>
        internal IIoTarget AllTargets = new IoTarget();
        private System.Windows.Forms.ToolTip moveToolTip = new System.Windows.Forms.ToolTip();

        #region Constants

        /// <summary>
        /// Translated once at type initialisation. Besides being menu texts, they are compared
        /// against the pin item's text to tell whether a menu action targets a whole group.
        /// </summary>
        private static string AddElementTo = tr("Add column to view");
        private static string AddGroupTo = tr("Add group to view");
        private static string RemoveElement = tr("Delete");
        private static string RemoveGroup = tr("Delete group");


        /// <summary>
        /// Number of job slots per session, which is the most nodes that can load at the same time.
        /// </summary>
        const int totalTasks = 30;
        /// <summary>
        /// Loader generation. ResetLoader increments it, and LazyLoader drops any slot whose
        /// Session differs.
        /// </summary>
        private int session;
        /// <summary>
        /// Slot tokens. LazyLoader takes one before each node, and a finished JobObject returns a
        /// fresh token carrying its own session. Stays null until the LazyLoader thread creates it.
        /// </summary>
        internal BlockingCollection<JobObject> jobSlots;

        /// <summary>
        /// Bundles a node with its resolved target and database id for TryGetLine and the UI-thread
        /// LazyLoad.
        /// </summary>
        internal class LoadTarget
        {
            public DBTreeListViewNode Node;
            public IIoTarget Target;
            public string DatabaseID;

            public LoadTarget(DBTreeListViewNode node, IIoTarget target, string db)
            {
                Node = node;
                Target = target;
                DatabaseID = db;
            }
        }

        /// <summary>
        /// One load of one node. Whichever comes first, the load callback or a 10 s timeout,
        /// releases the slot. The finished flag makes sure it is released only once.
        /// </summary>
        internal class JobObject
        {
            public int Session;
            GridViewTree Parent;
            DBTreeListViewNode Node;
            bool finished;
            Task timeoutProtection;
            CancellationTokenSource cts = new CancellationTokenSource();

            public JobObject(int session)
            {
                Session = session;
            }

            /// <summary>
            /// Marks the node as loading, arms the timeout, then starts the load with onLoaded as
            /// its continuation.
            /// </summary>
            public void Do(GridViewTree parent, DBTreeListViewNode node)
            {
                Parent = parent;
                Node = node;
                // `loading` is shared with LoadNode and ResetLoader, which use the same lock.
                lock (parent.loadQueue)
                {
                    parent.loading.Add(node);
                }
                // onLoaded cancels this delay. If the delay runs out first, onTimeout releases the
                // slot even though the load may still be running.
                timeoutProtection = Task.Delay(10000, cts.Token);
                timeoutProtection.ContinueWith(onTimeout);
                parent.LazyLoad(node, onLoaded);
            }

            /// <summary>
            /// ContinueWith also runs for a cancelled delay. Cancellation means the load already
            /// finished, so nothing is left to do.
            /// </summary>
            void onTimeout(Task t)
            {
                if (t.IsCanceled)
                {
                    return;
                }
                onLoaded();
            }
            /// <summary>
            /// Can be reached twice, from the load callback and from the timeout, and `finished`
            /// makes the second call do nothing. The new token carries this job's session. Example:
            /// a job from session 3 finishing after ResetLoader moved to session 4 adds a session 3
            /// token, which LazyLoader takes and discards, so session 4 keeps its 30 slots.
            /// </summary>
            void onLoaded()
            {
                lock (Parent.loadQueue)
                {
                    if (finished)
                    {
                        return;
                    }
                    finished = true;
                    cts.Cancel();
                    Parent.jobSlots.Add(new JobObject(Session));
                    Parent.loading.Remove(Node);
                }
            }
        }
        #endregion
        /// <summary>
        /// Raised with the new IdIndex when the index tab changes to a different index.
        /// </summary>
        internal event Action<string> IndexChanged;
        /// <summary>
        /// Raised once after every line of a Save has reported back.
        /// </summary>
        internal event Action linesSaved;
        /// <summary>
        /// Raised after a line's values finished loading with state Loaded.
        /// </summary>
        internal event Action<Line> lineLoaded;

        /// <summary>
        /// Walks up to the root node and uses the root's label as the translation context. It falls
        /// back to the element's own label, or to an empty string, when the root has no label.
        /// Example: an element under a group under a root labelled "Settings" gets context
        /// "Settings".
        /// </summary>
        private static string GetTranslationContext(ConfigXmlNode element)
        {
            // Search for the "root" context to be used as context for all the translations
            ConfigXmlNode last = element;
            while (last.Parent != null)
            {
                last = last.Parent;
            }
            // Not allow the context to be null
            string text = element.Label ?? string.Empty;
            // Without a root label the element's own label is used as context
            return last?.Label != null ? last.Label : text;
        }

        /// <summary>
        /// Translates UI texts of this view within the "DynDataGridView" context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("DynDataGridView", text);
        }

        private static string tr(string context, string text)
        {
            return Translator.Translate(context, text);
        }

        /// <summary>
        /// Chains to the private constructor, which starts the loader thread, then links the tree,
        /// builds the menus and follows the owner's index tab.
        /// </summary>
        public GridViewTree(GridView gridView, IFormsResourceView resView) : this()
        {
            m_gridView = gridView;
            LinkTree(resView.Tree);
            InitMenus();
            m_gridView.m_indexTab.SelectedIndexChanged += OnIndexTab_SelectedIndexChanged;
        }

        /// <summary>
        /// The background loop starts immediately and runs until Shutdown cancels m_cts. jobSlots
        /// stays null until that thread creates it, so an earlier ResetLoader only drains the
        /// queue.
        /// </summary>
        private GridViewTree()
        {
            // always update targets of lazy loader
            Task.Run(() => LazyLoader(m_cts.Token));
        }

        #region Initializing

        /// <summary>
        /// Cancels the loader, unhooks the custom view event and disposes the header styles.
        /// Setting m_shutdown makes pending load callbacks stop early.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            CustomView.customViewsChanged -= OnCustomViewsChanged;
            m_cts.Cancel();
            m_lastFixedHeader?.Dispose();
            m_headerStyle?.Dispose();
            m_headerStyle2Lines?.Dispose();
            m_headerStyleFixed?.Dispose();
            m_shutdown = true;
        }

        /// <summary>
        /// Sums the absolute widths of the fixed columns. Returns 0 for a null tree or no fixed
        /// columns. Example: fixed widths 150, 1 and 1 give 152.
        /// </summary>
        public static int GetFixedColumsWidth(DBTreeListView tree)
        {
            if (tree == null || tree.FixColumnsCount <= 0)
            {
                return 0;
            }
            int size = 0;
            for (int i = 0; i < tree.FixColumnsCount; i++)
            {
                size += tree.Columns[i].Width.Absolute;
            }

            return size;
        }

        public int FixedColumsWidth => GetFixedColumsWidth(Tree);

        /// <summary>
        /// Removes the generated columns, then declares every remaining column fixed, so the tree's
        /// own columns form the fixed area.
        /// </summary>
        private void SetFixedColumns()
        {
            RemoveColumns();
            Tree.FixColumnsCount = Tree.Columns.Count;
        }


        /// <summary>
        /// Handlers are detached before being attached, so linking the same tree again does not
        /// subscribe them twice.
        /// </summary>
        public void LinkTree(DBTreeListView tree)
        {
            Tree = tree;
            tree.ColumnHeaderMouseDown -= Tree_ColumnHeaderMouseDown;
            tree.ColumnHeaderMouseUp -= Tree_ColumnHeaderMouseUp;
            tree.NodeMouseDown -= Tree_NodeMouseDown;
            tree.SizeChanged -= Tree_SizeChanged;
            tree.Scroll -= Tree_Scroll;
            TreeRenderer renderer = tree.GetRenderer();
            // Node painting drives lazy loading: each rendered node is offered to LoadNode.
            renderer.RenderNodeBackground -= LoadNode;
            
            // Must run before the width handling below, because it sets FixColumnsCount.
            SetFixedColumns();

            tree.ColumnHeaderMouseDown += Tree_ColumnHeaderMouseDown;
            tree.ColumnHeaderMouseUp += Tree_ColumnHeaderMouseUp;
            tree.NodeMouseDown += Tree_NodeMouseDown;
            tree.SizeChanged += Tree_SizeChanged;
            tree.Scroll += Tree_Scroll;
            renderer.RenderNodeBackground += LoadNode;

            // Captured here because the mouse handlers later swap Tree.ContextMenuStrip.
            m_defaultContextMenu = Tree.ContextMenuStrip;
            tree.GridView = true;

            Dictionary<int, int> old = new Dictionary<int, int>();
            // Column 1 is widened to 150 px when it is collapsed to 2 px or less.
            if (tree.Columns.Count >= 2 && tree.Columns[1].Width.Absolute <= 2)
            {
                tree.Columns[1].Width.Absolute = 150;
            }
            // Fixed columns 2 and up are collapsed to 1 px, and their previous widths are
            // remembered for ReleaseTree.
            for (int i = 2; i < tree.FixColumnsCount && i < tree.Columns.Count; i++)
            {
                ColumnHeader header = tree.Columns[i];
                if (header != null)
                {
                    old.Add(i, header.Width.Absolute);
                    header.Width.Absolute = 1;
                }
            }
            // If every width read was already 1, the tree is still collapsed from an earlier link,
            // so the widths stored then are kept. Example: a first link stores {2:80, 3:120}; a
            // second link reads {2:1, 3:1} and leaves those values in place.
            if (!old.All(kvp => kvp.Value == 1))
            {
                m_columnsWidth.Clear();
                m_columnsWidth = old;
            }
            // The named styles must be in the tree's style collection before columns can reference
            // them by name.
            SetCustomHeader(tree);
            // Fixed columns from 1 up get LastFixedHeader. Column 0 and any non-fixed column get
            // CustomHeaderStyleFixed.
            for (int i = 0; i < tree.Columns.Count; i++)
            {
                if (i >= 1 && i < tree.FixColumnsCount)
                {
                    tree.Columns[i].StyleNormal = LastFixedHeader;
                }
                else
                {
                    tree.Columns[i].StyleNormal = CustomHeaderStyleFixed;
                }
            }
        }

        /// <summary>
        /// Queues the nodes that scrolled into view and are not already waiting.
        /// </summary>
        private void Tree_Scroll(object sender, ScrollEventArgs e)
        {
            IEnumerable<DBTreeListViewNode> nodes = GetVisibleNodes(true);
            foreach (DBTreeListViewNode node in nodes)
            {
                LoadNode(node);
            }
        }

        private void LoadNode(object sender, NodeRendererEventArgs e)
        {
            LoadNode(e.Node as DBTreeListViewNode);
        }

        /// <summary>
        /// Queues a node only if it has a database object and either has no line or a line still
        /// NotLoaded. Lines that are Loaded or in Error are not queued again.
        /// </summary>
        private void LoadNode(DBTreeListViewNode node)
        {
            if (node == null || node.DBSourceObject == null)
            {
                return;
            }

            Line line = GetExistingLine(node);
            if (line != null && line.State != PageState.NotLoaded)
            {
                return;
            }

            // The lock keeps the check and the add atomic against LazyLoader and ResetLoader.
            lock (loadQueue)
            {
                if (!loadQueue.Contains(node) && !loading.Contains(node))
                {
                    loadQueue.Add(node);
                }
            }
        }

        private void Tree_SizeChanged(object sender, EventArgs e)
        {
            SetColumnsStyles();
        }

        /// <summary>
        /// A generated column whose left edge, adjusted by the scroll offset, lies under the fixed
        /// area gets the two-line style. Example: fixed width 300, column X 500, scroll -250 gives
        /// 250, which is below 300. Other columns are two-line only when they have an aux header
        /// text.
        /// </summary>
        private void SetColumnsStyles()
        {
            int fixedWith = FixedColumsWidth;
            for (int i = Tree.FixColumnsCount; i < Tree.Columns.Count; i++)
            {
                ColumnHeader header = Tree.Columns[i];
                int position = header.Bounds.X;
                position += Tree.AutoScrollPosition.X;
                if (position < fixedWith)
                {
                    header.StyleNormal = CustomHeaderStyle2Lines;
                }
                else
                {
                    header.StyleNormal = Tree.TryGetHeaderText(header.Tag as ColumnsDescriptor, ColumnsDescriptor.HeaderLevel.Aux, out string aux) ?
                        CustomHeaderStyle2Lines :
                        CustomHeaderStyle;
                }
            }
        }

        #endregion

        #region Menu handling

        /// <summary>
        /// Paste needs clipboard text and a control that is not a label, not read-only, not locked,
        /// not always disabled and without read/write error. The first target device must also be
        /// authenticated.
        /// </summary>
        public static bool CanPaste(IDynControl DynControl)
        {
            string text = Clipboard.GetText();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (DynControl == null)
            {
                return false;
            }

            if (DynControl.ClassInfo.Name == "label")
            {
                return false;
            }

            if (DynControl.ReadOnly)
            {
                return false;
            }

            IDevice[] devices = DynControl.Info.IDynParentControl.IResourceView.Targets.Devices.ToArray();
            if (devices.First().Status != DeviceStatus.Authenticated)
            {
                return false;
            }

            if (DynControl.ReadWriteError || DynControl.Status.Category == ControlStatus.Locked || DynControl.AlwaysDisabled)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same checks as CanPaste except for the clipboard. It additionally requires a non-empty
        /// current value, so there is something to clear.
        /// </summary>
        public static bool CanClear(IDynControl DynControl)
        {
            if (DynControl == null)
            {
                return false;
            }

            if (DynControl.ClassInfo.Name == "label")
            {
                return false;
            }

            if (DynControl.ReadOnly)
            {
                return false;
            }

            IDevice[] devices = DynControl.Info.IDynParentControl.IResourceView.Targets.Devices.ToArray();
            if (devices.First().Status != DeviceStatus.Authenticated)
            {
                return false;
            }

            if (DynControl.ReadWriteError || DynControl.Status.Category == ControlStatus.Locked || DynControl.AlwaysDisabled)
            {
                return false;
            }

            if (string.IsNullOrEmpty(DynControl.GuiValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike paste and clear, copy does not check read-only or device status, so values of
        /// read-only controls can be copied. It still needs a non-empty value.
        /// </summary>
        public static bool CanCopy(IDynControl DynControl)
        {
            if (DynControl == null)
            {
                return false;
            }

            if (DynControl.ReadWriteError || DynControl.Status.Category == ControlStatus.Locked || DynControl.AlwaysDisabled)
            {
                return false;
            }

            if (string.IsNullOrEmpty(DynControl.GuiValue))
            {
                return false;
            }

            return true;
        }

        private void Tree_NodeMouseDown(object sender, TreeNodeMouseEventArgs e)
        {
            lock (this) // prevent locking when click triggers many Mouse Down events at the same time
            {
                // Reset so the header menu handlers never act on a header from an earlier click.
                m_contextMenuHeader = null;
                bool isInHeader;
                bool isRightHeader;
                ColumnHeader hoverColumn = Tree.FindHeader(e.X, e.Y, out isInHeader, out isRightHeader);
                ColumnsDescriptor descriptor = hoverColumn?.Tag as ColumnsDescriptor;
                DBTreeListViewNode node = e.Node.DbNode();
                // Only generated columns carry a ColumnsDescriptor. Clicks on the tree's own
                // columns fall through to the default menu.
                if (descriptor != null)
                {
                    int index = Tree.Columns.IndexOf(hoverColumn);
                    if (index == -1)
                    {
                        return;
                    }

                    // The line is null while the node has not been loaded yet. In that case no
                    // edit starts and paste, clear and copy stay unavailable.
                    Line line = GetExistingLine(e.Node as DBTreeListViewNode);

                    Cell cell = null;
                    if (index != -1 && node != null)
                    {
                        DBTreeListViewNode.CellInfo info = node.GetCellInfo(index);
                        cell = info.Cell;
                    }

                    if (e.Button == MouseButtons.Right)
                    {
                        // A right-click commits any open edit and makes the clicked cell current
                        // for the menu handlers.
                        if (cell != null)
                        {
                            if (m_currentCell != null)
                            {
                                StopEditing(true);
                            }
                            m_currentCell = cell;
                        }

                        // Clear is offered only for text box columns.
                        bool allowClear = descriptor != null && descriptor.XmlNode != null &&
                                          (descriptor.XmlNode.Attributes["control"] == "textbox" ||
                                           descriptor.XmlNode.Attributes["control"] == "renderabletextbox");

                        bool canPaste = false;
                        bool canClear = false;
                        bool canCopy = false;
                        if (line != null)
                        {
                            IDynControl DynControl = line.GetControlByCID(descriptor.AbsoluteCID);
                            canPaste = DynControl != null && CanPaste(DynControl);
                            canClear = DynControl != null && CanClear(DynControl);
                            canCopy = DynControl != null && CanCopy(DynControl);
                            m_menuCellPaste.Visible = canPaste;
                        }

                        m_menuCellClearSelected.Visible = allowClear && canClear;

                        // Copy also needs cell text that is still non-empty after the line prefix
                        // is removed.
                        m_menuCellCopy.Visible = m_currentCell != null && !string.IsNullOrEmpty(GetClipboardText(m_currentCell.Text)) && canCopy;

                        // Fill to column needs a pastable source cell and more than one selected
                        // row.
                        m_menuCellSetSelected.Visible = canPaste && Tree.SelectedNodes.Count > 1;

                        Tree.ContextMenuStrip = m_menuCell;
                    }
                    else if (e.Button == MouseButtons.Left)
                    {
                        // A left click commits the previous edit before opening an editor on the
                        // clicked cell, if that row has a line.
                        StopEditing(true);
                        if (cell != null && line != null)
                        {
                            StartEditing(line, index, cell);
                        }
                    }
                }
                else
                {
                    Tree.ContextMenuStrip = m_defaultContextMenu;
                }
            }
        }

        #endregion

        #region  Move column

        /// <summary>
        /// True as soon as any line's config holds the element with dragdropenabled missing or
        /// equal to "true", ignoring case. Returns false when there are no lines.
        /// </summary>
        private bool CanAddToCustomView(ColumnsDescriptor descriptor)
        {
            foreach (Line line in Lines)
            {
                List<ConfigXmlNode> attributes = line.ConfigXmlPage.Parent.GetElement(descriptor.AbsoluteCID);
                if (attributes != null && attributes.Count > 0)
                {
                    // skip if there are columns only with 'dragdropenabled' == 'false'
                    if (attributes.Any(item =>
                        {
                            string dragdropenabled = item.Attributes.Get("dragdropenabled");
                            return string.IsNullOrEmpty(dragdropenabled) || string.Compare(bool.TrueString, dragdropenabled, true) == 0;
                        }))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resetting first clears any earlier drag and dummy column, which is why m_headerToBeMoved
        /// is assigned only after that. Mouse move is hooked on the tree and on every header so the
        /// drop target is tracked everywhere.
        /// </summary>
        private void StartHeaderMove(ColumnHeader header, MouseEventArgs e)
        {
            OnModifyHeaderOrder(false);
            m_headerToBeMoved = header;
            m_dummyHeader = Tree.AddColumnHead("...", 200, true);
            Tree.MouseMove += TreeOnMouseMove;
            foreach (ColumnHeader item in Tree.Columns)
            {
                item.MouseMove += TreeOnMouseMove;
            }
        }

        /// <summary>
        /// Applies the drop. Because it clears m_headerToBeMoved, releasing within the 400 ms delay
        /// stops the delayed drag from starting.
        /// </summary>
        private void Tree_ColumnHeaderMouseUp(object sender, MouseEventArgs e)
        {
            OnModifyHeaderOrder(true);
        }

        /// <summary>
        /// Right edge of the fixed area in scrolled coordinates. AutoScrollPosition.X is zero or
        /// negative, so scrolling moves the edge left.
        /// </summary>
        private int FixedColumnsPoxX
        {
            get
            {
                int currentFixedWidth = 0;
                for (int i = 0; i < Tree.FixColumnsCount; i++)
                {
                    currentFixedWidth += Tree.Columns[i].Width.Absolute;
                }
                currentFixedWidth += Tree.AutoScrollPosition.X;
                return currentFixedWidth;
            }
        }

        private void Tree_ColumnHeaderMouseDown(object sender, MouseEventArgs e)
        {
            ColumnHeader header = sender as ColumnHeader;
            if (header != null)
            {
                // Only clicks right of the fixed area may start a drag.
                if (e.X >= FixedColumnsPoxX)
                {
                    m_headerToBeMoved = header;
                    //Start move after a small delay, so a user won't start moving columns unintentionally
                    Task.Delay(400)
                        .ContinueWith(x =>
                        {
                            // The delay continuation runs off the UI thread, so the drag is
                            // started through BeginInvoke. It starts only if no mouse up cleared
                            // the field in the meantime.
                            Tree.BeginInvoke((Action) (() =>
                            {
                                if (m_headerToBeMoved == header)
                                {
                                    StartHeaderMove(header, e);
                                }
                            }));
                        });
                }
            }

            if (e.Button == MouseButtons.Right)
            {
                if (e.X >= FixedColumnsPoxX)
                {
                    // A click in the upper header row targets the whole group rather than the
                    // single column.
                    bool group = e.Y < Tree.HeaderRowHeight();
                    m_contextMenuHeader = header;
                    // The header menu appears only for generated columns. Fixed headers right of
                    // the fixed edge get no menu at all.
                    if (m_contextMenuHeader != null && Tree.Columns.IndexOf(m_contextMenuHeader) >= Tree.FixColumnsCount)
                    {
                        m_menuColumnHeaderPin.Visible = !m_gridView.IsCutomView;
                        m_menuColumnHeaderRemove.Text = @group ? RemoveGroup : RemoveElement;
                        m_menuColumnHeaderPin.Text = @group ? AddGroupTo : AddElementTo;
                        ColumnsDescriptor descriptor = m_contextMenuHeader.Tag as ColumnsDescriptor;

                        string itemCID = string.Empty;
                        bool isColumnIncluded = false;
                        if (descriptor != null)
                        {
                            itemCID = descriptor.AbsoluteCID;
                            if (@group)
                            {
                                // In group mode the CID of the ancestor directly below the root is
                                // used.
                                itemCID = TopLevelParent(descriptor.XmlNode)?.AbsoluteCID;
                            }

                            // Remove is offered only when the column or group is part of the
                            // currently shown custom view.
                            if (m_gridView.TryGetCustomViewInfo(out int index, out string label))
                            {
                                isColumnIncluded = CustomView.Exists(index, label, itemCID, @group);
                            }
                        }
                        m_menuColumnHeaderRemove.Visible = m_gridView.IsCutomView && isColumnIncluded;
                        if (descriptor != null)
                        {
                            // Pin is always enabled for groups, and for single columns only if
                            // drag and drop is allowed. Any active index (IdIndex) disables it
                            // entirely.
                            m_menuColumnHeaderPin.Enabled = @group || CanAddToCustomView(descriptor);
                            if (!string.IsNullOrEmpty(m_gridView.IdIndex))
                            {
                                m_menuColumnHeaderPin.Enabled = false;
                            }

                            Tree.ContextMenuStrip = m_menuColumnHeader;
                        }

                    }
                    else
                    {
                        Tree.ContextMenuStrip = null;
                    }
                }
                else
                {
                    Tree.ContextMenuStrip = m_defaultContextMenu;
                }
            }
            else
            {
                Tree.ContextMenuStrip = m_defaultContextMenu;
            }
        }

        /// <summary>
        /// Ends a drag; with apply false it only resets. The drag state is copied and cleared
        /// first, so the column changes below see no active drag.
        /// </summary>
        private void OnModifyHeaderOrder(bool apply)
        {
            Tree.MouseMove -= TreeOnMouseMove;
            foreach (ColumnHeader item in Tree.Columns)
            {
                item.MouseMove -= TreeOnMouseMove;
            }

            ColumnHeader src = m_headerToBeMoved;
            ColumnHeader dst = m_activeHeader;
            bool afterLastHeader = m_afterLastHeader;

            m_headerToBeMoved = null;
            m_activeHeader = null;
            m_afterLastHeader = false;

            if (apply)
            {
                if (src != null && (dst != null || afterLastHeader))
                {
                    moveToolTip.Hide(Tree);
                    // Defaults to the column count, which means drop after the last column.
                    int dstIndex = Tree.Columns.Count;
                    if (dst != null)
                    {
                        dstIndex = Tree.Columns.IndexOf(dst);
                    }
                    int srcIndex = Tree.Columns.IndexOf(src);
                    List<ColumnHeader> removed = new List<ColumnHeader>();
                    // Moving left: cut every column from the target on (except the source), append
                    // the source, then re-append the cut columns without the dummy. Example: A B C
                    // D and dummy, source D, target B, gives A D B C.
                    if (dstIndex < srcIndex)
                    {
                        for (int i = dstIndex; i < Tree.Columns.Count; i++)
                        {
                            if (Tree.Columns[i] != src)
                            {
                                removed.Add(Tree.Columns[i]);
                            }
                        }
                        while (Tree.Columns.Count > dstIndex)
                        {
                            Tree.Columns.RemoveAt(Tree.Columns.Count - 1);
                        }

                        Tree.Columns.Add(src);

                        foreach (ColumnHeader item in removed)
                        {
                            if (item != m_dummyHeader)
                            {
                                Tree.Columns.Add(item);
                            }
                        }
                    }
                    else if (dstIndex > srcIndex)
                    {
                        // Dropped after the last column: drop the dummy, remove the source and
                        // append it. Example: A B C D and dummy, source B, gives A C D B.
                        if (afterLastHeader)
                        {
                            Tree.Columns.RemoveAt(Tree.Columns.Count - 1);
                            Tree.Columns.RemoveAt(srcIndex);
                            Tree.Columns.Add(src);
                        }
                        else
                        {
                            // Moving right before a target: the source is placed just before it.
                            // Example: A B C D and dummy, source B, target D: cut B, D and dummy,
                            // keep A B C, remove B, then append B and D, giving A C B D.
                            removed.Add(src);
                            for (int i = dstIndex; i < Tree.Columns.Count; i++)
                            {
                                removed.Add(Tree.Columns[i]);
                            }
                            while (Tree.Columns.Count > dstIndex)
                            {
                                Tree.Columns.RemoveAt(Tree.Columns.Count - 1);
                            }
                            Tree.Columns.RemoveAt(srcIndex);
                            foreach (ColumnHeader item in removed)
                            {
                                if (item != m_dummyHeader)
                                {
                                    Tree.Columns.Add(item);
                                }
                            }
                        }
                    }
                    // Column positions have changed, so known-property cells are refilled and
                    // every line refreshes its displayed values.
                    for (int columnIndx = Tree.FixColumnsCount; columnIndx < Tree.Columns.Count; columnIndx++)
                    {
                        SetDeviceProperties(Tree.Columns[columnIndx]);
                    }
                    foreach (Line item in Lines)
                    {
                        item.UpdateGuiValues();
                    }
                    src.Visible = true;
                    // Only the header strip is repainted.
                    Tree.Invalidate(new Rectangle(0, 0, Tree.Width, src.Bounds.Height));
                }
            }
            // Runs in every path, so the dummy column never outlives the drag.
            int dummyIndex = Tree.Columns.IndexOf(m_dummyHeader);
            if (dummyIndex != -1)
            {
                Tree.Columns.RemoveAt(dummyIndex);
            }
        }

        /// <summary>
        /// Tracks the drop target while dragging. Hovering a fixed column maps to the first movable
        /// column, and hovering the dummy means drop after the last column.
        /// </summary>
        private void TreeOnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_headerToBeMoved == null)
            {
                moveToolTip.Hide(Tree);
                return;
            }

            // The out value is replaced below whenever a header is found.
            ColumnHeader hoverColumn = Tree.FindHeader(e.X, e.Y, out bool isInHeader, out m_afterLastHeader);

            if (hoverColumn != null)
            {
                //hide last header
                m_afterLastHeader = hoverColumn == m_dummyHeader;
                if (Tree.Columns.IndexOf(hoverColumn) < Tree.FixColumnsCount)
                {
                    hoverColumn = Tree.Columns[Tree.FixColumnsCount];
                }
            }

            moveToolTip.Show($"{tr("Moving")}: {m_headerToBeMoved.Text}", Tree, new Point(e.X + 15, e.Y));
            m_activeHeader = hoverColumn;
        }

        #endregion

        #region Releasing

        /// <summary>
        /// Reverses LinkTree: empties the targets, deactivates and cleans up all lines, unhooks the
        /// mouse handlers, resets the header styles, restores the fixed column widths and removes
        /// the generated content.
        /// </summary>
        public void ReleaseTree()
        {
            if (Tree == null)
            {
                return;
            }

            AllTargets.Devices = new List<IDevice>();
            AllTargets.Update();

            foreach (Line line in Lines)
            {
                line.Deactivate();
                line.CleanupAll();
            }

            Tree.ColumnHeaderMouseDown -= Tree_ColumnHeaderMouseDown;
            Tree.ColumnHeaderMouseUp -= Tree_ColumnHeaderMouseUp;
            Tree.NodeMouseDown -= Tree_NodeMouseDown;
            Tree.GridView = false;
            Tree.ContextMenuStrip = m_defaultContextMenu;

            for (int i = 0; i < Tree.Columns.Count; i++)
            {
                Tree.Columns[i].StyleNormal = ColumnStyleNormal;
            }

            // When no real widths were recorded, fixed columns 2 and up get a default of 100 px.
            if (m_columnsWidth.Count == 0 || m_columnsWidth.All(kvp => kvp.Value == 1))
            {
                for (int i = 2; i < Tree.FixColumnsCount; i++)
                {
                    if (m_columnsWidth.ContainsKey(i))
                    {
                        m_columnsWidth.Remove(i);
                    }
                    m_columnsWidth.Add(i, 100);
                }
            }

            foreach (KeyValuePair<int, int> kvp in m_columnsWidth)
            {
                ColumnHeader header = Tree.Columns[kvp.Key];
                if (header != null)
                {
                    header.Width.Absolute = kvp.Value;
                }
            }
            // Emptied so the next LinkTree records fresh widths.
            m_columnsWidth.Clear();
            RemoveContent();
        }

        /// <summary>
        /// Recursive walk over the node tree. A node without any target is only descended into. A
        /// node whose first device is in `devices` contributes its line, whether newly created or
        /// existing. Children are always visited.
        /// </summary>
        private void CreateLines(List<DBTreeListViewNode> nodes, IEnumerable<IDevice> devices, List<Line> result)
        {
            foreach (DBTreeListViewNode node in nodes)
            {
                IoTarget target = Tree.GetTargets(node, out string databaseID);
                if (target.Devices.Count() == 0 && target.Cameras.Count() == 0 && target.Pools.Count == 0)
                {
                    CreateLines(Tree.GetSafeList(node.Nodes), devices, result);
                    continue;
                }
                if (target.Devices.Count() > 0)
                {
                    if (devices.Contains(target.Devices.First()))
                    {
                        TryGetLine(new LoadTarget(node, target, databaseID), out Line line);
                        if (line != null)
                        {
                            result.Add(line);
                        }
                    }
                }
                CreateLines(Tree.GetSafeList(node.Nodes), devices, result);
            }
        }

        /// <summary>
        /// Returns the displayed nodes that have a source object
        /// </summary>
        /// <param name="excludeLoaded"> returns nodes which are not in the queue of lazy loader</param>
        /// <returns> Nodes sorted by device is online state. If device is not available we try to load offline</returns>
        private IEnumerable<DBTreeListViewNode> GetVisibleNodes(bool excludeLoaded = false)
        {
            List<DBTreeListViewNode> nodes = Tree.DisplayedNodes;
            // selecting only nodes with target
            nodes = nodes.Where(n => n.DBSourceObject != null).ToList();
            // Nodes already waiting in the load queue are left out, so a scroll does not queue
            // them twice.
            if (excludeLoaded)
            {
                lock (loadQueue)
                {
                    nodes = nodes.Where(n => !loadQueue.Contains(n)).ToList();
                }
            }

            // Online nodes come first, keeping their relative order, so they reach the
            // first-in-first-out load queue ahead of offline ones.
            List<DBTreeListViewNode> sortedNodes = new List<DBTreeListViewNode>();
            List<DBTreeListViewNode> offlineNodes = new List<DBTreeListViewNode>();
            foreach (DBTreeListViewNode node in nodes)
            {
                if (node.DBSourceObject.StatusAvailable)
                {
                    sortedNodes.Add(node);
                }
                else
                {
                    offlineNodes.Add(node);
                }
            }

            sortedNodes.AddRange(offlineNodes);
            return sortedNodes;
        }

        /// <summary>
        /// Marshals to the UI thread. It starts a new loader session, commits any edit, deactivates
        /// all lines and drops the lines map so every queued node gets a new line. It then queues
        /// the given nodes, or the visible ones by default.
        /// </summary>
        internal void LazyLoad(IEnumerable<DBTreeListViewNode> nodes = null)
        {
            if (Tree.InvokeRequired)
            {
                Tree.BeginInvoke(new Action<IEnumerable<DBTreeListViewNode>>(LazyLoad), nodes);
                return;
            }
            PerformanceDebugLogger.Log("GridView OnSelecton - load started", PerformanceDebugLogger.PerformanceLoggerSource.GridView);

            ResetLoader();
            StopEditing(true);

            lock (m_linesLock)
            {
                foreach (Line line in Lines)
                {
                    line.Deactivate();
                }
                if (m_linesByNodes != null)
                {
                    m_linesByNodes.Clear();
                    m_linesByNodes = null;
                }
            }

            if (nodes == null)
            {
                nodes = GetVisibleNodes();
            }

            // With no node to show, the page is forgotten and the grid emptied.
            if (nodes.Count() == 0)
            {
                CurrentPage = null;
                RemoveContent();
                return;
            }

            foreach (DBTreeListViewNode node in nodes)
            {
                LoadNode(node);
            }
        }

        /// <summary>
        /// Drains the node queue and the slots, then refills 30 slots for a new session. Jobs still
        /// running from the old session later return tokens with the old session number, which
        /// LazyLoader discards.
        /// </summary>
        private void ResetLoader()
        {
            // clear queues
            lock (loadQueue)
            {
                while (loadQueue.TryTake(out _)) { }
                if (jobSlots != null)
                {
                    while (jobSlots.TryTake(out _)) { }
                    // start a new session so that jobs of the old one are ignored
                    session++;
                    for (int i = 0; i < totalTasks; i++)
                    {
                        jobSlots.Add(new JobObject(session));
                    }
                }

                loading.Clear();
            }
        }
        /// <summary>
        /// Background loop. It takes a slot first, blocking while all 30 are busy, and then a node.
        /// Tokens from an old session are dropped without being returned. A node whose line loaded
        /// meanwhile gives its slot back. Exceptions, including the cancellation thrown by Take,
        /// are caught, and the loop ends once cancellation is requested.
        /// </summary>
        private void LazyLoader(CancellationToken token)
        {
            jobSlots = new BlockingCollection<JobObject>();
            ResetLoader();
            while (!token.IsCancellationRequested)
            {
                try
                {
                    JobObject job = jobSlots.Take(token); // we block here so to not take too many nodes!
                    if (token.IsCancellationRequested || job == null || job.Session != session)
                    {
                        continue;
                    }
                    // if we have a target: lazyload
                    DBTreeListViewNode node = loadQueue.Take(token);
                    if (node != null)
                    {
                        Line line = GetExistingLine(node);
                        if (line != null && line.State == PageState.Loaded)
                        {
                            // If the line has been loaded meanwhile, return the job slot and continue
                            jobSlots.Add(job);
                            continue;
                        }

                        job.Do(this, node);
                    }                              
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Runs on the loader thread. A node without devices finishes at once. Otherwise the Line
        /// is built only after the first device's initial values are complete. If they are not
        /// complete yet, a one-time handler is subscribed and the values are requested.
        /// </summary>
        private void LazyLoad(DBTreeListViewNode node, Action continueWith)
        {
            if (m_shutdown)
            {
                return;
            }
            IoTarget target = Tree.GetTargets(node, out string databaseID);
            if (target.Devices.Count() == 0)
            {
                continueWith?.Invoke();
                return;
            }
            IDevice targetDevice = target.Devices.First();
            LoadTarget targetDesc = new LoadTarget(node, target, databaseID);
            if (targetDevice.InitialValuesState == InitialValuesState.Complete)
            {
                LazyLoad(targetDesc, continueWith);
            }
            else
            {
                // Declared before assignment so the lambda can unsubscribe itself.
                Device.InitialValuesReceivedEvent initValueLoaded = null;
                initValueLoaded = (device, succeeded) =>
                {
                    device.initialValuesReceived -= initValueLoaded;
                    if (m_shutdown)
                    {
                        return;
                    }
                    // Success or partial values lead to the load. A failure only releases the
                    // slot, and no line is created.
                    if (succeeded || device.InitialValuesState == InitialValuesState.PartialComplete)
                    {
                        LazyLoad(targetDesc, continueWith);
                    }
                    else
                    {
                        continueWith?.Invoke();
                    }
                };
                // Checked again in case the values completed after the first check, in which case
                // the handler is called directly.
                if (targetDevice.InitialValuesState != InitialValuesState.Complete)
                {
                    targetDevice.initialValuesReceived += initValueLoaded;
                    targetDevice.LoadInitialValues(LoadInitialValuesMode.All);
                }
                else
                {
                    initValueLoaded(targetDevice, true);
                }
            }
        }

        /// <summary>
        /// Moves to the UI thread because it creates the Line and refreshes the header. If the grid
        /// is not active, it only releases the slot.
        /// </summary>
        private void LazyLoad(LoadTarget targets, Action continueWith)
        {
            if (m_shutdown)
            {
                return;
            }
            if (Tree.InvokeRequired)
            {
                if (m_shutdown)
                {
                    return;
                }
                Tree.BeginInvoke(new Action(() => LazyLoad(targets, continueWith)));
                return;
            }

            if (Tree == null || !Tree.GridView)
            {
                continueWith?.Invoke();
                return;
            }

            bool lineCreated = TryGetLine(targets, out Line line);

            // The header is refreshed when a new line appeared or the config is still empty, since
            // a line can change which columns are permitted.
            if (lineCreated || m_gridView.IsConfigEmpty)
            {
                m_gridView.UpdateHeader();
            }

            if (line != null && line.State == PageState.NotLoaded)
            {
                // On completion a Loaded line schedules a width update and raises lineLoaded.
                // continueWith runs in every case so the job slot is released.
                line.LoadValues((LogicDynTabPage p) =>
                {
                    if (line.State == PageState.Loaded)
                    {
                        UpdateColumnWidth();
                        lineLoaded?.Invoke(line);
                    }
                    continueWith();
                }, true);
            }
            else
            {
                continueWith();
            }
        }

        #endregion

        #region Content handling

        /// <summary>
        /// Clears the generated cells, removes the generated columns and fixes the remaining ones,
        /// all inside one managed update.
        /// </summary>
        internal void RemoveContent()
        {
            Tree.ManagedBeginUpdate();
            ClearNodes(Tree.Nodes);
            SetFixedColumns();
            Tree.ManagedEndUpdate();
        }

        /// <summary>
        /// Resets horizontal scrolling, clears cells, unfreezes existing lines and rebuilds the
        /// columns group by group. Permission checks while building use the lines still present
        /// from the previous load. LazyLoad then drops those lines and queues the nodes again.
        /// </summary>
        public void Create(ConfigXmlPage page, IEnumerable<DBTreeListViewNode> nodes = null)
        {
            PerformanceDebugLogger.Log("GridView Create start", PerformanceDebugLogger.PerformanceLoggerSource.GridView);
            CurrentPage = page;

            Tree.ManagedBeginUpdate();
            Tree.AutoScrollPosition = new Point(0, Tree.AutoScrollPosition.Y);

            ClearNodes(Tree.Nodes);

            if (m_linesByNodes != null)
            {
                foreach (Line line in m_linesByNodes.Values)
                {
                    line.Freeze(false);
                }
            }

            RemoveColumns();

            m_columnWidthSet.Clear();
            foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
            {
                CreateColumn(group, page, false);
            }

            Tree.ManagedEndUpdate();
            LazyLoad(nodes);
        }

        /// <summary>
        /// Returns null when the node has no line or the lines map was dropped.
        /// </summary>
        internal Line GetExistingLine(DBTreeListViewNode node)
        {
            Line line = null;
            lock (m_linesLock)
            {
                if (m_linesByNodes != null)
                {
                    m_linesByNodes.TryGetValue(node, out line);
                }
            }
            return line;
        }
        /// <summary>
        /// Linear search by line id. Lines takes the same lock again, which a Monitor allows on the
        /// same thread.
        /// </summary>
        internal Line GetExistingLine(string lineID)
        {
            Line line = null;
            lock (m_linesLock)
            {
                foreach (Line item in Lines)
                {
                    if (item.GetLineID() == lineID)
                    {
                        line = item;
                        break;
                    }
                }
            }
            return line;
        }

        #endregion

        #region Header menu

        /// <summary>
        /// Builds the header menu (pin with a submenu of custom views, plus remove) and the cell
        /// menu (copy, paste, fill, clear). The pin submenu is filled now and rebuilt on every
        /// custom view change until Shutdown unhooks the event.
        /// </summary>
        private void InitMenus()
        {
            m_menuColumnHeader = new ContextMenuStrip();

            m_menuCell = new ContextMenuStrip();

            m_menuColumnHeaderPin = new ToolStripMenuItem();
            m_menuColumnHeaderPin.Text = AddElementTo;
            m_menuColumnHeaderPin.Image = IconManager.GetImageFromIxdalinFont("\uE208");

            m_menuColumnHeaderRemove = new ToolStripMenuItem();
            m_menuColumnHeaderRemove.Text = RemoveElement;
            m_menuColumnHeaderRemove.Image = IconManager.GetImageFromIxdalinFont("\uE118");
            m_menuColumnHeaderRemove.Click += OnMenuColumnHeaderRemove_Click;
            CustomView.customViewsChanged += OnCustomViewsChanged;
            OnCustomViewsChanged(CustomView.CustomPagesNames);

            m_menuColumnHeader.Items.Add(m_menuColumnHeaderPin);
            m_menuColumnHeader.Items.Add(m_menuColumnHeaderRemove);

            m_menuCellCopy = new ToolStripMenuItem();
            m_menuCellCopy.Text = tr("Copy");
            m_menuCellCopy.Image = IconManager.GetImageFromIxdalinFont("\uE10C");
            m_menuCellCopy.Click += OnCopyClick;
            m_menuCell.Items.Add(m_menuCellCopy);

            m_menuCellPaste = new ToolStripMenuItem();
            m_menuCellPaste.Text = tr("Paste");
            m_menuCellPaste.Image = IconManager.GetImageFromIxdalinFont("\uE285");
            m_menuCellPaste.Click += OnPasteClick;
            m_menuCell.Items.Add(m_menuCellPaste);

            m_menuCellSetSelected = new ToolStripMenuItem();
            m_menuCellSetSelected.Text = tr("Fill to column");
            m_menuCellSetSelected.Image = IconManager.GetImageFromIxdalinFont("\uE384");
            m_menuCellSetSelected.Click += OnSetToSelected;
            m_menuCell.Items.Add(m_menuCellSetSelected);

            m_menuCellClearSelected = new ToolStripMenuItem();
            m_menuCellClearSelected.Text = tr("Clear");
            m_menuCellClearSelected.Image = IconManager.GetImageFromIxdalinFont("\uE118");
            m_menuCellClearSelected.Click += OnClearClick;
            m_menuCell.Items.Add(m_menuCellClearSelected);
        }

        /// <summary>
        /// SetValue checks CanPaste again before writing.
        /// </summary>
        private void OnPasteClick(object sender, EventArgs e)
        {
            SetValue(m_currentCell, Clipboard.GetText());
        }

        /// <summary>
        /// Copies the current cell's text into the same column of every other selected row.
        /// </summary>
        private void OnSetToSelected(object sender, EventArgs e)
        {
            if (m_currentCell == null)
            {
                return;
            }
            string text = GetSelectedCellText();
            SetToAllselected(Tree.Nodes, m_currentCell.Parent.Cells.IndexOf(m_currentCell), text, m_currentCell.Parent as DBTreeListViewNode);
        }

        /// <summary>
        /// Depth-first walk that also visits children of unselected nodes. The exclude node, the
        /// source row, is skipped.
        /// </summary>
        private void SetToAllselected(NodeCollection nodes, int column, string text, DBTreeListViewNode exclude = null)
        {
            foreach (DBTreeListViewNode node in nodes)
            {
                if (node.Selected)
                {
                    if (exclude == null || node != exclude)
                    {
                        SetValue(column, node, text);
                    }
                }
                if (node.HasChildNodes)
                {
                    SetToAllselected(node.Nodes, column, text, exclude);
                }
            }
        }

        private void OnClearClick(object sender, EventArgs e)
        {
            SetValue(m_currentCell, string.Empty, true);
        }

        /// <summary>
        /// Resolves the cell's row and column index. Cells outside a grid row are ignored.
        /// </summary>
        private void SetValue(Cell cell, string value, bool clear = false)
        {
            if (cell == null)
            {
                return;
            }
            DBTreeListViewNode node = cell.Parent.DbNode();
            if (node == null)
            {
                return;
            }
            int index = node.Cells.IndexOf(cell);
            if (index == -1)
            {
                return;
            }
            SetValue(index, node, value, clear);
        }

        /// <summary>
        /// Skips disabled cells, non-generated columns and rows without a line. Clear writes only
        /// when there is a value. Paste needs CanPaste and writes only when the value differs.
        /// </summary>
        private void SetValue(int cellIndex, DBTreeListViewNode node, string value, bool clear = false)
        {
            if (node == null)
            {
                return;
            }
            if (!node.GetCellInfo(cellIndex).Enabled)
            {
                return;
            }
            ColumnsDescriptor descriptor = Tree.Columns[cellIndex].Tag as ColumnsDescriptor;
            if (descriptor == null)
            {
                return;
            }
            Line line = GetExistingLine(node);
            if (line == null)
            {
                return;
            }
            IDynControl DynControl = line.GetControlByCID(descriptor.AbsoluteCID);
            if (DynControl != null)
            {
                if (clear)
                {
                    if (!string.IsNullOrEmpty(DynControl.GuiValue))
                    {
                        DynControl.GuiValue = value;
                    }
                }
                else if (CanPaste(DynControl))
                {
                    if (DynControl.GuiValue != value)
                    {
                        DynControl.GuiValue = value;
                    }
                }
            }
        }

        private void OnCopyClick(object sender, EventArgs e)
        {
            string text = GetSelectedCellText();
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Null becomes empty. TrimStart removes every leading character that occurs in
        /// Line.Prefix, not just one copy of the prefix.
        /// </summary>
        private string GetClipboardText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }
            if (text.StartsWith(Line.Prefix))
            {
                text = text.TrimStart(Line.Prefix.ToCharArray());
            }

            return text;
        }

        private string GetSelectedCellText()
        {
            if (m_currentCell == null)
            {
                return string.Empty;
            }
            string text = m_currentCell.Text;

            return GetClipboardText(text);
        }

        /// <summary>
        /// One submenu item per custom view name. An item's position in the submenu is later passed
        /// on as the view index.
        /// </summary>
        private void OnCustomViewsChanged(IEnumerable<string> list)
        {
            m_menuColumnHeaderPin.DropDownItems.Clear();
            ToolStripMenuItem menuItem = null;
            foreach (string name in list)
            {
                menuItem = new ToolStripMenuItem();
                menuItem.Text = name;
                menuItem.Click += OnMenuColumnHeaderPin_Click;
                m_menuColumnHeaderPin.DropDownItems.Add(menuItem);
            }
            m_menuColumnHeaderPin.Enabled = true;
        }

        /// <summary>
        /// Whether a group is meant is read from the pin item's text, which the header mouse-down
        /// set. The view index is the clicked item's position in the submenu.
        /// </summary>
        private void OnMenuColumnHeaderPin_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem == null || m_contextMenuHeader == null)
            {
                return;
            }

            ColumnsDescriptor descriptor = m_contextMenuHeader.Tag as ColumnsDescriptor;
            if (descriptor == null)
            {
                return;
            }
            bool group = m_menuColumnHeaderPin.Text == AddGroupTo;
            string itemCID = descriptor.AbsoluteCID;
            if (group)
            {
                itemCID = TopLevelParent(descriptor.XmlNode)?.AbsoluteCID;
            }

            m_gridView.OnAddToCustomView(menuItem.GetCurrentParent().Items.IndexOf(menuItem), menuItem.Text, itemCID, descriptor.Header.Text, descriptor.Header.Width.Absolute, group, descriptor.GroupHeader, descriptor.AuxHeader);
        }

        /// <summary>
        /// Returns the ancestor directly below the root, or null when the node is itself the root.
        /// Example: root &gt; group &gt; sub &gt; element returns group.
        /// </summary>
        private ConfigXmlNode TopLevelParent(ConfigXmlNode node)
        {
            if (node.Parent == null)
            {
                return null;
            }
            if (node.Parent != null && node.Parent.Parent == null)
            {
                return node.Parent;
            }

            return TopLevelParent(node.Parent);
        }

        /// <summary>
        /// If the current custom view drops the item, the column is deleted. In group mode,
        /// adjacent columns to the right and then to the left with the same group label are deleted
        /// as well. Afterwards cells are cleared, lines relink to the new layout and the header is
        /// refreshed.
        /// </summary>
        private void OnMenuColumnHeaderRemove_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem == null || m_contextMenuHeader == null)
            {
                return;
            }
            int columnIndex = Tree.Columns.IndexOf(m_contextMenuHeader);
            if (columnIndex == -1)
            {
                return;
            }
            ColumnsDescriptor descriptor = m_contextMenuHeader.Tag as ColumnsDescriptor;
            if (descriptor == null)
            {
                return;
            }
            bool group = m_menuColumnHeaderPin.Text == AddGroupTo;
            string itemCID = descriptor.AbsoluteCID;
            if (group)
            {
                itemCID = TopLevelParent(descriptor.XmlNode)?.AbsoluteCID;
            }
            if (m_gridView.TryGetCustomViewInfo(out int index, out string label) && m_gridView.RemoveFromView(index, label, itemCID))
            {
                Tree.RemoveColumn(columnIndex);
                if (group)
                {
                    // After each removal the next column shifts into columnIndex, so the same
                    // index is tested again. Example: group columns X1 X2 X3, remove X2, then X3
                    // moves into that index and is removed.
                    while (true)
                    {
                        if (Tree.Columns.Count > columnIndex && Tree.TryGetHeaderText(Tree.Columns[columnIndex].Tag as ColumnsDescriptor, ColumnsDescriptor.HeaderLevel.Group, out string groupLabel) && groupLabel == descriptor.GroupHeader)
                        {
                            Tree.RemoveColumn(columnIndex);
                        }
                        else
                        {
                            break;
                        }
                    }

                    while (true)
                    {
                        // Stepping left from the removed position reaches the left neighbours, and
                        // stops at the fixed area.
                        columnIndex--;
                        if (columnIndex >= Tree.FixColumnsCount && Tree.TryGetHeaderText(Tree.Columns[columnIndex].Tag as ColumnsDescriptor, ColumnsDescriptor.HeaderLevel.Group, out string groupLabel) && groupLabel == descriptor.GroupHeader)
                        {
                            Tree.RemoveColumn(columnIndex);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            ClearNodes(Tree.Nodes);
            Lines.ForEach(line =>
            {
                line.LinkToColumns();
            });
            m_gridView.UpdateHeader();
        }

        #endregion

        #region Cell editing

        /// <summary>
        /// Given to the tree as a delegate, so the tree always reads the current edit info.
        /// </summary>
        private DBTreeListView.EditControlInfo GetEditControlInfo()
        {
            return m_editcontrolInfo;
        }

        /// <summary>
        /// Ends the current edit and clears all edit state. Passing update false reverts the value.
        /// </summary>
        internal void StopEditing(bool update = true)
        {
            StopEditing(m_currentEditControl, m_currentCell, update);
            m_currentEditControl = null;
            m_currentCell = null;
            m_editcontrolInfo = null;
        }

        /// <summary>
        /// When cancelling, the saved value is restored first. The value is then pushed to the
        /// cell, and the editor is hidden and detached.
        /// </summary>
        internal void StopEditing(IDynControl ctrl, Cell cell, bool update)
        {
            lock (this) // prevent locking when click triggers many Mouse Down events at the same time
            {
                if (ctrl != null)
                {
                    if (!update)
                    {
                        ctrl.ValueString = m_editBackup;
                    }
                    Line.updateCell(ctrl);
                }
                if (cell != null)
                {
                    Control control = null;
                    if (ctrl != null)
                    {
                        control = ctrl.Control;
                    }
                    if (control != null)
                    {
                        control.Location = new Point(0, 0);
                        control.Hide();
                    }
                    cell.HostedControl = null;
                }
                m_editBackup = null;
                Tree.ActiveEditControl = null;
            }
        }

        /// <summary>
        /// The checks run in order on the original control and again on its clone, because the grid
        /// hosts a cloned form control. The editor is placed over the cell, and Return or Escape
        /// ends it.
        /// </summary>
        public void StartEditing(Line line, int cellIndex, Cell cell)
        {
            ColumnsDescriptor descriptor = Tree.Columns[cellIndex].Tag as ColumnsDescriptor;
            if (descriptor == null)
            {
                return;
            }
            IDynControl DynControl = line.GetControlByCID(descriptor.AbsoluteCID);

            if (DynControl == null)
            {
                return;
            }

            if (!DynControl.Visible)
            {
                return;
            }

            if (DynControl.ReadOnly)
            {
                return;
            }

            if (DynControl.Status.Category == ControlStatus.Locked)
            {
                return;
            }

            // sliders are edited as spinbox inside the grid
            string controlType = DynControl is WebDynSlider ? "slider" : null;
            if (controlType != null)
            {
                // The control attribute is changed on the shared config node only for the duration
                // of the clone, then restored.
                DynControl.Info.ConfigXmlNode.SetAttribute("control", "spinbox");
            }

            DynControl = line.CloneFormsControl(DynControl);

            if (controlType != null)
            {
                DynControl.Info.ConfigXmlNode.SetAttribute("control", "slider");
            }

            if (DynControl == null || DynControl.Control == null)
            {
                return;
            }

            Control control = DynControl.Control;

            if (DynControl.ClassInfo.Name == "label")
            {
                return;
            }

            IDevice[] devices = line.IResourceView.Targets.Devices.ToArray();
            if (devices.First().Status != DeviceStatus.Authenticated)
            {
                return;
            }

            if (DynControl.ReadWriteError || DynControl.Status.Category == ControlStatus.Locked || DynControl.AlwaysDisabled)
            {
                return;
            }
            m_editBackup = DynControl.ValueString;
            m_currentCell = cell;
            m_currentEditControl = DynControl;

            control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            control.Dock = DockStyle.None;
            int controlHeight = control.Height;
            if (control is IIxdalinControl)
            {
                controlHeight = (control as IIxdalinControl).Style.Height;
            }
            // A 1 px wide placeholder with the editor's height reserves the row height. The editor
            // itself is added to Tree.Controls and positioned over the cell.
            m_currentCell.HostedControl = new Control("", 0, 0, 1, controlHeight);
            m_currentCell.HostedControl.MaximumSize = new Size(1, controlHeight);
            Tree.MoveHostedControl(control, cell);

            control.VisibleChanged += Control_VisibleChanged;
            control.Show();
            control.BringToFront();

            m_editcontrolInfo = new DBTreeListView.EditControlInfo(m_currentCell, control);
            // Some editors get extra width. Example: a spinbox gets the cell width plus 6 rem, and
            // a datetimepicker gets 7.5 rem extra for the "Time" format, 3.5 rem otherwise.
            switch (DynControl.Info.ConfigXmlNode.Attributes["control"])
            {
                case "combobox":
                    m_editcontrolInfo.MinWidth = m_currentCell.Bounds.Width + WinUtil.REM(3d);
                    break;
                case "spinbox":
                    m_editcontrolInfo.MinWidth = m_currentCell.Bounds.Width + WinUtil.REM(6d);
                    break;
                case "datetimepicker":
                    m_editcontrolInfo.MinWidth = m_currentCell.Bounds.Width + ((DynControl.Get("format").ToString() == "Time") ? WinUtil.REM(7.5) : WinUtil.REM(3.5));
                    break;
            }
            Tree.Controls.Add(control);
            Tree.ActiveEditControl = GetEditControlInfo;
            control.KeyUp += Control_KeyUp;
        }

        /// <summary>
        /// Selects all text when a text box editor becomes visible, so typing replaces the value.
        /// </summary>
        private void Control_VisibleChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control == null)
            {
                return;
            }
            if (!control.Visible)
            {
                return;
            }
            if (control is TextBox)
            {
                (control as TextBox).SelectAll();
            }
        }

        /// <summary>
        /// Return commits and Escape reverts. The handler is detached first, because each
        /// StartEditing attaches it to a new clone.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                (sender as Control).KeyUp -= Control_KeyUp;
                StopEditing(true);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                (sender as Control).KeyUp -= Control_KeyUp;
                StopEditing(false);
            }
        }
        #endregion

        #region  create/delete columns

        /// <summary>
        /// Width of the widest word after splitting at spaces and hyphens, plus WinUtil.REM_1, so
        /// the header can wrap at those points. Example: "Video-Input Port" measures Video, Input
        /// and Port. An empty label yields only REM_1.
        /// </summary>
        internal int CalcLabelMinWidth(string label)
        {
            Graphics g = Tree.CreateGraphics();
            float labelWidth = 0;
            foreach (SizeF item in label.Split(' ', '-').Select(s => g.MeasureString(s, Tree.Font)))
            {
                if (item.Width > labelWidth)
                {
                    labelWidth = item.Width;
                }
            }
            g.Dispose();
            return (int) (labelWidth + WinUtil.REM_1);
        }

        /// <summary>
        /// Results are cached per absolute CID. The base content width is 12.5 times the font size.
        /// A width attribute below 100 is halved and multiplied by the font size, and 100 or more
        /// is taken as pixels. Example: font 9 gives 112, and width 40 gives 20 × 9 = 180.
        /// Control-specific minimums replace this, and the result is the larger of content and
        /// label width.
        /// </summary>
        internal int CalcColumnWidth(string controlName, ConfigXmlNode configXmlNode, string label, int index)
        {
            ColumnInfo info;
            // A cached non-fixed column is still flagged for auto width at its new index.
            if (m_columnWidthByCID.TryGetValue(configXmlNode.AbsoluteCID, out info))
            {
                if (!info.Fixed)
                {
                    m_columnWidthSet[index] = false;
                }
                return info.Width;
            }
            Graphics g = Tree.CreateGraphics();
            int labelWidth = CalcLabelMinWidth(label);

            float contentWidth = 0;
            bool fixedWidth = false;
            int width;
            if (!int.TryParse(configXmlNode.Attributes.Get("width"), out width))
            {
                width = 0;
            }
            contentWidth = (int)(12.5f * Tree.Font.Size);
            if (width > 0)
            {
                if (width < 100)
                {
                    width /= 2;
                    contentWidth = (int)(Tree.Font.Size * width);
                }
                else
                {
                    contentWidth = width;
                }
            }
            float minWidth = 0;
            switch (controlName)
            {
                // Measures whichever of the longest valuemap and valuemaprange tokens has more
                // characters. Equal lengths, including both empty for a "cm:" map, set no minimum.
                case "combobox":
                    //calculate longest combobox item
                    string valueMap = Translator.Translate(configXmlNode.Label, configXmlNode.Attributes.Get("valuemap"));
                    string values = string.Empty;
                    string labels = string.Empty;
                    if (!valueMap.StartsWith("cm:"))
                    {
                        labels = StringTools.GetLongestToken(valueMap, '|');
                        labels = StringTools.Substring(labels, "=");
                        values = StringTools.GetLongestToken(configXmlNode.Attributes.Get("valuemaprange"), '|');
                        values = StringTools.Substring(values, "-");
                    }
                    if (labels.Length > values.Length)
                    {
                        minWidth = g.MeasureString(labels, Tree.Font).Width;
                    }
                    else if (values.Length > labels.Length)
                    {
                        minWidth = g.MeasureString(values, Tree.Font).Width;
                    }
                    break;
                case "slider":
                case "spinbox":
                    // The maxval text sets the minimum. A value starting with "cm" is measured as
                    // "0000". The width is fixed unless maxval starts with 'c'.
                    string max = configXmlNode.Attributes.Get("maxval");
                    minWidth = g.MeasureString(max.StartsWith("cm") ? "0000" : max, Tree.Font).Width;
                    if (max.Length > 0 && max[0] != 'c')
                    {
                        fixedWidth = true;
                    }
                    break;
                case "ipbox":
                    minWidth = g.MeasureString("255.255.255.255", Tree.Font).Width;
                    break;
                case "textbox":
                    float minTextBoxWidth = 0;
                    bool con = true;
                    // The width stays fixed only if every content check is ipv4, and the widest
                    // minimum wins. Example: "ipv4|ipv6" takes the ipv6 width and is not fixed.
                    string[] types = configXmlNode.Attributes.Get("contentcheck").Split('|');
                    for (int t = 0; t < types.Length; t++)
                    {
                        switch (types[t])
                        {
                            case "ipv4":
                                if (s_ipv4Width == 0)
                                {
                                    s_ipv4Width = g.MeasureString("255.255.255.255", Tree.Font).Width;
                                }
                                minTextBoxWidth = s_ipv4Width;
                                fixedWidth = true;
                                break;
                            case "ipv6":
                                if (s_ipv6Width == 0)
                                {
                                    s_ipv6Width = g.MeasureString("0000:", Tree.Font).Width * 6;
                                }
                                minTextBoxWidth = s_ipv6Width;
                                con = false;
                                break;
                            default:
                                con = false;
                                break;
                        }
                        fixedWidth &= con;
                        if (minWidth == 0f || minWidth < minTextBoxWidth)
                        {
                            minWidth = minTextBoxWidth;
                        }
                    }
                    break;
                case "checkbox":
                    minWidth = WinUtil.REM_3_0;
                    fixedWidth = true;
                    break;
                case "button":
                    float lastWidth = minWidth;
                    minWidth = g.MeasureString(configXmlNode.Attributes.Get("name"), Tree.Font).Width;
                    minWidth = lastWidth + minWidth + WinUtil.REM_2;
                    break;
            }
            // A control minimum replaces the base content width and adds 1 rem.
            if (minWidth > 0f)
            {
                contentWidth = minWidth;
                contentWidth += WinUtil.REM(1);
            }
            // Non-fixed columns are flagged so OnUpdateColumnWidth can size them from real cell
            // text.
            if (!fixedWidth)
            {
                m_columnWidthSet[index] = false;
            }

            int columnWidth = (int) (labelWidth > contentWidth ? labelWidth : contentWidth);
            g.Dispose();

            m_columnWidthByCID[configXmlNode.AbsoluteCID] = new ColumnInfo(columnWidth, fixedWidth);
            return columnWidth;
        }

        /// <summary>
        /// Starts a 100 ms timer only if it is not already running, so many line loads close
        /// together cause one recalculation. Removing and re-adding the Tick handler keeps a single
        /// subscription.
        /// </summary>
        private void UpdateColumnWidth()
        {
            if (!m_updateColumnsTimer.Enabled)
            {
                m_updateColumnsTimer.Interval = 100;
                m_updateColumnsTimer.Tick -= OnUpdateColumnWidth;
                m_updateColumnsTimer.Tick += OnUpdateColumnWidth;
                m_updateColumnsTimer.Start();
            }
        }

        /// <summary>
        /// wait for the device to be in correct state before setting visibility and column width.
        /// Setting it right after the lineloaded event may cause problems, because it set it before the adapters have
        /// been initialized
        /// </summary>
        private void OnUpdateColumnWidth(object sender, EventArgs e)
        {
            m_updateColumnsTimer.Stop();
            Dictionary<DBTreeListViewNode, Line> lines = m_linesByNodes;
            if (lines == null || Tree == null)
            {
                return;
            }
            Graphics g = Tree.CreateGraphics();

            // A column is visible when some loaded line whose devices are all authenticated has a
            // visible control for it and a cell in it. Non-fixed columns get the widest trimmed
            // cell text, at least the label minimum, plus 1 rem.
            for (int i = Tree.FixColumnsCount; i < Tree.Columns.Count; i++)
            {
                bool visible = false;
                int columnWidth = 0;
                ColumnsDescriptor descriptor = Tree.Columns[i].Tag as ColumnsDescriptor;
                foreach (KeyValuePair<DBTreeListViewNode, Line> kvp in lines)
                {
                    Line line = kvp.Value;
                    DBTreeListViewNode node = kvp.Key;
                    if (line != null && allowedStates.Contains(line.State))
                    {
                        bool connected = line.IResourceView.Targets.Devices.All(d => d.Status == DeviceStatus.Authenticated);

                        DBTreeListViewNode.CellInfo cellInfo = node.TryGetCellInfo(i);
                        if (cellInfo != null && cellInfo.Text != null)
                        {
                            string text = cellInfo.Text.Trim();
                            if (!string.IsNullOrEmpty(text))
                            {
                                int width = (int) g.MeasureString(text, Tree.Font).Width;
                                if (width > columnWidth)
                                {
                                    columnWidth = width;
                                }
                            }
                            else if (columnWidth == 0)
                            {
                                // An empty cell still counts as width 1. That makes a non-fixed
                                // column with only empty cells visible and gives it its label
                                // width.
                                columnWidth = 1;
                            }

                            var dynControl = line.GetControlByCID(descriptor.AbsoluteCID);
                            if (dynControl != null &&
                                line.State == PageState.Loaded &&
                                dynControl.Visible &&
                                connected)
                            {
                                visible = true;
                            }
                        }
                    }
                }
                Tree.SetColumnVisible(i, visible);
                // Width and the forced visibility apply only to columns flagged as non-fixed. The
                // new width is stored back in the per-CID cache.
                if (m_columnWidthSet.TryGetValue(i, out bool set) && !set)
                {
                    if (columnWidth > 0)
                    {
                        Tree.SetColumnVisible(i, true);
                        int minWidth = CalcLabelMinWidth(Tree.Columns[i].Text);
                        if (minWidth > columnWidth)
                        {
                            columnWidth = minWidth;
                        }
                        columnWidth += (int) WinUtil.REM(1);
                        Tree.SetColumnWidth(i, columnWidth);
                        ColumnInfo info;
                        if (descriptor != null && m_columnWidthByCID.TryGetValue(descriptor.AbsoluteCID, out info))
                        {
                            info.Width = columnWidth;
                        }
                    }
                }
            }

            g.Dispose();

            // Error lines get the error status and a tooltip of their IO errors in the first
            // generated column. The MessageType check keeps this from being redone each time.
            foreach (KeyValuePair<DBTreeListViewNode, Line> item in lines)
            {
                if (item.Value.State == PageState.Error)
                {
                    DBTreeListViewNode.CellInfo cellInfo = item.Key.GetCellInfo(Tree.FixColumnsCount);
                    if (cellInfo.MessageType != ControlStatus.Error)
                    {
                        cellInfo.MessageType = ControlStatus.Error;
                        cellInfo.ToolTip = string.Join("\n", item.Value.IoErrors);
                    }
                }
            }
        }

        // True when the table is grouped by columns or all permitted controls of the row are of the same type
        private static bool SameControlsInRow(ConfigXmlNode element, string tlpattr, ConfigXmlPage page, List<Line> lines)
        {
            // If the table's own element groups by columns, the result is true. Otherwise the
            // control attributes of the row's elements are compared, skipping elements not
            // permitted when lines are given and elements without a control attribute. An empty
            // row returns true.
            var tlp = new Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutTools.TLP(tlpattr);
            var go = page.Parent.GetElement(DynControlInstanceInfo.ToAbsoluteCID(element.Parent.AbsoluteCID, tlp.CID)).FirstOrDefault();
            if (go != null && go.Attributes.TryGetValue("groupBy", out string gAttr) && gAttr == "columns")
            {
                return true;
            }

            //Check the row for equal controls, which don't need a 2 line column title
            string lastControl = null;
            foreach (var item in GetElementsForRow(tlp, page))
            {
                if (lines != null)
                {
                    //If the control has to be filtered, do it
                    if (!IsPermitted(item, lines))
                    {
                        continue;
                    }
                }
                string currentControl = null;
                if (item.Attributes.TryGetValue("control", out currentControl))
                {
                    if (lastControl != null)
                    {
                        if (lastControl != currentControl)
                        {
                            return false;
                        }
                    }
                    lastControl = currentControl;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts from the node label or its label attribute. Inside a table the row text is used
        /// when the row holds one kind of control or the column text is empty; otherwise the column
        /// text is used. Buttons without a label fall back to their name. The result is translated
        /// in the root's context.
        /// </summary>
        public static string GetLabel(ConfigXmlNode node, ConfigXml config, List<Line> lines, IDevice device)
        {
            string label = node.Label;
            if (string.IsNullOrEmpty(label))
            {
                node.Attributes.TryGetValue("label", out label);
            }
            if (label == null)
            {
                label = string.Empty;
            }

            if (node.Attributes.TryGetValue("tlplocation", out string tlpattr))
            {
                bool sameControlsInRow = SameControlsInRow(node, tlpattr, node.Page, lines);
                string colText = "";
                                
                colText = GetTableLayoutPanelColumnText(node, config, lines, device);

                if (sameControlsInRow || string.IsNullOrEmpty(colText))
                {
                    string rowText = "";

                    rowText = GetTableLayoutPanelRowText(node, config);

                    if (!string.IsNullOrEmpty(rowText))
                    {
                        label = rowText;
                    }
                }
                else
                {
                    label = colText;
                }
            }

            string control = node.Attributes.Get("control");
            if (string.IsNullOrEmpty(label) && control == "button")
            {
                label = node.Attributes.Get("name");
            }
            string context = GetTranslationContext(node);
            return tr(context, label);
        }

        /// <summary>
        /// Adds one generated column: label, width, sort comparer, descriptor with group and aux
        /// headers, then known-property cells.
        /// </summary>
        private ColumnsDescriptor CreateColumn(ConfigXmlNode node, ConfigXml config)
        {
            string control = node.Attributes.Get("control");

            if (control == null)
            {
                control = string.Empty;
            }

            List<Line> lines = Lines;
            string label = GetLabel(node, config, lines, null);

            // Position of the new column. It keys the width flag and the sort comparers.
            int index = Tree.Columns.Count;
            // A width stored with the custom view takes precedence over the computed one.
            int width = m_gridView.GetCustomWidth(node.AbsoluteCID);
            if (width <= 0)
            {
                width = CalcColumnWidth(control, node, label, index);
            }

            if (control == "datetimepicker" && node.Attributes.Get("format") == "custom")
            {
                if (width < 130)
                width = 130;
            }
            ColumnHeader header = Tree.AddColumnHead(label, width, true);
            if (control == "ipbox")
            {
                header.SortComparer = new IpAddressAdvTreeComparer(header, index);
            }
            else if (control == "spinbox" || control == "slider")
            {
                header.SortComparer = new NumberAdvTreeComparer(header, index);
            }
            header.StyleNormal = CustomHeaderStyle;
            ColumnsDescriptor descriptor = new ColumnsDescriptor();
            descriptor.AbsoluteCID = node.AbsoluteCID;
            descriptor.PageAbsoluteCID = node.Page.AbsoluteCID;
            descriptor.XmlNode = node;
            descriptor.Header = header;

            ConfigXmlNode group = node.Parent;
            // search for topmost parent group
            while (group != null && group.Parent != null)
            {
                group = group.Parent;
            }

            // The group header comes from the topmost ancestor group unless that group sets
            // hideHeader to "true".
            if (group is ConfigXmlGroup)
            {
                ConfigXmlGroup parentGroup = (ConfigXmlGroup)group;

                if (parentGroup.Attributes.Get("hideHeader") != "true")
                {
                    descriptor.GroupHeader = tr(GetTranslationContext(node), parentGroup.Label);
                }
            }

            string row = node.Attributes.Get("tlprow");
            string attr = null;
            // A tlprow attribute becomes the aux header and switches to the two-line style.
            bool header2Lines = !String.IsNullOrEmpty(row);
            if (header2Lines)
            {
                descriptor.AuxHeader = row;
                header.StyleNormal = CustomHeaderStyle2Lines;
            }

            // Without tlprow, the aux header is the column text when the row holds one kind of
            // control, otherwise the row text. With tlprow, the main header text is replaced by
            // the column text.
            if (node.Attributes.TryGetValue("tlplocation", out attr))
            {
                bool sameControlsInRow = SameControlsInRow(node, attr, node.Page, lines);
                string rowText = GetTLPRowText(node, config);
                string colText = GetTableLayoutPanelColumnText(node, config, lines);
                if (!header2Lines)
                {
                    if (sameControlsInRow && !String.IsNullOrEmpty(colText))
                    {
                        descriptor.AuxHeader = colText;
                        header.StyleNormal = CustomHeaderStyle2Lines;
                    }
                    else if (!string.IsNullOrEmpty(rowText))
                    {
                        descriptor.AuxHeader = rowText;
                        header.StyleNormal = CustomHeaderStyle2Lines;
                    }
                }                
                else
                {
                    if (!String.IsNullOrEmpty(colText))
                        descriptor.Header.Text = colText;
                }
            }

            //GroupBy or AuxText can be redefined using node attributes
            string parentLabel1 = node.Attributes.Get(GridView.ParentLabel);
            if (!string.IsNullOrEmpty(parentLabel1))
            {
                descriptor.GroupHeader = parentLabel1;
            }

            string parentLabel2 = node.Attributes.Get(GridView.ParentLabel2);
            if (!string.IsNullOrEmpty(parentLabel2))
            {
                descriptor.AuxHeader = parentLabel2;
            }

            // The Tag must be set first because SetDeviceProperties reads the descriptor from it.
            header.Tag = descriptor;
            SetDeviceProperties(header);

            return descriptor;
        }

        /// <summary>
        /// Only elements on the "/Identification" page can match. The first KnownColumns entry
        /// listing the element's CID or ID wins; otherwise the result is Undefined.
        /// </summary>
        public static DBProperty GetKnownProperty(ColumnHeader header)
        {
            ColumnsDescriptor descriptor = header.Tag as ColumnsDescriptor;

            if (descriptor == null)
            {
                return DBProperty.Undefined;
            }

            ConfigXmlNode configXmlNode = descriptor.XmlNode;

            if (configXmlNode == null || configXmlNode.Page == null || configXmlNode.Page.AbsoluteCID != "/Identification")
            {
                return DBProperty.Undefined;
            }

            DBProperty kcp = DBProperty.Undefined;

            foreach (KeyValuePair<DBProperty, List<string>> columnKey in KnownColumns)
            {
                if (columnKey.Value.Contains(configXmlNode.CID) || columnKey.Value.Contains(configXmlNode.ID))
                {
                    kcp = columnKey.Key;
                    break;
                }
            }

            return kcp;
        }
        /// <summary>
        /// Called for every generated column, also when no known property matches.
        /// </summary>
        private void SetDeviceProperties(ColumnHeader header)
        {
            ColumnsDescriptor descriptor = header.Tag as ColumnsDescriptor;

            if (descriptor == null)
            {
                return;
            }

            DBProperty kcp = GetKnownProperty(header);

            SetKnownColumnProperty(descriptor.Index, kcp, Tree.Nodes);
        }

        /// <summary>
        /// Recursive over all nodes. Each cell text starts with Line.Prefix, followed by the
        /// property value when the node has a database object. GetClipboardText removes that prefix
        /// again when copying.
        /// </summary>
        private void SetKnownColumnProperty(int column, DBProperty kcp, NodeCollection nodes)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (Node node in nodes)
            {
                DBTreeListViewNode treeNode = node.DbNode();
                if (treeNode != null)
                {
                    string text = Line.Prefix;
                    if (treeNode.DBSourceObject != null)
                    {
                        text += Tree.GetColumnPropertyValue(treeNode.DBSourceObject, kcp);
                    }

                    DBTreeListViewNode.CellInfo cellInfo = treeNode.GetCellInfo(column);
                    if (cellInfo != null)
                    {
                        cellInfo.Text = text;
                    }
                }

                if (node.HasChildNodes)
                {
                    SetKnownColumnProperty(column, kcp, node.Nodes);
                }
            }
        }

        /// <summary>
        /// Copy of the normal column style, with bottom-aligned wrapping text and a top margin and
        /// padding of one header row.
        /// </summary>
        private ElementStyle CreateStyle()
        {
            ElementStyle style = Tree.ColumnStyleNormal.Copy();
            style.MarginLeft = 5;
            style.PaddingLeft = 5;
            style.MarginBottom = 7;
            style.MarginTop = Tree.HeaderRowHeight();
            style.PaddingBottom = 7;
            style.PaddingTop = Tree.HeaderRowHeight();
            style.WordWrap = true;
            style.TextAlignment = eStyleTextAlignment.Near;
            style.TextLineAlignment = eStyleTextAlignment.Far;
            style.TextTrimming = eStyleTextTrimming.EllipsisPath;
            return style;
        }

        private ElementStyle m_lastFixedHeader;
        private ElementStyle m_headerStyle;
        private ElementStyle m_headerStyle2Lines;
        private ElementStyle m_headerStyleFixed;
        private ElementStyle m_headerStyleNormal;
        private const string CustomHeaderStyle = "CustomHeader";
        private const string CustomHeaderStyle2Lines = "CustomHeader2Lines";
        private const string CustomHeaderStyleFixed = "CustomHeaderFixed";
        private const string LastFixedHeader = "LastFixedHeader";
        private const string ColumnStyleNormal = "ColumnStyleNormal";

        /// <summary>
        /// Each style is created once per instance and added to a linked tree's styles if missing.
        /// Columns refer to the styles by name.
        /// </summary>
        private void SetCustomHeader(DBTreeListView tree)
        {
            if (m_headerStyleNormal == null)
            {
                m_headerStyleNormal = Tree.ColumnStyleNormal.Copy();
                m_headerStyleNormal.Name = ColumnStyleNormal;
            }
            if (!tree.Styles.Contains(m_headerStyleNormal))
            {
                tree.Styles.Add(m_headerStyleNormal);
            }

            if (m_lastFixedHeader == null)
            {
                m_lastFixedHeader = CreateStyle();
                m_lastFixedHeader.MarginTop = 2 * Tree.HeaderRowHeight();
                m_lastFixedHeader.Name = LastFixedHeader;
                m_lastFixedHeader.BorderRight = eStyleBorderType.None;
                m_lastFixedHeader.BorderLeft = eStyleBorderType.None;
                m_lastFixedHeader.BorderWidth = 0;
                m_lastFixedHeader.Border = eStyleBorderType.None;
                m_lastFixedHeader.CornerType = eCornerType.Square;
                m_lastFixedHeader.BorderColor = Color.Transparent;
                m_lastFixedHeader.BorderColor2 = Color.Transparent;
            }
            if (!tree.Styles.Contains(m_lastFixedHeader))
            {
                tree.Styles.Add(m_lastFixedHeader);
            }

            if (m_headerStyle == null)
            {
                m_headerStyle = CreateStyle();
                m_headerStyle.Font = new Font(m_headerStyle.Font, FontStyle.Regular);
                m_headerStyle.Name = CustomHeaderStyle;
            }
            if (!tree.Styles.Contains(m_headerStyle))
            {
                tree.Styles.Add(m_headerStyle);
            }

            if (m_headerStyle2Lines == null)
            {
                m_headerStyle2Lines = CreateStyle();
                m_headerStyle2Lines.MarginTop = 2 * Tree.HeaderRowHeight();
                // Depends on m_headerStyle, so that style must be created first.
                m_headerStyle2Lines.Font = new Font(m_headerStyle.Font, FontStyle.Regular);
                m_headerStyle2Lines.Name = CustomHeaderStyle2Lines;
            }
            if (!tree.Styles.Contains(m_headerStyle2Lines))
            {
                tree.Styles.Add(m_headerStyle2Lines);
            }

            if (m_headerStyleFixed == null)
            {
                m_headerStyleFixed = CreateStyle();
                m_headerStyleFixed.MarginTop = 2 * Tree.HeaderRowHeight();
                m_headerStyleFixed.Name = CustomHeaderStyleFixed;
                m_headerStyleFixed.Font = new Font(m_headerStyleFixed.Font, FontStyle.Bold);
            }
            if (!tree.Styles.Contains(m_headerStyleFixed))
            {
                tree.Styles.Add(m_headerStyleFixed);
            }
        }

        /// <summary>
        /// Returns null when the node cannot become a column.
        /// </summary>
        public ColumnsDescriptor CheckCreateColumn(ConfigXmlNode node, ConfigXml config)
        {
            if (!CanCreateColumn(node))
            {
                return null;
            }

            ColumnsDescriptor descriptor = CreateColumn(node, config);

            return descriptor;
        }
        /// <summary>
        /// Commits any edit, ignoring errors, and deactivates lines. It then removes the first
        /// column whose descriptor has a CID together with every column after it, and clears node
        /// cells from that index. Nothing is removed when no such column exists.
        /// </summary>
        private void RemoveColumns()
        {
            try
            {
                StopEditing();
            }
            catch { }
            foreach (Line line in Lines)
            {
                line.Deactivate();
            }
            int fixedLastIndex = -1;
            for (int i = 0; i < Tree.Columns.Count; i++) // try find device columns
            {
                ColumnsDescriptor descriptor = Tree.Columns[i].Tag as ColumnsDescriptor;

                if (descriptor != null && !string.IsNullOrEmpty(descriptor.AbsoluteCID))
                {
                    fixedLastIndex = i;
                    break;
                }
            }
            if (fixedLastIndex != -1)
            {
                while (Tree.Columns.Count > fixedLastIndex)
                {
                    Tree.RemoveColumn(fixedLastIndex);
                }
                ClearNodes(Tree.Nodes, fixedLastIndex);
            }
        }

        /// <summary>
        /// The control type must be known and support ValueString, the column must not exist yet,
        /// and the element must be permitted for some line.
        /// </summary>
        private bool CanCreateColumn(ConfigXmlNode node)
        {
            if (node == null)
            {
                return false;
            }

            string control = node.Attributes.Get("control");

            ClassInfo info;
            if (!DynControlCollection.Control.TryGetValue(control, out info))
            {
                return false;
            }

            if (!info.Properties.HasFlag(DCProperties.ValueString))
            {
                return false;
            }

            for (int i = Tree.FixColumnsCount; i < Tree.Columns.Count; i++)
            {
                if (Tree.Columns[i].Tag != null && Tree.Columns[i].Tag is ColumnsDescriptor && (Tree.Columns[i].Tag as ColumnsDescriptor).AbsoluteCID == node.AbsoluteCID)
                {
                    return false;
                }
            }

            return IsPermitted(node, Lines);
        }

        /// <summary>
        /// Recursive over groups. A non-permitted parent skips its whole subtree, and groups that
        /// are not columns themselves are descended into.
        /// </summary>
        private void CreateColumn(ConfigXmlNode parent, ConfigXmlPage page, bool setCells)
        {
            if (!IsPermitted(parent, Lines))
            {
                return;
            }
            foreach (ConfigXmlNode node in parent.ConfigXmlChildNodes)
            {
                if (!CanCreateColumn(node))
                {
                    if (node is ConfigXmlGroup)
                    {
                        CreateColumn(node, page, setCells);
                    }
                    continue;
                }
                CreateColumn(node, page.Parent);
            }
        }

        /// <summary>
        /// Elements of custom view pages always pass. Otherwise the element passes if the first
        /// device of any line is permitted, so with no lines only custom view elements pass.
        /// </summary>
        private static bool IsPermitted(ConfigXmlNode node, List<Line> lines)
        {
            bool permitted = node.Page.PageGroup == CustomView.CustomName;
            foreach (Line line in lines)
            {
                IDevice device = line.IResourceView.Targets.Devices.FirstOrDefault();
                if (device != null && DynLayoutTools.Permitted(node.Attributes, device, line.IResourceView))
                {
                    permitted = true;
                    break;
                }
            }
            return permitted;
        }


        /// <summary>
        /// First element with this CID that is permitted for some line.
        /// </summary>
        private static ConfigXmlNode GetConfigXmlElement(string absoluteCID, ConfigXml config, List<Line> lines)
        {
            return config.GetElement(absoluteCID).Where(c => IsPermitted(c, lines)).FirstOrDefault();
        }

        /// <summary>
        /// Variant for a single device, checked through a temporary LineResourceView built around
        /// that device.
        /// </summary>
        private static ConfigXmlNode GetConfigXmlElement(string absoluteCID, ConfigXml config, IDevice device, CM_Resource resource)
        {
            return config.GetElement(absoluteCID).Where(c =>
            {
                var go = DynLayoutTools.Permitted(c.Attributes, device, new LineResourceView(resource, null, new IoTarget(device)));
                return go;
            }).FirstOrDefault();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stores the selected tab index. Does nothing further when there are no tabs, and raises
        /// IndexChanged only when IdIndex differs from the last reported one.
        /// </summary>
        private void OnIndexTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_gridView.m_selectedIndex = (sender as FlatTabControl.FlatTabControl).SelectedIndex;
            if ((sender as FlatTabControl.FlatTabControl).TabCount == 0)
            {
                return;
            }

            if (lastIndex == null || lastIndex != m_gridView.IdIndex)
            {
                IndexChanged?.Invoke(m_gridView.IdIndex);
                lastIndex = m_gridView.IdIndex;
            }
        }


        internal string IdIndex => m_gridView.IdIndex;

        /// <summary>
        /// True if any line holds changes; false when there are no lines.
        /// </summary>
        public bool ValuesChanged
        {
            get
            {
                lock (m_linesLock)
                {
                    if (m_linesByNodes == null)
                    {
                        return false;
                    }

                    return m_linesByNodes.Values.Any(l => l.ConatainsChanges());
                }
            }
        }

        /// <summary>
        /// Returns true only when a new line was created, and hands back an existing line through
        /// `line`. Nodes of another tree and targets without devices, cameras or pools get no line.
        /// New lines get their own config collection and extend AllTargets.
        /// </summary>
        internal bool TryGetLine(LoadTarget loadtarget, out Line line)
        {
            bool created = false;
            line = null;
            if (loadtarget.Node == null || loadtarget.Node.TreeControl != Tree)
            {
                return created;
            }
            lock (m_linesLock)
            {
                if (m_linesByNodes == null)
                {
                    m_linesByNodes = new Dictionary<DBTreeListViewNode, Line>();
                }
                if (!m_linesByNodes.TryGetValue(loadtarget.Node, out line))
                {
                    if (loadtarget.Target.Devices.Count() == 0 && loadtarget.Target.Cameras.Count() == 0 && loadtarget.Target.Pools.Count == 0)
                    {
                        return false;
                    }
                    int pos;
                    ConfigXml config = GridView.CreateConfigXmlCollection(loadtarget.Target, out pos);
                    line = new Line(loadtarget.Node, m_gridView.ResourceView, this, loadtarget.Target, config, loadtarget.DatabaseID);
                    m_linesByNodes.Add(loadtarget.Node, line);
                    created = true;
                    AllTargets.Devices = AllTargets.Devices.Concat(loadtarget.Target.Devices);
                    AllTargets.Cameras = AllTargets.Cameras.Concat(loadtarget.Target.Cameras);
                }
            }
            return created;
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can iterate it while the map is changed or dropped.
        /// </summary>
        internal List<Line> Lines
        {
            get
            {
                lock (m_linesLock)
                {
                    List<Line> result = new List<Line>();
                    if (m_linesByNodes == null)
                    {
                        return result;
                    }

                    foreach (Line line in m_linesByNodes.Values)
                    {
                        result.Add(line);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Each line receives the CIDs listed for any of its devices.
        /// </summary>
        public void HighlightDynControls(HighlightMode mode, Dictionary<IDevice, string[]> cids)
        {
            foreach (Line line in Lines)
            {
                foreach (KeyValuePair<IDevice, string[]> cid in cids)
                {
                    if (line.IResourceView.Targets.Devices.Contains(cid.Key))
                    {
                        line.HighlightDynControls(mode, cid.Value);
                    }
                }
            }
        }
        #endregion
        #region Tooltips

        /// <summary>
        /// Collects, across all groups of the page, the elements whose tlplocation refers to the
        /// same table as the target.
        /// </summary>
        private static void GetTLPList(DynLayoutTools.TLP target, ConfigXmlPage page, List<ConfigXmlNode> nodes)
        {
            foreach (var item in page.ConfigXmlGroups)
            {
                GetTLPList(target, item, nodes);
            }
        }

        private static void GetTLPList(DynLayoutTools.TLP target, ConfigXmlNode group, List<ConfigXmlNode> nodes)
        {
            foreach (ConfigXmlNode child in group.ConfigXmlChildNodes)
            {
                if (child is ConfigXmlElement)
                {
                    string tlpattr = child.Attributes.Get("tlplocation");
                    if (!string.IsNullOrEmpty(tlpattr))
                    {
                        var tlp = new DynLayoutTools.TLP(tlpattr);
                        if (SameTable(target.CID, tlp.CID))
                        {
                            nodes.Add(child);
                        }
                    }
                }

                if (child.ConfigXmlChildNodes.Count > 0)
                {
                    GetTLPList(target, child, nodes);
                }
            }
        }

        /// <summary>
        /// Leading "../" segments are ignored on both sides. Example: "../../tbl" and "../tbl"
        /// count as the same table.
        /// </summary>
        private static bool SameTable(string cid1, string cid2)
        {
            var c1 = cid1;
            var c2 = cid2;
            while (c1.StartsWith("../"))
            {
                c1 = c1.Substring(3);
            }
            while (c2.StartsWith("../"))
            {
                c2 = c2.Substring(3);
            }
            return c1 == c2;
        }

        /// <summary>
        /// The element's own label wins. Otherwise, for column 1 or above, the leftmost cell in the
        /// same row that lies to its left supplies the label. Example: target column 3 with row
        /// cells in columns 0, 1 and 3 uses column 0. Without such a label, the element's own empty
        /// label is returned.
        /// </summary>
        private static string GetTableLayoutPanelRowText(ConfigXmlNode configXmlElement, ConfigXml config)
        {
            string row = configXmlElement.Label;
            if (!string.IsNullOrEmpty(row))
            {
                return row;
            }
            string attr = configXmlElement.Attributes["tlplocation"];
            var target = new DynLayoutTools.TLP(attr);
            if (target.Column <= 0)
            {
                return string.Empty;
            }

            foreach (ConfigXmlNode node in GetElementsForRow(target, configXmlElement.Page))
            {
                DynLayoutTools.TLP tlp = new DynLayoutTools.TLP(node.Attributes["tlplocation"]);
                if (tlp.Column < target.Column)
                {
                    if (string.IsNullOrEmpty(node.Label))
                    {
                        break;
                    }
                    row = node.Label;
                    break;
                }
            }

            return row;
        }

        /// <summary>
        /// Cells of the same table and row, sorted by column.
        /// </summary>
        private static List<ConfigXmlNode> GetElementsForRow(DynLayoutTools.TLP tlp, ConfigXmlPage page)
        {
            List<ConfigXmlNode> list = new List<ConfigXmlNode>();
            GetTLPList(tlp, page, list);
            List<ConfigXmlNode> elements = new List<ConfigXmlNode>();
            foreach (ConfigXmlNode node in list)
            {
                DynLayoutTools.TLP tlp2 = new DynLayoutTools.TLP(node.Attributes["tlplocation"]);
                if (tlp.Row == tlp2.Row)
                {
                    elements.Add(node);
                }
            }
            return elements.OrderBy(x => new Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutTools.TLP(x.Attributes["tlplocation"]).Column).ToList();
        }

        /// <summary>
        /// Label of the first cell in column 0 or 1 that has one, else the element's own label.
        /// </summary>
        private static string GetTLPRowText(ConfigXmlNode configXmlElement, ConfigXml config)
        {
            string rowText = configXmlElement.Label;

            string attributes = configXmlElement.Attributes["tlplocation"];
            var target = new DynLayoutTools.TLP(attributes);

            foreach (ConfigXmlNode node in GetElementsForRow(target, configXmlElement.Page))
            {
                DynLayoutTools.TLP tlp = new DynLayoutTools.TLP(node.Attributes["tlplocation"]);
                if (tlp.Column <= 1 && !string.IsNullOrEmpty(node.Label))
                {
                    rowText = node.Label;
                    break;
                }
            }

            return rowText;
        }

        /// <summary>
        /// Reads the table element's headtext, or headtextinvisible, translated in its parent's
        /// label context, and picks the entry at the control's column plus the number of column
        /// labels. Example: column 2 with one column label picks entry 3. Out of range gives an
        /// empty string, and literal "\n" sequences become spaces.
        /// </summary>
        private static string GetTableLayoutPanelColumnText(ConfigXmlNode configXmlElement, ConfigXml config, List<Line> lines, IDevice device = null)
        {
            string tlp = configXmlElement.Attributes["tlplocation"];
            var target = new DynLayoutTools.TLP(tlp);
            if (target.Column < 0)
            {
                return string.Empty;
            }
            ConfigXmlNode headerNode = null;
            string headerCid = DynControlInstanceInfo.ToAbsoluteCID(configXmlElement.Parent.AbsoluteCID, target.CID);
            if (lines != null)
            {
                // get permitted node from cid
                headerNode = GetConfigXmlElement(headerCid, config, lines);
            }
            else if (device != null)
            {
                //Return config xml element - used if no lines are available
                headerNode = GetConfigXmlElement(headerCid, config, device, CM_Resource.Devices);
            }
            string rowText = string.Empty;
            var colLabels = new List<int>();
            int labelsCount = 0;
            if (headerNode != null)
            {
                if (headerNode.Attributes.ContainsKey("headtext"))
                {
                    rowText = headerNode.Attributes.Get("headtext");
                    rowText = Translator.Translate(headerNode.Parent.Label, rowText);
                }
                else if (headerNode.Attributes.ContainsKey("headtextinvisible"))
                {
                    rowText = headerNode.Attributes.Get("headtextinvisible");
                    rowText = Translator.Translate(headerNode.Parent.Label, rowText);
                }
                labelsCount = DynTableLayoutPanelControl.GetColLabelsCount(headerNode.Attributes.Get("collabels"), out colLabels);
            }
            // target.Column = startcolumn of the actual control
            string[] headArray = DynLayoutTools.GetCleanHeadText(rowText);
            var index = target.Column + labelsCount;
            string header = index < headArray.Length ? headArray[index] : string.Empty;
            return header.Replace("\\n", " ");
        }
        #endregion

        /// <summary>
        /// Clears the grid, then loads the visible nodes again with new lines.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            RemoveContent();
            LazyLoad();
        }

        /// <summary>
        /// Lines with changes discard them and load their values again.
        /// </summary>
        internal void ClearChanged()
        {
            foreach (Line line in Lines)
            {
                if (line.ValuesChanged())
                {
                    line.ClearChanged();
                    line.LoadValues();
                }
            }
        }

        /// <summary>
        /// Clears cells from the given column index; -1 means the current fixed column count.
        /// </summary>
        private void ClearNodes(NodeCollection nodes, int fixedColumnsCount = -1)
        {
            if (fixedColumnsCount == -1)
            {
                fixedColumnsCount = Tree.FixColumnsCount;
            }
            foreach (DBTreeListViewNode item in nodes)
            {
                item.Clear(fixedColumnsCount);
            }
        }

        /// <summary>
        /// Commits any edit, then validates every line. Any error shows one message listing the
        /// devices and returns false. Otherwise the changed lines start saving, and true means at
        /// least one save was started. With nothing to save, the save button is reset and false is
        /// returned.
        /// </summary>
        public bool Save()
        {
            PerformanceDebugLogger.Log("GridView Save start", PerformanceDebugLogger.PerformanceLoggerSource.GridView);
            StopEditing();
            lock (m_linesToBeSaved)
            {
                m_linesToBeSaved.Clear();
                m_linesSaved.Clear();
                GlobalState.Instance.MainWindow.SetSaveButtonActive(true);

                StringBuilder errorBuilder = new StringBuilder();
                StringBuilder warningBuilder = new StringBuilder();

                foreach (Line line in Lines)
                {
                    string err;
                    if (!line.ValuesValid(out err) && !string.IsNullOrEmpty(err))
                    {
                        if (errorBuilder.Length > 0)
                        {
                            errorBuilder.AppendLine("");
                        }
                        errorBuilder.Append(string.Format(tr("Device {0} {1}"), line.IResourceView.Targets.Devices.First().URL.ID, err));
                    }
                }

                if (errorBuilder.Length > 0)
                {
                    TopMostMessageBox.Show(errorBuilder.ToString(), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (warningBuilder.Length > 0)
                {
                    TopMostMessageBox.Show(warningBuilder.ToString(), tr("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                m_linesToBeSaved.AddRange(Lines.Where(l => l.CheckChangedValues(true)).ToList());


                // The loop runs over a copy because OnLineSaved removes entries from
                // m_linesToBeSaved. The lock is re-entrant, so a callback running on this thread
                // during the loop does not block.
                List<Line> linesReadyToWrite = new List<Line>(m_linesToBeSaved);
                foreach (Line line in linesReadyToWrite)
                {
                    line.SaveValues(OnLineSaved);
                }
                if (linesReadyToWrite.Count == 0)
                {
                    GlobalState.Instance.MainWindow.SetSaveButtonActive(false);
                    GlobalState.Instance.MainWindow.SetSaveButtonState(false);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Ignores pages that are not lines and lines not pending in the current save. When the
        /// last pending line reports, the save button is reset and linesSaved is raised once.
        /// </summary>
        private void OnLineSaved(LogicDynTabPage tabpage)
        {
            Line line = tabpage as Line;
            if (line == null)
            {
                return;
            }
            lock (m_linesToBeSaved)
            {
                if (m_linesToBeSaved.Contains(line))
                {
                    line.ClearValChanged();
                    m_linesSaved.Add(line);
                    m_linesToBeSaved.Remove(line);
                    if (m_linesToBeSaved.Count == 0)
                    {
                        GlobalState.Instance.MainWindow.SetSaveButtonActive(false);
                        GlobalState.Instance.MainWindow.SetSaveButtonState(false);
                        m_linesSaved.Clear();
                        linesSaved?.Invoke();
                        PerformanceDebugLogger.Log("GridView Save done", PerformanceDebugLogger.PerformanceLoggerSource.GridView);
                    }
                }
            }
        }
    }
}
