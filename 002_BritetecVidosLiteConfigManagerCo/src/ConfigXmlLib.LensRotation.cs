
/*
 * Clears the control's changed flag, sends its value with a fixed rcpp command, then calls
 * RotateRegionImage through ExecMethod.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_49F4865249A35DDCBDD3E88C0B880F15B4B1C20F__OnGuiAction ()
        {
            SetChanged (false, CID);
            SendVal (Value, "rcpp:0D120430n0", false); // LensRotation
            ExecMethod ("", "RotateRegionImage");
        }
    }
}
