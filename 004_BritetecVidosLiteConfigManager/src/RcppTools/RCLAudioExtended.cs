/*
 * One audio coder of the extended
 * RCP+ coder list (see ConfRcpCoderList): coder number (2), media type (2), coding capabilities (4,
 * a bit per coding), current coding (4).
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RCLAudioExtended
    {
        public const int Size = 12;

        public RCLAudioExtended(byte[] data, int pos)
        {
            CodingNbr = ConvertArray.ToUInt16(data, pos);
            CodingCapabilities = ConvertArray.ToUInt32(data, pos + 4);
            CurrentCoding = ConvertArray.ToUInt32(data, pos + 8);
        }

        public ushort CodingNbr { get; }
        public uint CodingCapabilities { get; }
        public uint CurrentCoding { get; }
    }
}
