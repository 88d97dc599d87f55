/*
 * What the current user may do
 * with a system configuration store.
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public enum SCDBPermissions
    {
        NoAccess,
        ReadOnly,
        ReadWrite
    }
}
