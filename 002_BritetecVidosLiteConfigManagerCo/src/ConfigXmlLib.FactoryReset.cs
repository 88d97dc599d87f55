
/*
 * Asks the user to confirm a factory reset and, only on Yes, sends bicom commands to the device
 * and then shows a wait notice.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_9914FA739C97A38A207F0932566FE4897E591B4F__OnGuiAction ()
        {
            var ret = ShowDialog ("MessageBox", tr ("Are you sure you want to reset the device to the factory defaults? All current settings will be lost."), tr ("Warning"), "YesNo", "Warning");
            if (ret == System.Windows.Forms.DialogResult.Yes)
            {
                // All four commands go in one Send call, in this order, and the information box
                // appears only after Send returns.
                Send (new[]
                    {
                        "bicom:0002000080us",
                        "bicom:0004000080us",
                        "bicom:0006000080us",
                        "bicom:000A000080us"
                    });
                ShowDialog ("MessageBox", tr ("Please wait while the device is initializing..."), tr ("Information"), "OK", "Information");
            }
        }
    }
}
