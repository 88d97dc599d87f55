/*
 * Calibration tag: the location of the camera. Payload: source, coordinate system, X or latitude
 * (double), Y or longitude (double), Z or ground level (float); the coordinate system says which.
 */
using Britetec.VidosLite.ConfigManager.Tags.CalibCameraTags;

namespace Britetec.VidosLite.ConfigManager
{
    public class CalibCameraPosition : CalibCameraTag
    {
        public enum CoordinateSystemType : byte
        {
            None = 0,
            Cartesian = 1,
            WGS84 = 2
        }

        /// <summary>A new position in the given system; without a system the position is not set.</summary>
        public CalibCameraPosition(CoordinateSystemType coordinateSystem)
            : this(null)
        {
            CoordinateSystem = coordinateSystem;
            Info = coordinateSystem == CoordinateSystemType.None ? SourceInfo.Reset : SourceInfo.Configured;
        }

        public CalibCameraPosition(byte[] data)
            : base(FullID.Position, data, 22)
        {
        }

        public SourceInfo Info { get { return (SourceInfo)Data[0]; } set { Data[0] = (byte)value; } }

        public CoordinateSystemType CoordinateSystem { get { return (CoordinateSystemType)Data[1]; } set { Data[1] = (byte)value; } }

        public double X { get { return GetDouble(2); } set { SetDouble(2, value); } }

        public double Y { get { return GetDouble(10); } set { SetDouble(10, value); } }

        public float Z { get { return GetFloat(18); } set { SetFloat(18, value); } }

        public double Latitude { get { return X; } set { X = value; } }

        public double Longitude { get { return Y; } set { Y = value; } }

        public float Height { get { return Z; } set { Z = value; } }
    }
}
