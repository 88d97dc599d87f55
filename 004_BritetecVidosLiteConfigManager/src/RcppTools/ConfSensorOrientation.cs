/*
 * The sensor orientation of a video
 * input (0x0C39), as VideoInputFormat reads it: a sequence of tagged records (tag 2 bytes, a
 * SensorOrientationTagEn, payload length 2 bytes, big-endian; see TagLengthRecords), each one a
 * SensorOrientationItem. A tag given twice keeps the last record.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfSensorOrientation
    {
        public ConfSensorOrientation(byte[] value)
        {
            foreach (KeyValuePair<ushort, byte[]> record in TagLengthRecords.Read(value))
            {
                SensorOrientationTagEn tag = (SensorOrientationTagEn)record.Key;
                Items[tag] = new SensorOrientationItem(tag, record.Value);
            }
        }

        public Dictionary<SensorOrientationTagEn, SensorOrientationItem> Items { get; } = new Dictionary<SensorOrientationTagEn, SensorOrientationItem>();
    }
}
