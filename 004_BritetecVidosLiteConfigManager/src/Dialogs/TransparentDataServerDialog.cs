/*
 * The transparent data server of a device (device menu): a TCP port on this machine whose
 * incoming bytes are written to the device's transparent data channel, with a log of connections
 * and transfers. The port is open while Start is pressed and until the window closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class TransparentDataServerDialog : Form
    {
        // chosen: the code gives no opcode for transparent data (nor the default port below)
        private const string TransparentDataId = "rcpp:0CD10C31n1";

        private readonly NumericUpDown m_port;
        private readonly Button m_start;
        private readonly TextBox m_log;
        private TcpListener m_listener;

        public IDevice Device { get; set; }

        public TransparentDataServerDialog()
        {
            Size = new Size(480, 320);
            m_port = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 4000, Dock = DockStyle.Top };
            m_start = new Button { Text = "Start", Dock = DockStyle.Top };
            m_start.Click += (s, e) => { if (m_listener == null) Start(); else Stop(); };
            m_log = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            Controls.Add(m_log);
            Controls.Add(m_start);
            Controls.Add(m_port);
            FormClosed += (s, e) => Stop();
        }

        private async void Start()
        {
            m_listener = new TcpListener(IPAddress.Any, (int)m_port.Value);
            m_listener.Start();
            m_start.Text = "Stop";
            Log("Listening on port " + m_port.Value);
            try
            {
                while (m_listener != null)
                    _ = Forward(await m_listener.AcceptTcpClientAsync());
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException)
            {
            }
        }

        private void Stop()
        {
            if (m_listener == null)
                return;
            m_listener.Stop();
            m_listener = null;
            m_start.Text = "Start";
            Log("Stopped");
        }

        private async Task Forward(TcpClient client)
        {
            Log("Client " + client.Client.RemoteEndPoint);
            using (client)
            {
                var buffer = new byte[4096];
                int n;
                while ((n = await client.GetStream().ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    Device.WriteDeviceValue(TransparentDataId, buffer.Take(n).ToArray(), new ValueOptions());
                    Log(n + " bytes to " + Device.Name);
                }
            }
            Log("Client closed");
        }

        private void Log(string line)
        {
            if (!IsDisposed)
                m_log.AppendText(line + "\r\n");
        }
    }
}
