/*
 * The device's settings for sending its
 * logs to AWS CloudWatch, a TaggedConfig record (tags: u16 length with the 4-byte head, u16 tag, payload;
 * big-endian): 1 enabled (u32), 2 region, 3 log group, 4 access key id, 5 secret access key (UTF-8 text).
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Data;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCloudWatchSettings : TaggedConfig
    {
        private static readonly string[] TagNames = { "", "Enabled", "Region", "Log group", "Access key id", "Secret access key" };

        private readonly Dictionary<ushort, BinUtil.ParseDelegate> m_parserByTag = new Dictionary<ushort, BinUtil.ParseDelegate>()
        {
            { 1, BinUtil.Parsers[DataType.UInt32] },
            { 2, BinUtil.Parsers[DataType.SecureString] },
            { 3, BinUtil.Parsers[DataType.SecureString] },
            { 4, BinUtil.Parsers[DataType.SecureString] },
            { 5, BinUtil.Parsers[DataType.SecureString] },
        };

        private readonly Dictionary<ushort, BinUtil.ToArrayDelegate> m_converterByTag = new Dictionary<ushort, BinUtil.ToArrayDelegate>()
        {
            { 1, BinUtil.Converters[DataType.UInt32] },
            { 2, BinUtil.Converters[DataType.SecureString] },
            { 3, BinUtil.Converters[DataType.SecureString] },
            { 4, BinUtil.Converters[DataType.SecureString] },
            { 5, BinUtil.Converters[DataType.SecureString] },
        };

        protected override Dictionary<ushort, BinUtil.ParseDelegate> ParserByTag => m_parserByTag;

        protected override Dictionary<ushort, BinUtil.ToArrayDelegate> ConverterByTag => m_converterByTag;

        public ConfCloudWatchSettings(byte[] data)
            : base(data)
        {
        }

        protected override string GetTagName(Tag tag)
        {
            return $"[{tag.TagID}] " + (tag.TagID < TagNames.Length ? TagNames[tag.TagID] : "");
        }
    }
}
