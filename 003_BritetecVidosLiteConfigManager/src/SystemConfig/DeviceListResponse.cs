/*
 * JSON shape of one device-list page: the devices in it and whether another page follows.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class DeviceListResponse
    {
        public bool hasNext { get; set; }

        public List<RemoteDeviceInfo> devices { get; set; }
    }
}
