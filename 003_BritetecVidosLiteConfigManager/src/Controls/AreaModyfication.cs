/*
 * Delegate reporting a change to an Area, together with a bool named color.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public delegate void AreaModyfication(Area area, bool color);
}
