
/*
 * On a GUI action, saves DEVICE_OSD_FEEDBACK first and then reloads CID, in that order.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_7A7D261308A2161A3C4E7F795A451188379205C2__OnGuiAction ()
        {
            Save ("DEVICE_OSD_FEEDBACK");
            Reload (CID);
        }
    }
}
