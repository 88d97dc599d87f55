
/*
 * On a GUI action, asks in a Yes/No warning box whether to reboot the device; ResetDevice(0) is
 * called only when the box returns Yes, and any other answer does nothing.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_E69192A99FD52598EBD494B5F4B02126A1A42D25__OnGuiAction ()
        {
            var ret = ShowDialog ("MessageBox", tr ("Do you really want to reboot the device?"), tr ("Warning"), "YesNo", "Warning");
            if (ret == System.Windows.Forms.DialogResult.Yes)
            {
                ResetDevice (0);
            }
        }
    }
}
