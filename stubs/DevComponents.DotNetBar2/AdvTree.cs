// Stand-in for DevComponents.AdvTree.AdvTree (part of DevComponents.DotNetBar2.dll, not served by NuGet): an
// owner-drawn Windows Forms tree-grid with column headers, cells, hosted cell controls, check boxes, expand/collapse,
// single and multiple selection, sorting by a header click and the mouse and selection events the program hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.AdvTree.Display;
using DevComponents.DotNetBar;

namespace DevComponents.AdvTree
{
    public class AdvTree : ScrollableControl
    {
        private const int Indent = 16;
        private const int GlyphSize = 9;
        private const int CheckSize = 13;

        private readonly List<Node> m_rows = new List<Node>();
        private TreeRenderer m_renderer;
        private bool m_layoutValid;
        private int m_updateCount;
        private ColumnHeader m_pressedHeader;
        private Node m_hotNode;
        private Node m_anchorNode;
        private bool m_selecting;

        public AdvTree()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            AutoScroll = true;
            Nodes = new NodeCollection(this, null);
            SelectedNodes = new NodeCollection { SelectionOf = this };
            Columns = new ColumnHeaderCollection(this);
            Styles = new ElementStyleCollection();
            Styles.Changed += (s, e) => InvalidateLayout();
            ColumnStyleNormal = new ElementStyle { Name = "ColumnStyleNormal", Font = Font };
        }

        #region Properties

        public NodeCollection Nodes { get; }
        public ColumnHeaderCollection Columns { get; }
        public ElementStyleCollection Styles { get; }

        /// <summary>The selected nodes, in selection order. The list does not own the nodes.</summary>
        public NodeCollection SelectedNodes { get; }

        public bool MultiSelect { get; set; }
        public eMultiSelectRule MultiSelectRule { get; set; } = eMultiSelectRule.SameParent;
        /// <summary>
        /// This stub only stores SelectionPerCell, and selection always takes whole rows. The
        /// library's tree selects single cells when it is set.
        /// </summary>
        public bool SelectionPerCell { get; set; }
        public bool HotTracking { get; set; }
        /// <summary>
        /// This stub only stores DragDropEnabled, and nodes cannot be dragged. The library's tree
        /// lets the user drag and drop nodes when it is set.
        /// </summary>
        public bool DragDropEnabled { get; set; }
        public ImageList ImageList { get; set; }
        public Image CheckBoxImageChecked { get; set; }
        public Image CheckBoxImageUnChecked { get; set; }

        /// <summary>Style the column headers are drawn with when a header names no style of Styles (font: the tree's).</summary>
        public ElementStyle ColumnStyleNormal { get; set; }

        public TreeRenderer NodeRenderer
        {
            get { return m_renderer; }
            set { m_renderer = value; Invalidate(); }
        }

        public Node SelectedNode
        {
            get { return SelectedNodes.Count > 0 ? SelectedNodes[0] : null; }
            set
            {
                m_selecting = true;
                SelectedNodes.Clear();
                if (value != null)
                    SelectedNodes.Add(value);
                m_selecting = false;
                m_anchorNode = value;
                OnAfterNodeSelect(new AdvTreeNodeEventArgs(eTreeAction.Code, value));
                Invalidate();
            }
        }

        public int RowHeight => Math.Max(20, Font.Height + 8);

        public int ColumnHeaderHeight
        {
            get
            {
                if (Columns.Count == 0)
                    return 0;
                int height = Font.Height + 8;
                foreach (ColumnHeader column in Columns)
                {
                    if (!column.Visible)
                        continue;
                    ElementStyle style = HeaderStyle(column);
                    Font font = style.Font ?? Font;
                    int lines = style.WordWrap ? 2 : 1;
                    int h = style.MarginTop + style.PaddingTop + lines * font.Height + style.PaddingBottom + style.MarginBottom;
                    height = Math.Max(height, h);
                }
                return height;
            }
        }

        #endregion

        #region Events

