/*
 * Turns the payload of one tag of
 * an RCP+ tagged record (or a part of a reply) into a value and back, per data type. Numbers are
 * in network order; strings (also passwords, DataType.SecureString) are UTF-8. A SecureString value is written
 * without being kept as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Data;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class BinUtil
    {
        public delegate object ParseDelegate(ArraySegment<byte> data);

        public delegate void ToArrayDelegate(object value, Stream stream);

        public static readonly Dictionary<DataType, ParseDelegate> Parsers = new Dictionary<DataType, ParseDelegate>
        {
            { DataType.UInt16, data => data.Count >= 2 ? ConvertArray.ToUInt16(data.Array, data.Offset) : (ushort)0 },
            { DataType.UInt32, data => data.Count >= 4 ? ConvertArray.ToUInt32(data.Array, data.Offset) : 0u },
            { DataType.String, data => Encoding.UTF8.GetString(data.Array, data.Offset, data.Count).TrimEnd('\0') },
            { DataType.SecureString, data => Encoding.UTF8.GetString(data.Array, data.Offset, data.Count).TrimEnd('\0') },
        };

        public static readonly Dictionary<DataType, ToArrayDelegate> Converters = new Dictionary<DataType, ToArrayDelegate>
        {
            { DataType.UInt32, (value, stream) => Write(stream, ConvertArray.ToUInt32Arr(Convert.ToUInt32(value))) },
            { DataType.SecureString, (value, stream) =>
                {
                    if (value is SecureString secure)
                    {
                        SecureStringTools.Use(secure, s => Write(stream, Encoding.UTF8.GetBytes(s)));
                    }
                    else
                    {
                        Write(stream, Encoding.UTF8.GetBytes(value?.ToString() ?? string.Empty));
                    }
                } },
        };

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }
    }
}
