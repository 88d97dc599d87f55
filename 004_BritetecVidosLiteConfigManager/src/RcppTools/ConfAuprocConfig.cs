/*
 * A device's
 * audio processor configuration of one audio line (CONF_AUPROC_CONFIG). Layout assumed from the
 * page's use: byte 0 alarm on (bit 0), byte 1 reserved, then the trigger level of each of the 14
 * equalizer bands (0 = band off) and the sensitivity of each band. Bytes beyond are kept as read.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfAuprocConfig
    {
        public const int Bands = 14;
        private const int TriggerOffset = 2;
        private const int SensitivityOffset = TriggerOffset + Bands;
        private readonly byte[] m_data;

        public ConfAuprocConfig(byte[] data)
        {
            m_data = new byte[Math.Max(data.Length, SensitivityOffset + Bands)];
            Array.Copy(data, m_data, data.Length);
            AlarmOn = (m_data[0] & 0x01) != 0;
            Array.Copy(m_data, TriggerOffset, TriggerLevels, 0, Bands);
            Array.Copy(m_data, SensitivityOffset, Sensitivities, 0, Bands);
        }

        public bool AlarmOn { get; set; }

        public byte[] TriggerLevels { get; } = new byte[Bands];

        public byte[] Sensitivities { get; } = new byte[Bands];

        public byte[] CreateConfig()
        {
            byte[] ret = (byte[])m_data.Clone();
            ret[0] = (byte)(AlarmOn ? ret[0] | 0x01 : ret[0] & ~0x01);
            Array.Copy(TriggerLevels, 0, ret, TriggerOffset, Bands);
            Array.Copy(Sensitivities, 0, ret, SensitivityOffset, Bands);
            return ret;
        }
    }
}
