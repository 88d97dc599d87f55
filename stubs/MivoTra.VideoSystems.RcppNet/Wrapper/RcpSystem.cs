// Replacement for the maker's RCP+ library (stand-in written from the program's callers): library-wide
// settings. With a logging directory set, each client writes its requests, replies and messages to its own log file
// there, named after the address it was made with (RcpClient: the characters a file name cannot hold and ':' as '_').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MivoTra.VideoSystems.RcppNet.Wrapper
{
    public static class RcpSystem
    {
        private static readonly object s_lock = new object();
        private static string s_directory = string.Empty;
        private static string s_filter = string.Empty;
        private static readonly Dictionary<int, byte[]> s_options = new Dictionary<int, byte[]>();

        public static void setLoggingDirectory(string directory)
        {
            s_directory = directory ?? string.Empty;
        }

        public static void setLoggingFilter(string filter)
        {
            s_filter = filter ?? string.Empty;
        }

        public static void setOption(int option, byte[] value)
        {
            lock (s_lock) s_options[option] = value;
        }

        /// <summary>Writes a line to the log file NAME.log when logging is on and the line contains the filter text (empty filter: all).</summary>
        internal static void Log(string name, string line)
        {
            string dir = s_directory;
            if (string.IsNullOrEmpty(dir) || (s_filter.Length > 0 && line.IndexOf(s_filter, StringComparison.OrdinalIgnoreCase) < 0))
                return;
            try
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, name + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ", CultureInfo.InvariantCulture) + line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
