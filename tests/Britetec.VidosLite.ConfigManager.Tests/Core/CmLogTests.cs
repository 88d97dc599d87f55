using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    [Collection("Core")]
    public class CmLogTests
    {
        [Fact]
        public void ActiveFileLoggerWritesItsFileAndInactiveOneWritesNothing()
        {
            TestEnvironment.Ensure();
            Assert.True(Config.Init());
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            CmLog.Init();

            CmLog.FileLoggingConfigChanged("/config/ConfigManager/Logging/ONVIFWriteToFile", true);
            CmLog.FileLoggingConfigChanged("/config/ConfigManager/Logging/HTTPWriteToFile", false);
            CmLog.Log(LoggingCategory.ONVIF, "onvif reply", "cam1");
            CmLog.Log(LoggingCategory.HTTPClient, "http reply", "cam1");
            CmLog.FileLoggingConfigChanged("/config/ConfigManager/Logging/ONVIFWriteToFile", false);

            string onvifFile = Path.Combine(Config.GetLogPath(FileLogger.ONVIFWriteToFile), "cam1.log");
            Assert.Contains("onvif reply", File.ReadAllText(onvifFile));
            Assert.False(File.Exists(Path.Combine(Config.GetLogPath(FileLogger.HTTPWriteToFile), "cam1.log")));
        }

        /// <summary>The log viewer's "Clear log file" while the net log is written empties net.log.</summary>
        [Fact]
        public void ClearNetLogFileEmptiesTheNetLogWhileItIsWritten()
        {
            TestEnvironment.Ensure();
            Assert.True(Config.Init());
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            CmLog.Init();
            string file = Path.Combine(Config.GetLogPath(Config.App.ConfigManager), "net.log");
            File.WriteAllText(file, "earlier traffic\r\n");

            CmLog.WriteToNetLogFile = true;
            CmLog.ClearNetLogFile();
            CmLog.WriteToNetLogFile = false;

            Assert.Equal(string.Empty, File.ReadAllText(file));
        }

        /// <summary>RCP+ logging switched on in the settings logs from the program's start (its warning of the logging answered
        /// No): a device's requests go to the file the device menu's log commands open (its URL id as file name, in the RCP+ log folder).</summary>
        [Fact]
        public void RcppLoggingOnInTheSettingsLogsTheDevicesRequestsFromTheStart()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // a device the program asks at its start (https: the connection the settings' encryption allows)
            string url = "https://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Task<bool> no = Task.Run(() => ProgramProcess.Type("Warning", "Tab", "Return"));
            using (var program = new ProgramProcess("<logging><rcppLogging>true</rcppLogging></logging>", new[] { "--device", url }))
            {
                Assert.True(no.Result);
                string name = new Url(url).GetIdAsFileName() + ".log", file = null;
                for (int i = 0; i < 600 && file == null; i++, Thread.Sleep(100))
                    file = Directory.GetFiles(program.Root, name, SearchOption.AllDirectories).FirstOrDefault(f => Path.GetFileName(Path.GetDirectoryName(f)) == "rcpp");
                Assert.NotNull(file);
                Assert.Contains(" send ", File.ReadAllText(file));
            }
        }

        /// <summary>The main window's start and close warn of RCP+ logging switched on: No at the start keeps it, Yes at the
        /// close switches it off and deletes the files of its folder.</summary>
        [Fact]
        public void StartAndCloseWarnOfRcppLoggingWhereYesSwitchesItOffAndDeletesItsFiles()
        {
            Task<bool> no = Task.Run(() => ProgramProcess.Type("Warning", "Tab", "Return"));
            using (var program = new ProgramProcess("<logging><rcppLogging>true</rcppLogging></logging>", new string[0]))
            {
                Assert.True(no.Result, "the start's warning");
                string file = Path.Combine(Directory.GetDirectories(program.Root, "rcpp", SearchOption.AllDirectories)
                    .Single(d => Path.GetFileName(Path.GetDirectoryName(d)) == "ConfigManager"), "earlier.log");
                File.WriteAllText(file, "request");
                program.CloseWindow();
                Assert.True(ProgramProcess.Type("Warning", "Return"), "the close's warning");
                Assert.True(program.Process.WaitForExit(60000));
                Assert.False(File.Exists(file));
                Assert.Contains("<rcppLogging>False</rcppLogging>", File.ReadAllText(Path.Combine(program.Root, "appdata", "ConfigManager", "conf", "AppConfig.xml")));
            }
        }
    }
}
