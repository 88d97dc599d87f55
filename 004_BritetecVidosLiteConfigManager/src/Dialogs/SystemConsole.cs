/*
 * The device console (device menu): a command line for RCP+ values. "rcpp:OOOOOOOOnN" reads the
 * value, "rcpp:OOOOOOOOnN=value" writes it; each answer is listed with the device's name. Commands
 * go to the current device, or to every device of the program when DestDevices is AllDevices.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class SystemConsole : Form
    {
        public enum DestDevicesEn
        {
            CurrentDevice,
            AllDevices
        }

        private readonly TextBox m_output;
        private readonly TextBox m_input;

        public IDevice Device { get; set; }
        public ISystemConfig SystemConfig { get; set; }
        public DestDevicesEn DestDevices { get; set; }

        public SystemConsole()
        {
            Text = "Console";
            Size = new Size(640, 400);
            m_output = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font(FontFamily.GenericMonospace, 9f) };
            m_input = new TextBox { Dock = DockStyle.Bottom, Font = m_output.Font };
            m_input.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    Execute(m_input.Text.Trim());
                    m_input.Clear();
                    e.SuppressKeyPress = true;
                }
            };
            Controls.Add(m_output);
            Controls.Add(m_input);
        }

        private void Execute(string command)
        {
            if (command.Length == 0)
                return;
            Print("> " + command);
            IEnumerable<IDevice> devices = DestDevices == DestDevicesEn.AllDevices ? DeviceManager.Devices : new[] { Device };
            int assign = command.IndexOf('=');
            foreach (IDevice device in devices)
            {
                if (device == null)
                    continue;
                var vo = new ValueOptions(this, (id, val, o) => Print(device.Name + ": " + id + (o.Error ? " error " + o.Status : " = " + val)), null);
                if (assign < 0)
                    device.ReadDeviceValue(command, vo);
                else
                    device.WriteDeviceValue(command.Substring(0, assign).Trim(), command.Substring(assign + 1).Trim(), vo);
            }
        }

        private void Print(string line)
        {
            m_output.AppendText(line + "\r\n");
        }
    }
}
