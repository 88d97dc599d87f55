/*
 * Converts between a byte buffer and a set of fixed-size items keyed by line number, using one of
 * three layouts chosen by ConfigVersionEn. V1NDx items are 4 bytes (two 16-bit values) and store
 * no line, so the line comes from the caller. V1ND0 items are 6 bytes with the line first, and V2
 * items are 10 bytes with a flags field after the two values. VocsConfig.Set walks the buffer
 * through VocsItem.Create, which checks that a full item fits before the constructor reads it and
 * advances the shared offset. GetByteArr writes every item back in dictionary order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{

    public class VocsConfig
    {
        public enum ConfigVersionEn
        {
            V1NDx, V1ND0, V2
        };
        public ConfigVersionEn ConfigVersion { get; set; }
        public bool IncludeLine { get; set; }

        /// <summary>
        /// Keyed by item line. Set overwrites an existing line, while AddItem uses Dictionary.Add
        /// and so throws on a line that is already present.
        /// </summary>
        public Dictionary<UInt16, VocsItem> Items { get; set; } = new Dictionary<UInt16, VocsItem>();

        public VocsConfig(ConfigVersionEn version)
        {
            this.ConfigVersion = version;
        }

        public VocsConfig(ConfigVersionEn version, byte[] arr)
        {
            this.ConfigVersion = version;
            this.IncludeLine = true;
            this.Set(arr, 0);
        }

        public VocsItem GetItem(int line)
        {
            VocsItem voci;
            if (this.Items.TryGetValue((UInt16)line, out voci))
            {
                return voci;
            }

            return null;
        }

        /// <summary>
        /// Concatenates each item's bytes. For V1NDx no lines are written, so they cannot be
        /// recovered from the result.
        /// </summary>
        public byte[] GetByteArr()
        {
            List<byte> arr = new List<byte>();
            foreach(KeyValuePair<UInt16,VocsItem> kvp in this.Items)
            {
                arr.AddRange(kvp.Value.GetByteArr());
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Returns the bytes of one item, or null when that line is not present.
        /// </summary>
        public byte[] GetByteArr(int line, bool includeIndex)
        {
            VocsItem voci = this.GetItem(line);
            if (voci == null)
            {
                return null;
            }

            return voci.GetByteArr();
        }

        /// <summary>
        /// Buffers shorter than 4 bytes are ignored. Items are read back to back until fewer bytes
        /// remain than one item needs, and the leftover is dropped. Example: V1ND0 with 14 bytes
        /// reads items at offsets 0 and 6 and skips the last 2. With V1NDx every item gets the same
        /// line argument, so an 8-byte buffer yields two items and the second replaces the first.
        /// </summary>
        public void Set(byte[] arr, int line)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            for (int start = 0; start < arr.Length;)
            {
                // Create moves start past the item it read; a null result ends the walk.
                VocsItem voTemp = VocsItem.Create(this.ConfigVersion, arr, ref start, line);
                if (voTemp == null)
                {
                    break;
                }
                Items[voTemp.Line] = voTemp;
            }
        }

        /// <summary>
        /// Reads one item from the start of arr and ignores any extra bytes. A null or too-short
        /// array adds nothing.
        /// </summary>
        public void AddItem(byte[] arr, int line)
        {
            int start = 0;
            VocsItem voTemp = VocsItem.Create(this.ConfigVersion, arr, ref start, line);
            if (voTemp != null)
            {
                Items.Add(voTemp.Line, voTemp);
            }
        }

    }

    public class VocsItem
    {
        public VocsConfig.ConfigVersionEn ConfigVersion { get; set; }
        public UInt16 Line { get; set; }
        public Int16 SubSampling { get; set; }
        public Int16 Scale { get; set; }
        public UInt16 Flags { get; set; }

        /// <summary>
        /// Reads at start without bounds checks, because Create does them, and then advances start
        /// by the layout's full size. For V2 that size is 10 while only 8 bytes are read, so bytes
        /// 8-9 of each item are skipped.
        /// </summary>
        public VocsItem(VocsConfig.ConfigVersionEn version, byte[] arr, ref int start, int line)
        {
            this.ConfigVersion = version;
            switch (version)
            {
                case VocsConfig.ConfigVersionEn.V1NDx:
                    this.Line = (UInt16)line;
                    this.SubSampling = ConvertArray.ToInt16(arr, start);
                    this.Scale = ConvertArray.ToInt16(arr, start + 2);
                    break;
                case VocsConfig.ConfigVersionEn.V1ND0:
                    this.Line = ConvertArray.ToUInt16(arr, start);
                    this.SubSampling = ConvertArray.ToInt16(arr, start + 2);
                    this.Scale = ConvertArray.ToInt16(arr, start + 4);
                    break;
                case VocsConfig.ConfigVersionEn.V2:
                    this.Line = ConvertArray.ToUInt16(arr, start);
                    this.SubSampling = ConvertArray.ToInt16(arr, start + 2);
                    this.Scale = ConvertArray.ToInt16(arr, start + 4);
                    this.Flags = ConvertArray.ToUInt16(arr, start + 6);
                    break;
            }
            start = start + GetPayloadLength(version);
        }

        /// <summary>
        /// Returns null for a null array, or when fewer than the layout's item size remain after
        /// start; this is how Set detects the end.
        /// </summary>
        public static VocsItem Create(VocsConfig.ConfigVersionEn version, byte[] arr, ref int start, int line)
        {
            if( arr == null)
            {
                return null;
            }

            if (arr.Length < start + GetPayloadLength(version))
            {
                return null;
            }

            return new VocsItem(version, arr, ref start, line);
        }

        public byte[] GetByteArr()
        {
            // The array starts zeroed, so bytes that are not written, such as V2 bytes 8-9, are
            // zero. Signed fields are cast to UInt16 keeping their bits, so a Scale of -1 is
            // passed on as 65535.
            var arr = new byte[GetPayloadLength(this.ConfigVersion)];
            switch (this.ConfigVersion)
            {
                case VocsConfig.ConfigVersionEn.V1NDx:
                    ConvertArray.FromUInt16(ref arr, 0, (UInt16)this.SubSampling);
                    ConvertArray.FromUInt16(ref arr, 2, (UInt16)this.Scale);
                    break;
                case VocsConfig.ConfigVersionEn.V1ND0:
                    ConvertArray.FromUInt16(ref arr, 0, this.Line);
                    ConvertArray.FromUInt16(ref arr, 2, (UInt16)this.SubSampling);
                    ConvertArray.FromUInt16(ref arr, 4, (UInt16)this.Scale);
                    break;
                case VocsConfig.ConfigVersionEn.V2:
                    ConvertArray.FromUInt16(ref arr, 0, this.Line);
                    ConvertArray.FromUInt16(ref arr, 2, (UInt16)this.SubSampling);
                    ConvertArray.FromUInt16(ref arr, 4, (UInt16)this.Scale);
                    ConvertArray.FromUInt16(ref arr, 6, this.Flags);
                    break;
            }

            return arr;
        }

        /// <summary>
        /// Item size for each layout. The same sizes drive the bounds check, the parsing offset and
        /// the output length.
        /// </summary>
        public static int GetPayloadLength(VocsConfig.ConfigVersionEn version)
        {
            switch (version)
            {
                case VocsConfig.ConfigVersionEn.V1NDx:
                    return 4;
                case VocsConfig.ConfigVersionEn.V1ND0:
                    return 6;
                case VocsConfig.ConfigVersionEn.V2:
                    return 10;
                default:
                    return 0;
            }
        }
    }
}
