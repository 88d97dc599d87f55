// Replacement for the maker's RCP+ library (stand-in written from the program's callers): live video.
// Video is a plain stand-in: connectVideo asks nothing of the device and answers that no video connection
// is available (status 0x90, read not supported); no frames are delivered.
using System.Collections.Concurrent;
using System.Threading;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace MivoTra.VideoSystems.RcppNet.Wrapper
{
    [System.Flags]
    public enum ConnectFlags : ushort
    {
        None = 0
    }

    public enum ConnectChannels
    {
        PrimaryVideoWriter = 1,
        Alarminfo = 2,
        Video_Low = 3
    }

    public enum RtpPayloadType
    {
        H264 = 1,
        Jpeg = 2
    }

    public delegate void RtpReceiverCallback(object state, RtpPayloadType type, RcpInputStream payload);

    public class RtpStreamer : RcpClient, System.IDisposable
    {
        private readonly ConcurrentDictionary<long, RtpReceiverCallback> m_receivers = new ConcurrentDictionary<long, RtpReceiverCallback>();
        private long m_nextId;

        public RtpStreamer(string url, ushort line)
            : base(url, null, 0, 0)
        {
        }

        public long subscribeReceiverCallback(RtpReceiverCallback callback, object state, bool reserved)
        {
            long id = Interlocked.Increment(ref m_nextId);
            m_receivers[id] = callback;
            return id;
        }

        public void unsubscribeReceiverCallback(long id)
        {
            m_receivers.TryRemove(id, out _);
        }

        public void connectVideo(int timeout, ConnectFlags flags, byte coder, ConnectChannels channel, ConnectChannels secondary, RcpCallback callback, object state)
        {
            ThreadPool.QueueUserWorkItem(_ => callback?.Invoke(state, new RcpHeader { action = 1, status = 0x90 }, new RcpInputStream(new byte[16])));
        }

        public void disconnectVideo()
        {
        }

        public void Dispose()
        {
            m_receivers.Clear();
            disconnect();
        }
    }
}
