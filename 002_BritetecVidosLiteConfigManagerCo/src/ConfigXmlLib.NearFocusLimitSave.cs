/*
 * Stores the control's decimal value times 100, rounded (1.234 gives 123), in NearFocusLimit,
 * saves that key, then reloads PAGE.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_28B90641769BB44AFE5F7D4FD8696CDB9652DE35__OnGuiAction ()
        {
            SetChanged (false, CID);
            var val = Math.Round (GetDecimal (CID) * 100);
            Set (val, "NearFocusLimit");
            Save ("NearFocusLimit");
            Reload (1000, "PAGE");
        }
    }
}
