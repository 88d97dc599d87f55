using System.IO;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Logging;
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
    }
}
