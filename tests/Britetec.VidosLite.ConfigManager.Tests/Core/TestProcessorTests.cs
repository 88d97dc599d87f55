/*
 * Checks that TestProcessor, once started and given one Begin/End pair for StartApp, writes
 * TestProcessor.xml in the log folder on Close, holding one test case named 'Start application'.
 */
using System.IO;
using System.Threading;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Components.Testing;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    [Collection("Core")]
    public class TestProcessorTests
    {
        [Fact]
        public void StartedProcessorWritesTimingOfStartApp()
        {
            TestEnvironment.Ensure();
            Assert.True(Config.Init());
            string file = Path.Combine(Config.GetLogPath(Config.App.ConfigManager), "TestProcessor.xml");

            TestProcessor.Start();
            TestProcessor.Begin(TPTestEn.StartApp);
            // The pause gives the timed span a measurable length.
            Thread.Sleep(20);
            TestProcessor.End(TPTestEn.StartApp);
            TestProcessor.Close();

            string xml = File.ReadAllText(file);
            Assert.Contains("<testsuites", xml);
            Assert.Contains("tests='1'", xml);
            Assert.Contains("<testcase id='Start application'", xml);
        }
    }
}
