/*
 * The RCP+ record of where the camera stands, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | i32 | Latitude (1/1000000 degree)
 * | 4 | i32 | Longitude (1/1000000 degree)
 * | 8 | i32 | Elevation (mm)
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCameraPosition : ConfBase, IValueView, IReflectionAware
    {
        public ConfCameraPosition(byte[] arr)
            : base(arr)
        {
        }

        public int Latitude => GetInt(0, 4, ByteOrder.BigEndian);
        public int Longitude => GetInt(4, 4, ByteOrder.BigEndian);
        public int Elevation => GetInt(8, 4, ByteOrder.BigEndian);

        public string[,] VVItems => new string[,]
        {
            { "Latitude (1/1000000 degree)", "Latitude" },
            { "Longitude (1/1000000 degree)", "Longitude" },
            { "Elevation (mm)", "Elevation" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCameraPosition), new ConfCameraPosition(value));
        }
    }
}
