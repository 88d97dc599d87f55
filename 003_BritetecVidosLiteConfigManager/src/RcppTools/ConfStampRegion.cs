/*
 * Models a stamping region as a 4-byte header, holding a 16-bit region ID and a 16-bit payload
 * length, followed by a list of ConfStampRegionItem records that are parsed from bytes or
 * serialized back to them. Create and the parsing constructor read items until the declared length
 * is used up, then advance the caller's offset past the region, so consecutive regions can be read
 * from one array. The second constructor builds a default region from a ConfStampAttr: it encodes
 * a small byte array and parses it through the same Init path.
 */
using System;
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfStampRegion
    {
        public List<ConfStampRegionItem> Items = new List<ConfStampRegionItem>();

        public ConfStampRegionIDEn RegionID;

        /// <summary>
        /// The length field is computed from the concatenated items when this getter runs, so items
        /// added or resized after parsing are counted.
        /// </summary>
        public byte[] ValueArray
        {
            get
            {
                byte[] re = new byte[4];
                ConvertArray.FromUInt16(ref re, 0, (UInt16)this.RegionID);
                foreach (ConfStampRegionItem item in this.Items)
                {
                    re = ConvertArray.Concat(re, item.ValueArray);
                }
                ConvertArray.FromUInt16(ref re, 2, (UInt16)(re.Length - 4));
                return re;
            }
        }

        public ConfStampRegion(byte[] arr, ref int start)
        {
            this.Init(arr, ref start);
        }

        private void Init(byte[] arr, ref int start)
        {
            int pos = start;
            this.RegionID = (ConfStampRegionIDEn)ConvertArray.ToInt16(arr, pos);
            pos += 2;
            int regionLength = ConvertArray.ToInt16(arr, pos);
            pos += 2;
            // A negative or overlong length is clamped to the bytes that remain: with a 20-byte
            // array and pos at 4, a declared 30 becomes 16.
            if (regionLength < 0 || pos + regionLength > arr.Length)
            {
                regionLength = arr.Length - pos;
            }
            int readLength = 0;
            int tempPos = pos;
            while (tempPos < arr.Length && readLength < regionLength)
            {
                ConfStampRegionItem itm = ConfStampRegionItem.Create(arr, ref tempPos);
                if (itm == null)
                {
                    break;
                }
                this.Items.Add(itm);
                readLength += itm.Length;
                if (readLength >= regionLength)
                {
                    break;
                }
            }
            // The caller's offset moves by the possibly clamped region length plus the 4-byte
            // header, even when item parsing stopped early.
            start += (regionLength + 4);
        }

        public ConfStampRegion(ConfStampRegionIDEn id, ConfStampAttr attr, byte position = 0)
        {
            if (attr == null)
            {
                throw new System.ArgumentNullException("ConfStampAttr can't be null.");
            }
            // Bytes 2 and 3 hold the length, filled in below. The body is two tag-length-value
            // records: the first has the one-byte payload 1, the second has the payload position,
            // X, Y. Only the low byte of id is stored.
            byte[] a = { 0, (byte)id, 0, 0, 0, 1, 0, 1, 1, 0, 2, 0, 3, position, attr.X, attr.Y };
            a[3] = (byte)(a.Length - 4);
            int start = 0;
            this.Init(a, ref start);
            if (attr.AttributesTextBackground == true)
            {
                ConfStampRegionItem NewItem = new ConfStampRegionItem(ConfStampTagIDEn.TransparentBackground, 0);
                NewItem.TransparentBackground = 1;
                this.Items.Add(NewItem);
            }
        }

        public static ConfStampRegion Create(byte[] arr, ref int start)
        {
            if (arr == null || start < 0 || start + 4 > arr.Length)
            {
                return null;
            }
            return new ConfStampRegion(arr, ref start);
        }

        public ConfStampRegionItem GetItem(ConfStampTagIDEn tagID)
        {
            foreach (ConfStampRegionItem item in this.Items)
            {
                if (item.Tag == tagID)
                {
                    return item;
                }
            }
            // When no item matches, a fresh item is returned without being added to Items, so
            // writes to it never reach ValueArray.
            return new ConfStampRegionItem(ConfStampTagIDEn.Visbility, 0);
        }

        public ConfStampRegionItem TryGetItem(ConfStampTagIDEn tagID)
        {
            foreach (ConfStampRegionItem item in this.Items)
            {
                if (item.Tag == tagID)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// len only affects the size of a newly created FontSize item. An existing item is returned
        /// as it is.
        /// </summary>
        public ConfStampRegionItem GetCreateItem(ConfStampTagIDEn tagID, int len = 0)
        {
            ConfStampRegionItem item = this.TryGetItem(tagID);
            if (item == null)
            {
                item = new ConfStampRegionItem(tagID, len);
                this.Items.Add(item);
            }
            return item;
        }
    }
}
