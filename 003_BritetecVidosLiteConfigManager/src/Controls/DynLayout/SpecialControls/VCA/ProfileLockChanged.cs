/*
 * Delegate passing a ProfileLock together with its LockState.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public delegate void ProfileLockChanged(ProfileLock plock, LockState state);
}
