/*
 * Get-only event payload that carries the IGroup passed with OnDeviceListChanged.
 */
using System;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public sealed class DeviceListChangedEventArgs : EventArgs
    {
        public IGroup Group { get; }

        public DeviceListChangedEventArgs(IGroup group)
        {
            Group = group;
        }
    }
}
