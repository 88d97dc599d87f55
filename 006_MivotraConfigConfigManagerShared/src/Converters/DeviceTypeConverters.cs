/*
 * Extension methods exposing a DeviceType's numeric value, cast directly to uint or int with no
 * range check.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Mivotra.Config.ConfigManager.Shared.Converters
{
    public static class DeviceTypeConverters
    {
        public static uint ToUint(this DeviceType deviceType)
        {
            return (uint)deviceType;
        }

        public static int ToInt(this DeviceType deviceType)
        {
            return (int)deviceType;
        }
    }
}
