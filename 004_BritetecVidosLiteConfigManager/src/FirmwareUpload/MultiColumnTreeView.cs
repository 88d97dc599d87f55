/*
 * The list of devices of the
 * firmware component upload dialog: a header with the column names over a view of rows. A row
 * (TreeNode) holds one text per column (Text splits at tabs; SetText sets one column) and may hold
 * a control per column (Controls, e.g. a progress bar), which the view places at the column's
 * left edge (View.ColumnTabs, in pixels). View.Sort orders the rows by the first column, with
 * AdvancedSorting by its ColumnDataType (IP addresses by their numeric value).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Data;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    /// <summary>
    /// A row's column texts and its per-column controls. Owner is set only by NodeCollection.Add,
    /// so changes made before the row is added repaint nothing.
    /// </summary>
    public class TreeNode
    {
        private string[] m_columns = new string[0];
        private Control[] m_controls = new Control[0];

        internal MultiColumnTreeView.MultiColumnView Owner { get; set; }

        public string Text
        {
            get { return string.Join("\t", m_columns); }
            set
            {
                // A null value becomes one empty column.
                m_columns = (value ?? string.Empty).Split('\t');
                Owner?.Invalidate();
            }
        }

        public Control[] Controls
        {
            get { return m_controls; }
            set
            {
                m_controls = value ?? new Control[0];
                // Adds the new controls to the owning view and moves every row's controls to their
                // cells.
                Owner?.AttachControls(this);
            }
        }

        public string GetText(int column)
        {
            // A column past the row's last text reads as empty, so short rows paint blank cells.
            return column < m_columns.Length ? m_columns[column] : string.Empty;
        }

        public void SetText(int column, string text)
        {
            // Growing the array leaves the skipped entries null. For example, SetText(3, "x") on a
            // row of two texts gives four entries, of which entry 2 is null.
            if (column >= m_columns.Length)
                Array.Resize(ref m_columns, column + 1);
            m_columns[column] = text ?? string.Empty;
            Owner?.Invalidate();
        }
    }

    public class MultiColumnTreeView : UserControl
    {
        /// <summary>
        /// Draws row i at y = i * LineHeight and column c from x = ColumnTabs[c]. Nodes is the list
        /// that NodeCollection, Sort and the painting all share.
        /// </summary>
        public class MultiColumnView : Control
        {
            internal readonly List<TreeNode> Nodes = new List<TreeNode>();

            public MultiColumnView()
            {
                DoubleBuffered = true;
                BackColor = SystemColors.Window;
            }

            /// <summary>
            /// The left edge of each column, in pixels. Columns past its length are neither painted
            /// nor given controls, and the last column runs to the view's width.
            /// </summary>
            public int[] ColumnTabs { get; set; } = new int[0];
            public int LineHeight { get; set; } = 20;
            public bool AdvancedSorting { get; set; }
            public DataType[] ColumnDataType { get; set; } = new DataType[0];

            internal void AttachControls(TreeNode node)
            {
                // Only controls not yet children of this view are added, so attaching the same row
                // again adds nothing twice.
                foreach (Control c in node.Controls.Where(c => c != null && c.Parent != this))
                    Controls.Add(c);
                PlaceControls();
            }

            public void Sort()
            {
                // Only the first column's data type counts. Without AdvancedSorting or any types,
                // rows sort by case-insensitive text.
                DataType type = AdvancedSorting && ColumnDataType.Length > 0 ? ColumnDataType[0] : DataType.Unknown;
                List<TreeNode> sorted = type == DataType.IPAddress
                    ? Nodes.OrderBy(n => IpKey(n.GetText(0))).ThenBy(n => n.GetText(0), StringComparer.OrdinalIgnoreCase).ToList()
                    : Nodes.OrderBy(n => n.GetText(0), StringComparer.OrdinalIgnoreCase).ToList();
                // Refills the same list instance, which NodeCollection reads through m_view.Nodes.
                Nodes.Clear();
                Nodes.AddRange(sorted);
                // Rows have moved, so their controls must follow them to the new y positions.
                PlaceControls();
                Invalidate();
            }

            private static long IpKey(string text)
            {
                string host = text.Split(':')[0];
                if (!IPAddress.TryParse(host, out IPAddress ip))
                    return long.MaxValue;
                byte[] b = ip.GetAddressBytes();
                return b.Length == 4 ? ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3] : long.MaxValue - 1;
            }

            internal void PlaceControls()
            {
                for (int row = 0; row < Nodes.Count; row++)
                {
                    Control[] controls = Nodes[row].Controls;
                    // A control is placed only where both the row's controls and ColumnTabs reach
                    // that column.
                    for (int col = 0; col < controls.Length && col < ColumnTabs.Length; col++)
                        if (controls[col] != null)
                            controls[col].Location = new Point(ColumnTabs[col], row * LineHeight);
                }
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
                PlaceControls();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                for (int row = 0; row < Nodes.Count; row++)
                {
                    for (int col = 0; col < ColumnTabs.Length; col++)
                    {
                        Control[] controls = Nodes[row].Controls;
                        // A cell holding a control gets no text, so nothing draws under the
                        // control.
                        if (col < controls.Length && controls[col] != null)
                            continue;
                        int right = col + 1 < ColumnTabs.Length ? ColumnTabs[col + 1] : Width;
                        // The cell runs to the next tab, or to the view's width for the last
                        // column, inset 2 px on each side. For example, with tabs {0, 200} and
                        // width 500, column 0 is x = 2, w = 196 and column 1 is x = 202, w = 296.
                        // Math.Max keeps the width from going negative on a narrow view.
                        var rect = new Rectangle(ColumnTabs[col] + 2, row * LineHeight, Math.Max(0, right - ColumnTabs[col] - 4), LineHeight);
                        TextRenderer.DrawText(e.Graphics, Nodes[row].GetText(col), Font, rect, ForeColor,
                            TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    }
                }
            }
        }

        public class NodeCollection : IEnumerable<TreeNode>
        {
            private readonly MultiColumnView m_view;

            internal NodeCollection(MultiColumnView view)
            {
                m_view = view;
            }

            public int Count => m_view.Nodes.Count;

            public void Add(TreeNode node)
            {
                // Owner must be set before attaching, so the row's later Text and Controls changes
                // reach this view.
                node.Owner = m_view;
                m_view.Nodes.Add(node);
                m_view.AttachControls(node);
                m_view.Invalidate();
            }

            /// <summary>
            /// Enumerates a copy, so a Sort or Add during the loop does not break it.
            /// </summary>
            public IEnumerator<TreeNode> GetEnumerator() => m_view.Nodes.ToList().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private readonly string[] m_columnHeaders;
        private readonly Panel m_header = new Panel { Dock = DockStyle.Top, Height = 22 };

        public MultiColumnTreeView(string[] columnHeaders)
        {
            m_columnHeaders = columnHeaders ?? new string[0];
            View = new MultiColumnView { Dock = DockStyle.Fill };
            Nodes = new NodeCollection(View);
            m_header.Paint += OnHeaderPaint;
            Controls.Add(View);
            // The header is added last, so WinForms docks it first to the top, and the View fills
            // the rest.
            Controls.Add(m_header);
        }

        public MultiColumnView View { get; }

        public NodeCollection Nodes { get; }

        /// <summary>Flat header and a bordered list, as the other lists of the program look.</summary>
        public void UseWindowsLookXP()
        {
            BorderStyle = BorderStyle.FixedSingle;
            m_header.BackColor = SystemColors.Control;
        }

        public override void Refresh()
        {
            // Re-places the row controls before the repaint, so they sit at their current rows and
            // tabs.
            View.PlaceControls();
            base.Refresh();
        }

        private void OnHeaderPaint(object sender, PaintEventArgs e)
        {
            // Uses the view's own tabs, so the titles line up with the column text below. Titles
            // past the tab count are not drawn.
            int[] tabs = View.ColumnTabs;
            for (int col = 0; col < m_columnHeaders.Length && col < tabs.Length; col++)
            {
                int right = col + 1 < tabs.Length ? tabs[col + 1] : m_header.Width;
                var rect = new Rectangle(tabs[col] + 2, 0, Math.Max(0, right - tabs[col] - 4), m_header.Height);
                TextRenderer.DrawText(e.Graphics, m_columnHeaders[col], Font, rect, SystemColors.ControlText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                // A divider at each title's right edge, one pixel inside the next column's start.
                e.Graphics.DrawLine(SystemPens.ControlDark, right - 1, 2, right - 1, m_header.Height - 3);
            }
        }
    }
}
