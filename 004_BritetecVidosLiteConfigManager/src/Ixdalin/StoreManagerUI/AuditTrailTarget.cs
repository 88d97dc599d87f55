/*
 * The audit-trail target of a device or of one video line, and the AuditTrailEventArgs
 * constructor that takes the devices and cameras of an IIoTarget (DeviceFirmwareUpdate.LogTelemetry).
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Ixdalin.StoreManagerUI
{
    public class AuditTrailTarget : IAuditTrailTarget
    {
        public AuditTrailTarget(IDevice device, int inputNumber)
        {
            URL = device.URL.ID;
            InputNumber = inputNumber;
            Name = device.Name;
            DeviceID = string.IsNullOrEmpty(device.GUID) ? device.URL.ID : device.GUID;
            DeviceType = device.Type.ToString();
            CTN = device.CTN;
        }

        public string URL { get; }
        public int InputNumber { get; }
        public string Name { get; }
        public string DeviceID { get; }
        public string DeviceType { get; }
        public string CTN { get; }
    }

    public partial class AuditTrailEventArgs
    {
        /// <summary>One target per camera of the IoTarget, or per device (input 0) when it has no cameras.</summary>
        public AuditTrailEventArgs(IIoTarget target, params Event[] events)
            : this(ToTargets(target), (IEnumerable<Event>)events)
        {
        }

        private static IEnumerable<IAuditTrailTarget> ToTargets(IIoTarget target)
        {
            List<ISubDevice> cameras = target?.Cameras?.Where(c => c?.Device != null).ToList() ?? new List<ISubDevice>();
            if (cameras.Count > 0)
                return cameras.Select(c => (IAuditTrailTarget)new AuditTrailTarget(c.Device, c.ID)).ToList();
            return (target?.Devices ?? Enumerable.Empty<IDevice>()).Where(d => d != null).Select(d => (IAuditTrailTarget)new AuditTrailTarget(d, 0)).ToList();
        }
    }
}
