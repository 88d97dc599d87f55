using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>
    /// The firmware repository of the device list (its FirmwareRepositoryControl) checks the cloud for a newer firmware package of
    /// a device and downloads it, through the package repository stand-in (stubs/PackageRepositoryStandIn) that the setting
    /// PackageRepositoryUri points at.
    /// </summary>
    public class CloudFirmwareTests : IClassFixture<StandIns>, IDisposable
    {
        private const string PackageId = "5d0c3a1e-7f2b-4c6d-9e8a-1b2c3d4e5f60";
        private readonly StandIns m_standIns;
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "repo_" + Guid.NewGuid().ToString("N"));
        private readonly Process m_repository;
        private FormsDeviceResourceView m_view;

        public CloudFirmwareTests(StandIns standIns)
        {
            m_standIns = standIns;
            ProgramHost.Ensure();
            Directory.CreateDirectory(m_folder);
            File.WriteAllBytes(Path.Combine(m_folder, "cpp73_9.60.fw"), new byte[50000]);
            File.WriteAllText(Path.Combine(m_folder, PackageId + ".json"), "{\"version\":\"9.60.1\",\"file\":\"cpp73_9.60.fw\",\"platforms\":[\"CPP7.3\"]}");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageRepositoryStandIn.exe");
            m_repository = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{m_folder}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            m_repository.StandardOutput.ReadLine();
            Settings.Settings.SetString(Settings.Settings.PackageRepositoryUriPath, $"http://127.0.0.1:{port}/");
        }

        public void Dispose()
        {
            if (m_view != null)
                ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke(new Action(m_view.Dispose));
            Settings.Settings.SetString(Settings.Settings.PackageRepositoryUriPath, "");
            if (!m_repository.HasExited)
                m_repository.Kill();
            Directory.Delete(m_folder, true);
        }

        private static FirmwareRepositoryState State(FirmwareRepositoryControl repo)
        {
            return (FirmwareRepositoryState)typeof(FirmwareRepositoryControl).GetProperty("State", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(repo);
        }

        [Fact]
        public void TheDeviceListFindsAndDownloadsANewerFirmwarePackage()
        {
            IDevice device = DeviceJobTests.Add(m_standIns, StandIns.Password, m_standIns.RcpPort1);
            Control gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            // the device list as the main window makes it (beside its configuration view)
            var view = m_view = (FormsDeviceResourceView)gui.Invoke(new Func<FormsDeviceResourceView>(() =>
            {
                GlobalState.Instance.MainViewConfig = GlobalState.Instance.MainViewConfig ?? new MainViewConfig { Dock = DockStyle.Fill };
                return new FormsDeviceResourceView();
            }));
            FirmwareRepositoryControl repo = view.FormsControl.Controls.OfType<FirmwareRepositoryControl>().Single();
            Assert.True(ProgramHost.WaitFor(() => State(repo) == FirmwareRepositoryState.Connected));

            gui.Invoke(new Action(() => repo.Devices = new[] { device }));
            Assert.True(ProgramHost.WaitFor(() => State(repo) == FirmwareRepositoryState.UpdatesAvailable));
            Assert.Equal(new Version(9, 60, 1), device.FirmwareUpdateAvailable);

            gui.Invoke(new Action(() => typeof(FirmwareRepositoryControl).GetMethod("OnDownloadButtonMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(repo, new object[] { null, EventArgs.Empty })));
            Assert.True(ProgramHost.WaitFor(() => State(repo) == FirmwareRepositoryState.UpdatesReady, 30000));
            Assert.Equal(50000, new FileInfo(Path.Combine(m_folder, "downloads", PackageId + "_cpp73_9.60.fw")).Length);
        }
    }
}
