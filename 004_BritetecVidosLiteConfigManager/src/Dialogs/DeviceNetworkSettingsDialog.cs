/*
 * The network settings of the selected devices (device menu): one row per device with its IPv4
 * address, subnet mask and gateway as read from the device; OK writes the changed cells and
 * applies the network settings of each changed device. IsValidSelection refuses other than RCP+
 * devices and devices that do not answer, and fills the rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Build it from a selection list, then await IsValidSelection before showing it: that call
    /// reads the devices, fills the grid and keeps the values that Save compares the edited cells
    /// against.
    /// </summary>
    public class DeviceNetworkSettingsDialog : Form
    {
        // CONF_IP_STR and CONF_SUBNET_STR (num 1), CONF_GATEWAY_IP_STR (num 0) and
        // CONF_APPLY_NETWORK_SETTINGS, as the web host's network API uses them
        private static readonly string[] Ids = { "rcpp:007C1030n1", "rcpp:007D1030n1", "rcpp:007F1030n0" };
        /// <summary>
        /// Written with the value 0 once per device, after that device's changed values, and only
        /// when at least one of its Ids values was written.
        /// </summary>
        private const string ApplyId = "rcpp:0CBE0830n0";

        private readonly List<IDevice> m_devices;
        /// <summary>
        /// The values read from each device, indexed like Ids; Save writes only cells whose text
        /// differs from these, so untouched cells are not sent.
        /// </summary>
        private readonly Dictionary<IDevice, string[]> m_values = new Dictionary<IDevice, string[]>();
        private readonly DataGridView m_grid;

        public DeviceNetworkSettingsDialog(ArrayList devices)
        {
            // Entries that are not IDevice are dropped; row n of the grid is later taken as
            // m_devices[n], so this order must stay fixed.
            m_devices = devices.OfType<IDevice>().ToList();
            Text = "Network settings";
            Size = new Size(600, 300);
            StartPosition = FormStartPosition.CenterParent;
            m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            m_grid.Columns.Add("device", "Device");
            m_grid.Columns.Add("ip", "IP address");
            m_grid.Columns.Add("subnet", "Subnet mask");
            m_grid.Columns.Add("gateway", "Gateway");
            // Column 0 shows the device name; columns 1 to 3 hold the values of Ids[0] to Ids[2],
            // which is why Save reads cell i + 1.
            m_grid.Columns[0].ReadOnly = true;
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // Save runs only on OK, so closing the dialog any other way writes nothing to the
            // devices.
            ok.Click += (s, e) => Save();
            Controls.Add(m_grid);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public async Task<bool> IsValidSelection(string currentDatabaseID)
        {
            // An empty selection, or any device without an RCP+ device class, refuses the whole
            // selection.
            if (m_devices.Count == 0 || m_devices.Any(d => d.RcppDeviceClass == null))
            {
                TopMostMessageBox.Show("Network settings can only be changed on RCP+ devices.", "Network settings");
                return false;
            }

            // One callback is expected per device and per id; with 3 devices and 3 ids this starts
            // at 9, and the callback that brings it to 0 completes done.
            int pending = m_devices.Count * Ids.Length;
            var done = new TaskCompletionSource<bool>();
            foreach (IDevice device in m_devices)
            {
                // Each device gets its own array, captured by its callbacks; an entry stays null
                // when its read reports an error or never answers.
                string[] values = m_values[device] = new string[Ids.Length];
                for (int i = 0; i < Ids.Length; i++)
                {
                    // Copy of the loop counter, so each callback fills its own slot rather than
                    // the last one.
                    int index = i;
                    device.ReadDeviceValue(Ids[i], new ValueOptions((id, val, vo) =>
                    {
                        if (!vo.Error)
                            values[index] = val?.ToString();
                        // The decrement is atomic, so callbacks that arrive at the same time still
                        // count correctly.
                        if (Interlocked.Decrement(ref pending) == 0)
                            done.TrySetResult(true);
                    }));
                }
            }
            // Waits at most 10 seconds; reads still unanswered after that leave null entries.
            await Task.WhenAny(done.Task, Task.Delay(10000));

            // A device with any null entry counts as silent, and one silent device refuses the
            // whole selection.
            List<string> silent = m_values.Where(kv => kv.Value.Any(v => v == null)).Select(kv => kv.Key.Name).ToList();
            if (silent.Count != 0)
            {
                TopMostMessageBox.Show("No network settings from: " + string.Join(", ", silent), "Network settings");
                return false;
            }
            foreach (IDevice device in m_devices)
                m_grid.Rows.Add(device.Name, m_values[device][0], m_values[device][1], m_values[device][2]);
            return true;
        }

        private void Save()
        {
            for (int row = 0; row < m_devices.Count; row++)
            {
                IDevice device = m_devices[row];
                bool changed = false;
                for (int i = 0; i < Ids.Length; i++)
                {
                    // An empty cell reads as an empty string; read values here are never null,
                    // since IsValidSelection refused those.
                    string value = m_grid.Rows[row].Cells[i + 1].Value?.ToString() ?? string.Empty;
                    if (value != m_values[device][i])
                    {
                        device.WriteDeviceValue(Ids[i], value, new ValueOptions());
                        changed = true;
                    }
                }
                if (changed)
                    device.WriteDeviceValue(ApplyId, 0u, new ValueOptions());
            }
        }
    }
}
