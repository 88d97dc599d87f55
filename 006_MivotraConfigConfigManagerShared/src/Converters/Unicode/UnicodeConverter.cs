/*
 * Detects and converts text encodings for byte arrays and strings. GetArrayUnicodeFormat reads a
 * two-byte UTF-16 byte order mark, and ArrayToUnicode uses it to pick the decoder, skipping the
 * mark. The EncodingType switches route a value to the matching GetBytes helper or to a round trip
 * through Encoding.Default. ParseEncodingType maps exact names to those EncodingType values,
 * falling back to UTF8.
 */
namespace Mivotra.Config.ConfigManager.Shared.Converters.Unicode
{
    using System.Text;
    using Enumerators.Data;
    using Enumerators.Encoding;

    public static class UnicodeConverter
    {
        /// <summary>
        /// Arrays shorter than two bytes, or lacking an FF FE or FE FF mark, are reported as UTF8;
        /// a UTF-8 byte order mark is not checked.
        /// </summary>
        public static DataType GetArrayUnicodeFormat(this byte[] data)
        {
            if(data.Length >= 2)
            {
                if(data[0] == 0xFF && data[1] == 0xFE)
                {
                    return DataType.UTF16LE;
                }
                if(data[0] == 0xFE && data[1] == 0xFF)
                {
                    return DataType.UTF16BE;
                }
            }
            return DataType.UTF8;
        }

        public static string ArrayToUnicode(this byte[] data)
        {
            switch(data.GetArrayUnicodeFormat())
            {
                case DataType.UTF16LE:
                    // The offset of 2 drops the byte order mark so it does not appear as a
                    // character in the result.
                    return Encoding.Unicode.GetString(data, 2, data.Length - 2);

                case DataType.UTF16BE:
                    return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);

                case DataType.UTF8:
                default:
                    // The whole array is decoded, so an EF BB BF mark, if present, comes out as a
                    // leading U+FEFF character.
                    return Encoding.UTF8.GetString(data);
            }
        }

        /// <summary>
        /// Unlisted EncodingType values fall through to UTF-8 bytes.
        /// </summary>
        public static byte[] EncodingTypeToArray(string value, EncodingType inputEncoding)
        {
            switch(inputEncoding)
            {
                case EncodingType.Unicode:
                    return UnicodeToArray(value);

                case EncodingType.BigEndianUnicode:
                    return BigEndianUnicodeToArray(value);

                case EncodingType.Default:
                    return DefaultToArray(value);

                case EncodingType.UTF8:
                default:
                    return UTF8ToArray(value);
            }
        }

        public static byte[] UTF8ToArray(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] DefaultToArray(string value)
        {
            return Encoding.Default.GetBytes(value);
        }

        public static byte[] BigEndianUnicodeToArray(string value)
        {
            return Encoding.BigEndianUnicode.GetBytes(value);
        }

        public static byte[] UnicodeToArray(string value)
        {
            return Encoding.Unicode.GetBytes(value);
        }

        public static string UTF8ToDefault(string value)
        {
            byte[] data = UTF8ToArray(value);
            // Reinterprets the UTF-8 bytes as Default-encoded text, so non-ASCII characters change
            // whenever Default is not UTF-8.
            return Encoding.Default.GetString(data);
        }

        public static string BigEndianUnicodeToDefault(string value)
        {
            byte[] data = BigEndianUnicodeToArray(value);
            return Encoding.Default.GetString(data);
        }

        /// <summary>
        /// Only BigEndianUnicode and UTF8 are converted; Unicode, Default and any other value
        /// return the input unchanged.
        /// </summary>
        public static string EncodingTypeToDefault(string value, EncodingType outputEncoding)
        {
            switch(outputEncoding)
            {
                case EncodingType.BigEndianUnicode:
                    return BigEndianUnicodeToDefault(value);

                case EncodingType.UTF8:
                    return UTF8ToDefault(value);

                default:
                    return value;
            }
        }

        public static string DefaultToUTF8(string value)
        {
            byte[] data = DefaultToArray(value);
            return Encoding.UTF8.GetString(data);
        }

        public static string DefaultToBigEndianUnicode(string value)
        {
            byte[] data = DefaultToArray(value);
            return Encoding.BigEndianUnicode.GetString(data);
        }

        /// <summary>
        /// Mirrors EncodingTypeToDefault: the string is encoded with Default and those bytes are
        /// decoded as the chosen encoding, while other values pass through.
        /// </summary>
        public static string DefaultToEncodingType(string value, EncodingType inputEncoding)
        {
            switch(inputEncoding)
            {
                case EncodingType.BigEndianUnicode:
                    return DefaultToBigEndianUnicode(value);

                case EncodingType.UTF8:
                    return DefaultToUTF8(value);

                default:
                    return value;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "utf-16" or null reaches default and yields
        /// UTF8.
        /// </summary>
        public static EncodingType ParseEncodingType(string encodingType)
        {
            switch(encodingType)
            {
                case "UTF-16":
                case "UTF-16LE":
                case "unicode":
                    return EncodingType.Unicode;

                case "UTF-16BE":
                case "bigendianunicode":
                    return EncodingType.BigEndianUnicode;

                case "UTF-8":
                case "utf8":
                default:
                    return EncodingType.UTF8;
            }
        }
    }
}
