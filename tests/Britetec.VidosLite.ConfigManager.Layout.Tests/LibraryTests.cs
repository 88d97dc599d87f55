using System.IO;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Layout.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void BuildConfigLibsCompilesTheShippedHooks()
        {
            // The program finds conf/ beside its bin folder.
            Config.BinPath = Path.Combine(Layout.Repo(), "004_BritetecVidosLiteConfigManager", "bin", "program.dll");
            string outPath = Layout.NewTempDir();
            string program = typeof(ConfigXmlLibBase).Assembly.Location;

            Assert.True(ConfigXmlCollection.BuildConfigLibs(CollectionType.Devices, outPath, program));
            Assert.True(ConfigXmlCollection.BuildConfigLibs(CollectionType.Preferences, outPath, program));

            IConfigXmlLib devices = ConfigXmlLibLoader.Load(Path.Combine(outPath, ConfigXmlCollection.LibNames[CollectionType.Devices] + ".dll"));
            IConfigXmlLib preferences = ConfigXmlLibLoader.Load(Path.Combine(outPath, ConfigXmlCollection.LibNames[CollectionType.Preferences] + ".dll"));
            Assert.Equal(40, devices.Signature.Length);
            Assert.NotEqual(devices.Signature, preferences.Signature);
        }

        [Fact]
        public void HookThatDoesNotCompileFailsTheBuildWithItsError()
        {
            string dir = Layout.NewTempDir();
            File.WriteAllText(Path.Combine(dir, "Bad.xml"),
                "<configxml name=\"Devices\"><pagegroup id=\"G\"><page id=\"P\"><group cid=\"A\">" +
                "<script>private void OnSave() { Undefined(); }</script></group></page></pagegroup></configxml>");
            var collection = new ConfigXmlCollection(CollectionType.Devices, dir);
            collection.Load();

            Assert.False(collection.BuildLib(dir, typeof(ConfigXmlLibBase).Assembly.Location));
            Assert.Contains(collection.Errors, e => e.Contains("Undefined"));
        }
    }
}
