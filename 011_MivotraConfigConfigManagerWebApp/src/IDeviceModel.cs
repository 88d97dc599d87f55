/*
 * One device in the group tree: its identifiers, owning group id, video lines, address, model
 * name, scan identifiers, linked device ids and the Interop used to reach it. State is its only
 * settable member.
 */
using System;
using System.Collections.Generic;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IDeviceModel : IDeviceIdentifiers
    {
        Guid Id { get; }

        Guid GroupId { get; }

        DeviceState State { get; set; }

        IEnumerable<VideoLine> VideoLines { get; }

        Uri Uri { get; }

        bool InitialPasswordMode { get; }

        string ModelName { get; }

        INetworkScanIdentifiers NetworkScanIdentifiers { get; }

        IEnumerable<Guid> LinkedDevices { get; }

        IDeviceInterop Interop { get; }
    }
}
