/*
 * Reads and writes a tagged configuration block: a 32-bit config ID followed by items, each with a
 * 16-bit tag, a 16-bit payload length and that many payload bytes. The byte-array constructor
 * parses such a block into a dictionary keyed by tag. AddItem and GetItem edit and query that
 * dictionary. Length and GetByteArray serialize it back, and Length is cached until the next
 * AddItem. Byte order and slicing are left to ConvertArray.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ViprocTaggedConfig
    {
        /// <summary>
        /// Holds one item per tag. A repeated tag in parsed input, or a second AddItem with the
        /// same tag, replaces the earlier item.
        /// </summary>
        private Dictionary<ushort, ViprocTaggedConfigItem> m_itemByTag = new Dictionary<ushort, ViprocTaggedConfigItem>();
        private UInt32 m_configID;
        /// <summary>
        /// Cached serialized size, where zero means not yet computed. Only AddItem resets it, so
        /// changing an item's Payload directly after Length has run keeps the earlier value.
        /// </summary>
        private UInt16 m_length;

        public UInt32 ConfigID
        {
            get { return m_configID; }
        }

        public ViprocTaggedConfig(byte[] val)
        {
            // Input shorter than 4 bytes leaves the config ID at 0 and no items.
            if (val == null || val.Length < 4)
                return;

            this.m_configID = ConvertArray.ToUInt32(val, 0);

            int index = 4;
            // extract config items
            while ((val.Length - index) >= 4)
            {
                // Each pass needs at least 4 remaining bytes for tag and length; fewer trailing
                // bytes are ignored. Example: 4 ID bytes, then a tag, a length of 2 and 2 payload
                // bytes make 10 bytes. One item is read and index ends at 10.
                ViprocTaggedConfigItem item = new ViprocTaggedConfigItem(ConvertArray.ToUInt16(val, index), null);

                index += 2; // advance index to length
                // extract length
                int length = ConvertArray.ToUInt16(val, index);

                index += 2; // advance index to begin of payload
                // A zero length leaves Payload null, which GetByteArray writes back as a zero
                // length.
                if (length > 0)
                {
                    item.Payload = ConvertArray.GetSub(val, index, length);
                    index += length; // advance to begin of next element
                }

                this.m_itemByTag[item.Tag] = item;
            }
        }

        public ViprocTaggedConfig(UInt32 configID)
        {
            this.m_configID = configID;
        }

        /// <summary>
        /// Adds an item with no payload, which counts 4 bytes in Length.
        /// </summary>
        public void AddItem(ushort tag)
        {
            this.m_length = 0;
            this.m_itemByTag[tag] = new ViprocTaggedConfigItem(tag);
        }

        public void AddItem(ushort tag, byte[] payload)
        {
            this.m_length = 0;
            this.m_itemByTag[tag] = new ViprocTaggedConfigItem(tag, payload);
        }

        public ViprocTaggedConfigItem GetItem(ushort tag)
        {
            ViprocTaggedConfigItem ti;

            if (this.m_itemByTag.TryGetValue(tag, out ti))
            {
                return ti;
            }

            return null;
        }

        public ushort Length()
        {

            // Computed once, then cached. Example: one item with a 3-byte payload and one with
            // none give 8 + (4 + 3) + 4 = 19.
            if (this.m_length == 0)
            {
                /*length of ConfigID(4) + Checksum(2) + Length(2)*/
                this.m_length = 8;
                foreach (ViprocTaggedConfigItem item in this.m_itemByTag.Values)
                {
                    // add tag(2) and length(2)
                    this.m_length += 4;
                    if (item.Payload != null)
                    {
                        // add payload length
                        this.m_length += (UInt16)item.Payload.Length;
                    }
                }
            }
            return m_length;
        }

        public byte[] GetByteArray()
        {

            // The array is sized by Length, which counts 8 header bytes, while items are written
            // from offset 4. Example: with one item holding a 3-byte payload, the array is 15
            // bytes. The ID fills bytes 0-3, the item fills bytes 4-10, and bytes 11-14 stay zero.
            byte[] retArr = new byte[Length()];

            int index = 4; // first element added starts here
            
            ConvertArray.FromUInt32(ref retArr, 0, this.m_configID);

            // Items are written in the dictionary's enumeration order, each as tag, then length,
            // then payload.
            foreach (KeyValuePair<UInt16,ViprocTaggedConfigItem> kvp in this.m_itemByTag)
            {
                // insert tag
                index += ConvertArray.FromUInt16(ref retArr, index, kvp.Value.Tag);
                if (kvp.Value.Payload != null)
                {
                    // insert payload length
                    index += ConvertArray.FromUInt16(ref retArr, index, (UInt16)kvp.Value.Payload.Length);
                    // insert payload
                    index += ConvertArray.Copy(ref retArr, index, kvp.Value.Payload.Length, kvp.Value.Payload);
                }
                else
                {
                    // length is zero
                    index += 2; // leave length as zero, advance first
                }
            }
            return retArr;
        }

        /// <summary>
        /// formats the content string
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Writes one line for the ID, then a tab-indented tag line for each item. A payload
            // line follows only for items that have a payload.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("Config ID: {0}\r\n", m_configID);
            foreach (KeyValuePair<UInt16, ViprocTaggedConfigItem> kvp in this.m_itemByTag)
            {
                sb.AppendFormat("\tTag: {0}\r\n", kvp.Value.Tag);
                if (kvp.Value.Payload != null)
                {
                    sb.AppendFormat("\tPayload: {0}\r\n", ConvertArray.ToBinAscii(kvp.Value.Payload));
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Plain holder. A null Payload stands for an empty payload in both Length and GetByteArray.
    /// </summary>
    public class ViprocTaggedConfigItem
    {
        public UInt16 Tag;
        public Byte[] Payload;

        public ViprocTaggedConfigItem(UInt16 tag, Byte[] payload = null)
        {
            this.Tag = tag;
            this.Payload = payload;
        }
    }
}
