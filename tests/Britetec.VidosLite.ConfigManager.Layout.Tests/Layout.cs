using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Britetec.VidosLite.ConfigManager.Layout.Tests
{
    /// <summary>Paths of the shipped layouts and of part 002 in the work tree.</summary>
    internal static class Layout
    {
        public static string Repo([CallerFilePath] string file = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
        }

        public static string Conf
        {
            get { return Path.Combine(Repo(), "004_BritetecVidosLiteConfigManager", "conf"); }
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "layouttests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
