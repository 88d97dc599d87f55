/*
 * Keys for locating a device in a scan: Guid, raw MAC bytes and cluster id.
 */
using System;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface INetworkScanIdentifiers
    {
        Guid Guid { get; }

        byte[] MacAddress { get; }

        int ClusterID { get; }
    }
}
