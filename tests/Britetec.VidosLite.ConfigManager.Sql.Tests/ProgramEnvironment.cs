// The program's folders in a fresh temporary tree (XDG variables) with an AppConfig.xml beside the binaries that
// chooses the SQL store on MariaDB (dbMode 2 = Database.MySql, dbConfigType 1 = connection string), once per process.
using System;
using System.IO;
using System.Security;
using MySqlConnector;

namespace Britetec.VidosLite.ConfigManager.Sql.Tests
{
    internal static class ProgramEnvironment
    {
        /// <summary>The database the AppConfig names; the test that opens it creates it.</summary>
        public static readonly string DatabaseName = SqlTestDatabase.NewName();
        private static readonly string s_root = Path.Combine(Path.GetTempPath(), "sqltests_" + Guid.NewGuid().ToString("N"));
        private static bool s_done;

        public static void Ensure()
        {
            lock (s_root)
            {
                if (s_done) return;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(s_root, "appdata"));
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(s_root, "documents"));
                Directory.CreateDirectory(Path.Combine(s_root, "app", "bin"));
                Directory.CreateDirectory(Path.Combine(s_root, "app", "conf"));
                string connection = new MySqlConnectionStringBuilder(SqlTestDatabase.BaseConnectionString) { Database = DatabaseName }.ConnectionString;
                File.WriteAllText(Path.Combine(s_root, "app", "conf", "AppConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><config><directories>"
                    + "<dbMode>2</dbMode><dbConfigType>1</dbConfigType><dbConnectionString>" + SecurityElement.Escape(connection) + "</dbConnectionString>"
                    + "</directories><ConfigManager><NetworkScan><RcppNsEnabled>false</RcppNsEnabled><ONVIFNsEnabled>false</ONVIFNsEnabled><DivarAN3k5kNsEnabled>false</DivarAN3k5kNsEnabled><ESeriesNsEnabled>false</ESeriesNsEnabled><VsdkNsEnabled>false</VsdkNsEnabled><RcpRelayHost>127.0.0.1</RcpRelayHost></NetworkScan></ConfigManager></config>");
                Config.BinPath = Path.Combine(s_root, "app", "bin", "ConfigManager.exe");
                Config.AbortIfSdSystemNotFound = false;
                if (!Config.Init() || !Config.OpenConfigFile(Config.ConfigFile.AppConfig)) throw new InvalidOperationException("AppConfig");
                Resources.Devices.DeviceTypes.Init();
                // as the program's device trees do at start, before devices are created on several threads (the CSV import)
                _ = Resources.Controls.IconList.IconHelper;
                s_done = true;
            }
        }
    }
}
