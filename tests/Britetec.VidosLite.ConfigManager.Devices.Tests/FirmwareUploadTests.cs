using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>A firmware file reaches the device's upload.htm (own stand-ins: the device reboots after it).</summary>
    public class FirmwareUploadTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public FirmwareUploadTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
        }

        [Fact]
        public void UploadReportsProgressToTheEnd()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            string file = Path.Combine(Path.GetTempPath(), "fw_" + System.Guid.NewGuid().ToString("N") + ".fw");
            File.WriteAllBytes(file, System.Text.Encoding.ASCII.GetBytes("VERSION=09600001" + new string('x', 200000)));
            var events = new List<FirmwareUploadEventArgs>();
            device.firmwareUploadStatusChanged += e => { lock (events) events.Add(e); };
            var args = new StartFirmwareUploadArgs(new TargetFile(file));
            device.PrepareToFirmwareUpload(args);
            device.StartFirmwareUpload(args);
            // the device's own messages end with progress 100; the HTTP transfer's end may be reported before them
            Assert.True(ProgramHost.WaitFor(() => { lock (events) return events.Exists(e => e.FirmwareUploadStatus == FirmwareUploadStatusEn.Failed
                || e.FirmwareUploadStatus == FirmwareUploadStatusEn.Completed && e.Progress == 100); }, 60000));
            File.Delete(file);
            Assert.DoesNotContain(events, e => e.FirmwareUploadStatus == FirmwareUploadStatusEn.Failed);
            Assert.Contains(events, e => e.FirmwareUploadStatus == FirmwareUploadStatusEn.UpdatingDevice && e.Progress > 0 && e.Progress < 100);
        }

        /// <summary>
        /// The device menu's firmware upload (FirmwareUploadManager.ShowFirmwareUploadDialog) with a file in the program's
        /// firmware format for the device's platform, handed on as its file dialog hands it: Start sends it to the device
        /// with progress, and the device comes back from its reboot with the file's version.
        /// </summary>
        [Fact]
        public void FirmwareUploadDialogInstallsTheFileOnTheDevice()
        {
            MainWindowHost.Ensure();
            // the firmware dependencies file the program ships beside its binaries
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "conf", "firmware-depedencies.json"),
                Path.Combine(ConfigManager.Tests.TestEnvironment.Root, "app", "conf", "firmware-depedencies.json"), true);
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password2, m_standIns.RcpPort2);
            // one part (FirmwareFileRcpp): magic, target 0x0107, platform, version one minor up, length with header
            uint version = Convert.ToUInt32(device.SWVersion, 16) + 0x00010000;
            byte[] data = new byte[100000];
            Encoding.ASCII.GetBytes("FWHD\x01\x07").CopyTo(data, 0);
            data[6] = (byte)device.GetFirmwarePlatform();
            for (int i = 0; i < 4; i++)
            {
                data[8 + i] = (byte)(version >> (24 - 8 * i));
                data[20 + i] = (byte)(data.Length >> (24 - 8 * i));
            }
            string file = Path.Combine(Path.GetTempPath(), "fw_" + Guid.NewGuid().ToString("N") + ".fw");
            File.WriteAllBytes(file, data);
            var progress = new List<int>();
            device.FirmwareUpdate.uploadProgressChanged += (u, p) => { lock (progress) progress.Add(p); };

            var gui = (ISynchronizeInvoke)Settings.Settings.GuiThreadSynchronizingObject;
            gui.BeginInvoke(new Action(() => FirmwareUploadManager.ShowFirmwareUploadDialog(new[] { device }, new List<string> { file })), null);
            Control start = null;
            Assert.True(ProgramHost.WaitFor(() => (start = (Control)gui.Invoke(new Func<Control>(() =>
                FirmwareUploadDialog.Instance?.Controls.Find("m_buttonStart", true).FirstOrDefault(c => c.Enabled)), null)) != null));
            gui.Invoke(new Action(((IButtonControl)start).PerformClick), null);
            Assert.True(ProgramHost.WaitFor(() => device.FirmwareUpdate.State >= FirmwareUpdateState.Done, 60000));
            gui.Invoke(new Action(FirmwareUploadDialog.Instance.Close), null);
            File.Delete(file);
            Assert.Equal(FirmwareUpdateState.Done, device.FirmwareUpdate.State);
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(version.ToString("X8"), device.SWVersion);
        }
    }
}
