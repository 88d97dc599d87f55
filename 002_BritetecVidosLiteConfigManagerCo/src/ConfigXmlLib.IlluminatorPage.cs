
/*
 * Sets the illuminator page's controls each time values are received. It decides whether the
 * intensity controls are enabled, whether the region image and the per-region levels are shown,
 * which region layout overlay the image uses, and what the module-information line says. Each flag
 * starts permissive and is cleared by later checks of the loaded values. The WLAN dongle check
 * runs last and writes the same info field, so its message replaces any module text.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_182A2830667729A5CCDEFA428BEDC60BFA1BE84F__OnValuesReceived ()
        {
            // Set state of Intensity and RegionalIntensity
            bool intensityEnabled = true;
            bool regionalIntensityEnabled = true;

            // When Mode holds differing values, both flags are cleared without reading Mode.
            if (MultipleValue ("Mode"))
            {
                // Mode is a multi-device
                intensityEnabled = false;
                regionalIntensityEnabled = false;
            }
            else
            {
                // Disable intensity on non-manual modes (Auto and Off)
                if (IsLoaded ("Mode") && GetInt ("Mode") != 0)
                {
                    // Any loaded Mode other than 0 clears both flags. An unloaded Mode falls to
                    // the else branch and is handled like manual mode.
                    intensityEnabled = false;
                    regionalIntensityEnabled = false;
                }
                else
                {
                    // Disable regional intensity when not extended regional intensity model

                    if (IsLoaded ("RegionalIntensity"))
                    {
                        // A loaded 0 here, or no loaded value at all, clears only the regional
                        // flag.
                        if (GetInt ("RegionalIntensity") == 0)
                        {
                            regionalIntensityEnabled = false;
                        }
                    }
                    else
                    {
                        regionalIntensityEnabled = false;
                    }
                }
            }

            // Show controls in accordance with above
            Enable (intensityEnabled, "Intensity", "RegionalIntensity");
            // The regional flag drives visibility, so the region image and the five level fields
            // are hidden rather than disabled.
            Visible (regionalIntensityEnabled, "RegionImage", "IntensityLevel/1", "IntensityLevel/2", "IntensityLevel/3", "IntensityLevel/4", "IntensityLevel/5");

            // Show IRInfo + LensRotation if 850nm module/Illuminator is mounted
            bool show = false;
            // All three checks must pass: the region count is loaded, it equals exactly 5, and the
            // product IDs include 88 or 101.
            if (IsLoaded ("IlluminatorNumberOfRegions"))
            {
                if (GetInt ("IlluminatorNumberOfRegions") == 5)
                {
                    if (ContainsProductID (new int[] { 88, 101 }))
                    {
                        show = true;
                    }
                }
            }

            Visible (show, "IRInfo", "LensRotation");

            // Set image of region assembly
            string overlay = "";
            // Product 101 takes the vertical layout whatever the mirror flag says. Otherwise,
            // mirroring swaps region numbers 3 and 5 between left and right.
            if(ContainsProductID(101))
            {
                overlay = "RegionsV_b=1,bl=2,tl=3,tr=4,br=5";
            }
            else if (GetSysValBool ("$mirrorenabled"))
            {
                overlay = "Regions_t=2,l=5,c=1,r=3,b=4";
            }
            else
            {
                overlay = "Regions_t=2,l=3,c=1,r=5,b=4";
            }

            // Every branch above assigns a non-empty overlay, so this block always runs.
            if (!string.IsNullOrEmpty (overlay))
            {
                SetAttribute (overlay, "overlay", "RegionImage");
                ExecMethod ("", "RotateRegionImage");
            }

            // Show illuminator module information

            bool illuminatorBoardTypeInfoVisible = false;
            bool showModuleMode = true;
            if (IsLoaded ("IlluminatorBoardType") && !ValueIsNullOrEmpty ("IlluminatorBoardType"))
            {
                illuminatorBoardTypeInfoVisible = true;

                string strInfo = "Illuminator module: ";
                // Types 0 to 5 append a translated description. 65534 and 65535 also set
                // showModuleMode false, which hides Mode and Intensity. Any other value leaves the
                // text as just the prefix.
                switch (GetInt ("IlluminatorBoardType"))
                {
                    case 0:
                        strInfo += tr ("Long range IR, 850nm, wide beam");
                        break;
                    case 1:
                        strInfo += tr ("Invisible IR, 940nm, wide beam");
                        break;
                    case 2:
                        strInfo += tr ("White light, wide beam");
                        break;
                    case 3:
                        strInfo += tr ("Long range IR, 850nm, tele beam");
                        break;
                    case 4:
                        strInfo += tr ("Invisible IR, 940nm, tele beam");
                        break;
                    case 5:
                        strInfo += tr ("White light, tele beam");
                        break;
                    case 65534:
                        strInfo += tr ("Incompatible illuminator installed");
                        showModuleMode = false;
                        break;
                    case 65535:
                        strInfo += tr ("No illuminator installed");
                        showModuleMode = false;
                        break;
                }

                if (!string.IsNullOrEmpty (strInfo))
                {
                    Set (strInfo, "IlluminatorBoardTypeInfo");
                }
            }

            // A plug status above 0 overwrites the module text and forces the info field visible,
            // even when no board type was loaded.
            if (Exists("CONF_USB_PORT_PLUG_STATUS"))
            {
                if (GetInt ("CONF_USB_PORT_PLUG_STATUS") > 0)
                {
                    illuminatorBoardTypeInfoVisible = true;
                    string strMessage = tr ("Illumination is disabled when WLAN dongle is inserted.");
                    Set(strMessage, "IlluminatorBoardTypeInfo");
                }
            }

            Visible (illuminatorBoardTypeInfoVisible, "IlluminatorBoardTypeInfo");
            Visible (showModuleMode, "Mode");
            // Intensity visibility changes only when Intensity is loaded, while Mode's visibility
            // is always set.
            if (IsLoaded ("Intensity"))
            {
                Visible (showModuleMode, "Intensity");
            }
        }
    }
}
