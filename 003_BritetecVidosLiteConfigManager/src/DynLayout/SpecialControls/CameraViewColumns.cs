/*
 * Fixed column positions, zero to three, for a camera view.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    internal enum CameraViewColumns
    {
        INDEX = 0,
        CAMERA = 1,
        URL = 2,
        STATUS = 3
    }
}
