using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Interface for accessing selected devices in the 'NetScanResourceView'.
    /// Used for easier access of the database devices instead of directly accessing the NetScanResourceView within the resource.
    /// </summary>
    public interface INetworkScanResourceView
    {
        /// <summary>
        /// The selected devices in the scan-tree
        /// </summary>
        IEnumerable<IDevice> Devices { get; }
    }
}
