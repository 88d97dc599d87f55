using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// One video element of the
    /// device's capability list (ConfCapabilityList): an encoder or decoder, its coder identifier,
    /// compression bits, video input and the resolutions it offers (one bit per ResolutionEnum).
    /// </summary>
    public class SectionVideo
    {
        /// <summary>Resolution bits; the bit number is the option index the pages use (DynLayoutTools.TryGetResolution).</summary>
        [Flags]
        public enum ResolutionEnum : uint
        {
            QCIF = 1u << 0,
            CIF = 1u << 1,
            _2CIF = 1u << 2,
            _4CIF = 1u << 3,
            QVGA = 1u << 6,
            VGA = 1u << 7,
            WD144 = 1u << 8,
            WD288 = 1u << 9,
            WD432 = 1u << 10,
            HD720 = 1u << 12,
            HD1080 = 1u << 14,
        }

        public const ushort TypeEncoder = 1;
        public const ushort TypeDecoder = 2;

        public SectionVideo(ushort type, ushort identifier, ushort compression, ushort inputNo, ushort resolution)
        {
            Type = type;
            Identifier = identifier;
            Compression = compression;
            InputNo = inputNo;
            Resolution = resolution;
        }

        public ushort Type { get; }
        public ushort Identifier { get; }
        public ushort Compression { get; }
        public ushort InputNo { get; }
        public ushort Resolution { get; }

        public bool IsEncoder => Type == TypeEncoder;

        public bool IsResolution(ResolutionEnum res)
        {
            return ((ResolutionEnum)Resolution & res) != 0;
        }

        public int ResolutionsCount()
        {
            int count = 0;
            for (uint bits = Resolution; bits != 0; bits &= bits - 1)
            {
                count++;
            }
            return count;
        }
    }
}
