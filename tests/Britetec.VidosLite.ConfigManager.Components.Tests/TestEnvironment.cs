using System;
using Britetec.VidosLite;
using Core = Britetec.VidosLite.ConfigManager.Tests.TestEnvironment;

namespace Britetec.VidosLite.ConfigManager.Components.Tests
{
    /// <summary>The program's folders of the core tests (linked Core/TestEnvironment.cs), with the settings opened as the main window opens them.</summary>
    public static class TestEnvironment
    {
        private static bool s_open;

        public static string Root => Core.Root;

        public static void Ensure()
        {
            lock (Core.Root)
            {
                if (s_open)
                    return;
                Core.Ensure();
                if (!Config.Init() || !Config.OpenConfigFile(Config.ConfigFile.AppConfig))
                    throw new InvalidOperationException("settings not opened");
                s_open = true;
            }
        }
    }
}
