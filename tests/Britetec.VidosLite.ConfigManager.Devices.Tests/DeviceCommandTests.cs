using System;
using System.IO;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>LED blink, factory defaults, certificate upload and the ONVIF device information on device stand-ins.</summary>
    public class DeviceCommandTests : IClassFixture<StandIns>
    {
        private const string Certificate = "-----BEGIN CERTIFICATE-----\n" +
            "MIIBhTCCASugAwIBAgIUXEbOs3Lti3hka/SHTjrgeWtP+NYwCgYIKoZIzj0EAwIw\nFzEVMBMGA1UEAwwMZ2F0ZS5leGFtcGxlMCAXDTI2MTIxODE0MzIzNloYDzIxMjYx\n" +
            "MTI0MTQzMjM2WjAXMRUwEwYDVQQDDAxnYXRlLmV4YW1wbGUwWTATBgcqhkjOPQIB\nBggqhkjOPQMBBwNCAATA3eRl0vaaZ2ujYjqPtvL0oOZ0U3rrm4ngd92KYYzVZdyf\n" +
            "GsAXqRntAJOhFKZZcu8qXEUDi0VvRYMKOa/5D1Pvo1MwUTAdBgNVHQ4EFgQUz7WU\nc5orjxRmdQ9oFw/61hRB0M8wHwYDVR0jBBgwFoAUz7WUc5orjxRmdQ9oFw/61hRB\n" +
            "0M8wDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNIADBFAiAKSc9h9c/r+Teq\nJK8mZ1cPfeG9i5gn4HhTxtNFH6ZdSQIhAMrnYAqTxQgR6mMDkiiYZdOZWRxVqhLL\n" +
            "OuNyLfNJ6I+5\n-----END CERTIFICATE-----\n";

        private readonly StandIns m_standIns;

        public DeviceCommandTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
        }

        [Fact]
        public void BlinkPowerLedReachesTheDevice()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            DeviceTools.BlinkPowerLed(new[] { device });
            Assert.True(ProgramHost.WaitFor(() => Equals(DeviceJobTests.Answer(vo => device.ReadDeviceValue((OpCode)0x013D0030, 0, vo)).Value, true), 5000));
        }

        [Fact]
        public void FactoryDefaultsRestoreTheDevicesValues()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password2, m_standIns.RcpPort2);
            Assert.False(DeviceJobTests.Answer(vo => device.WriteDeviceValue(RcppDevice.ConvertOpCodeToWrite((uint)OpCode.VideoInputName), 1, "Gate", vo)).Error);
            DeviceTools.SetHardwareToFactoryDefaults(new[] { device });
            Assert.True(ProgramHost.WaitFor(() => !RebootTests.Listening(m_standIns.RcpPort2)));
            Assert.True(ProgramHost.WaitFor(() => RebootTests.Listening(m_standIns.RcpPort2)));

            IDevice back = DeviceJobTests.Add(m_standIns, StandIns.Password2, m_standIns.RcpPort2);
            Assert.Equal("Parking", DeviceJobTests.Answer(vo => back.ReadDeviceValue(OpCode.VideoInputName, 1, vo)).Value);
        }

        /// <summary>The upload as the certificate upload dialog sets it up for each device (a .pem file as the multipart part "file").</summary>
        [Fact]
        public void AnUploadedCertificateIsListedByTheDevice()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            string file = Path.Combine(Path.GetTempPath(), "gate_" + Guid.NewGuid().ToString("N") + ".pem");
            File.WriteAllText(file, Certificate);
            var options = new NetworkDataTransferOptions(TimeSpan.FromSeconds(180)) { Mode = NetworkDataTransferOptions.ModeEn.Upload, MimeInfo = new MimeInfo(), UploadFile = new TargetFile(file) };
            options.MimeInfo.AddContentDisposition("name", "file");
            options.MimeInfo.AddContentDisposition("filename", Path.GetFileName(file));
            options.MimeInfo.AddContentType("application/octet-stream");
            var task = new HttpNetworkDataTransferTask(options, device, device.Name, false);
            NetworkDataTransferDialog.StateEn? state = null;
            string failure = null;
            task.operationFinished += (id, s, tag, error, stream) => { failure = error; state = s; };
            task.Start();
            Assert.True(ProgramHost.WaitFor(() => state.HasValue));
            File.Delete(file);
            Assert.Null(failure);
            Assert.Equal(NetworkDataTransferDialog.StateEn.Done, state);

            ValueOptions read = DeviceJobTests.Answer(vo => device.ReadDeviceValue((OpCode)0x0BEB0C30, 0, vo));
            Assert.Contains(ConfCertificateList.GetValueViewItems((byte[])read.Value), e => e.Nodes.Any(n => n.Name == "SubjectCommonName" && (string)n.Value == "gate.example"));
        }

        [Fact]
        public void AnOnvifDeviceAnswersItsDeviceInformation()
        {
            int port = new Url(DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1).HttpUrl).Port;
            var device = (OnvifDevice)Device.Create(DeviceType.ONVIF, "onvif", new Url($"http://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}"));
            ValueOptions answer = DeviceJobTests.Answer(vo => device.RequestAsync(new[] { new DeviceValueRequest("onvif:/Device/GetDeviceInformation/SerialNumber", vo) }));
            Assert.Equal("044012345601", answer.Value);
            Assert.Equal("F0000102", device.GetOnvifValue("onvif:/Device/GetDeviceInformation/HardwareId"));
        }

        /// <summary>
        /// An ONVIF device (as the CSV import adds it: http:// with the password) logs in: its initial values (date and
        /// time, device information, media profiles) come in, and the profile's video source becomes its camera.
        /// </summary>
        [Fact]
        public void AnOnvifDeviceLogsInWithItsInformationAndProfiles()
        {
            int port = new Url(DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1).HttpUrl).Port;
            var device = (OnvifDevice)Device.Create(DeviceType.ONVIF, "onvif", new Url($"http://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}"));
            bool? succeeded = null;
            device.initialValuesReceived += (d, s) => succeeded = s;
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => succeeded.HasValue));
            Assert.Equal(InitialValuesState.Complete, device.InitialValuesState);
            Assert.Equal(DeviceStatus.Authenticated, device.Status);
            Assert.Equal(new[] { "Stand-in", "044012345601" }, new[] { device.Manufacturer, device.SerialNumber });
            Assert.Equal("Entrance", device.Camera.Values.Single().Name);
        }
    }
}
