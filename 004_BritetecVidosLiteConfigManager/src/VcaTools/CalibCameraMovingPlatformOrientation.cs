/*
 * Calibration tag: the tilt of a moving (pan/tilt) platform as the camera reports it. Payload:
 * tilt (float, degrees 0..360).
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraMovingPlatformOrientation : CalibCameraTag
    {
        public CalibCameraMovingPlatformOrientation(byte[] data)
            : base(FullID.MovingPlatform, data, 4)
        {
        }

        public float TiltAngle { get { return GetFloat(0); } set { SetFloat(0, value); } }
    }
}
