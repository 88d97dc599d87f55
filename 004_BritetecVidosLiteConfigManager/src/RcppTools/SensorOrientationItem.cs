/*
 * One record of the sensor
 * orientation (see ConfSensorOrientation). Payload: a list of big-endian u32 values, in degrees;
 * CurrentRoll holds two, the first is the current roll. Bytes that do not fill a u32 are ignored.
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class SensorOrientationItem : ConfBase
    {
        public SensorOrientationItem(SensorOrientationTagEn tag, byte[] payload)
            : base(payload)
        {
            Tag = tag;
            for (int i = 0; i + 4 <= payload.Length; i += 4)
            {
                Values.Add(GetUInt(i, 4, ByteOrder.BigEndian));
            }
        }

        public SensorOrientationTagEn Tag { get; }

        public List<uint> Values { get; } = new List<uint>();
    }
}
