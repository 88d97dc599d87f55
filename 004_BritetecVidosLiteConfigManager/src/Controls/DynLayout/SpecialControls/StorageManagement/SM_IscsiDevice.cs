/*
 * An iSCSI storage device of the
 * storage manager; StorageList matches one of its LUNs (target address, target index, LUN number)
 * against the iSCSI entries of a server configuration.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public class SM_IscsiDevice
    {
        public class IscsiLun
        {
            public IscsiLun(string ipAddress, uint targetIdx, uint lunId)
            {
                IpAddressString = ipAddress;
                TargetIdx = targetIdx;
                LunId = lunId;
            }

            public string IpAddressString { get; }
            public uint TargetIdx { get; }
            public uint LunId { get; }
        }
    }
}
