/*
 * Result codes of the native camera calibration library (CaAPI) that the calibration page tests.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public static class Enums
    {
        public static class RcWrapperError
        {
            public const int RCWRAP_OK = 0;
        }
    }
}
