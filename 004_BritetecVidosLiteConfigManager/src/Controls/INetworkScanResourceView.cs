/*
 * A network scan view that exposes only its selected devices.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
   public interface INetworkScanResourceView
   {
      /// <summary>
      /// Returns the list of selected devices
      /// </summary>
      IEnumerable<IDevice> Devices { get; }
   }
}
