/*
 * States a device model can hold, with Unknown as the zero default.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public enum DeviceState
    {
        Unknown = 0,

        Offline,

        Online,

        ConnectionError,

        Authenticated,

        Unauthenticated,

        Busy
    }
}
