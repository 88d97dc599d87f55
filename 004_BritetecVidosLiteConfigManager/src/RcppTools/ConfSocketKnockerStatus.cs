/*
 * The RCP+ record of the port knocking guard, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | State (0 off, 1 listening, 2 open)
 * | 4 | u32 | Remaining open time (s)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfSocketKnockerStatus : ConfBase, IValueView, IReflectionAware
    {
        public ConfSocketKnockerStatus(byte[] arr)
            : base(arr)
        {
        }

        public uint State => GetUInt(0, 4, ByteOrder.BigEndian);
        public uint OpenTime => GetUInt(4, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "State (0 off, 1 listening, 2 open)", "State" },
            { "Remaining open time (s)", "OpenTime" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfSocketKnockerStatus), new ConfSocketKnockerStatus(value));
        }
    }
}
