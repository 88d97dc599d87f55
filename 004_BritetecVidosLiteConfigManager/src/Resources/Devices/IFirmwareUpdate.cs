/*
 * Declares the firmware update of one device as a contract: the caller initializes it with
 * candidate firmware files, starts, aborts or resets it, and follows it through events for state
 * changes, the uploaded version, messages, progress and retries. The files sit in a SortedList
 * keyed by Version, so they stay ordered by version.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Firmware update of one device (IDevice.FirmwareUpdate), as the update queue and the screens
    /// drive it; implemented by DeviceFirmwareUpdate.
    /// </summary>
    public interface IFirmwareUpdate
    {
        event Action<IFirmwareUpdate, FirmwareUpdateState, FirmwareUpdateState> stateChanged;
        event Action<IFirmwareUpdate, Version> uploadVersionChanged;
        event Action<IFirmwareUpdate, FirmwareUpdateState, string, string> updateMessage;
        event Action<IFirmwareUpdate, int> uploadProgressChanged;
        event Action<IFirmwareUpdate> retry;

        IDevice Device { get; }
        SortedList<Version, TargetFile> FirmwareFiles { get; set; }
        Version MinVersion { get; set; }
        CancellationToken CancellationToken { get; set; }
        Version CurrentUpload { get; }
        int Progress { get; }
        bool Finished { get; }
        bool MaxErrorCountReached { get; }
        FirmwareUpdateState State { get; set; }
        string StateMessage { get; }

        /// <summary>
        /// There are two ways to initialize: from a version-keyed file list, or from a
        /// FirmwareHelper with a flag for the compatibility check. Both report success as a bool.
        /// </summary>
        bool TryInit(SortedList<Version, TargetFile> firmwareFiles);
        bool TryInit(FirmwareHelper helper, bool checkFirmwareCompatibility);
        void StartUpdate(Version version = null);
        void Abort();
        void ResetFinishedStates();
        void ExcludeFromUplaod();
        /// <summary>
        /// Both version queries are asynchronous and take a timeout in milliseconds, 5000 by
        /// default.
        /// </summary>
        Task<Version> GetCurrentFwVersion(int timeoutMs = 5000);
        Task<Version> GetLatestMinFwVersion(int timeoutMs = 5000);
        void SetErrorMessage(string message, string tooltip = null, int errorCode = 0);
    }
}
