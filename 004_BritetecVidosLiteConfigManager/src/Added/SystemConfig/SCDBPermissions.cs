/*
 * Written for this build (the first commit uses it and lacks it): what the current user may do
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
