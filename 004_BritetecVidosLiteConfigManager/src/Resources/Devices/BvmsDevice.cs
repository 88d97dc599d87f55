/*
 * A management server device
 * (DeviceClassType.Bvms), reached like the other video SDK devices (PhotonFlowDevice). Device.Create
 * makes it for the Bvms device types.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class BvmsDevice : PhotonFlowDevice
    {
        public BvmsDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
        }

        public override DeviceClassType DeviceClassType => DeviceClassType.Bvms;
    }
}
