/*
 * One camera sequence (salvo) of
 * the IP matrix keyboard (ConfKbdConfig record tagged ConfTagCode.ConfKbdConfgSalvo2). Record
 * payload, big-endian: key (2), dwell time in seconds (2), two option bytes kept as given, then
 * the keys of the cameras shown in turn (2 each).
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds one salvo record and converts it both ways. The byte[] constructor parses a payload,
    /// GetPayload writes it back high byte first, and GetValueViewItems parses a value and lists
    /// the key, the duration and the camera keys joined with commas. The two option bytes are never
    /// exposed; they are only carried from input to output. A null payload, or one shorter than 6
    /// bytes, leaves Key, Duration and the options at 0 and the camera list empty.
    /// </summary>
    public class ConfKbdConfigSalvo2
    {
        private readonly byte m_option1;
        private readonly byte m_option2;

        /// <summary>
        /// This constructor leaves CameraTableKeys empty, so camera keys must be added before
        /// GetPayload is called.
        /// </summary>
        public ConfKbdConfigSalvo2(ushort duration, byte option1, byte option2, ushort key)
        {
            Duration = duration;
            m_option1 = option1;
            m_option2 = option2;
            Key = key;
        }

        public ConfKbdConfigSalvo2(byte[] payload)
        {
            if (payload == null || payload.Length < 6)
            {
                return;
            }
            Key = ConvertArray.ToUInt16(payload, 0);
            Duration = ConvertArray.ToUInt16(payload, 2);
            m_option1 = payload[4];
            m_option2 = payload[5];
            // The bound drops a trailing odd byte: a 9-byte payload gives one camera key from
            // bytes 6 and 7, and byte 8 is ignored.
            for (int pos = 6; pos + 2 <= payload.Length; pos += 2)
            {
                CameraTableKeys.Add(ConvertArray.ToUInt16(payload, pos));
            }
        }

        public ushort Key { get; set; }

        public ushort Duration { get; set; }

        public List<ushort> CameraTableKeys { get; set; } = new List<ushort>();

        public byte[] GetPayload()
        {
            // The byte casts keep the low 8 bits, so a Key of 0x0102 is written as 0x01, 0x02.
            List<byte> b = new List<byte> { (byte)(Key >> 8), (byte)Key, (byte)(Duration >> 8), (byte)Duration, m_option1, m_option2 };
            foreach (ushort k in CameraTableKeys)
            {
                b.Add((byte)(k >> 8));
                b.Add((byte)k);
            }
            return b.ToArray();
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfKbdConfigSalvo2 s = new ConfKbdConfigSalvo2(value);
            return new List<ValueViewItem>
            {
                new ValueViewItem("Key", s.Key),
                new ValueViewItem("Duration", s.Duration),
                new ValueViewItem("Cameras", string.Join(",", s.CameraTableKeys)),
            };
        }
    }
}
