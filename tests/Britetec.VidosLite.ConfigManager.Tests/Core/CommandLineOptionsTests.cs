/*
 * Checks how arguments reach CommandLineOptions: PreprocessCommandLineArgs rewrites slash and
 * single-dash forms before the CommandLineParser library parses them, repeated --device options
 * collect in order, and a launch URL adds a device and a page.
 */
using System.Linq;
using CommandLine;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    public class CommandLineOptionsTests
    {
        /// <summary>
        /// Returns null when parsing fails, because WithParsed runs its callback only on a
        /// successful parse; the unknown-option test relies on this.
        /// </summary>
        private static CommandLineOptions Parse(params string[] args)
        {
            CommandLineOptions options = null;
            Parser.Default.ParseArguments<CommandLineOptions>(CommandLineOptions.PreprocessCommandLineArgs(args))
                .WithParsed(o => options = o);
            return options;
        }

        [Fact]
        public void SlashStyleRepeatedDevicesAndAbsolutePathsAreParsed()
        {
            // Mixes '/name:value' and '--name value' forms; the expected ConfigLibsOutputPath
            // shows that /tmp/libs must stay a value rather than be read as a slash-style option.
            CommandLineOptions o = Parse("/lang:de", "/device:rcpp://10.0.0.1", "--device", "rcpp://10.0.0.2", "--wait", "3",
                "--configLibsOutputPath", "/tmp/libs");
            Assert.NotNull(o);
            Assert.Equal("de", o.Language);
            Assert.Equal(3, o.Wait);
            Assert.Equal("/tmp/libs", o.ConfigLibsOutputPath);
            Assert.Equal(new[] { "rcpp://10.0.0.1", "rcpp://10.0.0.2" }, o.Devices.ToArray());
        }

        [Fact]
        public void SingleDashServerOptionKeepsTheOtherOptions()
        {
            CommandLineOptions o = Parse("-ConnectToDbServer=rcpp://service:pw@127.0.0.1:1776", "--device", "rcpp://127.0.0.1:1756", "--webapps-host-tls", "false");
            Assert.NotNull(o);
            Assert.Equal("rcpp://service:pw@127.0.0.1:1776", o.ConnectToDbServer);
            Assert.Equal(new[] { "rcpp://127.0.0.1:1756" }, o.Devices.ToArray());
            Assert.False(o.TLS);
        }

        [Fact]
        public void LaunchLinkAddsItsDeviceAfterTheGivenOnesAndSelectsItsPage()
        {
            CommandLineOptions o = Parse("--device", "rcpp://127.0.0.1:1756");
            // The test expects btcmPage to set Page and the link's device to follow the one from
            // the command line. That device's address is expected to become http, with btcmLine
            // carried as a line parameter.
            o.ParseExternalUrl("https://127.0.0.1:8090/?btcmPage=Video&btcmInsecure=true&btcmLine=2&mac=00-07-5f-00-00-01");
            Assert.Equal("Video", o.Page);
            Assert.True(o.DontCheckConcurrentApp);
            Assert.Equal(2, o.Devices.Count());
            Assert.Equal("rcpp://127.0.0.1:1756", o.Devices.First());
            Assert.Equal("http://127.0.0.1:8090?line=2", o.Devices.Last());
        }

        [Fact]
        public void UnknownOptionGivesNoOptions()
        {
            Assert.Null(Parse("--no-such-option"));
        }
    }
}
