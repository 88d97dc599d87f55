/*
 * The name of a platform as the
 * device list shows it, for a device type made from the platform alone (DeviceTypes).
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class DTPlatformExtensions
    {
        public static string GuiName(this DTPlatform platform)
        {
            return platform == DTPlatform.CPP7_3 ? "CPP7.3" : platform.ToString().Replace('_', ' ');
        }
    }
}
