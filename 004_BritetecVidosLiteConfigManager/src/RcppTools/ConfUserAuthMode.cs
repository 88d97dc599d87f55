/*
 * The RCP+ record of how users sign in, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | Mode (bit mask)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfUserAuthMode : ConfBase, IValueView, IReflectionAware
    {
        public ConfUserAuthMode(byte[] arr)
            : base(arr)
        {
        }

        public uint Mode => GetUInt(0, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Mode (bit mask)", "Mode" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfUserAuthMode), new ConfUserAuthMode(value));
        }
    }
}
