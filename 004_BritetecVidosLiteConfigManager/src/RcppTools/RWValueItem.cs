/*
 * The item type of
 * IValueCollection.RWValueItems (003 RcppTools/Enums.cs). No code reads or implements that
 * interface, so no member of the item is known.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RWValueItem
    {
    }
}
