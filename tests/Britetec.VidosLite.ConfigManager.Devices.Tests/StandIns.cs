using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Britetec.VidosLite.ConfigManager.Devices.Tests
{
    /// <summary>Two device stand-ins (stubs/RcppDeviceStandIn) on free ports of 127.0.0.1, started once for the tests.</summary>
    public sealed partial class StandIns : IDisposable
    {
        public const string User = "service";
        public const string Password = "service1";
        public const string Password2 = "service2";

        private readonly Process m_process;
        private readonly Socket m_portLock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public int UdpPort { get; }
        public int RcpPort1 { get; }
        public int RcpPort2 { get; }
        /// <summary>the first device's HTTP port (its web server and ONVIF services)</summary>
        public int HttpPort1 { get; }

        public StandIns() : this(FreePort(SocketType.Dgram, ProtocolType.Udp))
        {
        }

        /// <summary>Stand-ins whose discovery answers on the given UDP port (1757 is the port the program's scan uses);
        /// the first device's values come from the given file of stubs/RcppDeviceStandIn/devices.</summary>
        internal StandIns(int udpPort, string firstDevice = "camera1.txt")
        {
            string dir = Folder();
            // test processes of other projects may want the program's fixed discovery port (1757) at once: the one that
            // holds the TCP port of the same number (freed by the system if a process dies) goes first; a free port is
            // no one else's (and the TCP port of its number may be another connection's)
            for (int i = 0; udpPort == 1757 && !m_portLock.IsBound; i++)
            {
                try
                {
                    m_portLock.Bind(new IPEndPoint(IPAddress.Loopback, udpPort));
                }
                catch (SocketException) when (i < 600)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
            UdpPort = udpPort;
            // a port found free may be another socket's before the stand-in binds it: the stand-in then ends before it
            // runs, and starts again on other ports
            for (int attempt = 1; ; attempt++)
            {
                RcpPort1 = FreePort(SocketType.Stream, ProtocolType.Tcp);
                RcpPort2 = FreePort(SocketType.Stream, ProtocolType.Tcp);
                HttpPort1 = FreePort(SocketType.Stream, ProtocolType.Tcp);
                string args = $"\"{Path.Combine(dir, "bin", "Debug", "net48", "RcppDeviceStandIn.exe")}\" --udp {UdpPort} " +
                    $"\"{Path.Combine(dir, "devices", firstDevice)}\" {RcpPort1} {HttpPort1} " +
                    $"\"{Path.Combine(dir, "devices", "camera2.txt")}\" {RcpPort2} {FreePort(SocketType.Stream, ProtocolType.Tcp)}";
                m_process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
                string line;
                while ((line = m_process.StandardOutput.ReadLine()) != null && !line.StartsWith("running"))
                {
                }
                if (line != null || attempt == 3)
                    break;
                m_process.WaitForExit();
                m_process.Dispose();
            }
        }

        /// <summary>The stand-in's folder (stubs/RcppDeviceStandIn) of the checkout.</summary>
        private static string Folder()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "ConfigManager.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(root, "stubs", "RcppDeviceStandIn");
        }

        /// <summary>A copy of the data file of stubs/RcppDeviceStandIn/devices with a line of it replaced (a temporary
        /// file; its path, which the stand-ins take for the first device).</summary>
        internal static string DataFileWith(string file, string line, string replacement)
        {
            string text = File.ReadAllText(Path.Combine(Folder(), "devices", file));
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + file);
            File.WriteAllText(copy, text.Replace(line, replacement));
            return copy;
        }

        internal static int FreePort(SocketType type, ProtocolType protocol)
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.WaitForExit();
            m_process.Dispose();
            m_portLock.Dispose();
        }
    }
}
