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
            set;
        } = 1000;


        public BiComReloadParams()
        {
        }

        public BiComReloadParams(string sParams)
        {
            string[] array = sParams.Split(',');
            if (array == null || array.Length == 0)
            {
                return;
            }

            switch (array[0])
            {
                case "me":
                    RObject = ReloadObjectEn.Me;
                    break;
                case "page":
                    RObject = ReloadObjectEn.Page;
                    break;
            }

            if (array.Length > 1)
            {
                Timeout = GuardedConvert.ToInt32(array[1]);
            }
        }
    }
}
