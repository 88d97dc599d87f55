// Stand-in for networked RCP+ video devices (not a device): serves one or more devices on 127.0.0.1.
// Usage: mono RcppDeviceStandIn.exe [--udp PORT] DATAFILE RCPPORT HTTPPORT [DATAFILE RCPPORT HTTPPORT ...]
// Each device answers RCP+ on its RCP port (framing of MivoTra.VideoSystems.RcppNet), HTTP on its HTTP port;
// all devices of the process answer UDP discovery on one port (1757 unless --udp says otherwise, 0 = none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RcppDeviceStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int udpPort = 1757;
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--udp" && i + 1 < args.Length) udpPort = int.Parse(args[++i]);
                else rest.Add(args[i]);
            }
            if (rest.Count == 0 || rest.Count % 3 != 0)
            {
                Console.Error.WriteLine("usage: RcppDeviceStandIn.exe [--udp PORT] DATAFILE RCPPORT HTTPPORT [DATAFILE RCPPORT HTTPPORT ...]");
                return 2;
            }
            var devices = new List<StandInDevice>();
            for (int i = 0; i < rest.Count; i += 3)
            {
                string file = rest[i];
                if (!File.Exists(file)) file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rest[i]);
                var device = new StandInDevice(file, int.Parse(rest[i + 1]), int.Parse(rest[i + 2]));
                device.Start();
                devices.Add(device);
                Console.WriteLine("device {0}: rcpp://127.0.0.1:{1} http://127.0.0.1:{2}", device.Name, device.RcpPort, device.HttpPort);
            }
            if (udpPort > 0)
            {
                new Discovery(udpPort, devices).Start();
                Console.WriteLine("discovery: udp 127.0.0.1:{0}", udpPort);
            }
            Console.WriteLine("running; Ctrl+C ends");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
