/*
 * The options of the virtual
 * (VCA) masks of a dome camera (0x0C6F), as DynLayoutTools reads them. Layout:
 * | offset | type | field
 * | 0 | u8 | RcppSupportOnDome: 0 when the dome takes the masks only over BiCom, else 1
 */
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class ConfVCAMskOptions : ConfBase
    {
        public ConfVCAMskOptions(byte[] arr)
            : base(arr)
        {
        }

        public byte RcppSupportOnDome => GetByte(0);
    }
}
