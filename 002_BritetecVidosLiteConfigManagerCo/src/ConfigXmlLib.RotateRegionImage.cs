
/*
 * Copies the LensRotation value onto an angle attribute of the RegionImage control, using
 * RotateOverlayAngle when product ID 101 is present and RotateImageAngle otherwise.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_FF9CA1C6D44E495C339F1389A3751021A561D091__RotateRegionImage ()
        {
            // With LensRotation not loaded there is no value to copy, so RegionImage is left
            // untouched.
            if (!IsLoaded ("LensRotation"))
            {
                return;
            }

            if (ContainsProductID (101))
            {
                string val = Get ("LensRotation");
                SetAttribute (val, "RotateOverlayAngle", "RegionImage");
            }
            else
            {
                string val = Get ("LensRotation");
                SetAttribute (val, "RotateImageAngle", "RegionImage");
            }
        }
    }
}
