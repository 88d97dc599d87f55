/*
 * The device info window (device menu): the device's identity, versions and state, and the system
 * it belongs to when one is given. DeviceInfoDialogLoader opens it without a modal loop, placed and
 * kept on top as the DeviceInfoDialog settings say.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class DeviceInfoDialogLoader
    {
        public static void Load(IDevice device)
        {
            Load(device, null);
        }

        public static void Load(IDevice device, ISystemConfig systemConfig)
        {
            new DeviceInfoDialog(device, systemConfig).Show();
        }
    }

    public class DeviceInfoDialog : Form
    {
        public DeviceInfoDialog(IDevice device, ISystemConfig systemConfig)
        {
            Text = "Device info " + device.Name;
            Size = new Size(480, 320);
            TopMost = Settings.Settings.DeviceInfoDialogTopMost;
            StartPosition = Settings.Settings.DeviceInfoDialogStartPosition;
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };
            list.Columns.Add("Property", 150);
            list.Columns.Add("Value", 300);
            void Add(string name, object value) => list.Items.Add(new ListViewItem(new[] { name, value?.ToString() ?? string.Empty }));
            Add("Name", device.Name);
            Add("Type", device.TypeStringOEM);
            Add("Address", device.URL?.IpAddress);
            Add("MAC address", device.MacAddress);
            Add("Serial number", device.SerialNumber);
            Add("Firmware", device.SWVersion);
            Add("Hardware", device.HWVersion);
            Add("Status", device.Status);
            if (systemConfig != null)
                Add("System", systemConfig.Name);
            Controls.Add(list);
        }
    }
}
