/*
 * Extends IConfigView with two callbacks: one for a device's status change, one for a new selected
 * target list.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public interface IDeviceConfigView : IConfigView
    {
        void DeviceStatusChanged(IDevice device, DeviceStatus status);
        void SelectedTargetsChanged(IIoTarget deviceList);
    }
}
