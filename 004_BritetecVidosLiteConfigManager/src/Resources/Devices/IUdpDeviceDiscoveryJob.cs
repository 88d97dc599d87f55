using System;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// One UDP discovery request/receive run, as UdpDeviceDiscovery starts and collects it
    /// (implemented by UdpDeviceDiscoveryJob).
    /// </summary>
    public interface IUdpDeviceDiscoveryJob : IDisposable
    {
        event UdpDeviceDiscoveryJob.DoneEvent done;
        event UdpDeviceDiscoveryJob.ErrorEvent error;

        string ID { get; }
        string Target { get; }
        bool Running { get; }
        int Timeout { get; set; }

        void Discover();
    }
}
