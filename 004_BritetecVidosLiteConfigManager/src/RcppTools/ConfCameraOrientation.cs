/*
 * The RCP+ record of where the camera looks, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | i32 | Azimuth (1/100 degree)
 * | 4 | i32 | Tilt (1/100 degree)
 * | 8 | i32 | Roll (1/100 degree)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCameraOrientation : ConfBase, IValueView, IReflectionAware
    {
        public ConfCameraOrientation(byte[] arr)
            : base(arr)
        {
        }

        public int Azimuth => GetInt(0, 4, ByteOrder.BigEndian);
        public int Tilt => GetInt(4, 4, ByteOrder.BigEndian);
        public int Roll => GetInt(8, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Azimuth (1/100 degree)", "Azimuth" },
            { "Tilt (1/100 degree)", "Tilt" },
            { "Roll (1/100 degree)", "Roll" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCameraOrientation), new ConfCameraOrientation(value));
        }
    }
}
