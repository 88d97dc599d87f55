using System.IO;
using System.Xml.Linq;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.Logging;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>The audit log (Britetec.Util.Audit) as the settings drive it.</summary>
    public class AuditLogTests
    {
        /// <summary>
        /// An outside change of AppConfig.xml hands every setting to its handler again; the audit folder, which is not set,
        /// stays unset: no folder is made beside the program.
        /// </summary>
        [Fact]
        public void OutsideChangeOfTheSettingsMakesNoAuditFolder()
        {
            TestEnvironment.Ensure();
            ProgramHost.Ensure();
            string file = Path.Combine(Config.GetConfPathAppData(), "AppConfig.xml");
            XDocument settings = XDocument.Load(file);
            XElement configManager = settings.Root.Element("ConfigManager");
            configManager.Add(new XElement("LogViewer", new XElement("MaxTextLength", "12345")));
            // the settings handed on again keep the stand-ins' rcpp:// (no TLS) allowed and the program's own telemetry
            // logger closed for the other tests of this process (the telemetry tests open loggers of their own)
            configManager.Add(new XElement("Security", new XElement("Encryption", "0")));
            configManager.Add(new XElement("Telemetry", new XElement("Enabled", "false")));
            settings.Save(file);

            // the handlers run in the order the settings were registered: the audit folder's before this one
            Assert.True(ProgramHost.WaitFor(() => LogViewer.MaxTextLength == 12345));
            Assert.False(Directory.Exists("False"));
        }
    }
}
