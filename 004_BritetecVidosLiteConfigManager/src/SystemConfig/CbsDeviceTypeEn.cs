/*
 * The device type the cloud service
 * reports for a device of its list ("type", as text); a camera gets the icon of its sub type.
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public enum CbsDeviceTypeEn
    {
        CAMERA
    }
}
