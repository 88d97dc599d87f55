using System;
using System.IO;
using Britetec.VidosLite;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>
    /// Points the program's folders at a fresh temporary tree: the per-user application data and
    /// documents folders (XDG variables, read by Mono on each call), the binaries folder with a conf
    /// folder beside it holding the AppConfig.xml template (the warning of active logging off: the tests' log
    /// files would stop the main window's start at it). Shared by the tests of one process.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "cmtests_" + Guid.NewGuid().ToString("N"));
        private static bool s_done;

        public static void Ensure()
        {
            lock (Root)
            {
                if (s_done)
                    return;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Root, "documents"));
                Directory.CreateDirectory(Path.Combine(Root, "app", "bin"));
                Directory.CreateDirectory(Path.Combine(Root, "app", "conf"));
                File.WriteAllText(Path.Combine(Root, "app", "conf", "AppConfig.xml"),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><config><ConfigManager><Test>template</Test><Advanced><DisableLogCheck>true</DisableLogCheck></Advanced>"
                    + "<NetworkScan><RcppNsEnabled>false</RcppNsEnabled><ONVIFNsEnabled>false</ONVIFNsEnabled><DivarAN3k5kNsEnabled>false</DivarAN3k5kNsEnabled><ESeriesNsEnabled>false</ESeriesNsEnabled><VsdkNsEnabled>false</VsdkNsEnabled><RcpRelayHost>127.0.0.1</RcpRelayHost></NetworkScan></ConfigManager></config>");
                SetProgramFolders();
                s_done = true;
            }
        }

        /// <summary>
        /// Apart from Ensure: Mono initializes Config (whose defaults fix the system database's folder) when it compiles
        /// a method that sets its fields, so the variables above must be set before this method is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetProgramFolders()
        {
            Config.BinPath = Path.Combine(Root, "app", "bin", "ConfigManager.exe");
            // as MainStartup does: no vdb.xml template needed, a skeleton is written instead
            Config.AbortIfSdSystemNotFound = false;
        }
    }
}
