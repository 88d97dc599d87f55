/*
 * The device / system monitor at
 * the top right of the device pages. It shows how many of the selected devices are reachable and
 * logged in, refreshed every two seconds while started; Suspend pauses the refresh (the firmware
 * upload sets it while it runs).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Resources.Controls
{
    public class DevSysMonitorControl : CustomBorder
    {
        private readonly Label m_label = new Label();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so UpdateStatus may set the label
        /// directly.
        /// </summary>
        private readonly Timer m_timer = new Timer { Interval = 2000 };
        private List<IDevice> m_devices = new List<IDevice>();

        public DevSysMonitorControl(BorderStyleEn borderStyle, bool autoSize, bool showOnline, bool showAuthenticated, int height)
            : base(borderStyle)
        {
            ShowOnline = showOnline;
            ShowAuthenticated = showAuthenticated;
            AutoSize = autoSize;
            Height = height;
            m_label.AutoSize = true;
            m_label.Dock = DockStyle.Fill;
            m_label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            Controls.Add(m_label);
            // Ticks arrive only after Start; SetDevice refreshes the text at once as well.
            m_timer.Tick += (s, e) => UpdateStatus();
        }

        public bool ShowOnline { get; private set; }
        public bool ShowAuthenticated { get; private set; }

        /// <summary>While set, the shown status is not refreshed.</summary>
        public bool Suspend { get; set; }

        public void SetDevice(IEnumerable<IDevice> devices)
        {
            // A null list becomes empty and null entries are dropped, so the counts never touch a
            // null device.
            m_devices = devices?.Where(d => d != null).ToList() ?? new List<IDevice>();
            UpdateStatus();
        }

        public void ReleaseDevice()
        {
            m_devices = new List<IDevice>();
            // The timer keeps running; later ticks write empty text because the list is empty.
            m_label.Text = string.Empty;
        }

        public void Start()
        {
            m_timer.Start();
        }

        public void Stop()
        {
            m_timer.Stop();
        }

        private void UpdateStatus()
        {
            // While suspended the last text stays on screen.
            if (Suspend || IsDisposed) return;
            var parts = new List<string>();
            if (ShowOnline)
                parts.Add(string.Format(DynLayoutTools.tr("DevSysMonitorControl", "{0} of {1} reachable"),
                    m_devices.Count(d => d.Status >= DeviceStatus.Online), m_devices.Count));
            if (ShowAuthenticated)
                parts.Add(string.Format(DynLayoutTools.tr("DevSysMonitorControl", "{0} logged in"),
                    m_devices.Count(d => d.Status == DeviceStatus.Authenticated)));
            // With no devices the label is cleared even when a count is enabled; the two parts are
            // joined by two spaces.
            m_label.Text = m_devices.Count == 0 ? string.Empty : string.Join("  ", parts);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed with the control so it cannot tick on a disposed label.
            if (disposing) m_timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
