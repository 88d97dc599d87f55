/*
 * The key under which a video tab
 * page keeps the values of one camera: the device and the camera's line (video input number).
 * Two keys are equal when both name the same device object and the same line.
 */
using System;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public struct DeviceValueKey : IEquatable<DeviceValueKey>
    {
        public DeviceValueKey(IDevice device, int line)
        {
            Device = device;
            Line = line;
        }

        public IDevice Device { get; }
        public int Line { get; }

        public bool Equals(DeviceValueKey other)
        {
            return ReferenceEquals(Device, other.Device) && Line == other.Line;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceValueKey && Equals((DeviceValueKey)obj);
        }

        public override int GetHashCode()
        {
            return ((Device != null ? Device.GetHashCode() : 0) * 397) ^ Line;
        }
    }
}
