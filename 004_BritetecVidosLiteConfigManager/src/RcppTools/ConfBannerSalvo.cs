/*
 * One banner sequence of a
 * decoder (see ConfBannerSalvos). Record, big-endian: version (2), sequence ID (2), cycle time in
 * seconds (2), number of banners (2), then the banner IDs (2 each).
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfBannerSalvo
    {
        private readonly ushort m_version;

        /// <summary>A new sequence showing one banner.</summary>
        public ConfBannerSalvo(ushort version, ushort id, ushort bannerID, ushort cycleTime)
        {
            m_version = version;
            BannerIdentiefer = id;
            BannerIDs.Add(bannerID);
            CycleTime = cycleTime;
        }

        /// <summary>Reads the record at pos and moves pos past it; a record cut short reads as far as it goes.</summary>
        public ConfBannerSalvo(byte[] value, ref int pos)
        {
            m_version = ConvertArray.ToUInt16(value, pos);
            BannerIdentiefer = ConvertArray.ToUInt16(value, pos + 2);
            CycleTime = ConvertArray.ToUInt16(value, pos + 4);
            int count = ConvertArray.ToUInt16(value, pos + 6);
            pos += 8;
            for (int i = 0; i < count && pos + 2 <= value.Length; i++, pos += 2)
            {
                BannerIDs.Add(ConvertArray.ToUInt16(value, pos));
            }
        }

        public ushort BannerIdentiefer { get; }

        public ushort CycleTime { get; set; }

        public List<ushort> BannerIDs { get; } = new List<ushort>();

        internal void WriteTo(List<byte> b)
        {
            foreach (ushort v in new[] { m_version, BannerIdentiefer, CycleTime, (ushort)BannerIDs.Count })
            {
                b.Add((byte)(v >> 8));
                b.Add((byte)v);
            }
            foreach (ushort id in BannerIDs)
            {
                b.Add((byte)(id >> 8));
                b.Add((byte)id);
            }
        }
    }
}
