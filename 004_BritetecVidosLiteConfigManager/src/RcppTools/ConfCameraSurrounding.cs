/*
 * The RCP+ record of the ground around the camera, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u32 | Mode
 * | 4 | i32 | Height above ground (mm)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCameraSurrounding : ConfBase, IValueView, IReflectionAware
    {
        public ConfCameraSurrounding(byte[] arr)
            : base(arr)
        {
        }

        public uint Mode => GetUInt(0, 4, ByteOrder.BigEndian);
        public int GroundHeight => GetInt(4, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Mode", "Mode" },
            { "Height above ground (mm)", "GroundHeight" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCameraSurrounding), new ConfCameraSurrounding(value));
        }
    }
}
