
/*
 * After a Yes/No warning box, sends a fixed bicom command string to the device and reloads the
 * page with 1500 passed along; nothing is sent unless the box returns Yes.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_063D3B10A5AF1CC0E76046E2D7B0DE1410BD10AF__OnGuiAction ()
        {
            var ret = ShowDialog ("MessageBox", tr("Do you really want to reset to the default values?"), tr ("Warning"), "YesNo", "Warning");
            if (ret == System.Windows.Forms.DialogResult.Yes)
            {
                Send ("bicom:0004042008us");
                Reload (1500, "PAGE");
            }
        }
    }
}
