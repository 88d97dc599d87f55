/*
 * Same signature as AreaModyfication: an area and a color flag.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public delegate void PrivacyMaskValChanged(Area area, bool color);
}
