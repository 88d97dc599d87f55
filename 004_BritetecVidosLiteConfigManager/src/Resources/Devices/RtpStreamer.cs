/*
 * Wraps the library RTP streamer for one camera sub-device. It connects over TCP asking for JPEG
 * video, plus metadata if requested, then copies each JPEG payload into a new array and passes it
 * to onData. Its lifetime hangs on one linked cancellation source. Cancelling the caller's token,
 * or calling Dispose, runs the registered cleanup that unsubscribes, disconnects and disposes the
 * library streamer.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using System;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Ensures one instace per RTP connection.
    /// Multiple calls of 'connectVideo' cause to close all older sessions on the same camera.
    /// </summary>
    internal class RtpStreamer : IDisposable
    {
        private static readonly byte[] s_empty = [];
        private readonly Action<byte[]> m_onData;
        private MivoTra.VideoSystems.RcppNet.Wrapper.RtpStreamer m_streamer;
        private readonly CancellationTokenSource m_cts;
        private readonly CancellationToken m_cancellationToken;
        private readonly long m_callbackID;

        /// <summary>
        /// This timeout cause a hard disconnect when there are no data in X seconds.
        /// </summary>
        private const int defaultTimeout = 5000;

        public RtpStreamer(ISubDevice camera, byte coder, bool metadata, Action<byte[]> onData, CancellationToken cancellationToken)
        {
            m_onData = onData;
            m_cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            m_cancellationToken = m_cts.Token;

            // connect to the camera
            camera.URL.Use(u =>
            {
                // The streamer is assigned inside the URL callback, and the subscribe call below
                // relies on it being set by then.
                m_streamer = new MivoTra.VideoSystems.RcppNet.Wrapper.RtpStreamer(u, (ushort)camera.ID);
            });
            m_callbackID = m_streamer.subscribeReceiverCallback(RtpStreamerCallback, this, true);

            // Without metadata the flags are 0x08 | 0x400 = 0x408. With metadata, 0x40 is added
            // for 0x448, which fits the ushort cast below.
            Flags flags = Flags.Tcp;

            flags |= Flags.Jpeg;
            if (metadata)
            {
                flags |= Flags.Vca;
            }

            // ConnectCallback only logs the outcome, so a failed connect is not passed back to the
            // caller.
            m_streamer.connectVideo(defaultTimeout, (ConnectFlags)(ushort)flags, coder, ConnectChannels.Alarminfo, ConnectChannels.Video_Low, ConnectCallback, this);

            // Auto cleanup
            m_cancellationToken.Register(() =>
            {
                m_streamer.unsubscribeReceiverCallback(m_callbackID);
                m_streamer.disconnectVideo();
                m_streamer.disconnect();// calls the base class disconnect
                m_streamer.Dispose();
                Dispose();
            });
        }

        private void RtpStreamerCallback(object @object, RtpPayloadType type, RcpInputStream payload)
        {
            // Payloads that arrive after cancellation are dropped, so onData is not called once
            // cleanup has begun.
            if (m_cancellationToken.IsCancellationRequested) return;

            if (type == RtpPayloadType.Jpeg)
            {
                // Only JPEG payloads are forwarded. An empty one is logged as a timeout and
                // ignored.
                int length = payload.available();
                if (length == 0)
                {
                    CmLog.Log(LoggingCategory.RTPStreaming, "Video timeout");
                    return;
                }

                byte[] data = new byte[length];
                payload.read(data, 0, length);
                CmLog.Log(LoggingCategory.RTPStreaming, $"RAW Frame {length} bytes");

                m_onData?.Invoke(data);
            }
        }

        private void ConnectCallback(object @object, IRcpHeader hdr, RcpInputStream payload)
        {
            // The reply holds four 4-byte integers, so at least 16 bytes are needed. The first
            // three integers are read only to reach the fourth, which is the connection state.
            const int headerLength = 16;
            var length = payload.available();

            if (length < headerLength)
            {
                CmLog.Log(LoggingCategory.RTPStreaming, $"ConnectCallback invalid length: {length} bytes");
                return;
            }

            // Success needs status 0 and a non-zero connection state. Every other case falls
            // through to the failure log.
            if (hdr.status == 0)
            {
                var bandwidth = payload.readInt();
                var size = payload.readInt();
                var hddPlayback = payload.readInt();

                var connectionState = payload.readInt();
                if (connectionState != 0)
                {
                    CmLog.Log(LoggingCategory.RTPStreaming, "Connection Online");
                    return;
                }
            }

            CmLog.Log(LoggingCategory.RTPStreaming, "Connection Failed");
        }

        public void Dispose()
        {
            // Cancel runs the registered cleanup, which calls Dispose again. By then cancellation
            // is already requested, so the inner call skips Cancel and only disposes the source.
            if (!m_cts.IsCancellationRequested)
            {
                m_cts.Cancel();
            }
            m_cts.Dispose();
        }

        private enum Flags : int
        {
            Substitute = 0x01,
            Mpeg4 = 0x02,
            Mpeg2 = 0x04,
            Tcp = 0x08,
            Hdd = 0x10,
            ForceUnicast = 0x20,
            Vca = 0x40,
            H264 = 0x200,
            Jpeg = 0x400,
            Request16BitAudio = 0x800,
            AAC = 0x1000,
            H265 = 0x2000,

            HighPriority = 0x4000,
            RelativeCoderAdressing = 0x8000
        }
    }
}
