/*
 * The transcoder
 * setup panel. It shows each value handed to it by id (a write or an error marks the row) and
 * gives them as its GUI value. Its LoadValues reads nothing, and the page's TranscoderSetup control
 * asks only this panel to load, so no read starts and the list stays empty.
 */
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class TranscoderSetupControl : ListView
    {

        public TranscoderSetupControl(TranscoderSetup owner)
        {
            View = View.Details;
            Columns.Add("ID", 200);
            Columns.Add("Value", 200);
        }

        public void Reset()
        {
            Items.Clear();
        }

        public void LoadValues()
        {
        }

        public void SaveValues()
        {
        }

        public void SetValue(string id, object val, ValueOptions vo)
        {
            Row(id).SubItems[1].Text = val?.ToString() ?? "";
        }

        public void ValueWritten(string id, ValueOptions vo)
        {
            Row(id).ForeColor = System.Drawing.SystemColors.WindowText;
        }

        public void RWError(string id, ValueOptions vo)
        {
            Row(id).ForeColor = System.Drawing.Color.Red;
        }

        public string GuiValue()
        {
            return string.Join(", ", Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text));
        }

        private ListViewItem Row(string id)
        {
            return Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == id) ?? Items.Add(new ListViewItem(new[] { id, "" }));
        }
    }
}
