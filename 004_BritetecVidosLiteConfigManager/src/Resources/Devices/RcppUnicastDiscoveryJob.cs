/*
 * Builds the fixed 12-byte request that a unicast discovery job sends to its target. The request
 * carries the start of a GUID created per job and the port that replies should return to.
 */
using System;
using System.Buffers.Binary;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class RcppUnicastDiscoveryJob : UdpDeviceDiscoveryJob
    {
        readonly Guid m_scanId = Guid.NewGuid();

        public RcppUnicastDiscoveryJob(string ipAddressSrc, ushort srcPort, string targetHost, ushort targetPort) :
            base(ipAddressSrc, srcPort, targetHost, targetPort, false)
        {
            // RCP+ Packet: 4 bytes RCP+ Magic 99 57 A4 27, 4 bytes GUID first 4 bytes, 2 bytes reserved, 2 bytes src port
            m_requestBytes = new byte[4 + 4 + 2 + 2];
            m_requestBytes[0] = 0x99;
            m_requestBytes[1] = 0x57;
            m_requestBytes[2] = 0xA4;
            m_requestBytes[3] = 0x27;
            m_scanId.ToByteArray().Take(4).ToArray().CopyTo(m_requestBytes, 4);
            // Bytes 8 and 9 stay zero. A source port of 51758 (0xCA2E) is written as 0xCA, 0x2E.
            BinaryPrimitives.WriteUInt16BigEndian(m_requestBytes.AsSpan(10, 2), srcPort);
        }
    }
}
