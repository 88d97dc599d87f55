/*
 * Calibration tag: the orientation the camera's own sensor measures. Payload: tilt, roll
 * (floats, degrees 0..360).
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraSensorOrientationInfo : CalibCameraTag
    {
        public CalibCameraSensorOrientationInfo(byte[] data)
            : base(FullID.SensorInfo, data, 8)
        {
        }

        public float TiltAngle { get { return GetFloat(0); } set { SetFloat(0, value); } }

        public float RollAngle { get { return GetFloat(4); } set { SetFloat(4, value); } }
    }
}
