using System;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// The ONVIF event handling of
    /// one device (OnvifDevice.EventManager). The program creates it with the device and disposes
    /// it with the device; nothing in the program subscribes to ONVIF events.
    /// </summary>
    public class OnvifEventManager : IDisposable
    {
        public OnvifEventManager(OnvifDevice device)
        {
            Device = device;
        }

        public OnvifDevice Device { get; private set; }

        public void Dispose()
        {
            Device = null;
        }
    }
}
