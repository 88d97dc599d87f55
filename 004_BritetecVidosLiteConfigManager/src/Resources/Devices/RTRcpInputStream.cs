using Britetec.VidosLite.ConfigManager.RcppTools;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Reply payload as the RcppDevice callbacks read it (IRTRcpInputStream): the payload of an RCP+
    /// reply, or no payload for the answers the device makes up itself (timeouts, errors).
    /// </summary>
    public class RTRcpInputStream : IRTRcpInputStream
    {
        private readonly RcpInputStream m_ris;

        public RTRcpInputStream()
            : this(null)
        {
        }

        public RTRcpInputStream(RcpInputStream ris)
        {
            m_ris = ris ?? new RcpInputStream();
        }

        public int available() => m_ris.available();

        public int read(byte[] buffer, int index, int count) => m_ris.read(buffer, index, count);

        public byte readOctet() => m_ris.readOctet();

        public bool readFlag() => m_ris.readFlag();

        public ushort readUShort() => m_ris.readUShort();

        public ulong readULong() => m_ris.readULong();

        public int readInt() => m_ris.readInt();

        public string readWString() => m_ris.readWString();

        public string readString() => m_ris.readString();
    }
}
