using System;
using System.ComponentModel;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>
    /// The main window as MainStartup builds it in library mode (not shown), on the GUI thread of ProgramHost, with
    /// the program's folders and device layouts that ProgramHost sets up; the relay scan (setting RcpRelayHost) goes to
    /// this machine.
    /// </summary>
    public static class MainWindowHost
    {
        private static readonly object s_lock = new object();

        public static ConfigManagerMainWindow Ensure()
        {
            ProgramHost.Ensure();
            lock (s_lock)
            {
                if (GlobalState.Instance.MainWindow == null)
                {
                    MainStartup.m_library = true;
                    ((ISynchronizeInvoke)Settings.Settings.GuiThreadSynchronizingObject).Invoke(new Action(() =>
                    {
                        MainStartup.Main(new[] { "--dontCheckConcurrentApp" });
                        // the handle that showing would create: the window is the device layer's synchronizing object
                        IntPtr handle = GlobalState.Instance.MainWindow.Handle;
                    }), null);
                    Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/NetworkScan/RcpRelayHost", "127.0.0.1");
                    Utility.CMSecurity.EncryptConnection = Utility.CMSecurity.EncryptionEn.Optional;
                }
                return GlobalState.Instance.MainWindow;
            }
        }
    }

    public static partial class ProgramHost
    {
        /// <summary>
        /// The program's folders in the temporary tree of this test process before Config is first used, so that the
        /// system database is this process's own and not the user's ~/.config/ConfigManager/conf/vdb.xml, with the shipped
        /// device layouts in its conf folder (the program reads them once, at its first device view).
        /// </summary>
        static partial void BeforeProgramStart()
        {
            ConfigManager.Tests.TestEnvironment.Ensure();
            string layouts = Path.Combine(ConfigManager.Tests.TestEnvironment.Root, "app", "conf", "DeviceConfig");
            Directory.CreateDirectory(layouts);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "conf", "DeviceConfig"), "*.xml"))
                File.Copy(file, Path.Combine(layouts, Path.GetFileName(file)), true);
        }
    }
}
