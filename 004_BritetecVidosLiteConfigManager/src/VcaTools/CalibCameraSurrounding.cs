/*
 * Calibration tag: the height of the camera above the ground plane in m. Payload: source,
 * elevation (float).
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraSurrounding : CalibCameraTag
    {
        public CalibCameraSurrounding()
            : this(null)
        {
        }

        public CalibCameraSurrounding(byte[] data)
            : base(FullID.Surrounding, data, 5)
        {
        }

        public SourceInfo ElevationInfo { get { return (SourceInfo)Data[0]; } set { Data[0] = (byte)value; } }

        public float Elevation { get { return GetFloat(1); } set { SetFloat(1, value); } }
    }
}
