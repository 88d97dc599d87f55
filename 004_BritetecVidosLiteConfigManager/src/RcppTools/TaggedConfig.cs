/*
 * An RCP+ record made of tags,
 * each [length u16, counting the 4 header bytes][tag id u16][payload], as the configuration
 * records of the devices send them (ConfAccountSettings2). The subclass names, per tag id, how a
 * payload is read (ParserByTag) and written (ConverterByTag).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class Tag
    {
        private readonly BinUtil.ParseDelegate m_parser;

        public ushort TagID { get; }

        public byte[] Data { get; set; }

        public Tag(ushort tagID, byte[] data, BinUtil.ParseDelegate parser)
        {
            TagID = tagID;
            Data = data;
            m_parser = parser;
        }

        /// <summary>The payload read with the tag's parser; the raw bytes if the tag has none.</summary>
        public object GetValue()
        {
            return m_parser == null ? Data : m_parser(new ArraySegment<byte>(Data));
        }
    }

    public abstract partial class TaggedConfig
    {
        private readonly List<Tag> m_tags = new List<Tag>();
        private readonly byte[] m_data;

        protected abstract Dictionary<ushort, BinUtil.ParseDelegate> ParserByTag { get; }

        protected abstract Dictionary<ushort, BinUtil.ToArrayDelegate> ConverterByTag { get; }

        public IEnumerable<Tag> Tags
        {
            get
            {
                if (m_tags.Count == 0 && m_data != null)
                {
                    Parse(m_data);
                }
                return m_tags;
            }
        }

        protected TaggedConfig(byte[] data)
        {
            // The subclass's tables are set up after this constructor, so parsing waits for the first read.
            m_data = data;
        }

        private void Parse(byte[] data)
        {
            int pos = 0;
            while (pos + 4 <= data.Length)
            {
                int len = ConvertArray.ToUInt16(data, pos);
                ushort tagID = ConvertArray.ToUInt16(data, pos + 2);
                if (len < 4 || pos + len > data.Length)
                {
                    break;
                }
                ParserByTag.TryGetValue(tagID, out BinUtil.ParseDelegate parser);
                m_tags.Add(new Tag(tagID, ConvertArray.GetSub(data, pos + 4, len - 4), parser));
                pos += len;
            }
        }

        /// <summary>Display name of a tag.</summary>
        protected abstract string GetTagName(Tag tag);

        /// <summary>Writes one tag (header and payload) with the tag's converter.</summary>
        public void WriteTag(Stream stream, ushort tagID, object value)
        {
            MemoryStream payload = new MemoryStream();
            ConverterByTag[tagID](value, payload);
            stream.Write(ConvertArray.ToUInt16Arr((ushort)(payload.Length + 4)), 0, 2);
            stream.Write(ConvertArray.ToUInt16Arr(tagID), 0, 2);
            payload.WriteTo(stream);
        }

        /// <summary>Replaces the payload of a tag (adds the tag if it is not there).</summary>
        public void SetValue(ushort tagID, object value)
        {
            MemoryStream payload = new MemoryStream();
            ConverterByTag[tagID](value, payload);
            Tag tag = Tags.FirstOrDefault(t => t.TagID == tagID);
            if (tag == null)
            {
                ParserByTag.TryGetValue(tagID, out BinUtil.ParseDelegate parser);
                m_tags.Add(new Tag(tagID, payload.ToArray(), parser));
            }
            else
            {
                tag.Data = payload.ToArray();
            }
        }
    }
}
