/*
 * Which ONVIF media service a
 * device is asked through (setting Advanced/onvif/ServiceVersionMedia, read by OnvifDevice):
 * v1 = Media, v2 = Media2, anything else = Media2 where the device offers it.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public enum SMServiceVersionEn
    {
        Auto = 0,
        v1 = 1,
        v2 = 2
    }
}
