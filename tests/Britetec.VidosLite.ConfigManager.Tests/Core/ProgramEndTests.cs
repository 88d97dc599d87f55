using System.IO;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>The program in its own process, closed through its window. Run under xvfb-run.</summary>
    [Collection("Core")]
    public class ProgramEndTests
    {
        /// <summary>--TestAut starts the test processor: closing the window writes the timings of the start and the stop.</summary>
        [Fact]
        public void TestAutWritesTheTimingsOfStartAndStop()
        {
            using (var program = new ProgramProcess("--TestAut"))
            {
                Assert.NotEqual(System.IntPtr.Zero, program.Window);
                program.CloseWindow();
                Assert.True(program.Process.WaitForExit(60000));
                string xml = File.ReadAllText(Directory.GetFiles(program.Root, "TestProcessor.xml", SearchOption.AllDirectories)[0]);
                Assert.Contains("tests='2'", xml);
                Assert.Contains("<testcase id='Stop application'", xml);
            }
        }
    }
}
