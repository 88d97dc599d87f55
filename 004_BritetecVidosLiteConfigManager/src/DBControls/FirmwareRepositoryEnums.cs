/*
 * The states of the firmware
 * repository widget, the actions a user can ask of it, and the surface through which the software
 * update service drives it (FirmwareRepositoryControl implements it).
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public enum FirmwareRepositoryState
    {
        ConnectionTest,
        Connected,
        CheckingForUpdates,
        NoUpdates,
        UpdatesAvailable,
        Downloading,
        UpdatesReady,
        Error
    }

    public enum FirmwareRepositoryAction
    {
        CheckForUpdates,
        DownloadUpdates,
        InstallUpdates
    }

    public interface IFirmwareRepositoryControl
    {
        event EventHandler<FirmwareRepositoryActionEventArgs> ActionRequested;
        IEnumerable<IDevice> Devices { get; }
        void SetStateConnectionCheck(DateTime? lastSync);
        void SetStateConnected(bool connected);
        void SetStateCheckingForUpdates(uint current, uint total);
        void SetStateUpdatesAvailable(uint count);
        void SetStateDownloadingUpdates(double progress, TimeSpan? estimatedTimeRemaining);
        void SetStateReadyToInstall();
        void SetStateError(string error);
    }
}
