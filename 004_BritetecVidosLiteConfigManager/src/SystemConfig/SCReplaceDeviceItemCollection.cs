/*
 * The network scan's address
 * changes of devices (SCReplaceDeviceItem), one at a time per device. With askUser the user
 * confirms the change first.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCReplaceDeviceItemCollection
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<IDevice, SCReplaceDeviceItem> m_items = new Dictionary<IDevice, SCReplaceDeviceItem>();

        private static string tr(string text)
        {
            return Translator.Translate("SCReplaceDeviceItemCollection", text);
        }

        public void Clear()
        {
            lock (m_lock)
            {
                foreach (SCReplaceDeviceItem item in m_items.Values)
                    item.Dispose();
                m_items.Clear();
            }
        }

        /// <summary>Gives the device the new address in the configurations (and, with updateDevice, in the program).</summary>
        public void ReplaceUrl(IDevice device, Url newUrl, bool askUser, bool updateDevice, List<ISystemConfig> configs)
        {
            if (device == null || newUrl == null)
                return;
            // The question is asked before the lock is taken, so it also appears when a change for
            // this device is already running.
            if (askUser && TopMostMessageBox.Show(string.Format(tr("The address of {0} changed to {1}. Update it?"), device.Name, newUrl.ID),
                    tr("Address changed"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // The item is built outside the lock. When the device already has an item in m_items,
            // this new item is left unused and never runs.
            SCReplaceDeviceItem item = new SCReplaceDeviceItem(device, newUrl, configs);
            lock (m_lock)
            {
                if (m_items.ContainsKey(device))
                    return;
                m_items.Add(device, item);
            }
            // Subscribe before Run, because Run raises finished at its own end. Subscribing
            // afterwards would miss that call and leave the entry in m_items, and every later
            // change for the device would then be refused.
            item.finished += OnFinished;
            item.Run(updateDevice);
        }

        private void OnFinished(SCReplaceDeviceItem item, bool success)
        {
            item.finished -= OnFinished;
            lock (m_lock)
            {
                // Device is null when Clear has already disposed the item, and Clear has then
                // removed its entry itself.
                if (item.Device != null)
                    m_items.Remove(item.Device);
            }
            item.Dispose();
        }
    }
}
