/*
 * Night counterpart of the day save: the value times 100 is rounded half-to-even by Math.Round
 * (0.125 gives 12), saved, and PAGE reloaded.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_33B21BB40A85BF83F3AAD020239FF0BDE350C680__OnGuiAction ()
        {
            SetChanged (false, CID);
            var val = Math.Round (GetDecimal (CID) * 100);
            Set (val, "NightNearFocusLimit");
            Save ("NightNearFocusLimit");
            Reload (1000, "PAGE");
        }
    }
}
