/*
 * The value viewer of a device (device menu, F11): the RCP+ values the device holds in its cache,
 * by tag; F5 or Refresh reads the cache again.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class DeviceValueViewer : Form
    {
        private readonly IDevice m_device;
        private readonly ListView m_list;

        public DeviceValueViewer(IDevice device)
        {
            m_device = device;
            Text = "Values of " + device.Name;
            Size = new Size(600, 480);
            KeyPreview = true;
            m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            m_list.Columns.Add("Tag", 200);
            m_list.Columns.Add("Value", 360);
            var refresh = new Button { Text = "Refresh", Dock = DockStyle.Bottom };
            refresh.Click += (s, e) => Fill();
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F5) Fill(); };
            Controls.Add(m_list);
            Controls.Add(refresh);
            Fill();
        }

        private void Fill()
        {
            m_list.BeginUpdate();
            m_list.Items.Clear();
            Hashtable values = m_device.RcppDeviceClass?.RcpPlusValues;
            if (values != null)
            {
                lock (values.SyncRoot)
                {
                    // tag and value of each cached RcpPlusValue: its opcode in hex and its value at num 0 (octets in hex)
                    foreach (RcpPlusValue value in values.Values.OfType<RcpPlusValue>().OrderBy(v => v.TagCode))
                        m_list.Items.Add(new ListViewItem(new[] { value.opCode.ToString("X8"), value.GetString() }));
                }
            }
            m_list.EndUpdate();
        }
    }
}
