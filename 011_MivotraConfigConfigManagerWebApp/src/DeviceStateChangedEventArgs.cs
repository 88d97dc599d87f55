/*
 * Event payload that names a device by Guid together with a DeviceState; both are fixed at
 * construction and read through OnDeviceStateChanged.
 */
using System;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public sealed class DeviceStateChangedEventArgs : EventArgs
    {
        public Guid Id { get; }

        public DeviceState State { get; }

        public DeviceStateChangedEventArgs(Guid id, DeviceState state)
        {
            Id = id;
            State = state;
        }
    }
}
