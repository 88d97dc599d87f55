// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the RCP+ network
// scan. It sends the 12-byte discovery request (the one the program's relay discovery sends) to UDP port 1757
// on every local IPv4 network (the broadcast address, or the interface address where the interface has no
// broadcast, as on loopback), collects the XML device details that come back and hands them out by index.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace MivoTra.VideoSystems.RcppNet.Wrapper
{
    public static class NetworkScanner
    {
        internal const int DiscoveryPort = 1757;
        private const int ScanTime = 2000;
        private static readonly byte[] Magic = { 0x99, 0x57, 0xA4, 0x27 };
        private static readonly byte[] CommandMagic = { 0x99, 0x57, 0xA4, 0x28 };
        private static readonly object s_lock = new object();
        private static List<string> s_details = new List<string>();

        /// <summary>Starts a scan; <paramref name="done"/> is called when the replies are collected.</summary>
        public static void triggerScan(int txFlags, int deviceType, int targetFlags, RcpCallback done, object state)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var found = new List<string>();
                int status = 0;
                try
                {
                    using (var udp = new UdpClient(0))
                    {
                        udp.EnableBroadcast = true;
                        var request = new byte[12];
                        Array.Copy(Magic, request, 4);
                        Array.Copy(Guid.NewGuid().ToByteArray(), 0, request, 4, 4);
                        int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                        request[10] = (byte)(port >> 8);
                        request[11] = (byte)port;
                        foreach (var target in Targets())
                        {
                            try { udp.Send(request, request.Length, new IPEndPoint(target, DiscoveryPort)); } catch (SocketException) { }
                        }
                        var end = DateTime.UtcNow.AddMilliseconds(ScanTime);
                        while (DateTime.UtcNow < end)
                        {
                            udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                            try
                            {
                                var from = new IPEndPoint(IPAddress.Any, 0);
                                var reply = udp.Receive(ref from);
                                string xml = Encoding.UTF8.GetString(reply);
                                if (!found.Contains(xml)) found.Add(xml);
                            }
                            catch (SocketException)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    status = 0x131;
                }
                lock (s_lock)
                {
                    s_details = found;
                }
                done?.Invoke(state, new RcpHeader { action = 1, status = status }, new RcpInputStream());
            });
        }

        /// <summary>XML device details of the last scan; null past the end.</summary>
        public static string getDeviceInfo(int index)
        {
            lock (s_lock)
            {
                return index >= 0 && index < s_details.Count ? s_details[index] : null;
            }
        }

        public static void releaseDetailBuffers()
        {
            lock (s_lock)
            {
                s_details = new List<string>();
            }
        }

        /// <summary>Sends an RCP+ command addressed by MAC address to all devices on the local networks.</summary>
        public static void setCommand(byte[] mac, ushort command, RcpOutputStream payload)
        {
            var body = payload?.ToArray() ?? new byte[0];
            var packet = new byte[4 + 6 + 2 + body.Length];
            Array.Copy(CommandMagic, packet, 4);
            Array.Copy(mac ?? new byte[6], 0, packet, 4, Math.Min(6, mac?.Length ?? 0));
            packet[10] = (byte)(command >> 8);
            packet[11] = (byte)command;
            Array.Copy(body, 0, packet, 12, body.Length);
            using (var udp = new UdpClient(0) { EnableBroadcast = true })
            {
                foreach (var target in Targets())
                {
                    try { udp.Send(packet, packet.Length, new IPEndPoint(target, DiscoveryPort)); } catch (SocketException) { }
                }
            }
        }

        private static IEnumerable<IPAddress> Targets()
        {
            var targets = new List<IPAddress>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus != OperationalStatus.Down))
            {
                foreach (var ua in nic.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || ua.IPv4Mask == null)
                    {
                        targets.Add(ua.Address);
                        continue;
                    }
                    var a = ua.Address.GetAddressBytes();
                    var m = ua.IPv4Mask.GetAddressBytes();
                    targets.Add(new IPAddress(a.Select((b, i) => (byte)(b | ~m[i])).ToArray()));
                }
            }
            return targets.Distinct();
        }
    }
}
