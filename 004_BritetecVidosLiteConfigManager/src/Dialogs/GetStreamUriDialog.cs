/*
 * Lets the user pick an ONVIF media profile and a stream protocol of a camera (CmIpMatrixCamera,
 * when a camera is dropped on a decoder). On OK the stream URI is fetched from the camera through
 * its OnvifDevice, and RtspInfo carries the choice, turned into the decoder's URL and options by
 * CmIpMatrixCamera.CreateStreamURL; OK stays on the dialog while the camera gives no URI.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Button = Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// After OK, the caller reads RtspInfo; Cancel leaves it null.
    /// </summary>
    public class GetStreamUriDialog : Form
    {
        private readonly IDevice m_camera;
        /// <summary>
        /// Handed to CmIpMatrixCamera.CreateStreamURL once a stream URI has been read.
        /// </summary>
        private readonly bool m_useOnvifUrl;
        private readonly ComboBox m_profiles = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 380 };
        private readonly ComboBox m_protocols = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 380 };
        private readonly CheckBox m_secure = new CheckBox { AutoSize = true };
        private readonly Label m_status = new Label { AutoSize = true };
        private readonly Button m_ok;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("GetStreamUriDialog", text);
        }

        /// <param name="camera">The ONVIF camera whose stream is chosen.</param>
        /// <param name="decoder">The decoder that will show the stream (its name goes into the caption).</param>
        public GetStreamUriDialog(IDevice camera, IDevice decoder, bool useOnvifUrl)
        {
            m_camera = camera;
            m_useOnvifUrl = useOnvifUrl;
            Text = tr("Select stream") + (decoder != null ? " - " + decoder.Name : "");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(400, 220);
            // Each profile item pairs the profile name with its token; LoadUri sends the token
            // (Value) to the camera and keeps the name for RtspInfo.
            foreach (OCNameToken profile in camera.OnvifDeviceClass.MediaProfiles.GetProfiles())
                m_profiles.Items.Add(new StringPairObject(profile.Name, profile.Token));
            foreach (StringPairObject protocol in camera.OnvifDeviceClass.GetStreamProtocols())
                m_protocols.Items.Add(protocol);
            // The first profile and the first protocol are preselected; when either list is empty,
            // OK does nothing, because LoadUri returns early.
            if (m_profiles.Items.Count > 0)
                m_profiles.SelectedIndex = 0;
            if (m_protocols.Items.Count > 0)
                m_protocols.SelectedIndex = 0;
            m_secure.Text = tr("Use HTTPS");
            // OK has no DialogResult, so a click does not close the dialog; LoadUri closes it only
            // once a usable URI has come back.
            m_ok = new Button { Text = tr("OK"), Size = new System.Drawing.Size(120, 33) };
            m_ok.Click += (s, e) => LoadUri();
            Button cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel, Size = new System.Drawing.Size(120, 33) };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { new Label { Text = tr("Profile"), AutoSize = true }, m_profiles,
                new Label { Text = tr("Protocol"), AutoSize = true }, m_protocols, m_secure, m_status });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 42, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, m_ok });
            // Enter also runs LoadUri through the OK button.
            AcceptButton = m_ok;
            CancelButton = cancel;
            Controls.Add(panel);
            Controls.Add(buttons);
        }

        public CmIpMatrixCamera.RtspStreamInfo RtspInfo { get; private set; }

        private void LoadUri()
        {
            StringPairObject profile = m_profiles.SelectedItem as StringPairObject;
            StringPairObject protocol = m_protocols.SelectedItem as StringPairObject;
            if (profile == null || protocol == null)
                return;
            // Disabled while the request runs, so a second request cannot start; the callback
            // enables it again on either outcome.
            m_ok.Enabled = false;
            m_status.Text = tr("Reading stream URI...");
            // The callback is posted to the UI thread with BeginInvoke, because it updates
            // controls and DialogResult; its flag says whether the load succeeded.
            m_camera.OnvifDeviceClass.LoadStreamUri(profile.Value, protocol.Value, ok => BeginInvoke(new System.Action(() =>
            {
                m_ok.Enabled = true;
                // On failure the URL is null and RtspUrl becomes an empty string.
                var url = ok ? m_camera.OnvifDeviceClass.GetStreamUrl(profile.Value, protocol.Value) : null;
                var info = new CmIpMatrixCamera.RtspStreamInfo
                {
                    RtspUrl = url?.URL ?? "",
                    ProfileName = profile.Name,
                    ProfileToken = profile.Value,
                    ProtocolName = protocol.Name,
                    Protocol = protocol.Value,
                    Secure = m_secure.Checked
                };
                // When CmIpMatrixCamera judges the info invalid, the dialog stays open with a
                // message and RtspInfo stays unset.
                if (!info.IsValid)
                {
                    m_status.Text = tr("The camera gives no stream URI for this choice.");
                    return;
                }
                // Turns the choice into the decoder's URL and options before RtspInfo is handed
                // out.
                CmIpMatrixCamera.CreateStreamURL(m_camera, info, m_useOnvifUrl);
                RtspInfo = info;
                // Closes the modal dialog with OK.
                DialogResult = DialogResult.OK;
            })));
        }
    }
}
