/*
 * Lists lock states; the values skip 1, so LockedByMe is 2 and LockedByOther is 3.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public enum LockState
    {
        Unknown = 0,
        LockedByMe = 2,
        LockedByOther = 3
    }
}
