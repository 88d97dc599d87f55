/*
 * Written for this build (the first commit uses it and lacks it): the tree of CNode items shown by
 * the double tree editor of the IP-matrix and banner pages. Each CNode becomes a node showing its
 * name (children below it) and keeps the CNode as its tag; nodes are found, inserted, replaced and
 * removed by their CNode. Two flags tell the editor which drops the tree refuses.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Collections;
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
            var node = new Node(cnode.Name) { Tag = cnode, Name = cnode.ID ?? string.Empty };
            if (cnode.ImageIndex >= 0)
                node.ImageIndex = cnode.ImageIndex;
            foreach (CNode child in cnode.ChildNodes)
                node.Nodes.Add(CreateNode(child));
            return node;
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
