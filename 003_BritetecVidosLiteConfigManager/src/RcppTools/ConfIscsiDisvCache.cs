/*
 * Parses a nested tag-length-value structure describing an iSCSI discovery cache into four levels:
 * cache, entries, LUN groups and path groups. Every element starts with a 2-byte length that
 * counts its own 4-byte header, followed by a 2-byte tag. Each Create reads the header, subtracts
 * 4 to get the payload size and hands the payload's range to the next level's Create. A truncated
 * header, an out-of-range length or a failed child makes a level return null, and that null
 * propagates upward, so one malformed element discards the whole cache.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Net;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    internal class ConfIscsiDisvCache
    {
        public enum ConfIscsiDisvCacheTagEn : ushort
        {
            CacheEntry = 0x8009,
        }

        private List<ConfIscsiDisvCacheEntry> m_items;
        public List<ConfIscsiDisvCacheEntry> CacheEntries
        {
            get
            {
                return m_items;
            }
        }

        /// <summary>
        /// Parses arr from offset 0 up to indexEnd, which must not exceed the array length. A null
        /// array is accepted only when indexEnd is 0 or less, and then yields an empty cache.
        /// </summary>
        public static ConfIscsiDisvCache Create(byte[] arr, int indexEnd)
        {
            ConfIscsiDisvCache item = new ConfIscsiDisvCache();

            if (indexEnd > (arr == null ? 0 : arr.Length))
            { return null; }

            int i = 0;
            item.m_items = new List<ConfIscsiDisvCacheEntry>();
            while (i < indexEnd)
            {
                if ((indexEnd - i) < 4)
                { return null; }

                // Example: a length field of 12 gives an 8-byte payload after the header. A length
                // below 4 makes tagLen negative and is rejected below.
                Int32 tagLen = ConvertArray.ToInt16(arr, i) - 4;
                i += 2;
                ConfIscsiDisvCacheTagEn tag = (ConfIscsiDisvCacheTagEn)(UInt16)ConvertArray.ToInt16(arr, i);
                i += 2;

                if (tagLen < 0 || tagLen > indexEnd - i)
                { return null; }

                // At this level only cache entries are allowed; any other tag fails the whole
                // parse.
                if (tag != ConfIscsiDisvCacheTagEn.CacheEntry)
                { return null; }

                // The child's range ends at i + tagLen, so its loop stays within this element's
                // payload.
                ConfIscsiDisvCacheEntry ob = ConfIscsiDisvCacheEntry.Create(arr, i, i + tagLen);
                if (ob == null) { return null; }
                item.m_items.Add(ob);

                // Advancing by the payload size puts i on the next sibling header, however the
                // entry used its bytes.
                i += tagLen;
            }

            return item;
        }

    }

    internal class ConfIscsiDisvCacheEntry
    {
        /// <summary>
        /// A LunGroup payload is itself a list of elements, while the other tags carry plain
        /// values.
        /// </summary>
        public enum ConfIscsiDisvCacheTagEn : ushort
        {
            LunGroup = 0x8008,
            TargetIp = 10,
            TargetId = 11,
            Iqn = 12,
            ExternalInstance = 13
        }

        private List<ConfIscsiDisvCacheLunGroup> m_items;
        public List<ConfIscsiDisvCacheLunGroup> LunGroups
        {
            get
            {
                return m_items;
            }
        }

        private string m_ip = "";
        public string IP
        {
            get
            {
                return m_ip;
            }
        }

        /// <summary>
        /// TargetIdx and ExternalInstance stay 0, and IP and IQN stay empty, when the entry lacks
        /// the matching tag.
        /// </summary>
        private UInt32 m_targetIdx = 0;
        public UInt32 TargetIdx
        {
            get
            {
                return m_targetIdx;
            }
        }

        private string m_iqn = "";
        public string IQN
        {
            get
            {
                return m_iqn;
            }
        }

        private UInt32 m_externalInstance = 0;
        public UInt32 ExternalInstance
        {
            get
            {
                return m_externalInstance;
            }
        }


        /// <summary>
        /// Parses the range from index to indexEnd of a single entry. Scalar tags overwrite earlier
        /// values, LUN group tags accumulate, and unknown tags are skipped by their length.
        /// </summary>
        public static ConfIscsiDisvCacheEntry Create(byte[] arr, int index, int indexEnd)
        {
            ConfIscsiDisvCacheEntry item = new ConfIscsiDisvCacheEntry();

            item.m_items = new List<ConfIscsiDisvCacheLunGroup>();
            while (index < indexEnd)
            {
                if ((indexEnd - index) < 4) { return null; }

                Int32 tagLen = ConvertArray.ToInt16(arr, index) - 4;
                index += 2;

                ConfIscsiDisvCacheTagEn tag = (ConfIscsiDisvCacheTagEn)(UInt16)ConvertArray.ToInt16(arr, index);
                index += 2;

                if (tagLen < 0 || tagLen > indexEnd - index) { return null; }

                switch (tag)
                {
                    case ConfIscsiDisvCacheTagEn.TargetIp:
                        // A 4-byte payload is an IPv4 address. For a 20-byte payload the first 16
                        // bytes are used as an IPv6 address and the remaining 4 are ignored. Any
                        // other size rejects the entry.
                        if (tagLen == 4)
                        {
                            byte[] ipArr = new byte[4];
                            Array.Copy(arr, index, ipArr, 0, 4);
                            IPAddress ipA;
                            try
                            {
                                ipA = new IPAddress(ipArr);
                            }
                            catch
                            {
                                return null;
                            }
                            item.m_ip = ipA.ToString();
                        }
                        else if (tagLen == 20)
                        {
                            byte[] ipArr = new byte[16];
                            Array.Copy(arr, index, ipArr, 0, 16);
                            IPAddress ipA;
                            try
                            {
                                ipA = new IPAddress(ipArr);
                            }
                            catch
                            {
                                return null;
                            }
                            item.m_ip = ipA.ToString();
                        }
                        else
                        {
                            return null;
                        }
                        break;

                    case ConfIscsiDisvCacheTagEn.TargetId:
                        // Only the first 4 payload bytes are read; a longer payload is accepted
                        // and its extra bytes are skipped with the rest.
                        if (tagLen < 4) { return null; }
                        item.m_targetIdx = ConvertArray.ToUInt32(arr, index);
                        break;

                    case ConfIscsiDisvCacheTagEn.Iqn:
                        // The whole payload, tagLen bytes, is decoded as the IQN string.
                        item.m_iqn = ConvertArray.ToString(arr, index, tagLen);
                        break;

                    case ConfIscsiDisvCacheTagEn.ExternalInstance:
                        if (tagLen < 4) { return null; }
                        item.m_externalInstance = ConvertArray.ToUInt32(arr, index);
                        break;

                    case ConfIscsiDisvCacheTagEn.LunGroup:
                        ConfIscsiDisvCacheLunGroup ob = ConfIscsiDisvCacheLunGroup.Create(arr, index, index + tagLen);
                        if (ob == null)
                        { return null; }
                        item.m_items.Add(ob);
                        break;

                    default:
                        break;
                }

                index += tagLen;
            }

            // The children must end exactly at the entry boundary.
            if (index != indexEnd)
            { return null; }

            return item;
        }
    }

    internal class ConfIscsiDisvCacheLunGroup
    {
        public enum ConfIscsiDisvCacheLunGroupTagEn : ushort
        {
            PathGroup = 0x8004,
        }

        private List<ConfIscsiDisvCachePathGroup> m_items;
        public List<ConfIscsiDisvCachePathGroup> PathGroups
        {
            get
            {
                return m_items;
            }
        }

        /// <summary>
        /// Accepts only path-group children. Unlike in an entry, any other tag fails the whole
        /// group.
        /// </summary>
        public static ConfIscsiDisvCacheLunGroup Create(byte[] arr, int index, int indexEnd)
        {
            ConfIscsiDisvCacheLunGroup item = new ConfIscsiDisvCacheLunGroup();

            item.m_items = new List<ConfIscsiDisvCachePathGroup>();
            while (index < indexEnd)
            {
                if ((indexEnd - index) < 4) { return null; }

                Int32 tagLen = ConvertArray.ToInt16(arr, index) - 4;
                index += 2;
                ConfIscsiDisvCacheLunGroupTagEn tag = (ConfIscsiDisvCacheLunGroupTagEn)(UInt16)ConvertArray.ToInt16(arr, index);
                index += 2;

                if (tagLen < 0 || tagLen > indexEnd - index) { return null; }

                if (tag != ConfIscsiDisvCacheLunGroupTagEn.PathGroup)
                {
                    return null;
                }


                ConfIscsiDisvCachePathGroup ob = ConfIscsiDisvCachePathGroup.Create(arr, index, index + tagLen);
                if (ob == null) { return null; }
                item.m_items.Add(ob);

                index += tagLen;
            }

            return item;
        }
    }

    internal class ConfIscsiDisvCachePathGroup
    {
        public enum ConfIscsiDisvCachePathGroupTagEn : ushort
        {
            PathIp = 5,
            LunNr = 6,
            Flags = 7,
        }

        private string m_ip = "";
        public string IP
        {
            get
            {
                return m_ip;
            }
        }

        private UInt32 m_lunNr;
        public UInt32 LunNr
        {
            get
            {
                return m_lunNr;
            }
        }

        private UInt32 m_flags;
        public UInt32 Flags
        {
            get
            {
                return m_flags;
            }
        }

        /// <summary>
        /// Parses one path group. Unknown tags are skipped; LunNr and Flags stay 0 and IP stays
        /// empty when their tags are absent.
        /// </summary>
        public static ConfIscsiDisvCachePathGroup Create(byte[] arr, int index, int indexEnd)
        {
            ConfIscsiDisvCachePathGroup item = new ConfIscsiDisvCachePathGroup();
            while (index < indexEnd)
            {
                if ((indexEnd - index) < 4) { return null; }

                Int32 tagLen = ConvertArray.ToInt16(arr, index) - 4;
                index += 2;
                ConfIscsiDisvCachePathGroupTagEn tag = (ConfIscsiDisvCachePathGroupTagEn)(UInt16)ConvertArray.ToInt16(arr, index);
                index += 2;

                if (tagLen < 0 || tagLen > indexEnd - index) { return null; }

                switch (tag)
                {
                    case ConfIscsiDisvCachePathGroupTagEn.PathIp:
                        if (tagLen == 4 || tagLen == 20)
                        {
                            // Same size rule as the entry's target IP: 4 bytes for IPv4, or the
                            // first 16 of 20 bytes for IPv6.
                            byte[] ipArr = new byte[tagLen == 20 ? 16 : tagLen];
                            Array.Copy(arr, index, ipArr, 0, ipArr.Length);
                            IPAddress ipA;
                            try
                            {
                                ipA = new IPAddress(ipArr);
                            }
                            catch
                            {
                                return null;
                            }
                            item.m_ip = ipA.ToString();
                        }
                        else
                        {
                            return null;
                        }
                        break;

                    case ConfIscsiDisvCachePathGroupTagEn.LunNr:
                        // Numeric tags need at least 4 payload bytes, and only the first 4 are
                        // read.
                        if (tagLen < 4) { return null; }
                        item.m_lunNr = ConvertArray.ToUInt32(arr, index);
                        break;

                    case ConfIscsiDisvCachePathGroupTagEn.Flags:
                        if (tagLen < 4) { return null; }
                        item.m_flags = ConvertArray.ToUInt32(arr, index);
                        break;

                    default:
                        break;
                }

                index += tagLen;
            }
            return item;
        }
    }
}
