using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    public class LogConverterTests
    {
        /// <summary>The device communication log (a device's log file of the RCP+ library) is shown decoded: operation names, kind, value.</summary>
        [Fact]
        public void RcppLogIsShownWithOperationNames()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(file,
                "2026-12-18 13:00:00.000 send 09a5.00.0000.0e01000400000000000000: 00000001\n" +
                "2026-12-18 13:00:00.100 recv 09a5.01.0000.0e01000400000000000000: 0000002a\n" +
                "device error text\n" +
                "2026-12-18 13:00:00.200 send 090b.00.0000.0e01000400000000000000: 00000001\n");

            // on the GUI thread, as the log viewer's button and the device tree's menu open it (one X connection:
            // a window shown from a second thread waits for X events that the GUI thread's loop takes)
            string[] lines = (string[])((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Func<string[]>)(() =>
            {
                LogConverter.OpenRcppLog(file);
                TextViewer viewer = Application.OpenForms.OfType<TextViewer>().Single(v => v.Text == file);
                string[] shown = viewer.Value.Split(new[] { "\r\n" }, StringSplitOptions.None);
                viewer.Close();
                return shown;
            }));

            // 0x09A50C31 has two names in the opcode table; the log shows one of them
            Assert.Matches("^2026-12-18 13:00:00\\.000  send  09A5n1  (BiComClassActiveH|WriteString)  Request  Value: 00000001$", lines[0]);
            Assert.Contains("Reply  Value: 0000002a", lines[1]);
            Assert.Equal("device error text", lines[2]);
            // the partition properties (tag 0x090B) are named as such
            Assert.Contains("090Bn1  CONF_HD_PARTITION_PROP_r  Request", lines[3]);
            File.Delete(file);
        }

        /// <summary>The converted log's window closes with OK and with Cancel; shown as a dialog (the salvo editors) it gives
        /// the button's result.</summary>
        [Fact]
        public void RcppLogWindowClosesWithItsButtonsAndTheDialogGivesTheirResult()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(file, "device error text\n");
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() =>
            {
                foreach (bool ok in new[] { true, false })
                {
                    LogConverter.OpenRcppLog(file);
                    TextViewer viewer = Application.OpenForms.OfType<TextViewer>().Single(v => v.Text == file);
                    (ok ? viewer.AcceptButton : viewer.CancelButton).PerformClick();
                    Assert.True(viewer.IsDisposed, ok ? "OK" : "Cancel");
                }
                using (var editor = new TextViewer("1", 3, false, false))
                {
                    editor.Shown += (s, e) => editor.BeginInvoke((Action)(() => editor.AcceptButton.PerformClick()));
                    Assert.Equal(DialogResult.OK, editor.ShowDialog());
                }
            }));
            File.Delete(file);
        }

        /// <summary>With RCP+ logging switched on, the device menu's "Open RCP+ log file converted" shows the device's own
        /// RCP+ log, decoded, with the requests just made.</summary>
        [Fact]
        public void DevicesRcppLogIsShownConvertedWithItsRequests()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            CmLog.Init();
            Settings.Settings.SendMessage("/config/logging/rcppLogging", true);
            try
            {
                using (var standIns = new StandIns())
                {
                    IDevice device = standIns.Connect(standIns.RcpPort1, StandIns.Password);
                    string[] lines = (string[])((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Func<string[]>)(() =>
                    {
                        DeviceTools.OpenRcpPlusLogFileConverted(device);
                        TextViewer viewer = Application.OpenForms.OfType<TextViewer>().Single(v => v.Text.EndsWith(device.URL.GetIdAsFileName() + ".log"));
                        string[] shown = viewer.Value.Split(new[] { "\r\n" }, StringSplitOptions.None);
                        viewer.Close();
                        return shown;
                    }));
                    Assert.Contains(lines, l => l.Contains("  send  ") && l.Contains("  Request"));
                    Assert.Contains(lines, l => l.Contains("  recv  ") && l.Contains("  Reply  Value: "));
                }
            }
            finally
            {
                Settings.Settings.SendMessage("/config/logging/rcppLogging", false);
            }
        }
    }
}
