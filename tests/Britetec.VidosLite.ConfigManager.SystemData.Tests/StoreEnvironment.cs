using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.SystemData.Tests
{
    /// <summary>
    /// The program's folders under a fresh temporary tree (the shared TestEnvironment of the core
    /// tests), the settings the program starts with, and the system database vdb.xml opened there
    /// as the program opens it (Config.SCPath).
    /// </summary>
    public static class StoreEnvironment
    {
        public static string Root => ConfigManager.Tests.TestEnvironment.Root;
        private static readonly object s_lock = new object();
        private static bool s_done;

        public static string StorePath
        {
            get
            {
                Ensure();
                return Config.SCPath;
            }
        }

        public static void Ensure()
        {
            lock (s_lock)
            {
                if (s_done)
                    return;
                ConfigManager.Tests.TestEnvironment.Ensure();
                Assert.True(Config.Init());
                Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Advanced/DatabaseUpdate/UpdateIpAddress", "True");
                Resources.Devices.DeviceTypes.Init();
                // as the program's device trees do at start, before devices are created on several threads (the CSV import)
                _ = Resources.Controls.IconList.IconHelper;
                Directory.CreateDirectory(Path.GetDirectoryName(Config.SCPath));
                // the program's GUI thread makes the process's first control: the synchronization context posts what
                // follows an await to that control's thread (a test thread's dialog first would leave it unrun)
                Devices.Tests.ProgramHost.Ensure();
                s_done = true;
            }
        }

        /// <summary>Writes the store file (plain XML) and opens it as the root system database.</summary>
        public static SystemConfigFile Open(string content)
        {
            string path = StorePath;
            if (content != null)
                File.WriteAllText(path, content);
            return OpenExisting(path);
        }

        public static SystemConfigFile OpenExisting(string path)
        {
            var config = (SystemConfigFile)SystemConfigCollection.CreateInstanceOfDefaultDatabase(true);
            Assert.Equal(path, config.ID);
            // a store left open by a failed test goes first
            SystemConfigCollection.Remove(path, true);
            SystemConfigCollection.Add(config);
            config.Connect();
            Assert.True(config.IsDBOpen);
            return config;
        }

        /// <summary>The URL ID the program keys a device by.</summary>
        public static string Id(string url)
        {
            return new RcppTools.Url(url).ID;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// The system tree view, made on the program's GUI thread as the main window makes it: its refills run there, and
        /// so does the tests' work with it (OnGui), as the program has one GUI thread.
        /// </summary>
        public static FormsSystemDeviceResourceView View()
        {
            FormsSystemDeviceResourceView view = null;
            OnGui(() => view = new FormsSystemDeviceResourceView());
            return view;
        }

        /// <summary>
        /// Runs the action on the program's GUI thread, where the view's refills run: a click there is not overtaken by a
        /// refill, and what it opens is drawn by that thread alone, as in the program.
        /// </summary>
        public static void OnGui(Action action)
        {
            DeviceManager.SynchronizingObject.Invoke(action, null);
        }

        /// <summary>Answers the first form of type T (a message box for Form) the program opens, on its own thread, with the action (only a form that fits, where given).</summary>
        public static void Answer<T>(Action<T> answer, Func<T, bool> fits = null) where T : Form
        {
            new Thread(() =>
            {
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                {
                    try
                    {
                        T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && (f.AcceptButton != null || f.Controls.OfType<Button>().Any()) && (typeof(T) != typeof(Form) || f.GetType().Name.Contains("MessageBox")) && (fits == null || fits(f)));
                        if (form != null)
                        {
                            form.BeginInvoke((Action)(() => answer(form)));
                            return;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // the program's thread opened or closed a form while this one looked: look again
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
