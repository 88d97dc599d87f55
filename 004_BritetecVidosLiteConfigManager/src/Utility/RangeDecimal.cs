/*
 * A closed range of
 * decimals; InsideRange tells whether a value lies between Min and Max, both included.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class RangeDecimal
    {
        public RangeDecimal(decimal min, decimal max)
        {
            Min = min;
            Max = max;
        }

        public decimal Min { get; private set; }
        public decimal Max { get; private set; }

        public bool InsideRange(decimal value)
        {
            return value >= Min && value <= Max;
        }
    }
}
