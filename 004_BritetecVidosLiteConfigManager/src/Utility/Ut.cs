/*
 * Small parsing helpers and the
 * user's UI language. Hex and number parsing read from start for len characters (len 0 = to the
 * end); characters that are not digits end the number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class Ut
    {
        /// <summary>Two-letter language of the current UI culture ("en", "de", ...).</summary>
        public static string GetLanguage()
        {
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return string.IsNullOrEmpty(lang) || lang == "iv" ? "en" : lang;
        }

        private static string Part(string s, int start, int len)
        {
            if (string.IsNullOrEmpty(s) || start >= s.Length)
                return string.Empty;
            return len <= 0 || start + len > s.Length ? s.Substring(start) : s.Substring(start, len);
        }

        public static uint ParseAsciiHex(string s, int start = 0, int len = 0)
        {
            uint value = 0;
            string part = Part(s, start, len);
            if (part.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                part = part.Substring(2);
            foreach (char c in part)
            {
                int d = HexDigit(c);
                if (d < 0)
                    break;
                value = unchecked(value * 16 + (uint)d);
            }
            return value;
        }

        /// <summary>"0A1bFF" gives {0x0A, 0x1B, 0xFF}; an odd last digit is ignored.</summary>
        public static byte[] ParseAsciiHexToByteArr(string s, int start = 0, int len = 0)
        {
            string part = Part(s, start, len);
            if (part.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                part = part.Substring(2);
            List<byte> bytes = new List<byte>(part.Length / 2);
            for (int i = 0; i + 1 < part.Length; i += 2)
            {
                int hi = HexDigit(part[i]);
                int lo = HexDigit(part[i + 1]);
                if (hi < 0 || lo < 0)
                    break;
                bytes.Add((byte)(hi * 16 + lo));
            }
            return bytes.ToArray();
        }

        public static int ParseInt(string s, int start)
        {
            int pos;
            return ParseInt(s, start, out pos);
        }

        /// <summary>Decimal number at start (optional sign); pos is the index after it.</summary>
        public static int ParseInt(string s, int start, out int pos)
        {
            pos = start;
            if (string.IsNullOrEmpty(s) || start >= s.Length)
                return 0;
            bool negative = false;
            if (s[pos] == '-' || s[pos] == '+')
            {
                negative = s[pos] == '-';
                pos++;
            }
            int value = 0;
            while (pos < s.Length && char.IsDigit(s[pos]))
            {
                value = unchecked(value * 10 + (s[pos] - '0'));
                pos++;
            }
            return negative ? -value : value;
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        /// <summary>True when s is not empty and holds hex digits only.</summary>
        public static bool IsAsciiHex(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            foreach (char c in s)
                if (HexDigit(c) < 0)
                    return false;
            return true;
        }

        /// <summary>The lowest value from min to max that inUse does not hold; false when all are taken.</summary>
        public static bool GetFirstFreeValue(ref ushort value, ICollection<ushort> inUse, int min, int max)
        {
            for (int v = min; v <= max; v++)
            {
                if (!inUse.Contains((ushort)v))
                {
                    value = (ushort)v;
                    return true;
                }
            }
            return false;
        }

        /// <summary>File-name start of the help of the analytics plugin pages ("VCA_" + language + ".chm").</summary>
        public static string GetPluginHelpBase(object resourceView)
        {
            return "VCA_";
        }
    }
}
