
/*
 * When device values arrive, fills the orientation, camera LED, stealth mode and
 * optimization-profile controls, each only if that control exists, and then runs ShowHideBlurCtrl
 * by name.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_DA431FBB989BDC9736F99077528C5DD8125EB667__OnValuesReceived ()
        {
            if (Exists ("Orientation"))
            {
                string str = tr ("0=Normal|1=Inverted");
                // Canted is offered only when product ID 122 is present, and the translated entry
                // is appended after its own pipe.
                if (ContainsProductID (122))
                {
                    str += "|" + tr ("2=Canted");
                }
                SetValueMap (str, "Orientation");

                if (MultipleValue ("ORIENTATION"))
                {
                    SetMultipleValue ("Orientation");
                }
                else
                {
                    string val = Get ("ORIENTATION");
                    Set (val, "Orientation");
                }
            }

            if(Exists("CameraLED"))
            {
                string strValueMap = GetValueMap ("rcpp:09A60130n");
                SetValueMap (strValueMap, "CameraLED");
            }

            if (Exists ("StealthMode"))
            {
                bool val = GetBool ("StealthMode");
                // The stealth control is locked according to its own value, with the factory-reset
                // hint as the lock message.
                Lock (val, tr ("Perform factory reset to disable stealth mode"), "StealthMode");
            }

            if (Exists ("DeviceOptimizationProfile"))
            {
                var strValueMap = GetValueMap ("DeviceOptimizationProfiles");
                // A null or empty profile map leaves the control's existing choices untouched.
                if (!string.IsNullOrEmpty (strValueMap))
                {
                    SetValueMap (strValueMap, "DeviceOptimizationProfile");
                }
            }

            ExecMethod ("ShowHideBlurCtrl");
        }
    }
}
