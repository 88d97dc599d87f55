/*
 * Conversions of text read from
 * devices, layouts and settings that do not throw on missing or malformed text. An empty, null or
 * unreadable value gives the type's default (0, false); numbers are read in the invariant culture
 * first, then in the current one; "0x" marks hexadecimal.
 */
using System;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class GuardedConvert
    {
        private static bool TryLong(object value, out long result)
        {
            result = 0;
            if (value == null) return false;
            if (value is IConvertible && !(value is string))
            {
                try { result = System.Convert.ToInt64(value, CultureInfo.InvariantCulture); return true; }
                catch { return false; }
            }
            string s = value.ToString().Trim();
            if (s.Length == 0) return false;
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return true;
            decimal d;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                || decimal.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
            {
                result = (long)Math.Round(d);
                return true;
            }
            return false;
        }

        public static int ToInt32(object value)
        {
            long l;
            return TryLong(value, out l) ? unchecked((int)l) : 0;
        }

        public static short ToInt16(object value)
        {
            long l;
            return TryLong(value, out l) ? unchecked((short)l) : (short)0;
        }

        public static long ToInt64(object value)
        {
            long l;
            return TryLong(value, out l) ? l : 0;
        }

        public static ushort ToUInt16(this object value)
        {
            long l;
            return TryLong(value, out l) ? unchecked((ushort)l) : (ushort)0;
        }

        /// <summary>The number a text gives in that base (2, 8, 10 or 16); 0 when it is none.</summary>
        public static uint ToUInt32(object value, int fromBase)
        {
            try { return System.Convert.ToUInt32(value?.ToString().Trim() ?? "", fromBase); }
            catch (Exception) { return 0u; }
        }

        public static ushort ToUInt16(this object value, int fromBase)
        {
            try { return System.Convert.ToUInt16(value?.ToString().Trim() ?? "", fromBase); }
            catch (Exception) { return 0; }
        }

        public static uint ToUInt32(object value)
        {
            long l;
            return TryLong(value, out l) ? unchecked((uint)l) : 0u;
        }

        public static byte ToByte(this object value)
        {
            long l;
            return TryLong(value, out l) ? unchecked((byte)l) : (byte)0;
        }

        public static bool ToBoolean(object value)
        {
            if (value == null) return false;
            if (value is bool b) return b;
            string s = value.ToString().Trim();
            bool r;
            if (bool.TryParse(s, out r)) return r;
            long l;
            return TryLong(s, out l) && l != 0;
        }

        public static float ToFloat(object value)
        {
            return (float)ToDouble(value);
        }

        public static double ToDouble(object value)
        {
            if (value == null) return 0;
            if (value is IConvertible && !(value is string))
            {
                try { return System.Convert.ToDouble(value, CultureInfo.InvariantCulture); }
                catch { return 0; }
            }
            double d;
            string s = value.ToString().Trim();
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
                return d;
            return 0;
        }

        public static decimal ToDecimal(object value)
        {
            return ToDecimal(value == null ? null : value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
        }

        public static decimal ToDecimal(string value, NumberStyles style, IFormatProvider provider)
        {
            decimal d;
            if (value == null) return 0;
            if (decimal.TryParse(value.Trim(), style, provider, out d)
                || decimal.TryParse(value.Trim(), style, CultureInfo.CurrentCulture, out d))
                return d;
            return 0;
        }

        /// <summary>Product of two decimals; a result beyond the decimal range gives the nearest bound.</summary>
        public static decimal MultiplyDecimal(decimal a, decimal b)
        {
            try
            {
                return a * b;
            }
            catch (OverflowException)
            {
                return (a < 0) ^ (b < 0) ? decimal.MinValue : decimal.MaxValue;
            }
        }

        /// <summary>Converts a value to the given type code; unreadable text gives that type's default.</summary>
        public static object ConvertToTypeCodeObject(object value, TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Boolean: return ToBoolean(value);
                case TypeCode.Byte: return ToByte(value);
                case TypeCode.Int16: return ToInt16(value);
                case TypeCode.UInt16: return ToUInt16(value);
                case TypeCode.Int32: return ToInt32(value);
                case TypeCode.UInt32: return ToUInt32(value);
                case TypeCode.Int64: return ToInt64(value);
                case TypeCode.Single: return ToFloat(value);
                case TypeCode.Double: return ToDouble(value);
                case TypeCode.Decimal: return ToDecimal(value);
                case TypeCode.String: return value == null ? null : value.ToString();
                default: return value;
            }
        }
    }
}
