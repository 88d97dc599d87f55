/*
 * Callback that carries a flag turning freezing on or off.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public delegate void FreezeEvent(bool on);
}
