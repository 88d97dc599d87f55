/*
 * The type of the setting
 * MainViewResource/SystemDeviceResourceView/SystemTreeNodesMode (registered with 0). No code
 * reads a named value of it, so only the default is named.
 */
namespace Britetec.VidosLite.ConfigManager.Settings
{
    public enum SystemTreeNodesModeEn
    {
        Default = 0
    }
}
