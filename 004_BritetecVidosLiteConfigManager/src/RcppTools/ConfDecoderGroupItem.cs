/*
 * One decoder of an IP matrix
 * decoder group (see ConfDecoderGroup): its IPv4 address, the screens it drives and the most it
 * can drive, and per screen (1 to 4) the first monitor key and the number of monitors.
 * Record, big-endian: IPv4 (4), screens (1), max screens (1), then 4 x (start key 2, max number 2).
 */
using System.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfDecoderGroupItem
    {
        public const int ScreenSlots = 4;
        public const int Size = 6 + ScreenSlots * 4;

        private readonly ushort[] m_startKey = new ushort[ScreenSlots];
        private readonly ushort[] m_maxNumber = new ushort[ScreenSlots];

        /// <summary>An empty decoder (address 0.0.0.0) that may drive up to maxScreens screens.</summary>
        public ConfDecoderGroupItem(int maxScreens)
        {
            IP = "0.0.0.0";
            MaxScreens = (byte)maxScreens;
        }

        public ConfDecoderGroupItem(byte[] value, int pos)
        {
            IP = new IPAddress(new[] { value[pos], value[pos + 1], value[pos + 2], value[pos + 3] }).ToString();
            Screens = value[pos + 4];
            MaxScreens = value[pos + 5];
            for (int i = 0; i < ScreenSlots; i++)
            {
                m_startKey[i] = ConvertArray.ToUInt16(value, pos + 6 + i * 4);
                m_maxNumber[i] = ConvertArray.ToUInt16(value, pos + 8 + i * 4);
            }
        }

        public string IP { get; set; }

        public byte Screens { get; set; }

        public byte MaxScreens { get; set; }

        /// <summary>Screens count from 1; a screen outside 1 to 4 has key 0.</summary>
        public int GetMonitorStartKey(int screen)
        {
            return screen >= 1 && screen <= ScreenSlots ? m_startKey[screen - 1] : 0;
        }

        public int GetMonitorMaxNumber(int screen)
        {
            return screen >= 1 && screen <= ScreenSlots ? m_maxNumber[screen - 1] : 0;
        }

        public void SetMonitorStartKey(int screen, ushort key)
        {
            if (screen >= 1 && screen <= ScreenSlots)
            {
                m_startKey[screen - 1] = key;
            }
        }

        public void SetMonitorMaxNumber(int screen, ushort number)
        {
            if (screen >= 1 && screen <= ScreenSlots)
            {
                m_maxNumber[screen - 1] = number;
            }
        }

        internal void CopyTo(byte[] arr, int pos)
        {
            IPAddress ip;
            byte[] b = IPAddress.TryParse(IP ?? string.Empty, out ip) && ip.GetAddressBytes().Length == 4 ? ip.GetAddressBytes() : new byte[4];
            System.Array.Copy(b, 0, arr, pos, 4);
            arr[pos + 4] = Screens;
            arr[pos + 5] = MaxScreens;
            for (int i = 0; i < ScreenSlots; i++)
            {
                arr[pos + 6 + i * 4] = (byte)(m_startKey[i] >> 8);
                arr[pos + 7 + i * 4] = (byte)m_startKey[i];
                arr[pos + 8 + i * 4] = (byte)(m_maxNumber[i] >> 8);
                arr[pos + 9 + i * 4] = (byte)m_maxNumber[i];
            }
        }
    }
}
