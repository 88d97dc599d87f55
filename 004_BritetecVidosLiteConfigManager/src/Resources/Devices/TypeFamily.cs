/*
 * The family of an iSCSI storage
 * type (TypeCollection); the device list shows an E-Series array only through its controller.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public enum TypeFamily
    {
        Unknown = 0,
        ESeries,
        DivarIp,
    }
}
