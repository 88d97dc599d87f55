/*
 * Adds an iSCSI storage device to the open system configuration (NSTreeListView.AddToSystem):
 * the user picks a pool of the configuration, and each drive of the device (the device itself
 * when it has none) is written as /system/storage/iscsi[@id=drive address] with the controller's
 * management address and the pool (the entries SCiSCSI reads).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Ixdalin.StoreManagerUI
{
    public class StorageResourceAddIscsi : Form
    {
        private readonly IscsiDevice m_device;
        private readonly ComboBox m_pools = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };

        public StorageResourceAddIscsi(IscsiDevice device)
        {
            m_device = device;
            Text = "Add iSCSI storage" + (device != null ? ": " + device.ManagementIP : string.Empty);
            Width = 400;
            Height = 150;
            ISystemConfig config = SystemConfigCollection.RootSystemConfig;
            if (config != null)
                m_pools.Items.AddRange(config.SCPoolCollection.Elements.Select(p => (object)p.ID).ToArray());
            if (m_pools.Items.Count > 0)
                m_pools.SelectedIndex = 0;
            Button add = new Button { Text = "Add", Dock = DockStyle.Bottom, Enabled = device != null && config != null && m_pools.Items.Count > 0 };
            add.Click += (s, e) => { Add(config, m_pools.SelectedItem.ToString()); Close(); };
            Controls.Add(m_pools);
            Controls.Add(new Label { Text = "Pool", Dock = DockStyle.Top });
            Controls.Add(add);
        }

        private void Add(ISystemConfig config, string poolId)
        {
            IEnumerable<IscsiDevice> drives = m_device.Drives.Count > 0 ? m_device.Drives : new List<IscsiDevice> { m_device };
            foreach (IscsiDevice drive in drives)
            {
                string path = $"/system/storage/iscsi[@id='{drive.URL.IpAddress}']";
                config.SetValue(path + "/managementip", m_device.Controller.ManagementIP);
                config.SetValue(path + "/pool", poolId);
            }
        }
    }
}
