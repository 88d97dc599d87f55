/*
 * The panel
 * of a remote video device. It lists each value handed to it by id; a failed read or write shows
 * the error text in the row. Its LoadValues reads nothing, and the page's RemoteVideoDevice3 control
 * asks only this panel to load, so no read starts and the list stays empty.
 */
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class RemoteVideoDeviceControl3 : ListView
    {
        public RemoteVideoDeviceControl3(RemoteVideoDevice3 owner)
        {
            View = View.Details;
            Columns.Add("ID", 200);
            Columns.Add("Value", 260);
        }

        public void Reset()
        {
            Items.Clear();
        }

        public void LoadValues()
        {
        }

        public void SetValue(string id, object val, ValueOptions vo)
        {
            Item(id).SubItems[1].Text = val?.ToString() ?? "";
        }

        public void ValueWritten(string id, ValueOptions vo)
        {
        }

        public void RWError(string id, ValueOptions vo)
        {
            Item(id).SubItems[1].Text = vo?.ErrorMessage ?? "error";
        }

        private ListViewItem Item(string id)
        {
            var item = Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == id);
            if (item == null)
            {
                item = new ListViewItem(new[] { id, "" });
                Items.Add(item);
            }
            return item;
        }
    }
}
