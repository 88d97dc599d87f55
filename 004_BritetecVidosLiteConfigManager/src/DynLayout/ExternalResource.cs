/*
 * Pages named from outside the program (a web app's page:// or btvscm:// link, DynLayoutNav):
 * GetPageAbsoluteCID turns such a page id into the absolute CID the config view navigates to
 * (pages carry "/" + their id, ConfigXmlCollection).
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class ExternalResource
    {
        public static string GetPageAbsoluteCID(string pageId)
        {
            return DynControlInstanceInfo.ToAbsoluteCID(DynControlInstanceInfo.CidSeparator.ToString(), pageId ?? string.Empty);
        }
    }
}
