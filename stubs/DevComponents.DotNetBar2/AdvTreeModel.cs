// Stand-in for DevComponents.AdvTree (part of DevComponents.DotNetBar2.dll, not served by NuGet): the node, cell and
// column model of the tree-grid, with the enums, event arguments and renderer events the program's files use.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.AdvTree.Display;
using DevComponents.DotNetBar;

namespace DevComponents.AdvTree
{
    /// <summary>
    /// Models the tree-grid's columns, rows and cells for the program's files, with the enums,
    /// event arguments and renderer event they use. Each setter that changes what is drawn climbs
    /// from cell to node to tree, and ends in the tree's InvalidateLayout. Collections owned by a
    /// tree or node set the items' back-references on insert, clear them on remove, and report
    /// removed nodes to the tree. Adding a node to an owned collection first takes it out of its
    /// former one, while a free list such as the selection leaves ownership alone and only reports
    /// the change. A node finds its tree by walking up to its root, so edits to a node that is not
    /// in a tree invalidate nothing.
    /// </summary>
    public enum eSortDirection { None, Ascending, Descending }

    public enum eCellPartAlignment { Default, NearCenter, FarCenter }

    public enum eMultiSelectRule { SameParent, AnyNode }

    public enum eTreeAction { Code, Mouse, Keyboard, Expand, Collapse }

    /// <summary>Width of a column in pixels (Absolute), or in percent of the tree width (Relative) when set.</summary>
    public class ColumnWidth
    {
        private int m_absolute = 100;
        private int m_relative;
        internal ColumnHeader Owner;

        public int Absolute
        {
            get { return m_absolute; }
            set { m_absolute = Math.Max(0, value); Owner?.Changed(); }
        }

        public int Relative
        {
            get { return m_relative; }
            set { m_relative = Math.Max(0, value); Owner?.Changed(); }
        }
    }

    public class ColumnHeader : Component
    {
        private string m_text = string.Empty;
        private bool m_visible = true;
        private string m_styleNormal = string.Empty;
        private eSortDirection m_sortDirection = eSortDirection.None;

        public ColumnHeader()
        {
            Width = new ColumnWidth { Owner = this };
        }

        public ColumnHeader(string text) : this()
        {
            m_text = text ?? string.Empty;
        }

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public ColumnWidth Width { get; }
        public bool SortingEnabled { get; set; } = true;

        /// <summary>Compares two nodes when the tree sorts by this column; the comparer applies the direction itself.</summary>
        public IComparer SortComparer { get; set; }

        /// <summary>Name of the tree style (AdvTree.Styles) the header is drawn with.</summary>
        public string StyleNormal
        {
            get { return m_styleNormal; }
            set { m_styleNormal = value ?? string.Empty; Changed(); }
        }

