/*
 * Calibration tag: the camera height of the global calibration, given with a profile's
 * calibration. Payload: elevation in m (float).
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraGlobalElevation : CalibCameraTag
    {
        public CalibCameraGlobalElevation(byte[] data)
            : base(FullID.GlobalElevation, data, 4)
        {
        }

        public float Elevation { get { return GetFloat(0); } set { SetFloat(0, value); } }
    }
}
