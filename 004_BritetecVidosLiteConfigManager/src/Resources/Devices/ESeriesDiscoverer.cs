/*
 * Stand-in: the discovery library of the E-Series storage
 * arrays (another maker's), which NetworkScanESeriesDevice starts. That discovery protocol is not
 * rebuilt: scanNetwork finds no array, so ResponseReceived is never raised. Only the members
 * NetworkScanESeriesDevice calls.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>One storage array as the discovery reports it.</summary>
    public class DiscoveredStorage
    {
        public string ip;
        public string ipv6;
        public string userlabel;
        public string serialNumber;
        public string nvsramVersion;
    }

    public delegate void NetworkScanDelegate(DiscoveredStorage storage);

    public class ESeriesDiscoverer
    {
#pragma warning disable CS0067 // never raised: the stand-in finds no array
        public event NetworkScanDelegate ResponseReceived;
#pragma warning restore CS0067

        /// <summary>Looks for arrays for the given number of seconds; the stand-in finds none.</summary>
        public void scanNetwork(int seconds)
        {
        }

        public void Dispose()
        {
            ResponseReceived = null;
        }
    }
}
