using System;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Search.Tests.MainWindow;

namespace Britetec.VidosLite.ConfigManager.Search.Tests
{
    /// <summary>The main window's snapshot list on a device stand-in.</summary>
    public class SnapshotListTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public SnapshotListTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        /// <summary>
        /// With the device selected in the Devices tab, the snapshot list (tool bar "Snapshots") lists the picture of
        /// its camera that the device's web server gives.
        /// </summary>
        [Fact]
        public void SnapshotListShowsTheSelectedCamerasPicture()
        {
            IDevice device = MainWindow.SelectDevice(m_standIns.RcpPort1);
            Gui.Invoke((Action)SnapshotListDialog.ShowSnapshotListDialog);
            ListView list = OnGui(() => Application.OpenForms.OfType<SnapshotListDialog>().Single().Controls.OfType<ListView>().Single());
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => list.Items.Count) == 1));
            Assert.Equal($"Camera One [{DeviceTypes.GetTypeString(device.Type)}, {device.URL.ID}, Camera 1]", OnGui(() => list.Items[0].Text));
            Gui.Invoke((Action)SnapshotListDialog.CloseSnapshotListDialog);
            DeviceManager.Remove(device);
        }
    }
}
