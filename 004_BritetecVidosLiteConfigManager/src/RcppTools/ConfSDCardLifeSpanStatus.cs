/*
 * The RCP+ record of the wear of the SD card, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | Life span used (%)
 * | 4 | u32 | Status (0 good, 1 worn, 2 end of life)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfSDCardLifeSpanStatus : ConfBase, IValueView, IReflectionAware
    {
        public ConfSDCardLifeSpanStatus(byte[] arr)
            : base(arr)
        {
        }

        public uint LifeSpanUsed => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint Status => GetUInt(4, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Life span used (%)", "LifeSpanUsed" },
            { "Status (0 good, 1 worn, 2 end of life)", "Status" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfSDCardLifeSpanStatus), new ConfSDCardLifeSpanStatus(value));
        }
    }
}
