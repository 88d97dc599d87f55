/*
 * The options of the privacy
 * masks of a dome camera (0x0BD7), as DynLayoutTools reads them. Layout:
 * | offset | type | field
 * | 0 | u8 | flags: bit 0 the dome takes mask commands only as legacy dome commands over BiCom
 */
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class ConfPrivMskOptions : ConfBase
    {
        public ConfPrivMskOptions(byte[] arr)
            : base(arr)
        {
        }

        public bool OnlyLegacyDomeCmdSupportViaBicom => (GetByte(0) & 0x01) != 0;
    }
}
