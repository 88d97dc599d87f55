/*
 * Two trees of CNode items side by side
 * (TreeControlLeft, TreeControlRight) with a label above each, used by the IP-matrix and banner pages
 * to move entries from a list of available items into slots. Nodes are dragged from one tree onto the
 * other (or within a tree); the page decides through dragDropHandleNodes what each drop does, and the
 * editor applies the returned results to the trees. Keys, double clicks and the optional buttons of a
 * side are handed on to the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class DoubleTreeEditor : UserControl
    {
        /// <summary>
        /// Flags values combine bitwise. CreateSide tests the CreateLabel bit to decide whether a
        /// side's label is visible, so CreateLabel | CommitMoves (value 3) still shows it, while
        /// CommitMoves alone (value 2) hides it.
        /// </summary>
        [Flags]
        public enum ControlCapabilitiesEn
        {
            None = 0,
            CreateLabel = 1,
            CommitMoves = 2,
            CommitCopies = 4,
            EditableAndMoveable = 8
        }

        /// <summary>A button shown under one tree; its click is handed on with the button's text as ID.</summary>
        public class DlgButton
        {
            public DlgButton(string text, Image image)
            {
                Text = text;
                Image = image;
            }

            public string Text { get; }
            public Image Image { get; }
        }

        /// <summary>How one side of the editor is built.</summary>
        public class InitialParams
        {
            /// <summary>
            /// A null or empty button list leaves the side without a button strip. The tree and
            /// label are still built.
            /// </summary>
            public InitialParams(ControlCapabilitiesEn capabilities, List<DlgButton> buttons = null)
            {
                Capabilities = capabilities;
                Buttons = buttons;
            }

            public ControlCapabilitiesEn Capabilities { get; }
            public List<DlgButton> Buttons { get; set; }
        }

        public class DragDropHandleNodesEventArgs
        {
            public DragDropHandleNodesEventArgs(DynTreeControl sourceTree, List<CNode> sourceNodes, DynTreeControl destinationTree, CNode destinationNode)
            {
                SourceTree = sourceTree;
                SourceNodes = sourceNodes;
                DestinationTree = destinationTree;
                DestinationNode = destinationNode;
            }

            public DynTreeControl SourceTree { get; }
            public List<CNode> SourceNodes { get; }
            public DynTreeControl DestinationTree { get; }
            /// <summary>The node the drop landed on, null for empty space.</summary>
            public CNode DestinationNode { get; }
        }

        /// <summary>What to do with one dragged node. By default it is moved: removed from its tree.</summary>
        public class DragDropHandleNodesResult
        {
            public enum ResultEn
            {
                Apply,
                Ignore
            }

            /// <summary>
            /// A result carrying only its node removes that node from the source tree. Nothing is
            /// added to the destination unless NewDestinationNode is set.
            /// </summary>
            public DragDropHandleNodesResult(CNode node)
            {
                Node = node;
            }

            public CNode Node { get; }
            public ResultEn Result { get; set; } = ResultEn.Apply;
            public bool RemoveSourceNode { get; set; } = true;
            public CNode NewSourceNode { get; set; }
            /// <summary>
            /// ReplaceSourceNode takes effect only together with NewSourceNode. If either is
            /// missing, ApplyResults falls back to the RemoveSourceNode rule.
            /// </summary>
            public CNode ReplaceSourceNode { get; set; }
            public CNode NewDestinationNode { get; set; }
            public CNode ReplaceDestinationNode { get; set; }
        }

        /// <summary>
        /// A handler may return null. Tree_DragDrop then builds one default result per dragged
        /// node.
        /// </summary>
        public delegate List<DragDropHandleNodesResult> DragDropHandleNodesDelegate(DragDropHandleNodesEventArgs e);
        public delegate void DragDropDoneDelegate(DoubleTreeEditor editor);
        public delegate void TreeKeyUpDelegate(DoubleTreeEditor editor, DynTreeControl tree, KeyEventArgs e);
        public delegate void TreeMouseDoubleClickDelegate(DoubleTreeEditor editor, DynTreeControl tree, MouseEventArgs e);
        public delegate void ButtonClickDelegate(DoubleTreeEditor editor, DynTreeControl tree, string buttonID);

        public event DragDropHandleNodesDelegate dragDropHandleNodes;
        public event DragDropDoneDelegate dragDropDone;
        public event TreeKeyUpDelegate treeKeyUp;
        public event TreeMouseDoubleClickDelegate treeMouseDoubleClick;
        public event ButtonClickDelegate buttonClick;

        /// <summary>
        /// Set just around the DoDragDrop call in Tree_MouseMove and cleared after it. CanDrop
        /// refuses every drag while it is null, so data dragged in from outside this editor is not
        /// accepted.
        /// </summary>
        private DynTreeControl m_dragSourceTree;

        /// <summary>
        /// The left parameters build Panel1 and the right parameters build Panel2. Each side keeps
        /// its own tree, label and buttons.
        /// </summary>
        public DoubleTreeEditor(InitialParams left, InitialParams right)
        {
            SplitContainer = new SplitContainer { Dock = DockStyle.Fill };
            TreeControlLeft = CreateSide(SplitContainer.Panel1, "TreeControlLeft", left, out Label labelLeft);
            TreeControlRight = CreateSide(SplitContainer.Panel2, "TreeControlRight", right, out Label labelRight);
            LabelLeft = labelLeft;
            LabelRight = labelRight;
            Controls.Add(SplitContainer);
        }

        public SplitContainer SplitContainer { get; }
        public Label LabelLeft { get; }
        public Label LabelRight { get; }
        public DynTreeControl TreeControlLeft { get; }
        public DynTreeControl TreeControlRight { get; }

        /// <summary>
        /// The tree is added before the button strip and the label. WinForms docking lays out
        /// later-added controls first, so the Top label and the Bottom strip get their room and the
        /// Fill tree takes the rest.
        /// </summary>
        private DynTreeControl CreateSide(Control panel, string name, InitialParams param, out Label label)
        {
            var tree = new DynTreeControl { Name = name, Dock = DockStyle.Fill };
            label = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20, Visible = (param.Capabilities & ControlCapabilitiesEn.CreateLabel) != 0 };
            panel.Controls.Add(tree);
            if (param.Buttons != null && param.Buttons.Count > 0)
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
                foreach (DlgButton b in param.Buttons)
                {
                    var button = new Button { Text = b.Text, Image = b.Image, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
                    // The foreach variable is fresh in each iteration, so each button's handler
                    // reports its own text as the button ID.
                    button.Click += (s, e) => buttonClick?.Invoke(this, tree, b.Text);
                    buttons.Controls.Add(button);
                }
                panel.Controls.Add(buttons);
            }
            panel.Controls.Add(label);

            tree.KeyUp += (s, e) => treeKeyUp?.Invoke(this, tree, e);
            tree.MouseDoubleClick += (s, e) => treeMouseDoubleClick?.Invoke(this, tree, e);
            tree.MouseMove += (s, e) => Tree_MouseMove(tree, e);
            // While the cursor moves over a tree, the effect shown is Move when CanDrop allows the
            // drop and None otherwise.
            tree.DragOver += (s, e) => e.Effect = CanDrop(tree, e) ? DragDropEffects.Move : DragDropEffects.None;
            tree.DragDrop += (s, e) => Tree_DragDrop(tree, e);
            return tree;
        }

        /// <summary>
        /// A drag starts on any left-button move over a node. The payload is the whole current
        /// selection, not just the node under the cursor, and it travels as a List&lt;CNode&gt;,
        /// the type CanDrop looks for.
        /// </summary>
        private void Tree_MouseMove(DynTreeControl tree, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || tree.GetNodeAt(e.X, e.Y) == null)
                return;
            List<CNode> nodes = tree.GetSelectedNodes();
            if (nodes.Count == 0)
                return;
            m_dragSourceTree = tree;
            tree.DoDragDrop(nodes, DragDropEffects.Move);
            m_dragSourceTree = null;
        }

        /// <summary>
        /// Drag event coordinates are screen coordinates, hence PointToClient. The result is null
        /// over empty space or when the node's Tag is not a CNode.
        /// </summary>
        private CNode NodeAt(DynTreeControl tree, int screenX, int screenY)
        {
            Point p = tree.PointToClient(new Point(screenX, screenY));
            return tree.GetNodeAt(p.X, p.Y)?.Tag as CNode;
        }

        /// <summary>
        /// Besides the source and data checks, NoDropToOwnTree refuses drops within the dragging
        /// tree. NoDropToChildNodes refuses only drops onto nodes that have a parent, so empty
        /// space and top-level nodes still accept.
        /// </summary>
        private bool CanDrop(DynTreeControl tree, DragEventArgs e)
        {
            if (m_dragSourceTree == null || !tree.AllowDrop || !e.Data.GetDataPresent(typeof(List<CNode>)))
                return false;
            if (tree.NoDropToOwnTree && tree == m_dragSourceTree)
                return false;
            CNode target = NodeAt(tree, e.X, e.Y);
            return !(tree.NoDropToChildNodes && target != null && target.Parent != null);
        }

        /// <summary>
        /// The DragOver rules are checked again before anything changes. For example, if three
        /// nodes are dropped with no handler attached, three default results each remove their node
        /// from the source and nothing is added to the destination. dragDropDone fires only after
        /// the results are applied.
        /// </summary>
        private void Tree_DragDrop(DynTreeControl tree, DragEventArgs e)
        {
            if (!CanDrop(tree, e))
                return;
            var args = new DragDropHandleNodesEventArgs(m_dragSourceTree, (List<CNode>)e.Data.GetData(typeof(List<CNode>)), tree, NodeAt(tree, e.X, e.Y));
            List<DragDropHandleNodesResult> results = dragDropHandleNodes?.Invoke(args)
                ?? args.SourceNodes.Select(n => new DragDropHandleNodesResult(n)).ToList();
            ApplyResults(args, results);
            dragDropDone?.Invoke(this);
        }

        /// <summary>
        /// Applies the results in order: the source node is replaced or removed, then the new destination
        /// node replaces the given node, or goes in front of the node dropped on, or at the end.
        /// </summary>
        private static void ApplyResults(DragDropHandleNodesEventArgs e, List<DragDropHandleNodesResult> results)
        {
            // Ignored results are skipped entirely. The others are applied one by one in list
            // order, so an earlier result's insert can shift where a later one lands.
            foreach (DragDropHandleNodesResult r in results.Where(r => r.Result != DragDropHandleNodesResult.ResultEn.Ignore))
            {
                // A node dropped onto itself is not removed, since r.Node equals DestinationNode.
                // Replacement wins over removal when both are set.
                if (r.ReplaceSourceNode != null && r.NewSourceNode != null)
                    e.SourceTree.ReplaceNode(r.ReplaceSourceNode, r.NewSourceNode);
                else if (r.RemoveSourceNode && r.Node != e.DestinationNode)
                    e.SourceTree.RemoveNode(r.Node);

                // Without a new destination node the drop only changes the source side, which is
                // how a plain move that merely empties a slot behaves.
                if (r.NewDestinationNode == null)
                    continue;
                if (r.ReplaceDestinationNode != null)
                    e.DestinationTree.ReplaceNode(r.ReplaceDestinationNode, r.NewDestinationNode);
                else
                    e.DestinationTree.InsertNode(e.DestinationNode, r.NewDestinationNode);
            }
        }
    }
}
