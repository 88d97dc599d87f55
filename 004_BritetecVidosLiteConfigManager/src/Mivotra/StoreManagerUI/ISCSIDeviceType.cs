/*
 * The kind of an iSCSI storage
 * device (NsDevice, IscsiDevice, the E-Series driver), with the names the program uses.
 */
namespace Mivotra.StoreManagerUI
{
    public enum ISCSIDeviceType
    {
        Unknown = 0,
        NetApp_UnknownESeries,
        MSS_DIP_67K_R2,
    }
}