        public event AdvTreeNodeCancelEventHandler BeforeNodeSelect;
        public event AdvTreeNodeEventHandler AfterNodeSelect;
        public event EventHandler SelectionChanged;
        public event AdvTreeCellEventHandler AfterCheck;
        public event TreeNodeMouseEventHandler NodeMouseDown;
        public event TreeNodeMouseEventHandler NodeClick;
        public event TreeNodeMouseEventHandler NodeDoubleClick;
        public event MouseEventHandler ColumnHeaderMouseDown;
        public event MouseEventHandler ColumnHeaderMouseUp;

        protected virtual void OnBeforeNodeSelect(AdvTreeNodeCancelEventArgs e) => BeforeNodeSelect?.Invoke(this, e);

        protected virtual void OnAfterNodeSelect(AdvTreeNodeEventArgs e)
        {
            AfterNodeSelect?.Invoke(this, e);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnAfterCheck(AdvTreeCellEventArgs e) => AfterCheck?.Invoke(this, e);
        protected virtual void OnNodeMouseDown(TreeNodeMouseEventArgs e) => NodeMouseDown?.Invoke(this, e);
        protected virtual void OnNodeClick(TreeNodeMouseEventArgs e) => NodeClick?.Invoke(this, e);
        protected virtual void OnNodeDoubleClick(TreeNodeMouseEventArgs e) => NodeDoubleClick?.Invoke(this, e);

        #endregion

        #region Public methods

        /// <summary>The renderer the rows are drawn with (NodeRenderer, or the built-in one).</summary>
        public TreeRenderer GetRenderer()
        {
            if (m_renderer == null)
                m_renderer = new TreeRenderer();
            return m_renderer;
        }

        public void BeginUpdate() => m_updateCount++;

        public void EndUpdate()
        {
            if (m_updateCount > 0)
                m_updateCount--;
            if (m_updateCount == 0)
                InvalidateLayout();
        }

        /// <summary>Lays out the rows and columns now (else on the next paint): the rows' bounds are set.</summary>
        public void RecalcLayout() => EnsureLayout();

        public void ExpandAll() => SetExpanded(Nodes, true);
        public void CollapseAll() => SetExpanded(Nodes, false);

        /// <summary>The node whose row is at the client point, or null.</summary>
        public Node GetNodeAt(int x, int y)
        {
            EnsureLayout();
            int row = (y - ColumnHeaderHeight - AutoScrollPosition.Y) / RowHeight;
            if (y < ColumnHeaderHeight || row < 0 || row >= m_rows.Count)
                return null;
            return m_rows[row];
        }

        public Node GetNodeAt(Point p) => GetNodeAt(p.X, p.Y);

        /// <summary>The cell of a node at the client point, or null.</summary>
        public Cell GetCellAt(int x, int y)
        {
            Node node = GetNodeAt(x, y);
            if (node == null)
                return null;
            int cx = x - AutoScrollPosition.X;
            foreach (Cell cell in node.Cells)
                if (cx >= cell.Bounds.Left && cx < cell.Bounds.Right)
                    return cell;
            return null;
        }

        /// <summary>The header at the client x (header row), or null.</summary>
        public ColumnHeader GetColumnAt(int x)
        {
            EnsureLayout();
            int cx = x - AutoScrollPosition.X;
            foreach (ColumnHeader column in Columns)
                if (column.Visible && cx >= column.Bounds.Left && cx < column.Bounds.Right)
                    return column;
            return null;
        }

        public void EnsureVisible(Node node)
        {
            EnsureLayout();
            if (node.Bounds.IsEmpty)
                return;
            int top = node.Bounds.Top + AutoScrollPosition.Y;
            int y = -AutoScrollPosition.Y;
            if (top < ColumnHeaderHeight)
                y = node.Bounds.Top - ColumnHeaderHeight;
            else if (top + RowHeight > ClientSize.Height)
                y = node.Bounds.Bottom - ClientSize.Height;
            AutoScrollPosition = new Point(-AutoScrollPosition.X, Math.Max(0, y));
        }

        /// <summary>Sorts all nodes by the column in its current direction (the column's comparer, else its text).</summary>
        internal void SortByColumn(ColumnHeader column)
        {
            int index = Columns.IndexOf(column);
            if (index < 0)
                return;
            IComparer comparer = column.SortComparer ?? new NodeTextComparer(index, column.SortDirection);
            SortNodes(Nodes, comparer);
            InvalidateLayout();
        }

        #endregion

        #region Layout

        internal void InvalidateLayout()
        {
            m_layoutValid = false;
            if (m_updateCount > 0 || !IsHandleCreated || IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new Action(Invalidate));
            else
                Invalidate();
        }

        /// <summary>SelectedNodes changed by code: repaint and tell SelectionChanged listeners.</summary>
        internal void SelectionListChanged()
        {
            if (m_selecting)
                return;
            InvalidateLayout();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void NodeRemoved(Node node)
        {
            if (SelectedNodes.Contains(node))
                SelectedNodes.Remove(node);
            foreach (Node child in node.Nodes)
                NodeRemoved(child);
            foreach (Cell cell in node.Cells)
                if (cell.HostedControl != null && cell.HostedControl.Parent == this)
                    Controls.Remove(cell.HostedControl);
            if (m_hotNode == node)
                m_hotNode = null;
            if (m_anchorNode == node)
                m_anchorNode = null;
        }

        private ElementStyle HeaderStyle(ColumnHeader column)
        {
            return (string.IsNullOrEmpty(column.StyleNormal) ? null : Styles[column.StyleNormal]) ?? ColumnStyleNormal;
        }

        private bool HasExpandableNodes()
        {
            foreach (Node node in Nodes)
                if (node.HasChildNodes)
                    return true;
            return false;
        }

        private void EnsureLayout()
        {
            if (m_layoutValid)
                return;
            m_layoutValid = true;

            int header = ColumnHeaderHeight;
            int x = 0;
            foreach (ColumnHeader column in Columns)
            {
                int width = column.Width.Relative > 0 ? ClientSize.Width * column.Width.Relative / 100 : column.Width.Absolute;
                column.Bounds = column.Visible ? new Rectangle(x, 0, width, header) : Rectangle.Empty;
                if (column.Visible)
                    x += width;
            }
            int totalWidth = Columns.Count > 0 ? x : ClientSize.Width;

            m_rows.Clear();
            AddRows(Nodes, true);
            int rowHeight = RowHeight;
            for (int i = 0; i < m_rows.Count; i++)
            {
                Node node = m_rows[i];
                node.Bounds = new Rectangle(0, header + i * rowHeight, totalWidth, rowHeight);
                for (int c = 0; c < node.Cells.Count; c++)
                {
                    Rectangle r;
                    if (Columns.Count == 0)
                        r = c == 0 ? node.Bounds : Rectangle.Empty;
                    else if (c < Columns.Count && Columns[c].Visible)
                        r = new Rectangle(Columns[c].Bounds.X, node.Bounds.Y, Columns[c].Bounds.Width, rowHeight);
                    else
                        r = Rectangle.Empty;
                    node.Cells[c].Bounds = r;
                }
            }
            AutoScrollMinSize = new Size(Columns.Count > 0 ? totalWidth : 0, header + m_rows.Count * rowHeight);
        }

        private void AddRows(NodeCollection nodes, bool shown)
        {
            foreach (Node node in nodes)
            {
                bool visible = shown && node.Visible;
                if (visible)
                    m_rows.Add(node);
                else
                    ClearBounds(node);
                AddRows(node.Nodes, visible && node.Expanded);
            }
        }

        private static void ClearBounds(Node node)
        {
            node.Bounds = Rectangle.Empty;
            foreach (Cell cell in node.Cells)
                cell.Bounds = Rectangle.Empty;
        }

        /// <summary>Keeps every hosted cell control over its cell (hidden when the row is not shown).</summary>
        private void PlaceHostedControls(NodeCollection nodes)
        {
            Point offset = AutoScrollPosition;
            int header = ColumnHeaderHeight;
            foreach (Node node in nodes)
            {
                foreach (Cell cell in node.Cells)
                {
                    Control c = cell.HostedControl;
                    if (c == null)
                        continue;
                    if (c.Parent != this)
                        Controls.Add(c);
                    if (cell.Bounds.IsEmpty)
                    {
                        if (c.Visible)
                            c.Visible = false;
                        continue;
                    }
                    Rectangle r = cell.Bounds;
                    r.Offset(offset);
                    int h = Math.Min(c.Height, r.Height - 2);
                    Rectangle target = new Rectangle(r.X + 1, r.Y + (r.Height - h) / 2, Math.Max(1, r.Width - 2), Math.Max(1, h));
                    bool show = target.Bottom > header;
                    if (c.Bounds != target)
                        c.Bounds = target;
                    if (c.Visible != show)
                        c.Visible = show;
                }
                PlaceHostedControls(node.Nodes);
            }
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            EnsureLayout();
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Point offset = AutoScrollPosition;
            int header = ColumnHeaderHeight;
            bool glyphs = HasExpandableNodes();
            TreeRenderer renderer = GetRenderer();

            int first = Math.Max(0, (-offset.Y) / RowHeight - 1);
            for (int i = first; i < m_rows.Count; i++)
            {
                Node node = m_rows[i];
                Rectangle row = node.Bounds;
                row.Offset(offset);
                if (row.Top > ClientSize.Height)
                    break;
                if (row.Bottom < header)
                    continue;
                DrawRow(g, node, row, offset, glyphs, renderer);
            }
            if (header > 0)
                DrawHeaders(g, offset, header);
            PlaceHostedControls(Nodes);
            base.OnPaint(e);
        }

        private void DrawRow(Graphics g, Node node, Rectangle row, Point offset, bool glyphs, TreeRenderer renderer)
        {
            bool selected = SelectedNodes.Contains(node);
            ElementStyle style = node.Style;
            Color back = selected ? SystemColors.Highlight
                : HotTracking && node == m_hotNode ? SystemColors.ControlLight
                : style != null && !style.BackColor.IsEmpty ? style.BackColor : BackColor;
            using (SolidBrush b = new SolidBrush(back))
                g.FillRectangle(b, row);
            renderer.DrawNodeBackground(new NodeRendererEventArgs(g, node, row, style));

            Font font = style?.Font ?? Font;
            Color fore = selected ? SystemColors.HighlightText
                : !node.Enabled ? SystemColors.GrayText
                : style != null && !style.TextColor.IsEmpty ? style.TextColor : ForeColor;

            for (int c = 0; c < node.Cells.Count; c++)
            {
                Cell cell = node.Cells[c];
                if (cell.Bounds.IsEmpty)
                    continue;
                Rectangle r = cell.Bounds;
                r.Offset(offset);
                if (c == 0)
                    r = DrawFirstCellParts(g, node, r, glyphs, fore);
                if (cell.HostedControl != null)
                    continue;
                ElementStyle cs = cell.StyleNormal;
                if (cs != null && !cs.BackColor.IsEmpty && !selected)
                    using (SolidBrush b = new SolidBrush(cs.BackColor))
                        g.FillRectangle(b, r);
                if (cell.CheckBoxVisible && c > 0)
                {
                    ControlPaint.DrawCheckBox(g, r.X + 2, r.Y + (r.Height - CheckSize) / 2, CheckSize, CheckSize,
                        cell.Checked ? ButtonState.Checked : ButtonState.Normal);
                    r = new Rectangle(r.X + CheckSize + 4, r.Y, Math.Max(0, r.Width - CheckSize - 4), r.Height);
                }
                if (cell.Image != null)
                {
                    g.DrawImage(cell.Image, r.X + 2, r.Y + (r.Height - cell.Image.Height) / 2);
                    r = new Rectangle(r.X + cell.Image.Width + 4, r.Y, Math.Max(0, r.Width - cell.Image.Width - 4), r.Height);
                }
                Color cellFore = !selected && cs != null && !cs.TextColor.IsEmpty ? cs.TextColor
                    : cell.Enabled ? fore : SystemColors.GrayText;
                TextRenderer.DrawText(g, cell.Text, cs?.Font ?? font, new Rectangle(r.X + 3, r.Y, Math.Max(0, r.Width - 6), r.Height),
                    cellFore, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            }
        }

        /// <summary>Draws indent, expand glyph, check box and image of the first cell; returns the room left for text.</summary>
        private Rectangle DrawFirstCellParts(Graphics g, Node node, Rectangle r, bool glyphs, Color fore)
        {
            int x = r.X + node.Level * Indent;
            int midY = r.Y + r.Height / 2;
            if (glyphs)
            {
                if (node.HasChildNodes)
                {
                    Rectangle gr = new Rectangle(x + (Indent - GlyphSize) / 2, midY - GlyphSize / 2, GlyphSize - 1, GlyphSize - 1);
                    g.DrawRectangle(SystemPens.ControlDark, gr);
                    g.DrawLine(SystemPens.ControlText, gr.X + 2, gr.Y + gr.Height / 2, gr.Right - 2, gr.Y + gr.Height / 2);
                    if (!node.Expanded)
                        g.DrawLine(SystemPens.ControlText, gr.X + gr.Width / 2, gr.Y + 2, gr.X + gr.Width / 2, gr.Bottom - 2);
                }
                x += Indent;
            }
            if (node.CheckBoxVisible)
            {
                Image img = node.Checked ? CheckBoxImageChecked : CheckBoxImageUnChecked;
                if (img != null)
                    g.DrawImage(img, new Rectangle(x + 1, midY - CheckSize / 2, CheckSize, CheckSize));
                else if (node.CheckBoxStyle == eCheckBoxStyle.RadioButton)
                    ControlPaint.DrawRadioButton(g, x + 1, midY - CheckSize / 2, CheckSize, CheckSize, node.Checked ? ButtonState.Checked : ButtonState.Normal);
                else
                    ControlPaint.DrawCheckBox(g, x + 1, midY - CheckSize / 2, CheckSize, CheckSize, node.Checked ? ButtonState.Checked : ButtonState.Normal);
                x += CheckSize + 4;
            }
            Image image = node.Image;
            if (image == null && ImageList != null && node.ImageIndex >= 0 && node.ImageIndex < ImageList.Images.Count)
                image = ImageList.Images[node.ImageIndex];
            if (image != null)
            {
                int size = Math.Min(image.Height, r.Height - 2);
                g.DrawImage(image, new Rectangle(x + 1, midY - size / 2, size * image.Width / Math.Max(1, image.Height), size));
                x += size * image.Width / Math.Max(1, image.Height) + 3;
            }
            return new Rectangle(x, r.Y, Math.Max(0, r.Right - x), r.Height);
        }

        private void DrawHeaders(Graphics g, Point offset, int header)
        {
            Rectangle band = new Rectangle(0, 0, ClientSize.Width, header);
            g.FillRectangle(SystemBrushes.Control, band);
            foreach (ColumnHeader column in Columns)
            {
                if (!column.Visible)
                    continue;
                Rectangle r = column.Bounds;
                r.Offset(offset.X, 0);
                if (r.Right < 0 || r.Left > ClientSize.Width)
                    continue;
                ElementStyle style = HeaderStyle(column);
                if (!style.BackColor.IsEmpty)
                    using (SolidBrush b = new SolidBrush(style.BackColor))
                        g.FillRectangle(b, r);
                if (style.Border != eStyleBorderType.None || style.BorderRight != eStyleBorderType.None || style == ColumnStyleNormal)
                    g.DrawLine(SystemPens.ControlDark, r.Right - 1, r.Top + 2, r.Right - 1, r.Bottom - 3);
                Rectangle text = new Rectangle(r.X + style.MarginLeft + style.PaddingLeft + 2, r.Y + style.MarginTop + style.PaddingTop,
                    Math.Max(0, r.Width - style.MarginLeft - style.PaddingLeft - style.MarginRight - style.PaddingRight - 4),
                    Math.Max(0, r.Height - style.MarginTop - style.PaddingTop - style.MarginBottom - style.PaddingBottom));
                if (text.Height < (style.Font ?? Font).Height)
                    text = new Rectangle(text.X, r.Y, text.Width, r.Height);
                TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis
                    | (style.WordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine)
                    | (style.TextAlignment == eStyleTextAlignment.Center ? TextFormatFlags.HorizontalCenter
                        : style.TextAlignment == eStyleTextAlignment.Far ? TextFormatFlags.Right : TextFormatFlags.Left)
                    | (style.TextLineAlignment == eStyleTextAlignment.Near ? TextFormatFlags.Top
                        : style.TextLineAlignment == eStyleTextAlignment.Far ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter);
                string caption = column.Text;
                if (column.SortDirection == eSortDirection.Ascending)
                    caption += " \u25B2";
                else if (column.SortDirection == eSortDirection.Descending)
                    caption += " \u25BC";
                TextRenderer.DrawText(g, caption, style.Font ?? Font, text, style.TextColor.IsEmpty ? ForeColor : style.TextColor, flags);
            }
            g.DrawLine(SystemPens.ControlDark, 0, header - 1, ClientSize.Width, header - 1);
        }

        #endregion

        #region Mouse and keyboard

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            EnsureLayout();
            if (e.Y < ColumnHeaderHeight)
            {
                ColumnHeader column = GetColumnAt(e.X);
                m_pressedHeader = column;
                column?.OnMouseDown(e);
                ColumnHeaderMouseDown?.Invoke(column, e);
                return;
            }
            Node node = GetNodeAt(e.X, e.Y);
            OnNodeMouseDown(new TreeNodeMouseEventArgs(node, e.Button, e.Clicks, e.Delta, e.X, e.Y));
            if (node == null)
                return;

            int cx = e.X - AutoScrollPosition.X;
            int x = node.Level * Indent;
            if (HasExpandableNodes())
            {
                if (node.HasChildNodes && cx >= x && cx < x + Indent && e.Button == MouseButtons.Left)
                {
                    node.Toggle();
                    return;
                }
                x += Indent;
            }
            if (node.CheckBoxVisible && cx >= x && cx < x + CheckSize + 4 && e.Button == MouseButtons.Left)
            {
                node.Checked = !node.Checked;
                OnAfterCheck(new AdvTreeCellEventArgs(eTreeAction.Mouse, node.Cells[0]));
                return;
            }
            Cell cell = GetCellAt(e.X, e.Y);
            if (cell != null && cell != node.Cells[0] && cell.CheckBoxVisible && cx < cell.Bounds.X + CheckSize + 4 && e.Button == MouseButtons.Left)
            {
                cell.Checked = !cell.Checked;
                OnAfterCheck(new AdvTreeCellEventArgs(eTreeAction.Mouse, cell));
                return;
            }
            if (e.Button == MouseButtons.Right && SelectedNodes.Contains(node))
                return;
            SelectByUser(node, MultiSelect && (ModifierKeys & Keys.Control) != 0, MultiSelect && (ModifierKeys & Keys.Shift) != 0, eTreeAction.Mouse);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_pressedHeader != null || e.Y < ColumnHeaderHeight)
            {
                ColumnHeader column = GetColumnAt(e.X);
                column?.OnMouseUp(e);
                ColumnHeaderMouseUp?.Invoke(column, e);
                if (e.Button == MouseButtons.Left && column != null && column == m_pressedHeader && column.SortingEnabled)
                {
                    eSortDirection direction = column.SortDirection == eSortDirection.Ascending ? eSortDirection.Descending : eSortDirection.Ascending;
                    foreach (ColumnHeader other in Columns)
                        if (other != column)
                            other.SortDirection = eSortDirection.None;
                    column.SortDirection = direction;
                    SortByColumn(column);
                }
                m_pressedHeader = null;
                return;
            }
            Node node = GetNodeAt(e.X, e.Y);
            if (node != null)
                OnNodeClick(new TreeNodeMouseEventArgs(node, e.Button, e.Clicks, e.Delta, e.X, e.Y));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Node node = e.Y < ColumnHeaderHeight ? null : GetNodeAt(e.X, e.Y);
            if (node != null)
                OnNodeDoubleClick(new TreeNodeMouseEventArgs(node, e.Button, e.Clicks, e.Delta, e.X, e.Y));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Y < ColumnHeaderHeight)
                GetColumnAt(e.X)?.OnMouseMove(e);
            if (HotTracking)
            {
                Node hot = GetNodeAt(e.X, e.Y);
                if (hot != m_hotNode)
                {
                    m_hotNode = hot;
                    Invalidate();
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_hotNode != null)
            {
                m_hotNode = null;
                Invalidate();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            EnsureLayout();
            Node current = SelectedNodes.Count > 0 ? SelectedNodes[SelectedNodes.Count - 1] : null;
            int index = current == null ? -1 : m_rows.IndexOf(current);
            switch (e.KeyCode)
            {
                case Keys.Up:
                    if (index > 0)
                        SelectByUser(m_rows[index - 1], false, MultiSelect && e.Shift, eTreeAction.Keyboard);
                    break;
                case Keys.Down:
                    if (index + 1 < m_rows.Count)
                        SelectByUser(m_rows[index + 1], false, MultiSelect && e.Shift, eTreeAction.Keyboard);
                    break;
                case Keys.Left:
                    if (current != null && current.Expanded)
                        current.Collapse();
                    break;
                case Keys.Right:
                    if (current != null && current.HasChildNodes)
                        current.Expand();
                    break;
                case Keys.Space:
                    if (current != null && current.CheckBoxVisible)
                    {
                        current.Checked = !current.Checked;
                        OnAfterCheck(new AdvTreeCellEventArgs(eTreeAction.Keyboard, current.Cells[0]));
                    }
                    break;
                default:
                    return;
            }
            if (current != null || m_rows.Count > 0)
                EnsureVisible(SelectedNodes.Count > 0 ? SelectedNodes[SelectedNodes.Count - 1] : m_rows[0]);
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            m_layoutValid = false;
            base.OnResize(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            m_layoutValid = false;
            if (ColumnStyleNormal != null)
                ColumnStyleNormal.Font = Font;
            base.OnFontChanged(e);
        }

        #endregion

        #region Helpers

        /// <summary>Selection by mouse or keyboard: asks BeforeNodeSelect, then adds (Ctrl), extends (Shift) or replaces.</summary>
        private void SelectByUser(Node node, bool toggle, bool range, eTreeAction action)
        {
            if (!node.Selectable || !node.Enabled)
                return;
            AdvTreeNodeCancelEventArgs before = new AdvTreeNodeCancelEventArgs(action, node);
            OnBeforeNodeSelect(before);
            if (before.Cancel)
                return;

            m_selecting = true;

            if (toggle)
            {
                if (SelectedNodes.Contains(node))
                    SelectedNodes.Remove(node);
                else if (Allowed(node))
                    SelectedNodes.Add(node);
                m_anchorNode = node;
            }
            else if (range && m_anchorNode != null && m_rows.Contains(m_anchorNode))
            {
                int a = m_rows.IndexOf(m_anchorNode);
                int b = m_rows.IndexOf(node);
                SelectedNodes.Clear();
                for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++)
                    if (m_rows[i].Selectable && Allowed(m_rows[i]))
                        SelectedNodes.Add(m_rows[i]);
            }
            else
            {
                SelectedNodes.Clear();
                SelectedNodes.Add(node);
                m_anchorNode = node;
            }
            m_selecting = false;
            Invalidate();
            OnAfterNodeSelect(new AdvTreeNodeEventArgs(action, node));
        }

        private bool Allowed(Node node)
        {
            if (MultiSelectRule == eMultiSelectRule.AnyNode || SelectedNodes.Count == 0)
                return true;
            return SelectedNodes[0].Parent == node.Parent;
        }

        private static void SetExpanded(NodeCollection nodes, bool expanded)
        {
            foreach (Node node in nodes)
            {
                node.Expanded = expanded;
                SetExpanded(node.Nodes, expanded);
            }
        }

        private static void SortNodes(NodeCollection nodes, IComparer comparer)
        {
            nodes.Sort(comparer);
            foreach (Node node in nodes)
                if (node.HasChildNodes)
                    SortNodes(node.Nodes, comparer);
        }

        #endregion
    }
}
