/*
 * The tree of CNode items shown by
 * the double tree editor of the IP-matrix and banner pages. Each CNode becomes a node showing its
 * name (children below it) and keeps the CNode as its tag; nodes are found, inserted, replaced and
 * removed by their CNode. Two flags tell the editor which drops the tree refuses. Columns are
 * given as (text, width): a negative width is a share of the tree's width in percent, a positive
 * one pixels; a CNode's ColText gives the texts of its columns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynTreeControl : AdvTree
    {
        public DynTreeControl()
        {
            MultiSelect = true;
        }

        /// <summary>Adds the nodes at the end; expand opens every node afterwards.</summary>
        public void AddNodes(IEnumerable<CNode> nodes, bool expand)
        {
            BeginUpdate();
            foreach (CNode node in nodes)
                Nodes.Add(CreateNode(node));
            if (expand)
                ExpandAll();
            EndUpdate();
        }

        /// <summary>The double tree editor accepts no drop from this tree into itself.</summary>
        public bool NoDropToOwnTree { get; set; }

        /// <summary>The double tree editor accepts no drop onto a child node of this tree.</summary>
        public bool NoDropToChildNodes { get; set; }

        /// <summary>The tree view of the control (the tree itself).</summary>
        public DynTreeControl TreeView { get { return this; } }

        public bool ToolTipEnabled { get; set; }

        public void AddColumnHeads(IEnumerable<KeyValuePair<string, int>> heads)
        {
            foreach (KeyValuePair<string, int> head in heads)
            {
                var header = new DevComponents.AdvTree.ColumnHeader(head.Key);
                if (head.Value < 0)
                    header.Width.Relative = -head.Value;
                else
                    header.Width.Absolute = head.Value;
                Columns.Add(header);
            }
        }

        /// <summary>Sorts the column by the comparer of that name.</summary>
        public void AddSortComparer(string comparerName, int column)
        {
            if (column < 0 || column >= Columns.Count)
                return;
            DevComponents.AdvTree.ColumnHeader header = Columns[column];
            if (comparerName == nameof(IpAddressAdvTreeComparer))
                header.SortComparer = new IpAddressAdvTreeComparer(header, column);
        }

        /// <summary>The images of the nodes (CNode.ImageIndex), by resource name; a missing one stays blank.</summary>
        public void SetImages(string[] names)
        {
            var list = new ImageList();
            foreach (string name in names)
            {
                Image image = null;
                try { image = Properties.Resources.ResourceManager.GetObject(name) as Image; }
                catch (System.Resources.MissingManifestResourceException) { }
                list.Images.Add(name, image ?? new Bitmap(16, 16));
            }
            ImageList = list;
        }

        /// <summary>The CNodes of the root nodes, in their order.</summary>
        public List<CNode> GetNodes()
        {
            return Nodes.Cast<Node>().Select(n => n.Tag).OfType<CNode>().ToList();
        }

        /// <summary>The CNode with this ID, or null.</summary>
        public CNode GetNode(string id)
        {
            return FindById(Nodes, id)?.Tag as CNode;
        }

        public void RemoveNodes()
        {
            Nodes.Clear();
        }

        public void RemoveNode(CNode cnode)
        {
            Node node = Find(Nodes, cnode);
            if (node != null)
                (node.Parent == null ? Nodes : node.Parent.Nodes).Remove(node);
        }

        /// <summary>Puts newNode in front of the node of before (at the end when before is null or not found).</summary>
        public void InsertNode(CNode before, CNode newNode)
        {
            Node node = before == null ? null : Find(Nodes, before);
            if (node == null)
            {
                Nodes.Add(CreateNode(newNode));
                return;
            }
            NodeCollection owner = node.Parent == null ? Nodes : node.Parent.Nodes;
            owner.Insert(owner.IndexOf(node), CreateNode(newNode));
        }

        public List<CNode> GetSelectedNodes()
        {
            return SelectedNodes.Cast<Node>().Select(n => n.Tag).OfType<CNode>().ToList();
        }

        /// <summary>Puts newNode where the node of oldNode stands.</summary>
        public void ReplaceNode(CNode oldNode, CNode newNode)
        {
            Node node = Find(Nodes, oldNode);
            if (node == null)
                return;
            NodeCollection owner = node.Parent == null ? Nodes : node.Parent.Nodes;
            int index = owner.IndexOf(node);
            owner.Remove(node);
            owner.Insert(index, CreateNode(newNode));
        }

        public void Sort(int column, eSortDirection direction)
        {
            int sign = direction == eSortDirection.Descending ? -1 : 1;
            Nodes.Sort(Comparer<object>.Create((a, b) => sign * string.Compare(CellText((Node)a, column), CellText((Node)b, column), System.StringComparison.CurrentCultureIgnoreCase)));
        }

        private static string CellText(Node node, int column)
        {
            return column < node.Cells.Count ? node.Cells[column].Text : string.Empty;
        }

        private static Node CreateNode(CNode cnode)
        {
            var node = new DBTreeListViewNode(cnode.Name) { Tag = cnode, Name = cnode.ID ?? string.Empty };
            if (cnode.ColText != null)
                foreach (KeyValuePair<int, string> col in cnode.ColText)
                {
                    while (node.Cells.Count <= col.Key) node.Cells.Add(new Cell());
                    node.Cells[col.Key].Text = col.Value;
                }
            if (cnode.ImageIndex >= 0)
                node.ImageIndex = cnode.ImageIndex;
            foreach (CNode child in cnode.ChildNodes)
                node.Nodes.Add(CreateNode(child));
            return node;
        }

        private static Node FindById(NodeCollection nodes, string id)
        {
            foreach (Node node in nodes)
            {
                if ((node.Tag as CNode)?.ID == id)
                    return node;
                Node found = FindById(node.Nodes, id);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static Node Find(NodeCollection nodes, CNode cnode)
        {
            foreach (Node node in nodes)
            {
                if (node.Tag == cnode)
                    return node;
                Node found = Find(node.Nodes, cnode);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
