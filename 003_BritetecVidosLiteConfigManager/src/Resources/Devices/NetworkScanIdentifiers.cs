using System;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// The purpose of the NetworkScanIdentifiers eventually should be replacing the use of
    /// 
    /// Device.ClusterId
    /// Device.ScannedMacAdresses
    /// Device.GuidCluster
    /// </summary>
    class NetworkScanIdentifiers : Mivotra.Config.ConfigManager.WebAppsHost.Abstractions.INetworkScanIdentifiers
    {
        #region INetworkScanIdentifiers

        public Guid Guid { get; set; }

        public byte[] MacAddress { get; set; }

        public int ClusterID { get; set; }

        #endregion // INetworkScanIdentifiers
    }
}
