/*
 * The device/system monitor in a window of its own: a DevSysMonitorControl over the devices it is
 * opened with. Instance is the open window (null when none); the firmware upload
 * (FirmwareUploadManagerTask.Run) stops its polling for the time of the upload and starts it again.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class DevSysMonitorDialog : Form
    {
        public static DevSysMonitorDialog Instance { get; private set; }

        private readonly DevSysMonitorControl m_monitor;

        public DevSysMonitorDialog(IEnumerable<IDevice> devices)
        {
            Text = "Device monitor";
            Width = 400;
            Height = 120;
            m_monitor = new DevSysMonitorControl(CustomBorder.BorderStyleEn.None, false, true, true, WinUtil.REM_3_0) { Dock = DockStyle.Fill };
            m_monitor.SetDevice(devices);
            Controls.Add(m_monitor);
            Instance = this;
            FormClosed += (s, e) => { m_monitor.Stop(); if (Instance == this) Instance = null; };
            Start();
        }

        public void Start()
        {
            m_monitor.Start();
        }

        public void Stop()
        {
            m_monitor.Stop();
        }
    }
}
