using System.Collections.Generic;
using System.IO;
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
            Assert.True(ProgramHost.WaitFor(() => { lock (events) return events.Exists(e => e.FirmwareUploadStatus >= FirmwareUploadStatusEn.Completed); }, 60000));
            File.Delete(file);
            Assert.DoesNotContain(events, e => e.FirmwareUploadStatus == FirmwareUploadStatusEn.Failed);
            Assert.Contains(events, e => e.FirmwareUploadStatus == FirmwareUploadStatusEn.UpdatingDevice && e.Progress > 0 && e.Progress < 100);
            Assert.Contains(events, e => e.FirmwareUploadStatus == FirmwareUploadStatusEn.Completed && e.Progress == 100);
        }
    }
}
