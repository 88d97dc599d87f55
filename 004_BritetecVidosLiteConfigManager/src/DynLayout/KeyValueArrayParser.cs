/*
 * Reads and writes the key list of
 * a structure item of type "list..." (struct controls). The list is a count followed by items of
 * fixed size whose first field is the key; numbers are big-endian as everywhere in RCP+. The type
 * name after "list" gives the field sizes in bytes, count first, then the fields of one item: a
 * digit is that many bytes, b one byte, w two and d four. "list" alone means "list2bbb": a two-byte
 * count and items of three bytes with a one-byte key (CFTPARAMLIST_2BBB).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class KeyValueArrayParser
    {
        public readonly int countBytes;
        public readonly int headerSize;
        public readonly int itemKeySize;
        public readonly int itemHeaderSize;

        public KeyValueArrayParser(string typeName)
        {
            string spec = typeName.Length > 4 ? typeName.Substring(4).ToLowerInvariant() : "2bbb";
            var sizes = new List<int>();
            foreach (char c in spec)
            {
                if (char.IsDigit(c)) sizes.Add(c - '0');
                else if (c == 'b') sizes.Add(1);
                else if (c == 'w') sizes.Add(2);
                else if (c == 'd') sizes.Add(4);
                else throw new ArgumentException("Unknown list field size '" + c + "' in " + typeName);
            }
            if (sizes.Count < 2)
                throw new ArgumentException("A list needs a count and a key: " + typeName);
            countBytes = sizes[0];
            headerSize = countBytes;
            itemKeySize = sizes[1];
            itemHeaderSize = sizes.Skip(1).Sum();
        }

        public int GetCount(byte[] arr, int pos)
        {
            return Read(arr, pos, countBytes);
        }

        public int GetItemKey(byte[] arr, int pos)
        {
            return Read(arr, pos, itemKeySize);
        }

        /// <summary>Writes value big-endian into size bytes at offset.</summary>
        public void Write(byte[] arr, int offset, int size, int value)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                arr[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        private static int Read(byte[] arr, int pos, int size)
        {
            int value = 0;
            for (int i = 0; i < size && pos + i < arr.Length; i++)
                value = (value << 8) | arr[pos + i];
            return value;
        }
    }
}
