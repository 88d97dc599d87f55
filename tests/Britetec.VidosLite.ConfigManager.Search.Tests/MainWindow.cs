using System;
using System.IO;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

// the tests share the one main window and its selection
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.Search.Tests
{
    /// <summary>The main window with the shipped device layouts, and a device stand-in selected in its Devices tab.</summary>
    internal static class MainWindow
    {
        internal static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        internal static T OnGui<T>(Func<T> f) => (T)Gui.Invoke(f);

        internal static MainViewResource Resource => (MainViewResource)GlobalState.Instance.MainViewResource;

        /// <summary>The device at the port, its initial values loaded, selected in the main window's Devices tab.</summary>
        internal static IDevice SelectDevice(int port)
        {
            ConfigManager.Tests.TestEnvironment.Ensure();
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "conf", "DeviceConfig");
            string target = Path.Combine(ConfigManager.Tests.TestEnvironment.Root, "app", "conf", "DeviceConfig");
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source, "*.xml"))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            MainWindowHost.Ensure();
            string url = $"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}";
            IDevice device = new RcppDevice(DeviceType.Unknown, url, new Url(url));
            DeviceManager.Add(device);
            bool? loaded = null;
            device.initialValuesReceived += (d, success) => loaded = success;
            device.LoadInitialValues(LoadInitialValuesMode.All, null);
            Assert.True(ProgramHost.WaitFor(() => loaded == true));
            Gui.Invoke((Action)(() =>
            {
                Resource.SetActiveView(CM_Resource.Devices, true);
                Resource.DeviceResourceView.Select(new IoTarget(device), string.Empty);
            }));
            return device;
        }
    }
}
