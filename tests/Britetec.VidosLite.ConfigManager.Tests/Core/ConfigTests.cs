/*
 * Checks that a value set in AppConfig is written to its file on flush, reads as the default while
 * the file is closed, and comes back after reopening. The 'template' value comes from the
 * AppConfig.xml that TestEnvironment writes.
 */
using System.IO;
using Britetec.VidosLite;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    [Collection("Core")]
    public class ConfigTests
    {
        [Fact]
        public void SettingsAreSavedToAppConfigAndLoadedAgain()
        {
            TestEnvironment.Ensure();
            Assert.True(Config.Init());
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            Assert.Equal("template", Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Test", "none"));

            Config.SetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/Saved/Value", 42);
            Config.Flush(Config.ConfigFile.AppConfig, true);
            Config.CloseConfigFile(Config.ConfigFile.AppConfig);

            string file = Config.GetConfigFileFullName(Config.ConfigFile.AppConfig);
            Assert.Contains("<Value>42</Value>", File.ReadAllText(file));
            // After CloseConfigFile a get returns the given default, 7, although the file now
            // holds 42.
            Assert.Equal(7, Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/Saved/Value", 7));

            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            Assert.Equal(42, Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/Saved/Value", 7));
            Assert.Equal(7, Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/Saved/Missing", 7));
        }
    }
}
