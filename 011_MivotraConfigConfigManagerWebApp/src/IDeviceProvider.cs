/*
 * Supplies the device tree as an IGroup root through GetDeviceTreeAsync, and raises events for
 * device state, device list and view changes, alongside flags describing its source.
 */
using System;
using System.Threading.Tasks;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IDeviceProvider
    {
        event EventHandler<DeviceStateChangedEventArgs> OnDeviceStateChanged;

        event EventHandler<DeviceListChangedEventArgs> OnDeviceListChanged;

        event EventHandler OnViewChanged;

        DeviceProviderType ConfigType { get; }

        bool IsDatabaseReadOnly { get; }

        bool SupportsNetworkScan { get; }

        Task<IGroup> GetDeviceTreeAsync();
    }
}
