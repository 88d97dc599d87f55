// Replacement for the maker's RCP+ library (stand-in written from the program's callers): the framing of
// rcpp:// (TCP, port 1756 by default). The program's files show no framing, so this one is defined here and
// used by the client and by the device stand-in (stubs/RcppDeviceStandIn) alike. All numbers big-endian:
//   u32 length of the rest | u32 opcode | u16 num | u32 session id | u8 action | u16 status | u32 request id | payload
// action: 0 request, 1 reply, 2 message (pushed by the device), 3 login ("user:password" UTF-8; the reply
// payload is one octet, the privilege level), 4 keep-alive.
using System;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RcppDeviceStandIn")]

namespace MivoTra.VideoSystems.RcppNet.Wrapper
{
    internal sealed class RcpFrame
    {
        internal const int ActionRequest = 0, ActionReply = 1, ActionMessage = 2, ActionLogin = 3, ActionKeepAlive = 4;
        private const int HeaderLength = 17;

        internal uint OpCode;
        internal ushort Num;
        internal uint SessionId;
        internal byte Action;
        internal ushort Status;
        internal uint RequestId;
        internal byte[] Payload = new byte[0];

        internal void WriteTo(Stream stream)
        {
            var payload = Payload ?? new byte[0];
            var b = new byte[4 + HeaderLength + payload.Length];
            Put(b, 0, (uint)(HeaderLength + payload.Length), 4);
            Put(b, 4, OpCode, 4);
            Put(b, 8, Num, 2);
            Put(b, 10, SessionId, 4);
            b[14] = Action;
            Put(b, 15, Status, 2);
            Put(b, 17, RequestId, 4);
            Array.Copy(payload, 0, b, 21, payload.Length);
            lock (stream)
            {
                stream.Write(b, 0, b.Length);
                stream.Flush();
            }
        }

        /// <summary>Reads one frame; null when the connection was closed.</summary>
        internal static RcpFrame ReadFrom(Stream stream)
        {
            var len = ReadExactly(stream, 4);
            if (len == null) return null;
            int n = (int)Get(len, 0, 4);
            if (n < HeaderLength || n > 64 * 1024 * 1024) throw new IOException("bad RCP+ frame length " + n);
            var b = ReadExactly(stream, n);
            if (b == null) return null;
            var f = new RcpFrame
            {
                OpCode = Get(b, 0, 4),
                Num = (ushort)Get(b, 4, 2),
                SessionId = Get(b, 6, 4),
                Action = b[10],
                Status = (ushort)Get(b, 11, 2),
                RequestId = Get(b, 13, 4),
                Payload = new byte[n - HeaderLength]
            };
            Array.Copy(b, HeaderLength, f.Payload, 0, f.Payload.Length);
            return f;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var b = new byte[count];
            int got = 0;
            while (got < count)
            {
                int r = stream.Read(b, got, count - got);
                if (r <= 0) return null;
                got += r;
            }
            return b;
        }

        private static void Put(byte[] b, int at, uint v, int size)
        {
            for (int i = size - 1; i >= 0; i--, v >>= 8) b[at + i] = (byte)v;
        }

        private static uint Get(byte[] b, int at, int size)
        {
            uint v = 0;
            for (int i = 0; i < size; i++) v = (v << 8) | b[at + i];
            return v;
        }
    }
}
