/*
 * Number helpers that parse and format with the invariant culture, so a comma or a dot always
 * reads as a decimal point. They also clamp a decimal into Int32 range, format a byte count with
 * binary unit prefixes, and snap int or decimal values onto a grid of steps starting at a minimum.
 */
using System;
using System.Globalization;

using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class MathTools
    {
        /// <summary>
        /// Parses an double value
        /// </summary>
        /// <param name="val">The value</param>
        /// <returns>The double value</returns>
        public static double ParseDouble(string val)
        {
            // A comma is first replaced by a dot, so "1,5" and "1.5" both parse as 1.5. Only a
            // sign and a decimal point are allowed, so thousands separators or exponents throw
            // FormatException.
            return double.Parse(val.Replace(',', '.'), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Float to string with invariant culture
        /// </summary>
        /// <param name="val">Val</param>
        /// <returns>String</returns>
        public static string ToString(float val)
        {
            return val.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Double to string with invariant culture
        /// </summary>
        /// <param name="val">Val</param>
        /// <returns>String</returns>
        public static string ToString(double val)
        {
            return val.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Decimal to string with invariant culture
        /// </summary>
        /// <param name="val">Val</param>
        /// <returns>String</returns>
        public static string ToString(decimal val)
        {
            return val.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }


        /// <summary>
        /// Converts System.Decimal to an System.Int32 value
        /// </summary>
        /// <param name="value">The decimal value</param>
        /// <returns>Returns the converted value. If the decimal value is too big to be represented by an
        /// System.Int32 the return value will be the System.Int32.MinValue or System.Int32.MaxValue</returns>
        public static int GetInt32(decimal value)
        {
            int retVal = 0;
            bool valueConverted = false;

            try
            {
                // decimal.ToInt32 truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. Values
                // outside the int range throw OverflowException and are clamped below.
                retVal = decimal.ToInt32(value);
                valueConverted = true;
            }
            catch (OverflowException e)
            {
                CmLog.Log(LoggingType.Warning, "GetInt32: Decimal.ToInt32 failed: " + e.Message);
            }

            if (!valueConverted)
            {
                // For example, 3000000000 is above Int32.MaxValue, is set to 2147483647, and the
                // second conversion then succeeds.
                decimal minInt = new decimal(Int32.MinValue);
                decimal maxInt = new decimal(Int32.MaxValue);

                if (value < minInt)
                {
                    value = minInt;
                }

                if (value > maxInt)
                {
                    value = maxInt;
                }

                retVal = decimal.ToInt32(value);
            }

            return retVal;
        }


        public static string GetSizeIEC(long size)
        {
            string[] Units = { "B", "KiB", "MiB", "GiB", "TiB", "PiB", "EiB" };

            decimal value = (decimal)size;

            int i = 0;
            // Divides by 1024 until the value drops below 1024 or EiB is reached. For example,
            // 1536 takes one step to 1.5 and gives "1.5KiB".
            while (Math.Abs(value) >= 1024 && i < Units.Length - 1)
            {
                value /= 1024;
                i++;
            }

            // Plain bytes print as whole numbers, such as "1023B". Larger units keep at most two
            // decimals, so 1.5 prints as "1.5" and 2.0 prints as "2".
            return (i == 0
                ? decimal.Truncate(value).ToString(CultureInfo.InvariantCulture)
                : value.ToString("0.##", CultureInfo.InvariantCulture))
                + Units[i];
        }


        public static int QuantizeValueInt(int val, int incr, int min, int max)
        {
            if (val < min)
                val = min;
            if (val > max)
                val = max;

            if (incr == 1)
                return val;

            // Rounds to the nearest step above min, with halves going up. For example, with val 7,
            // incr 5, min 0 and max 20: 7/5 + 0.5 = 1.9, which truncates to 1, giving 5.
            int newVal = val - min;
            float newFVal = (float)newVal / (float)incr + 0.5f;
            newVal = min + (int)newFVal * incr;
            // If rounding up passes max, the value moves one step back down. With max 19 and val
            // 18: 18/5 + 0.5 = 4.1, giving 20, which becomes 15.
            if (newVal > max)
                newVal -= incr;
            return newVal;
        }


        public static decimal QuantizeValueDecimal(decimal val, decimal incr, decimal min, decimal max)
        {
            if (val < min)
                val = min;
            if (val > max)
                val = max;

            if (incr == 1)
                return val;

            decimal newVal = val - min;
            decimal newFVal = newVal / incr + (decimal)(0.5);
            // This uses the same rounding as QuantizeValueInt, but in decimal. For example, val
            // 0.7, incr 0.25 and min 0 give 2.8 + 0.5 = 3.3, which truncates to 3, giving 0.75.
            newVal = min + (int)newFVal * incr;
            if (newVal > max)
                newVal -= incr;
            return newVal;
        }
    }
}
