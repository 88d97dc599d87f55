/*
 * String identifiers for a device, inherited by IDeviceModel and passed to the Rcpp hooks.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IDeviceIdentifiers
    {
        string GUID { get; }

        string CTN { get; }

        string MacAddress { get; }

        string Name { get; }
    }
}
