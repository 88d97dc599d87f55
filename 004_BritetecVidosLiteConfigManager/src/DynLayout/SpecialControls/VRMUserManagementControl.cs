/*
 * The panel of the VRM
 * user management page. The values the page receives (id, value) are listed one row per id; SaveValues
 * writes the rows changed in the list back to the page's devices under their id, ValueWritten clears a row's
 * changed mark and RWError shows the error in the row. The VRM's own user protocol is not known here, so
 * LoadValues requests nothing of its own and only clears the list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VRMUserManagementControl : UserControl
    {
        private const int ColumnValue = 1;
        private const int ColumnStatus = 2;

        private readonly VRMUserManagement m_owner;
        private readonly ListView m_listView = new ListView();
        private readonly Dictionary<string, ListViewItem> m_rows = new Dictionary<string, ListViewItem>();
        private readonly HashSet<string> m_changed = new HashSet<string>();

        public VRMUserManagementControl(VRMUserManagement owner)
        {
            m_owner = owner;
            m_listView.Dock = DockStyle.Fill;
            m_listView.View = View.Details;
            m_listView.FullRowSelect = true;
            m_listView.LabelEdit = false;
            m_listView.Columns.Add("ID", 150);
            m_listView.Columns.Add("Value", 250);
            m_listView.Columns.Add("Status", 150);
            m_listView.DoubleClick += OnRowDoubleClick;
            Controls.Add(m_listView);
        }

        public void SetValue(string id, object val, ValueOptions vo)
        {
            ListViewItem row;
            if (!m_rows.TryGetValue(id, out row))
            {
                row = new ListViewItem(new[] { id, "", "" });
                m_rows.Add(id, row);
                m_listView.Items.Add(row);
            }
            row.SubItems[ColumnValue].Text = val?.ToString() ?? "";
            row.SubItems[ColumnStatus].Text = "";
            m_changed.Remove(id);
        }

        public bool LoadValues()
        {
            m_rows.Clear();
            m_changed.Clear();
            m_listView.Items.Clear();
            return true;
        }

        /// <summary>Writes each changed row to the page's devices; stops at a cancelled token.</summary>
        public void SaveValues(CancellationToken token)
        {
            var devices = m_owner.IDynParentControl?.IResourceView?.Targets?.Devices;
            if (devices == null)
            {
                return;
            }
            foreach (string id in new List<string>(m_changed))
            {
                foreach (IDevice device in devices)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    device.WriteDeviceValue(id, m_rows[id].SubItems[ColumnValue].Text, m_owner.GetValueOptions());
                }
            }
        }

        public void ValueWritten(string id)
        {
            ListViewItem row;
            if (id != null && m_rows.TryGetValue(id, out row))
            {
                m_changed.Remove(id);
                row.SubItems[ColumnStatus].Text = "";
            }
        }

        public void RWError(string id, ValueOptions vo)
        {
            ListViewItem row;
            if (id != null && m_rows.TryGetValue(id, out row))
            {
                row.SubItems[ColumnStatus].Text = vo?.ErrorMessage ?? "Error";
            }
        }

        /// <summary>Edits the value of the row double-clicked.</summary>
        private void OnRowDoubleClick(object sender, System.EventArgs e)
        {
            if (m_listView.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem row = m_listView.SelectedItems[0];
            using (var dlg = new Dialogs.StringInputDialog(row.SubItems[ColumnValue].Text, row.Text, row.Text))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    row.SubItems[ColumnValue].Text = dlg.Value;
                    m_changed.Add(row.Text);
                    m_owner.SendEventValueChanged();
                }
            }
        }
    }
}
