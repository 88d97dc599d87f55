/*
 * Parses a reload setting such as "page,500" into what to reload and a timeout: the first
 * comma-separated part picks Me or Page, and the optional second part becomes Timeout.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComReloadParams
    {
        public ReloadObjectEn RObject
        {
            get;
            set;
        }

        public int Timeout
        {
            get;
            // Stays at 1000 unless the setting string has a second part.
            set;
        } = 1000;


        public BiComReloadParams()
        {
        }

        public BiComReloadParams(string sParams)
        {
            string[] parts = sParams.Split(',');
            if (parts == null || parts.Length == 0)
            {
                return;
            }

            // Any other first part leaves RObject at the enum's default value.
            switch (parts[0])
            {
                case "me":
                    RObject = ReloadObjectEn.Me;
                    break;
                case "page":
                    RObject = ReloadObjectEn.Page;
                    break;
            }

            if (parts.Length > 1)
            {
                Timeout = GuardedConvert.ToInt32(parts[1]);
            }
        }
    }
}
