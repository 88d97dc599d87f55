/*
 * Delegate, internal by default, that passes the array of areas that were added.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    delegate void AreasAdded(Area[] areas);
}
