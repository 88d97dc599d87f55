/*
 * Wraps a library RTP streamer for one camera sub-device and forwards its H264 payloads to a
 * caller-supplied delegate. The constructor builds the streamer from the camera URL, subscribes
 * the receiver callback, requests a TCP video connection with a fixed set of codec flags, and
 * registers teardown on a linked cancellation token. Incoming payloads are copied into new arrays;
 * payloads of other types, and any that arrive after cancellation, are dropped. ConnectCallback
 * only logs whether the connection came online. Dispose cancels the linked token, which runs the
 * teardown registered in the constructor.
 */
using System;
using System.Threading;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

internal class RtpStreamer : IDisposable
{
    private Action<byte[]> m_onData;
    private Britetec.RcpPlus.RtpStreamer m_streamer;
    private readonly CancellationTokenSource m_cts;
    private readonly CancellationToken m_cancellationToken;
    private long m_callbackID;

    private const int defaultTimeout = 5000;

    private static byte[] s_empty = [];

    public RtpStreamer(ISubDevice camera, byte coder, bool metadata, Action<byte[]> onData, CancellationToken cancellationToken)
    {
        m_onData = onData;
        // The linked source lets either the caller's token or this object's Dispose trigger the
        // same teardown.
        m_cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        m_cancellationToken = m_cts.Token;
        // m_streamer is assigned inside the delegate passed to Use, and the next line dereferences
        // it, so that delegate must have run by the time Use returns.
        camera.URL.Use(u => { m_streamer = new Britetec.RcpPlus.RtpStreamer(u, (ushort)camera.ID); });

        m_callbackID = m_streamer.subscribeReceiverCallback(RtpStreamerCallback, this, true);

        // With metadata off this is 0x0008|0x8000|0x0002|0x0004|0x0200 = 0x820E; the Vca bit below
        // makes it 0x824E.
        var flags = Flags.Tcp | Flags.RelativeCoderAdressing | Flags.Mpeg4 | Flags.Mpeg2 | Flags.H264;
        if (metadata)
        {
            flags |= Flags.Vca;
        }

        // Every Flags value fits in 16 bits (the highest is 0x8000), so the cast through ushort
        // keeps all the bits.
        m_streamer.connectVideo(defaultTimeout, (ConnectFlags)(ushort)flags, coder, 0, ConnectChannels.PrimaryVideoWriter, ConnectCallback, this);

        // handle close
        m_cancellationToken.Register(() =>
        {
            m_streamer.unsubscribeReceiverCallback(m_callbackID);
            m_streamer.disconnectVideo();
            m_streamer.disconnect();
            m_streamer.Dispose();
            Dispose();
        });
    }

    private void RtpStreamerCallback(object @object, RtpPayloadType type, RcpInputStream payload)
    {
        // Do not do any further access device info from here.
        if (m_cancellationToken.IsCancellationRequested)
        {
            return;
        }

        if (type != RtpPayloadType.H264)
        {
            return;
        }


        // A payload with zero available bytes is logged as a video timeout and not forwarded.
        var available = payload.available();
        if (available == 0)
        {
            CmLog.Log(LoggingCategory.RTPStreaming, $"Video timeout");
            return;
        }

        // Each frame is copied into a new array, so the delegate owns the data it receives.
        var data = new byte[available];
        payload.read(data, 0, available);
        CmLog.Log(LoggingCategory.RTPStreaming, $"RAW Frame {available} bytes");

        m_onData?.Invoke(data);
    }

    private void ConnectCallback(object @object, RcpHeader hdr, RcpInputStream payload)
    {
        var available = payload.available();
        // The success path reads four ints, which needs 16 bytes; shorter payloads are logged and
        // ignored.
        if (available < 16)
        {
            CmLog.Log(LoggingCategory.RTPStreaming, $"ConnectCallback invalid length: {available} bytes");
            return;
        }

        if (hdr.status == 0)
        {
            payload.readInt(); // port
            payload.readInt(); // result
            payload.readInt(); // receiveId
            // The connection counts as online only when the header status is 0 and the fourth int
            // is nonzero; every other case falls through to "Connection Failed".
            if (payload.readInt() != 0) // senderId
            {
                CmLog.Log(LoggingCategory.RTPStreaming, $"Connection Online");
                return;
            }
        }

        CmLog.Log(LoggingCategory.RTPStreaming, $"Connection Failed");
    }

    [Flags]
    private enum Flags
    {
        Substitute = 0x0001,
        Mpeg4 = 0x0002,
        Mpeg2 = 0x0004,
        Tcp = 0x0008,
        Hdd = 0x0010,
        ForceUnicast = 0x0020,
        Vca = 0x0040,
        H264 = 0x0200,
        Jpeg = 0x0400,
        Request16BitAudio = 0x0800,
        AAC = 0x1000,
        H265 = 0x2000,
        HighPriority = 0x4000,
        RelativeCoderAdressing = 0x8000
    }


    /// <summary>
    /// The IsCancellationRequested check matters when Dispose runs again from the cancellation
    /// callback, because by then the token is already cancelled.
    /// </summary>
    public void Dispose()
    {
        if (!m_cts.IsCancellationRequested)
        {
            m_cts.Cancel();
        }
        m_cts.Dispose();
    }
}
