/*
 * Finds out what device answers
 * at a URL through the video SDK's device proxy named by ProgID (PhotonFlowDevice, UnknownDevice).
 * The video SDK is a stand-in here (stubs/PhotonFlowLib) that connects to nothing, so Start
 * reports the device unreachable (ResultVSDK ConnectionLost) on a worker thread; the values keep
 * what the caller set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class DeviceDiscoveryVSDK : IDeviceDiscovery
    {
        public event DeviceDiscovery.DoneEvent done;

        public DeviceDiscoveryVSDK(Url url, string progID)
        {
            URL = url;
            ProgID = progID ?? string.Empty;
        }

        public Url URL { get; }
        public string ProgID { get; private set; }
        public PhotonFlowLib.ConnectResultEnum ResultVSDK { get; private set; } = PhotonFlowLib.ConnectResultEnum.ConnectionLost;
        public DeviceType Type { get; set; }
        public string HwVersion => string.Empty;
        public string SwVersion => string.Empty;
        public string MacAddress { get; set; } = string.Empty;
        public string UnitName { get; set; } = string.Empty;
        public string Manufacturer => string.Empty;
        public ConfCapabilityList DeviceCapability => null;
        public Dictionary<int, string> CameraName { get; } = new Dictionary<int, string>();
        public bool AuthenticationValid => false;
        public DeviceDiscovery.ResultEn Result { get; private set; }
        public string ErrorMsg { get; private set; } = string.Empty;
        public string GUID => string.Empty;

        public void Start()
        {
            Task.Run(() =>
            {
                ResultVSDK = PhotonFlowLib.ConnectResultEnum.ConnectionLost;
                Result = DeviceDiscovery.ResultEn.Unreachable;
                ErrorMsg = "The video SDK is not available";
                done?.Invoke(URL?.URL, false);
            });
        }

        public void Dispose()
        {
            done = null;
        }
    }
}
