/*
 * Numbers follow the RAID level where one exists, so 2 and 4 stay unused; negative values mark
 * Unsupported and RaidAll.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    /// <summary>
    /// The different supported Raid-Levels. (Values corresponding to Netapp-Library defines; do not change!)
    /// </summary>
    public enum RaidState
    {
        Unsupported = -2,
        RaidAll = -1,
        Raid0 = 0,
        Raid1 = 1,
        Raid3 = 3,
        Raid5 = 5,
        Raid6 = 6,
        RaidDiskPool = 7,
        RaidUnknown = 8,
        Raid1p = 9
    }
}
