/*
 * Calibration tag: the configured orientation of the camera (see CalibCameraTag). Payload: tilt
 * source, tilt (float), roll source, roll (float), pan source, pan (float); angles in degrees.
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraOrientation : CalibCameraTag
    {
        public CalibCameraOrientation()
            : this(null)
        {
        }

        public CalibCameraOrientation(byte[] data)
            : base(FullID.Orientation, data, 15)
        {
        }

        public SourceInfo TiltAngleInfo { get { return (SourceInfo)Data[0]; } set { Data[0] = (byte)value; } }

        public float TiltAngle { get { return GetFloat(1); } set { SetFloat(1, value); } }

        public SourceInfo RollAngleInfo { get { return (SourceInfo)Data[5]; } set { Data[5] = (byte)value; } }

        public float RollAngle { get { return GetFloat(6); } set { SetFloat(6, value); } }

        public SourceInfo PanAngleInfo { get { return (SourceInfo)Data[10]; } set { Data[10] = (byte)value; } }

        public float PanAngle { get { return GetFloat(11); } set { SetFloat(11, value); } }
    }
}
