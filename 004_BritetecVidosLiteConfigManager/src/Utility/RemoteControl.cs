/*
 * Commands handed to the program from outside on its command line (SystemDeviceResourceView:
 * "ConnectToDbServer" = the URL of the server to log in to). Command(name) gives the value of
 * "-name=value", "/name=value", "--name=value" or "-name value", or "" when the command is absent.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class RemoteControl
    {
        public static string Command(string name)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i].TrimStart('-', '/');
                if (arg.Length == args[i].Length)
                    continue;
                if (arg.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                    return arg.Substring(name.Length + 1);
                if (arg.Equals(name, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    return args[i + 1];
            }
            return string.Empty;
        }
    }
}
