/*
 * Decodes a device's binary list of active streams into ActiveConnection objects. The buffer is
 * read as fixed 24-byte records. Each record gives an IPv4 address, coder and line numbers, a
 * codec bit mask that GetCoding turns into a name, a session ID and an optional port appended to
 * the address. A null, empty or wrongly sized buffer yields an empty list.
 */
using System;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds information about active connections to a coder or decoder.
    /// </summary>
    public class ActiveConnectionList
	{
		/// <remarks>
		/// List containing each active connection
		/// </remarks>
		private readonly ArrayList m_activeConnections = new ArrayList();

		/// <summary>
		/// Gets the list of active connections
		/// </summary>
		public ArrayList ActiveConnections => m_activeConnections;

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="ActiveConnectionList"/> class.
		/// </summary>
		/// <param name="arr">Byte array containing the list</param>
        public ActiveConnectionList(byte[] arr)
		{
			if (arr == null || arr.Length == 0) {
                return;
			}

            int count = arr.Length / 24;

            // The whole buffer is rejected unless its length is an exact multiple of 24: 48 bytes
            // give two records, while 50 bytes give count 2, 2 * 24 = 48 ≠ 50, and none.
            if (count * 24 != arr.Length)
            {
                return;
            }

            int offset = 0;

			for (int i = 0; i < count; i++)
			{
				// Bytes 0–3 become the dotted address in buffer order, so bytes a, b, c, d give
				// a.b.c.d.
				string address = arr[offset].ToString();
				address = address + "." + arr[offset + 1];
				address = address + "." + arr[offset + 2];
				address = address + "." + arr[offset + 3];

                // Coder and line are single bytes widened to ushort, so they range 0–255.
                ushort coder = arr[offset + 4];
                ushort line = arr[offset + 5];

                // Bytes 6–7 hold the codec mask and 8–11 the session ID; bytes 12–13 and 16–23 are
                // not read.
                string coding = GetCoding(ConvertArray.ToUInt16(arr, offset + 6));
                uint sessionID = ConvertArray.ToUInt32(arr, offset + 8);
                // Bytes 14–15 form the port high byte first: 0x1F, 0x90 gives 31 * 256 + 144 =
                // 8080, and 0 adds no port suffix.
                int port = arr[offset + 14] * 256 + arr[offset + 15];

                if (port != 0)
				{
					address = address + ":" + Convert.ToString(port);
				}
                
                m_activeConnections.Add(new ActiveConnection(address, coder, line, coding, sessionID));
                offset += 24;
			}
		}

		/// <summary>
		/// Translates the VIDEO_CODEC_TYPE into a readable string
		/// </summary>
		/// <param name="val">VIDEO_CODEC_TYPE</param>
		/// <returns>Readable codec name, or an empty string if no known bit is set</returns>
		/// <remarks> bit 0: MPEG-2 element stream (VES)
		///  bit 1: MPEG-2 Program Stream (PRG)
		///  bit 2: MPEG-4 element stream (VES)
		///  bit 8: H.264 element stream (VES) (AVC)
		///  bit 9: JPEG
		///  bit 10: Transcoder
		///  bit 11: H.265 element stream (VES) (HEVC)
		/// </remarks>
		private string GetCoding(uint val)
		{
			// Bits are tested in the listed order and the first set one wins, so a mask with bits
			// 0 and 8 set (0x0101) gives MPEG2 VES, not H.264.
			BitArrayUInt32 bits = new BitArrayUInt32(val);

            if (bits.Get(0))
			{
				return "MPEG2 VES";
			}
			else if (bits.Get(1))
			{
				return "MPEG2 PRG";
			}
			else if (bits.Get(2))
			{
				return "MPEG4";
			}
			else if (bits.Get(8))
			{
				return "H.264";
			}
			else if (bits.Get(9))
			{
				return "JPEG";
			}
			else if (bits.Get(10))
			{
				return "Transcoder";
			}
			else if (bits.Get(11))
            {
                return "H.265";
            }

            // Covers zero and masks with only other bits set, such as bit 3 alone.
            return "";
		}
	}

	/// <summary>
	/// Contains information about a single active connection
	/// </summary>
	public class ActiveConnection
    {
		private string m_ipAddress = "";
		private ushort m_coder;
		private ushort m_line;
        private string m_coding = "";
        private uint m_sessionID;

        /// <summary>
        /// Gets/Sets the destination IP and port address in format  xxx.xxx.xxx.xxx:portnr.
        /// </summary>
        public string IpAddress
		{
			get
			{
				return m_ipAddress;
			}
			set
			{
				m_ipAddress = value;
			}
		}

		/// <summary>
		/// Gets/Sets the coder number
		/// </summary>
		public ushort Coder
		{
			get
			{
				return m_coder;
			}
			set
			{
				m_coder = value;
			}
		}

		/// <summary>
		/// Gets/Sets the line number
		/// </summary>
		public ushort Line
		{
			get
			{
				return m_line;
			}
			set
			{
				m_line = value;
			}
		}

		/// <summary>
		/// Gets the coding
		/// </summary>
		public string Coding => m_coding;

		/// <summary>
		/// Gets/Sets the session ID
		/// </summary>
		public uint SessionID
		{
			get
			{
				return m_sessionID;
			}
			set
			{
				m_sessionID = value;
			}
		}

		/// <summary>
		/// Leaves the address and coding empty and the numbers zero; Coding has no setter, so only
		/// the other constructor can fill it.
		/// </summary>
		public ActiveConnection() { }

		public ActiveConnection(string ipAddress, ushort coder, ushort line, string coding, uint sessionID)
		{
			m_ipAddress = ipAddress;
			m_coder = coder;
			m_line = line;
			m_coding = coding;
			m_sessionID = sessionID;
		}
	}
}
