/*
 * Reads config.js (the list of the device's subcomponents) from every RCP+ device of a firmware
 * upload before the component step (FirmwareUploadManagerTask.Run). Closes with OK when every
 * device has answered; Cancel stops the upload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Shown modally; it returns OK only after a ConfigJS change has arrived from every RCP+ device
    /// passed in.
    /// </summary>
    public class DownloadConfigJSDialog : Form
    {
        /// <summary>
        /// Devices still waiting for their config.js; it shrinks as answers arrive, and devices
        /// that are not RcppDevice never enter it.
        /// </summary>
        private readonly List<RcppDevice> m_waiting;
        private readonly Label m_label = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public DownloadConfigJSDialog(IEnumerable<IDevice> devices)
        {
            Text = "Reading device components";
            Width = 400;
            Height = 150;
            StartPosition = FormStartPosition.CenterParent;
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(m_label);
            Controls.Add(cancel);
            CancelButton = cancel;
            m_waiting = devices.OfType<RcppDevice>().ToList();
            // Starts only once the dialog is visible, so setting DialogResult, even right away,
            // closes the shown dialog.
            Shown += (s, e) => Start();
            // On any close, including Cancel, handlers still attached to waiting devices are
            // removed; the loop runs over a copy of the list.
            FormClosed += (s, e) => { foreach (RcppDevice d in m_waiting.ToList()) d.propertyChanged -= OnPropertyChanged; };
        }

        private void Start()
        {
            UpdateText();
            // With no RCP+ devices there is nothing to read, and the dialog closes at once with
            // OK.
            if (m_waiting.Count == 0)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            foreach (RcppDevice device in m_waiting.ToList())
            {
                // The handler is attached before LoadConfigJS, so an answer raised during that
                // call is not missed.
                device.propertyChanged += OnPropertyChanged;
                device.LoadConfigJS();
            }
        }

        private void OnPropertyChanged(IDeviceBase device, DBProperty property)
        {
            if (property != DBProperty.ConfigJS)
                return;
            // Change events can come from another thread; they are posted to the UI thread, so the
            // list and the label are only touched there.
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(() => OnPropertyChanged(device, property)));
                return;
            }
            RcppDevice rcppDevice = device as RcppDevice;
            // Ignores other devices and repeated events from a device that has already answered.
            if (rcppDevice == null || !m_waiting.Remove(rcppDevice))
                return;
            rcppDevice.propertyChanged -= OnPropertyChanged;
            UpdateText();
            // The last answer closes the dialog with OK.
            if (m_waiting.Count == 0)
                DialogResult = DialogResult.OK;
        }

        private void UpdateText()
        {
            m_label.Text = "Reading config.js, " + m_waiting.Count + " device(s) left...";
        }
    }
}
