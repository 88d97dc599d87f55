/*
 * Calibration tag: a focal length in mm, configured (tag 4130, the one a new tag gets) or the
 * camera's internal one (tag 4194). Payload: source, focal length (float).
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraFocalLength : CalibCameraTag
    {
        public CalibCameraFocalLength()
            : this(FullID.FocalLength, null)
        {
        }

        public CalibCameraFocalLength(uint id, byte[] data)
            : base(id, data, 5)
        {
        }

        public SourceInfo Info { get { return (SourceInfo)Data[0]; } set { Data[0] = (byte)value; } }

        public float FocalLength { get { return GetFloat(1); } set { SetFloat(1, value); } }
    }
}
