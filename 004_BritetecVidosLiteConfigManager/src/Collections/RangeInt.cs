/*
 * An integer range, as the
 * configuration scripts get it from GetMinMax and pass it to SetByKey.
 */
namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class RangeInt
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public RangeInt(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public override string ToString()
        {
            return Min + "-" + Max;
        }
    }
}
