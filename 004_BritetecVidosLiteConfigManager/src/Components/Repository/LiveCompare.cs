/*
 * The live comparison of devices with
 * their backups. Its switch is the setting /config/ConfigManager/Repository/LiveCheck; LoadingText is
 * the text shown while device data is still loading.
 */
using Britetec;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public static class LiveCompare
    {
        public static bool Active { get; set; }

        public static string LoadingText => tr("Loading data, please wait.");

        private static string tr(string text)
        {
            return Translator.Translate("LiveCompare", text);
        }
    }
}
