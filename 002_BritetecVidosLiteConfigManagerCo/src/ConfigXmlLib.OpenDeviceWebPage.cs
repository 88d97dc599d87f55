
/*
 * Opens the device HTTP URL in a browser, and passes Settings.html as a second argument only when
 * $support_protocol_rcpp converts to true.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_FB6C8B324A90C0522E8FD5C64DE01152B7D4BE1A__OnGuiAction ()
        {
            if (ConvertToBool(GetSysVal("$support_protocol_rcpp")))
            {
                OpenInBrowser (GetSysVal ("$device_http_url"), "Settings.html");
            }
            else
            {
                OpenInBrowser (GetSysVal ("$device_http_url"));
            }
        }
    }
}
