/*
 * Says whether devices come from a network scan or a database; NetworkScan is the zero default.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public enum DeviceProviderType
    {
        NetworkScan = 0,

        Database
    }
}
