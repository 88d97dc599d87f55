/*
 * The RCP+ record of which camera position values the device accepts, decoded for
 * the value view (RcppValueView). Layout (big-endian; a shorter value reads 0 for the missing fields):
 * | offset | type | field
 * | 0 | u8, 0 or 1 | Position supported
 * | 1 | u8, 0 or 1 | Orientation supported
 * | 2 | u8, 0 or 1 | Surrounding supported
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCameraPositionOptions : ConfBase, IValueView, IReflectionAware
    {
        public ConfCameraPositionOptions(byte[] arr)
            : base(arr)
        {
        }

        public bool PositionSupported => GetByte(0) != 0;
        public bool OrientationSupported => GetByte(1) != 0;
        public bool SurroundingSupported => GetByte(2) != 0;

        public string[,] VVItems => new string[,]
        {
            { "Position supported", "PositionSupported" },
            { "Orientation supported", "OrientationSupported" },
            { "Surrounding supported", "SurroundingSupported" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCameraPositionOptions), new ConfCameraPositionOptions(value));
        }
    }
}
