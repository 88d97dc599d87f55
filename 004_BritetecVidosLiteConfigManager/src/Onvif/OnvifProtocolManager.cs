/*
 * Reads and writes the values of page controls whose id is an ONVIF path ("onvif:/Service/Operation/Element", e.g.
 * "onvif:/Device/GetDeviceInformation/SerialNumber"). Each device of the target gets the path as a DeviceValueRequest:
 * an ONVIF device sends the operation itself, an RCP+ device hands it to its ONVIF device.
 */
using System;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifProtocolManager : ProtocolManager
    {
        public override string Protocol => "onvif:";

        public OnvifProtocolManager(IResourceView resourceView)
            : base(resourceView)
        {
        }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            foreach (IDevice device in (ioTarget ?? Targets).Devices)
            {
                device.RequestAsync(new DeviceValueRequest(id, new ValueOptions(vo)));
            }
        }

        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            foreach (IDevice device in (ioTarget ?? Targets).Devices)
            {
                device.RequestAsync(new DeviceValueRequest(id, Convert.ToString(val, CultureInfo.InvariantCulture), new ValueOptions(vo)));
            }
        }
    }
}
