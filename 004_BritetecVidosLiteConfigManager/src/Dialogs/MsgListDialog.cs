/*
 * A message box that shows a list:
 * a text above, a list of lines (or a table with column headers) and a text below, with the buttons
 * asked for.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class MsgListDialog : Form
    {
        private readonly ListView m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };

        /// <summary>
        /// This overload makes each string a one-cell row under a single column with an empty name,
        /// then hides the header so the list reads as plain lines; for example, items "a" and "b"
        /// become the rows ["a"] and ["b"].
        /// </summary>
        public MsgListDialog(string text, string bottomText, StringCollection items, string caption, MessageBoxButtons buttons)
            : this(text, bottomText, new List<string> { string.Empty }, ToRows(items), caption, buttons)
        {
            // This runs after the chained constructor has finished, so it replaces the
            // Nonclickable header style that the field initialiser set.
            m_list.HeaderStyle = ColumnHeaderStyle.None;
        }

        public MsgListDialog(string text, string bottomText, List<string> header, List<List<string>> rows, string caption, MessageBoxButtons buttons)
        {
            Text = caption;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            Size = new Size(480, 360);

            foreach (string column in header)
                m_list.Columns.Add(column, -2);
            // Each row fills the columns from the left; a row with fewer cells than the header
            // leaves the columns on its right blank.
            foreach (List<string> row in rows)
                m_list.Items.Add(new ListViewItem(row.ToArray()));
            // The auto-size width is applied again now that the rows are in, because the columns
            // were first sized while the list was still empty.
            foreach (ColumnHeader column in m_list.Columns)
                column.Width = -2;

            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // The panel flows right to left, so the first button added stands rightmost, and that
            // first button becomes the AcceptButton.
            foreach (DialogResult result in Results(buttons))
            {
                // The caption is the enum name, such as "Yes" or "Cancel", and is not translated.
                var button = new Button { Text = result.ToString(), DialogResult = result };
                buttonPanel.Controls.Add(button);
                if (AcceptButton == null)
                    AcceptButton = button;
            }

            // Docked controls are laid out from the last one added, so the top label and the
            // button panel take their edges first, bottomText sits just above the buttons, and the
            // Fill list gets the space that is left.
            Controls.Add(m_list);
            if (!string.IsNullOrEmpty(bottomText))
                Controls.Add(new Label { Text = bottomText, Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) });
            Controls.Add(buttonPanel);
            Controls.Add(new Label { Text = text, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(6) });
        }

        /// <summary>
        /// Keeps the order of the items, one row per item; an empty collection gives no rows.
        /// </summary>
        private static List<List<string>> ToRows(StringCollection items)
        {
            var rows = new List<List<string>>();
            foreach (string item in items)
                rows.Add(new List<string> { item });
            return rows;
        }

        /// <summary>
        /// The buttons are listed in reverse because the panel flows right to left; for example,
        /// YesNoCancel adds Cancel, No and Yes, which then read as Yes, No, Cancel. Any other value
        /// gives a single OK.
        /// </summary>
        private static IEnumerable<DialogResult> Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.Cancel, DialogResult.OK };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Cancel, DialogResult.Retry };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort };
                default: return new[] { DialogResult.OK };
            }
        }
    }
}
