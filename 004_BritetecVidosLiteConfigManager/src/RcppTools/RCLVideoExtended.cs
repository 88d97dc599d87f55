/*
 * One video coder of the extended
 * RCP+ coder list (see ConfRcpCoderList): coder number (2), media type (2), coding capabilities (4,
 * a bit per coding), current coding (4), resolution capabilities (4), current resolution (4).
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RCLVideoExtended
    {
        public const int Size = 20;

        public RCLVideoExtended(byte[] data, int pos)
        {
            CodingNbr = ConvertArray.ToUInt16(data, pos);
            CodingCapabilities = ConvertArray.ToUInt32(data, pos + 4);
            CurrentCoding = ConvertArray.ToUInt32(data, pos + 8);
            ResolutionCapabilities = ConvertArray.ToUInt32(data, pos + 12);
            CurrentResolution = ConvertArray.ToUInt32(data, pos + 16);
        }

        public ushort CodingNbr { get; }
        public uint CodingCapabilities { get; }
        public uint CurrentCoding { get; }
        public uint ResolutionCapabilities { get; }
        public uint CurrentResolution { get; }
    }
}
