
/*
 * On a GUI action, saves the AUDIO_BIPHASE_SELECT value and then reloads the item identified by
 * CID.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_3EA527C830F2F30FFC4BC276D9FD993D5AE15CB4__OnGuiAction ()
        {
            Save ("AUDIO_BIPHASE_SELECT");
            Reload (CID);
        }
    }
}
