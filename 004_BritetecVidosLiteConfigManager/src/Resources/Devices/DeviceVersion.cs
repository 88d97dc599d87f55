/*
 * A
 * device firmware version as IDevice.SWVersionInt gives it (major and minor as hex digits, 7.00 =
 * 0x0700).
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DeviceVersion
    {
        public static readonly DeviceVersion V7_00 = new DeviceVersion(0x0700);

        private DeviceVersion(uint number)
        {
            Number = number;
        }

        public uint Number { get; }
    }
}
