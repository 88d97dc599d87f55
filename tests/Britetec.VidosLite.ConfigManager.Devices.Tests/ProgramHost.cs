using System;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>
    /// What the main window sets up for the device layer: a GUI thread with its message loop as the
    /// synchronizing object, the device types and the network interfaces.
    /// </summary>
    public static partial class ProgramHost
    {
        /// <summary>
        /// What a test project sets up before the program's first call: the program fixes its per-user folders
        /// (the system database among them) when Config is first used.
        /// </summary>
        static partial void BeforeProgramStart();

        private static readonly object s_lock = new object();
        private static Form s_gui;

        public static void Ensure()
        {
            lock (s_lock)
            {
                if (s_gui != null)
                    return;
                // the test host holds pool threads (its message loop, the running test), and Mono's web requests to the
                // devices wait on further pool work: a two-core machine's pool minimum would leave them waiting past
                // their time-outs
                ThreadPool.GetMinThreads(out int workers, out int completionPorts);
                ThreadPool.SetMinThreads(Math.Max(workers, 32), completionPorts);
                BeforeProgramStart();
                using (var ready = new ManualResetEvent(false))
                {
                    var thread = new Thread(() =>
                    {
                        s_gui = new Form();
                        s_gui.CreateControl();
                        IntPtr handle = s_gui.Handle;
                        ready.Set();
                        Application.Run();
                    }) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.WaitOne();
                }
                Settings.Settings.Init();
                Settings.Settings.GuiThreadSynchronizingObject = s_gui;
                DeviceTypes.Init();
                NetUtil.Init();
                DeviceTools.Init(s_gui);
                // the stand-ins speak rcpp:// without TLS, which the setting Security/Encryption = 0 (optional) allows
                Utility.CMSecurity.EncryptConnection = Utility.CMSecurity.EncryptionEn.Optional;
            }
        }

        /// <summary>Waits until the condition holds (at most 20 s).</summary>
        public static bool WaitFor(Func<bool> done, int ms = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
