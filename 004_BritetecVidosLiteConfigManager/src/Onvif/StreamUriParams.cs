/*
 * The stream set-ups OnvifDevice
 * offers for GetStreamUri: Media2 names a protocol (ONVIF Media2 "RtspOverHttp", "RtspUnicast",
 * "RtspMulticast", "RTSP"), Media (version 1) a stream type and a transport protocol, written as
 * "StreamType|Protocol" (ProtocolAndStream) in the choice lists.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// Fixed sets of stream set-ups. Each entry pairs a display name with the values sent to the
    /// device.
    /// </summary>
    public static class StreamUriParams
    {
        /// <summary>
        /// Name is the text shown in a list. Protocol is the value sent to Media2.
        /// </summary>
        public class Media2Item
        {
            public Media2Item(string name, string protocol)
            {
                Name = name;
                Protocol = protocol;
            }

            public string Name { get; }
            public string Protocol { get; }
        }

        /// <summary>
        /// Name is the display text. Stream and Protocol are the two values of a Media (version 1)
        /// request.
        /// </summary>
        public class MediaItem
        {
            public MediaItem(string name, string stream, string protocol)
            {
                Name = name;
                Stream = stream;
                Protocol = protocol;
            }

            public string Name { get; }
            /// <summary>RTP-Unicast or RTP-Multicast</summary>
            public string Stream { get; }
            /// <summary>UDP, TCP, RTSP or HTTP</summary>
            public string Protocol { get; }
            /// <summary>
            /// For example, RTP_UDP_Unicast gives "RTP-Unicast|UDP". This is the form that
            /// CMedia.ParseProtocolAndStream takes back.
            /// </summary>
            public string ProtocolAndStream => Stream + "|" + Protocol;
        }

        /// <summary>
        /// Only the Protocol strings differ in kind, e.g. "RTSP" is shown as "RTSP over TCP".
        /// </summary>
        public static class Media2
        {
            public static readonly Media2Item RtspOverHttp = new Media2Item("RTSP over HTTP", "RtspOverHttp");
            public static readonly Media2Item RtspUnicast = new Media2Item("RTSP unicast", "RtspUnicast");
            public static readonly Media2Item RtspMulticast = new Media2Item("RTSP multicast", "RtspMulticast");
            public static readonly Media2Item RTSP = new Media2Item("RTSP over TCP", "RTSP");
        }

        public static class Media
        {
            public static readonly MediaItem RTP_RTSP_HTTP_TCP_Unicast = new MediaItem("RTP/RTSP/HTTP/TCP unicast", "RTP-Unicast", "HTTP");
            public static readonly MediaItem RTP_RTSP_TCP_Unicast = new MediaItem("RTP/RTSP/TCP unicast", "RTP-Unicast", "RTSP");
            public static readonly MediaItem RTP_UDP_Unicast = new MediaItem("RTP/UDP unicast", "RTP-Unicast", "UDP");
            public static readonly MediaItem RTP_RTSP_HTTP_TCP_Multicast = new MediaItem("RTP/RTSP/HTTP/TCP multicast", "RTP-Multicast", "HTTP");
            public static readonly MediaItem RTP_RTSP_TCP_Multicast = new MediaItem("RTP/RTSP/TCP multicast", "RTP-Multicast", "RTSP");
            public static readonly MediaItem RTP_UDP_Multicast = new MediaItem("RTP/UDP multicast", "RTP-Multicast", "UDP");

            /// <summary>
            /// The six entries give six different "StreamType|Protocol" texts, so a lookup can
            /// match at most one of them.
            /// </summary>
            internal static readonly MediaItem[] All =
            {
                RTP_RTSP_HTTP_TCP_Unicast, RTP_RTSP_TCP_Unicast, RTP_UDP_Unicast, RTP_RTSP_HTTP_TCP_Multicast, RTP_RTSP_TCP_Multicast, RTP_UDP_Multicast,
            };
        }

        public static class CMedia
        {
            /// <summary>the Media set-up written as "StreamType|Protocol"; null when it is none of them</summary>
            public static MediaItem ParseProtocolAndStream(string protocolAndStream)
            {
                // The == comparison is ordinal and case-sensitive, so "rtp-unicast|udp" matches
                // nothing.
                foreach (MediaItem item in Media.All)
                {
                    if (item.ProtocolAndStream == protocolAndStream)
                    {
                        return item;
                    }
                }
                // Unknown text, including null or empty, ends here.
                return null;
            }
        }
    }
}