        public string Text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; Changed(); }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; Changed(); }
        }

        public eSortDirection SortDirection
        {
            get { return m_sortDirection; }
            set { m_sortDirection = value; Changed(); }
        }

        /// <summary>Header rectangle in the tree's content coordinates (not scrolled).</summary>
        public Rectangle Bounds { get; internal set; }

        public AdvTree Tree { get; internal set; }

        public int Index => Tree == null ? -1 : Tree.Columns.IndexOf(this);

        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;

        internal void OnMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        internal void OnMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
        internal void OnMouseMove(MouseEventArgs e) => MouseMove?.Invoke(this, e);

        internal void Changed() => Tree?.InvalidateLayout();

        /// <summary>Sorts the tree by this column in its current direction.</summary>
        public void Sort()
        {
            Tree?.SortByColumn(this);
        }
    }

    public class ColumnHeaderCollection : CollectionBase
    {
        private readonly AdvTree m_tree;

        internal ColumnHeaderCollection(AdvTree tree)
        {
            m_tree = tree;
        }

        public ColumnHeader this[int index] => (ColumnHeader)List[index];

        public int Add(ColumnHeader column) => List.Add(column);
        public void Insert(int index, ColumnHeader column) => List.Insert(index, column);
        public void Remove(ColumnHeader column) => List.Remove(column);
        public bool Contains(ColumnHeader column) => List.Contains(column);
        public int IndexOf(ColumnHeader column) => List.IndexOf(column);

        protected override void OnInsertComplete(int index, object value)
        {
            ((ColumnHeader)value).Tree = m_tree;
            m_tree.InvalidateLayout();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            ((ColumnHeader)value).Tree = null;
            m_tree.InvalidateLayout();
        }

        protected override void OnClearComplete() => m_tree.InvalidateLayout();
    }

    public class Cell : Component
    {
        private string m_text = string.Empty;
        private Control m_hostedControl;
        private bool m_checked;

        public Cell() { }

        public Cell(string text)
        {
            m_text = text ?? string.Empty;
        }

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Editable { get; set; } = true;
        public bool CheckBoxVisible { get; set; }
        public Image Image { get; set; }

        /// <summary>Style the cell text is drawn with (font, text and back colour); null uses the node's.</summary>
        public ElementStyle StyleNormal { get; set; }

        public string Text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; Parent?.Changed(); }
        }

        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; Parent?.Changed(); }
        }

        /// <summary>A control shown inside the cell; the tree keeps it over the cell's rectangle.</summary>
        public Control HostedControl
        {
            get { return m_hostedControl; }
            set
            {
                if (m_hostedControl == value)
                    return;
                Control old = m_hostedControl;
                m_hostedControl = value;
                AdvTree tree = Parent?.TreeControl;
                if (old != null && tree != null && old.Parent == tree)
                    tree.Controls.Remove(old);
                Parent?.Changed();
            }
        }

        /// <summary>Cell rectangle in the tree's content coordinates (not scrolled).</summary>
        public Rectangle Bounds { get; internal set; }

        public Node Parent { get; internal set; }
    }

    public class CellCollection : CollectionBase
    {
        private readonly Node m_node;

        internal CellCollection(Node node)
        {
            m_node = node;
        }

        public Cell this[int index] => (Cell)List[index];

        public int Add(Cell cell) => List.Add(cell);
        public void Insert(int index, Cell cell) => List.Insert(index, cell);
        public void Remove(Cell cell) => List.Remove(cell);
        public bool Contains(Cell cell) => List.Contains(cell);
        public int IndexOf(Cell cell) => List.IndexOf(cell);

        protected override void OnInsertComplete(int index, object value)
        {
            ((Cell)value).Parent = m_node;
            m_node.Changed();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            Cell cell = (Cell)value;
            cell.HostedControl = null;
            cell.Parent = null;
            m_node.Changed();
        }
    }

    /// <summary>
    /// Nodes of a tree or of a parent node (adding a node moves it there), or a free list such as the selection
    /// (adding leaves the node where it is).
    /// </summary>
    public class NodeCollection : CollectionBase
    {
        internal AdvTree OwnerTree;
        internal Node OwnerNode;
        internal AdvTree SelectionOf;

        public NodeCollection() { }

        internal NodeCollection(AdvTree tree, Node node)
        {
            OwnerTree = tree;
            OwnerNode = node;
        }

        private bool Owned => OwnerTree != null || OwnerNode != null;

        public Node this[int index] => (Node)List[index];

        public int Add(Node node) => List.Add(node);

        public void AddRange(Node[] nodes)
        {
            foreach (Node node in nodes)
                Add(node);
        }

        public void Insert(int index, Node node) => List.Insert(index, node);
        public void Remove(Node node) => List.Remove(node);
        public bool Contains(Node node) => List.Contains(node);
        public int IndexOf(Node node) => List.IndexOf(node);

        public void CopyTo(Node[] array, int index) => InnerList.CopyTo(array, index);

        /// <summary>Sorts the nodes by their text.</summary>
        public void Sort()
        {
            Sort(new NodeTextComparer(0, eSortDirection.Ascending));
        }

        public void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
            Changed();
        }

        protected override void OnInsert(int index, object value)
        {
            if (!Owned)
                return;
            Node node = (Node)value;
            if (node.OwnerCollection != null && node.OwnerCollection != this)
                node.OwnerCollection.Remove(node);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            SelectionOf?.SelectionListChanged();
            if (!Owned)
                return;
            Node node = (Node)value;
            node.OwnerCollection = this;
            Changed();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            SelectionOf?.SelectionListChanged();
            if (!Owned)
                return;
            Node node = (Node)value;
            AdvTree tree = node.TreeControl;
            node.OwnerCollection = null;
            tree?.NodeRemoved(node);
            Changed();
        }

        protected override void OnClear()
        {
            if (!Owned)
                return;
            AdvTree tree = OwnerNode != null ? OwnerNode.TreeControl : OwnerTree;
            foreach (Node node in InnerList)
            {
                node.OwnerCollection = null;
                tree?.NodeRemoved(node);
            }
        }

        protected override void OnClearComplete()
        {
            SelectionOf?.SelectionListChanged();
            Changed();
        }

        private void Changed()
        {
            if (OwnerNode != null)
                OwnerNode.Changed();
            else
                OwnerTree?.InvalidateLayout();
        }
    }

    public class Node : Component
    {
        private bool m_checked;
        private bool m_expanded;
        private bool m_visible = true;
        private int m_imageIndex = -1;
        private Image m_image;
        private ElementStyle m_style;
        internal NodeCollection OwnerCollection;

        public Node()
        {
            Nodes = new NodeCollection(null, this);
            Cells = new CellCollection(this);
            Cells.Add(new Cell());
        }

        public Node(string text) : this()
        {
            Cells[0].Text = text;
        }

        public NodeCollection Nodes { get; }
        public CellCollection Cells { get; }
        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public object DataKey { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool CheckBoxVisible { get; set; }
        public eCheckBoxStyle CheckBoxStyle { get; set; } = eCheckBoxStyle.CheckBox;
        public eCellPartAlignment CheckBoxAlignment { get; set; } = eCellPartAlignment.Default;

        /// <summary>Text of the first cell.</summary>
        public string Text
        {
            get { return Cells.Count > 0 ? Cells[0].Text : string.Empty; }
            set { if (Cells.Count > 0) Cells[0].Text = value; }
        }

        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; Changed(); }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set { m_expanded = value; Changed(); }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; Changed(); }
        }

        public int ImageIndex
        {
            get { return m_imageIndex; }
            set { m_imageIndex = value; Changed(); }
        }

        public Image Image
        {
            get { return m_image; }
            set { m_image = value; Changed(); }
        }

        /// <summary>Style of the node's row (font, text and back colour); null uses the tree's.</summary>
        public ElementStyle Style
        {
            get { return m_style; }
            set { m_style = value; Changed(); }
        }

        public Node Parent => OwnerCollection?.OwnerNode;

        public int Level => Parent == null ? 0 : Parent.Level + 1;

        public int Index => OwnerCollection == null ? -1 : OwnerCollection.IndexOf(this);

        public bool HasChildNodes => Nodes.Count > 0;

        /// <summary>The tree the node is in (through its parents), or null.</summary>
        public AdvTree TreeControl
        {
            get
            {
                Node n = this;
                while (n.Parent != null)
                    n = n.Parent;
                return n.OwnerCollection?.OwnerTree;
            }
        }

        public bool IsSelected
        {
            get
            {
                AdvTree tree = TreeControl;
                return tree != null && tree.SelectedNodes.Contains(this);
            }
        }

        /// <summary>Row rectangle in the tree's content coordinates (not scrolled); empty when not shown.</summary>
        public Rectangle Bounds { get; internal set; }

        public void Expand() => Expanded = true;
        public void Collapse() => Expanded = false;
        public void Toggle() => Expanded = !Expanded;

        public void EnsureVisible()
        {
            for (Node p = Parent; p != null; p = p.Parent)
                p.m_expanded = true;
            TreeControl?.EnsureVisible(this);
        }

        public void Remove()
        {
            OwnerCollection?.Remove(this);
        }

        internal void Changed()
        {
            TreeControl?.InvalidateLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Cell cell in Cells)
                    cell.HostedControl?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Default order of nodes: by the text of one cell, in the given direction.</summary>
    internal class NodeTextComparer : IComparer
    {
        private readonly int m_column;
        private readonly int m_sign;

        public NodeTextComparer(int column, eSortDirection direction)
        {
            m_column = column;
            m_sign = direction == eSortDirection.Descending ? -1 : 1;
        }

        public int Compare(object x, object y)
        {
            Node a = x as Node;
            Node b = y as Node;
            string sa = a != null && a.Cells.Count > m_column ? a.Cells[m_column].Text : string.Empty;
            string sb = b != null && b.Cells.Count > m_column ? b.Cells[m_column].Text : string.Empty;
            return m_sign * string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class AdvTreeNodeEventArgs : EventArgs
    {
        public AdvTreeNodeEventArgs(eTreeAction action, Node node)
        {
            Action = action;
            Node = node;
        }

        public eTreeAction Action { get; }
        public Node Node { get; }
    }

    public class AdvTreeNodeCancelEventArgs : CancelEventArgs
    {
        public AdvTreeNodeCancelEventArgs(eTreeAction action, Node node)
        {
            Action = action;
            Node = node;
        }

        public eTreeAction Action { get; }
        public Node Node { get; }
    }

    public class AdvTreeCellEventArgs : EventArgs
    {
        public AdvTreeCellEventArgs(eTreeAction action, Cell cell)
        {
            Action = action;
            Cell = cell;
        }

        public eTreeAction Action { get; }
        public Cell Cell { get; }
    }

    public class TreeNodeMouseEventArgs : MouseEventArgs
    {
        public TreeNodeMouseEventArgs(Node node, MouseButtons button, int clicks, int delta, int x, int y)
            : base(button, clicks, x, y, delta)
        {
            Node = node;
        }

        public Node Node { get; }
    }

    public delegate void AdvTreeNodeEventHandler(object sender, AdvTreeNodeEventArgs e);
    public delegate void AdvTreeNodeCancelEventHandler(object sender, AdvTreeNodeCancelEventArgs e);
    public delegate void AdvTreeCellEventHandler(object sender, AdvTreeCellEventArgs e);
    public delegate void TreeNodeMouseEventHandler(object sender, TreeNodeMouseEventArgs e);
}

namespace DevComponents.AdvTree.Display
{
    public class NodeRendererEventArgs : EventArgs
    {
        public NodeRendererEventArgs(Graphics graphics, Node node, Rectangle bounds, ElementStyle style)
        {
            Graphics = graphics;
            Node = node;
            NodeBounds = bounds;
            Style = style;
        }

        public Graphics Graphics { get; }
        public Node Node { get; }
        public Rectangle NodeBounds { get; }
        public ElementStyle Style { get; }
    }

    public delegate void NodeRendererEventHandler(object sender, NodeRendererEventArgs e);

    /// <summary>Paints the rows; the tree raises RenderNodeBackground for every row it draws.</summary>
    public class TreeRenderer
    {
        public event NodeRendererEventHandler RenderNodeBackground;

        public virtual void DrawNodeBackground(NodeRendererEventArgs e)
        {
            RenderNodeBackground?.Invoke(this, e);
        }
    }
}
