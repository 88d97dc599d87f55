namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    /// <summary>
    /// Lists RAID levels by their own numbers, so Raid5 is 5. Negative values are kept for
    /// Unsupported and RaidAll, and 7 to 9 for the non-numeric kinds.
    /// </summary>
    public enum RaidState : int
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
    };
}
