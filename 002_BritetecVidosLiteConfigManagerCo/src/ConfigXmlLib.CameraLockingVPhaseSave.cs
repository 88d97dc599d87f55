
/*
 * On a user action, saves only CAMERA_LOCKING_VPHASE, then reloads the current control from the
 * device.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_0ACE80DEBC81DE0777D2E87A1E0D3426A61DEBDD__OnGuiAction ()
        {
            Save ("CAMERA_LOCKING_VPHASE");
            Reload (CID);
        }
    }
}
