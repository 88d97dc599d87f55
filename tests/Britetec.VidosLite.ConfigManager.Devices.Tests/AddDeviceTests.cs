using System;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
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
            MainWindowHost.Ensure();
            // what the main window does when it is first shown: open the root system database
            SystemConfigCollection.ReplaceRootServerAndConnect();
            // read on the GUI thread; the program's background task sets the root while the database is still being made
            var gui = (System.Windows.Forms.Control)Settings.Settings.GuiThreadSynchronizingObject;
            Assert.True(ProgramHost.WaitFor(() => (bool)gui.Invoke((Func<bool>)(() =>
            {
                try { return SystemConfigCollection.IsRootSystemConfigOpen; }
                catch (NullReferenceException) { return false; }
            }))));
            ISystemConfig root = SystemConfigCollection.RootSystemConfig;
            Url url = new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{m_standIns.RcpPort1}");

            DCEventArgs result = null;
            DeviceTools.NewDevice(root.ID, string.Empty, -1, DeviceType.Unknown, url, false, true, (dc, e) => result = e);
            Assert.True(ProgramHost.WaitFor(() => result != null, 40000));

            Assert.True(result.Success, result.ErrorMessage);
            var stored = root.GetDeviceByUrlID(url.ID);
            Assert.Equal("Camera One", stored.Name);
            Assert.Equal("00-07-5F-00-00-01", stored.MAC);
        }
    }
}
