/*
 * Calibration tag: the elements of a calibration (payload kept as the camera sends it).
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraCalibrationElements : CalibCameraTag
    {
        public CalibCameraCalibrationElements(byte[] data)
            : base(FullID.CalibrationElements, data, 0)
        {
        }
    }
}
