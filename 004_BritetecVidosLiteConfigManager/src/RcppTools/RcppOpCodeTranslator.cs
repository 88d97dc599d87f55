/*
 * Names of RCP+ operation codes
 * for the device I/O log (RcppDevice) and the log converter. The names are those of the OpCode
 * enum and of the RcppOpCodes constants. A 16-bit tag (as the log shows it) matches the first code
 * with that tag; unknown codes give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public static class RcppOpCodeTranslator
    {
        private static readonly Lazy<Dictionary<uint, string>> s_names = new Lazy<Dictionary<uint, string>>(Load);

        private static Dictionary<uint, string> Load()
        {
            Dictionary<uint, string> names = new Dictionary<uint, string>();
            foreach (OpCode code in Enum.GetValues(typeof(OpCode)))
            {
                if (!names.ContainsKey((uint)code))
                {
                    names.Add((uint)code, Enum.GetName(typeof(OpCode), code));
                }
            }
            foreach (FieldInfo f in typeof(RcppOpCodes).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(OpCode)))
            {
                uint code = (uint)(OpCode)f.GetValue(null);
                if (!names.ContainsKey(code))
                {
                    names.Add(code, f.Name);
                }
            }
            return names;
        }

        public static string GetFromInt(int opCode)
        {
            string name;
            return s_names.Value.TryGetValue(unchecked((uint)opCode), out name) ? name : string.Empty;
        }

        /// <summary>"rcpp:0A0D" (a tag) or "rcpp:0A0D0C30" (a whole code), hexadecimal, "0x" allowed.</summary>
        public static string GetFromXmlString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            string hex = text.StartsWith("rcpp:", StringComparison.OrdinalIgnoreCase) ? text.Substring(5) : text;
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }
            uint value;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return string.Empty;
            }
            if (hex.Length > 4)
            {
                return GetFromInt(unchecked((int)value));
            }
            foreach (KeyValuePair<uint, string> kv in s_names.Value.OrderBy(kv => kv.Key))
            {
                if (kv.Key >> 16 == value)
                {
                    return kv.Value;
                }
            }
            return string.Empty;
        }
    }
}
