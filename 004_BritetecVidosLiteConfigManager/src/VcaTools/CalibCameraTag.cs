/*
 * Base of the camera calibration tags of the tagged calibration configuration (RCP+ 0x0C34, read
 * and written by the calibration page). Tag numbers (FullID): 4130 (0x1022) configured focal
 * length and 4194 (0x1062) internal focal length are the device's; the others are chosen for this
 * build beside them: 0x1020 orientation, 0x1021 position, 0x1023 surrounding (height), 0x1024
 * global elevation, 0x1025 calibration elements, 0x1026 error description; values the camera
 * measures itself carry 0x40: 0x1060 sensor orientation, 0x1061 moving platform orientation.
 * Payloads are big-endian: a value with a source byte (SourceInfo) before
 * it, floats as IEEE single, coordinates as IEEE double; each tag class lists its layout.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags
{
    public class CalibCameraTag : VcaConfigTag
    {
        public static class FullID
        {
            public const uint Orientation = 0x1020;
            public const uint Position = 0x1021;
            public const uint FocalLength = 4130;
            public const uint Surrounding = 0x1023;
            public const uint GlobalElevation = 0x1024;
            public const uint CalibrationElements = 0x1025;
            public const uint ErrorDescription = 0x1026;
            public const uint SensorInfo = 0x1060;
            public const uint MovingPlatform = 0x1061;
            public const uint InternalFocalLength = 4194;
        }

        /// <summary>Where a value comes from; Reset: not set.</summary>
        public enum SourceInfo : byte
        {
            Reset = 0,
            Default = 1,
            Configured = 2,
            Measured = 3
        }

        /// <summary>A tag whose payload is at least size bytes (a shorter one is filled with zeros).</summary>
        protected CalibCameraTag(uint id, byte[] data, int size)
            : base(id, Fit(data, size))
        {
        }

        private static byte[] Fit(byte[] data, int size)
        {
            if (data != null && data.Length >= size)
                return data;
            byte[] b = new byte[size];
            if (data != null)
                Array.Copy(data, b, data.Length);
            return b;
        }

        private byte[] Read(int pos, int n)
        {
            byte[] b = new byte[n];
            Array.Copy(Data, pos, b, 0, n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(b);
            return b;
        }

        private void Write(int pos, byte[] b)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(b);
            Array.Copy(b, 0, Data, pos, b.Length);
        }

        protected float GetFloat(int pos) => BitConverter.ToSingle(Read(pos, 4), 0);

        protected void SetFloat(int pos, float value) => Write(pos, BitConverter.GetBytes(value));

        protected double GetDouble(int pos) => BitConverter.ToDouble(Read(pos, 8), 0);

        protected void SetDouble(int pos, double value) => Write(pos, BitConverter.GetBytes(value));
    }
}
