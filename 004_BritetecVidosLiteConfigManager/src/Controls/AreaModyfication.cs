/*
 * Callback signature that takes an area and a color flag.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public delegate void AreaModyfication(Area area, bool color);
}
