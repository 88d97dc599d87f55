// Stand-in for networked RCP+ video devices: UDP discovery. Answers the 12-byte request (magic 99 57 A4 27 or
// 99 39 A4 27, reply port in bytes 10-11) with one XML device-details document per device.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RcppDeviceStandIn
{
    internal sealed class Discovery
    {
        private readonly UdpClient m_udp;
        private readonly List<StandInDevice> m_devices;

        internal Discovery(int port, List<StandInDevice> devices)
        {
            m_devices = devices;
            m_udp = new UdpClient();
            m_udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Binds to the loopback address only, so it answers discovery requests sent from this
            // machine alone; requests from other hosts never reach it.
            m_udp.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
        }

        internal void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "discovery" }.Start();
        }

        private void Run()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = m_udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (request.Length != 12 || request[0] != 0x99 || (request[1] != 0x57 && request[1] != 0x39) || request[2] != 0xA4 || request[3] != 0x27)
                    continue;
                int replyPort = (request[10] << 8) | request[11];
                var to = new IPEndPoint(from.Address, replyPort != 0 ? replyPort : from.Port);
                foreach (var device in m_devices)
                {
                    if (device.Rebooting) continue;
                    var reply = Encoding.UTF8.GetBytes(device.DiscoveryXml());
                    m_udp.Send(reply, reply.Length, to);
                }
            }
        }
    }
}
