/*
 * Declares a read-write snapshot of a storage system: capacity in MB, identity, firmware, drive
 * and hot-spare counts, RAID state and controller slots. It also declares SimulateSetup, which
 * takes SetupSettings and returns a bool, with the predicted outcome in an ISimulatedStorage out
 * parameter.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IESeriesIscsiStorageSystem
    {
        uint FreeCapacityMB { get; set; }
        uint UsedCapacityMB { get; set; }
        string Name { get; set; }
        string SerialNumber { get; set; }
        string FwVersion { get; set; }
        string NvsramVersion { get; set; }
        List<string> SerialNrs { get; set; }
        uint NrLuns { get; set; }
        Dictionary<uint, uint> NrAvailableDrives { get; set; }
        Dictionary<uint, uint> NrHotSpares { get; set; }
        uint MaxHotSpares { get; set; }
        RaidState RaidState { get; set; }
        bool IsConfigurable { get; set; }
        bool IsDualControllerSystem { get; set; }
        bool SupportsMultipathing { get; set; }
        int CurrentControllerSlot { get; set; }
        int AlternateControllerSlot { get; set; }

        bool SimulateSetup(SetupSettings settings, out ISimulatedStorage result);
    }
}
