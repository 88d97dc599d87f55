/*
 * Delegate passing a bool named on for the freeze state.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public delegate void FreezeEvent(bool on);
}
