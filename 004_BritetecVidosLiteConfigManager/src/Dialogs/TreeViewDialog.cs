/*
 * A resizable window that shows a DBTreeListView table (CmLinkedDevice's device and error
 * overviews): the caller adds the columns and rows through TreeListView, then calls ShowDialog.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class TreeViewDialog : Form
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("TreeViewDialog", text);
        }

        /// <param name="sortingEnabled">Whether a click on a column head sorts the rows.</param>
        public TreeViewDialog(bool sortingEnabled)
        {
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(800, 400);
            TreeListView = new DBTreeListView(true, sortingEnabled) { Dock = DockStyle.Fill };
            Button close = new Button { Text = tr("Close"), DialogResult = DialogResult.OK, Size = new System.Drawing.Size(120, 33) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(close);
            AcceptButton = close;
            CancelButton = close;
            Controls.Add(TreeListView);
            Controls.Add(buttons);
            IxdalinDialog.SetStartPosition(this);
        }

        public DBTreeListView TreeListView { get; }
    }
}
