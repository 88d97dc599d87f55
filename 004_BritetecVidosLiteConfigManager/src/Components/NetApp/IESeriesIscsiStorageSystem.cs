/*
 * Snapshot of a storage array's state, all with setters: capacity, names, versions, LUN and drive
 * counts, RAID level, controller slots and multipath support. SimulateSetup predicts the result of
 * SetupSettings without applying them.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IESeriesIscsiStorageSystem
    {
        //Infos from storageArray:GetFeatures() + getSymbol()->getInformation() + ....
        uint FreeCapacityMB { get; set; }
        /// <summary>
        /// Capacities are uint megabytes, so each tops out at 4,294,967,295 MB.
        /// </summary>
        uint UsedCapacityMB { get; set; }
        String Name { get; set; }
        String SerialNumber { get; set; }

        String FwVersion { get; set; }
        String NvsramVersion { get; set; }

        List<String> SerialNrs { get; set; }

        uint NrLuns { get; set; }


        //key is id of corresponding disk drive type, value = number of drives
        Dictionary<uint, uint> NrAvailableDrives { get; set; }

        /// <summary>
        /// Keyed the same way as NrAvailableDrives: drive type id to hot spare count.
        /// </summary>
        Dictionary<uint, uint> NrHotSpares { get; set; }
        uint MaxHotSpares { get; set; }


        RaidState RaidState { get; set; }
        bool IsConfigurable { get; set; }


        bool IsDualControllerSystem { get; set; }

        bool SupportsMultipathing { get; set; }

        int CurrentControllerSlot { get; set; }
        int AlternateControllerSlot { get; set; }

        //simulate the effects of given settings, e.g. number of available LUNs etc
        bool SimulateSetup(SetupSettings settings, out ISimulatedStorage result);
    }
}
