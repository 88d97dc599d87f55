/*
 * The RCP+ record of the measured bit rate of a stream, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | Average bit rate (kbps)
 * | 4 | u32 | Peak bit rate (kbps)
 * | 8 | u32 | Period (s)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfBitrateStatistics : ConfBase, IValueView, IReflectionAware
    {
        public ConfBitrateStatistics(byte[] arr)
            : base(arr)
        {
        }

        public uint AverageBitrate => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint PeakBitrate => GetUInt(4, 4, ByteOrder.BigEndian);
        public uint Period => GetUInt(8, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Average bit rate (kbps)", "AverageBitrate" },
            { "Peak bit rate (kbps)", "PeakBitrate" },
            { "Period (s)", "Period" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfBitrateStatistics), new ConfBitrateStatistics(value));
        }
    }
}
