/*
 * Picks which XML collection is meant: Devices at zero or Preferences at 1.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public enum CollectionType
    {
        Devices = 0,
        Preferences = 1
    }
}
