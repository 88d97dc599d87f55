/*
 * Calibration tag: the camera's verdict on the calibration. Payload: one error code (Errors) per
 * byte.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraErrorDescription : CalibCameraTag
    {
        public enum Errors : byte
        {
            OutOfRange = 1,
            Inconsistent = 2,
            CalibrationIncomplete = 3,
            UnsuitableInformation = 4,
            InternalError = 5
        }

        public CalibCameraErrorDescription(byte[] data)
            : base(FullID.ErrorDescription, data, 0)
        {
        }

        public List<byte> ErrorTags()
        {
            return Data.ToList();
        }
    }
}
