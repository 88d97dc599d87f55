using System;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>A device added by its address (DeviceTools.NewDevice -> DeviceCreator) lands in the system database.</summary>
    public class AddDeviceTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public AddDeviceTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        [Fact]
        public void NewDeviceIsStoredInTheSystemDatabase()
        {
            Url url = new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{m_standIns.RcpPort1}");
            ISystemConfig root = AddDevice(url);
            var stored = root.GetDeviceByUrlID(url.ID);
            Assert.Equal("Camera One", stored.Name);
            Assert.Equal("00-07-5F-00-00-01", stored.MAC);
        }

        [Fact]
        public void DeviceWhoseNameReadFailsKeepsItsStoredName()
        {
            // a wrong password: the device answers its name, the login fails
            Url url;
            ISystemConfig root;
            using (var standIns = new StandIns())
            {
                url = new Url($"http://{StandIns.User}:wrong@127.0.0.1:{standIns.HttpPort1}");
                root = AddDevice(url);
                // the add waits for the device's values at most DeviceCreator.ConnectTimeoutMs: a later name answer is stored then
                ProgramHost.WaitFor(() => root.GetDeviceByUrlID(url.ID).Name == "Camera One", 40000);
                Assert.Equal("Camera One", root.GetDeviceByUrlID(url.ID).Name);
            }
            // the device is gone: its name read fails and the device's Name falls back to its address
            ValueOptions read = null;
            DeviceManager.GetDeviceByUrlID(url.ID).ReadDeviceValue(OpCode.DeviceName, 0, new ValueOptions((id, value, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null, 40000));
            Assert.NotEmpty(read.ErrorMessage);
            Assert.Equal("Camera One", root.GetDeviceByUrlID(url.ID).Name);
        }

        /// <summary>The root system database, opened as the main window does when it is first shown.</summary>
        private static readonly Lazy<ISystemConfig> s_root = new Lazy<ISystemConfig>(() =>
        {
            MainWindowHost.Ensure();
            SystemConfigCollection.ReplaceRootServerAndConnect();
            // read on the GUI thread; the program's background task sets the root while the database is still being made
            var gui = (System.Windows.Forms.Control)Settings.Settings.GuiThreadSynchronizingObject;
            Assert.True(ProgramHost.WaitFor(() => (bool)gui.Invoke((Func<bool>)(() =>
            {
                try { return SystemConfigCollection.IsRootSystemConfigOpen; }
                catch (NullReferenceException) { return false; }
            }))));
            return SystemConfigCollection.RootSystemConfig;
        });

        /// <summary>Adds the device by its address to the root system database.</summary>
        private static ISystemConfig AddDevice(Url url)
        {
            ISystemConfig root = s_root.Value;
            DCEventArgs result = null;
            DeviceTools.NewDevice(root.ID, string.Empty, -1, DeviceType.Unknown, url, false, true, (dc, e) => result = e);
            Assert.True(ProgramHost.WaitFor(() => result != null, 40000));
            Assert.True(result.Success, result.ErrorMessage);
            return root;
        }
    }
}
