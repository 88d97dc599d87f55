using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Components.WebAppsHostInterop;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Microsoft.Extensions.DependencyInjection;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>
    /// The install the web host hands to the program's update service (a device of its device provider and a package of
    /// the package repository stand-in, stubs/PackageRepositoryStandIn): download, upload to the device stand-in, reboot.
    /// </summary>
    public class FirmwareInstallTests : IClassFixture<StandIns>
    {
        private const string PackageId = "6a1f0c2e-1111-4222-8333-944455556666";
        private readonly StandIns m_standIns;

        public FirmwareInstallTests(StandIns standIns)
        {
            m_standIns = standIns;
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
        }

        [Fact]
        public void InstallReachesTheDeviceAndCompletes()
        {
            IDevice device = m_standIns.Connect(m_standIns.RcpPort2, StandIns.Password2);
            string folder = Path.Combine(TestEnvironment.Root, "packages");
            Directory.CreateDirectory(folder);
            // one part in the program's firmware format (FirmwareFileRcpp): header "FWHD", version 9.60.1 (09 60 00 01, as the device reports it), then the data
            var file = new byte[32 + 100000];
            new byte[] { (byte)'F', (byte)'W', (byte)'H', (byte)'D', 0, 0, 0, 0, 0x09, 0x60, 0x00, 0x01 }.CopyTo(file, 0);
            file[21] = (byte)(file.Length >> 16);
            file[22] = (byte)(file.Length >> 8);
            file[23] = (byte)file.Length;
            File.WriteAllBytes(Path.Combine(folder, "cam_9.60.1.fw"), file);
            File.WriteAllText(Path.Combine(folder, PackageId + ".json"), "{\"version\":\"9.60.1\",\"file\":\"cam_9.60.1.fw\"}");
            int port = StandIns.FreePort(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageRepositoryStandIn.exe");
            using (var repository = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{folder}\" \"{Config.GetFirmwareDownloadPath()}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    repository.StandardOutput.ReadLine();
                    Settings.Settings.SetString(Settings.Settings.PackageRepositoryUriPath, $"http://127.0.0.1:{port}/");
                    // the program's start tries its splash screen first (under Mono its WPF host cannot load), then builds its services
                    try { typeof(MainStartup).GetMethod("ShowSplashScreen", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }
                    catch (TargetInvocationException) { }
                    var service = GlobalState.Instance.ServiceProvider.GetRequiredService<IUpdateService>();
                    var states = new List<UpdateStateChangedEventArgs>();
                    service.UpdateStateChanged += (s, e) => { lock (states) states.Add(e); };
                    // the device as the web host's device provider hands it on
                    var model = (IDeviceModel)Activator.CreateInstance(typeof(DeviceProvider).GetNestedType("Device", BindingFlags.NonPublic), device, Guid.Empty);

                    service.AddUpdateRequest("install", model, new SystemUuidFingerprint { SystemId = model.Id }, PackageId, CancellationToken.None);

                    bool ended = ProgramHost.WaitFor(() => { lock (states) return states.Any(e => e.Status == DeviceUpdate.StatusEnum.Completed || e.Status == DeviceUpdate.StatusEnum.Failed); }, 60000);
                    Assert.True(ended, string.Join("\n", states.Select(e => e.Status + " " + e.StatusDetail).Distinct()));
                    Assert.Equal(DeviceUpdate.StatusEnum.Completed, states.Last().Status);
                    // the device runs the uploaded firmware
                    Assert.Equal("9.60.1", device.RcppDeviceClass.SWVersionHR);
                }
                finally
                {
                    Settings.Settings.SetString(Settings.Settings.PackageRepositoryUriPath, "");
                    repository.Kill();
                }
            }
        }
    }
}
