// Replacement for the maker's RCP+ library (stand-in written from the program's callers): payload streams.
// Numbers are big-endian; P_STRING is UTF-8 and P_UNICODE UTF-16 big-endian, both NUL-terminated.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace MivoTra.VideoSystems.RcppNet.Wrapper
{
    public class RcpInputStream
    {
        private byte[] m_data = new byte[0];
        private int m_pos;
        private readonly ManualResetEvent m_done = new ManualResetEvent(false);

        public RcpInputStream()
        {
        }

        internal RcpInputStream(byte[] data)
        {
            Set(data);
        }

        /// <summary>Fills the stream with a reply payload and releases <see cref="wait"/>.</summary>
        internal void Set(byte[] data)
        {
            m_data = data ?? new byte[0];
            m_pos = 0;
            m_done.Set();
        }

        /// <summary>Status of the reply that filled this stream (synchronous sendRequest).</summary>
        internal int Status { get; set; }

        public void wait()
        {
            m_done.WaitOne();
        }

        public int available()
        {
            return m_data.Length - m_pos;
        }

        public int read(byte[] buffer, int offset, int count)
        {
            int n = Math.Min(count, available());
            Array.Copy(m_data, m_pos, buffer, offset, n);
            m_pos += n;
            return n;
        }

        private byte[] Take(int count)
        {
            if (available() < count)
                throw new EndOfStreamException("RCP+ payload too short");
            var b = new byte[count];
            read(b, 0, count);
            return b;
        }

        public bool readFlag()
        {
            return Take(1)[0] != 0;
        }

        public byte readOctet()
        {
            return Take(1)[0];
        }

        public ushort readUShort()
        {
            var b = Take(2);
            return (ushort)((b[0] << 8) | b[1]);
        }

        public int readInt()
        {
            var b = Take(4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public uint readULong()
        {
            return (uint)readInt();
        }

        public string readString()
        {
            int end = m_pos;
            while (end < m_data.Length && m_data[end] != 0) end++;
            string s = Encoding.UTF8.GetString(m_data, m_pos, end - m_pos);
            m_pos = Math.Min(m_data.Length, end + 1);
            return s;
        }

        public string readWString()
        {
            int end = m_pos;
            while (end + 1 < m_data.Length && (m_data[end] != 0 || m_data[end + 1] != 0)) end += 2;
            end = Math.Min(end, m_data.Length - ((m_data.Length - m_pos) & 1));
            string s = Encoding.BigEndianUnicode.GetString(m_data, m_pos, end - m_pos);
            m_pos = Math.Min(m_data.Length, end + 2);
            return s;
        }
    }

    public class RcpOutputStream
    {
        private readonly MemoryStream m_data = new MemoryStream();

        public RcpOutputStream()
        {
        }

        internal byte[] ToArray()
        {
            return m_data.ToArray();
        }

        public void write(byte[] buffer, int offset, int count)
        {
            m_data.Write(buffer, offset, count);
        }

        public void writeOctet(byte value)
        {
            m_data.WriteByte(value);
        }

        public void writeUShort(ushort value)
        {
            writeOctet((byte)(value >> 8));
            writeOctet((byte)value);
        }

        public void writeInt(int value)
        {
            writeUShort((ushort)(value >> 16));
            writeUShort((ushort)value);
        }

        public void writeULong(uint value)
        {
            writeInt((int)value);
        }

        public void writeString(string value)
        {
            var b = Encoding.UTF8.GetBytes(value ?? "");
            write(b, 0, b.Length);
            writeOctet(0);
        }

        public void writeWString(string value)
        {
            var b = Encoding.BigEndianUnicode.GetBytes(value ?? "");
            write(b, 0, b.Length);
            writeUShort(0);
        }
    }

    public class RcpOctet : RcpOutputStream
    {
        public RcpOctet(byte value) { writeOctet(value); }
    }

    public class RcpUShort : RcpOutputStream
    {
        public RcpUShort(ushort value) { writeUShort(value); }
    }

    public class RcpInt : RcpOutputStream
    {
        public RcpInt(int value) { writeInt(value); }
    }

    public class RcpULong : RcpOutputStream
    {
        public RcpULong(uint value) { writeULong(value); }
    }

    public class RcpString : RcpOutputStream
    {
        public RcpString(string value) { writeString(value); }
    }

    public class RcpWString : RcpOutputStream
    {
        public RcpWString(string value) { writeWString(value); }
    }
}
