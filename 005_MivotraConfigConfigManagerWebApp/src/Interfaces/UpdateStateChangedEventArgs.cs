/*
 * Carries one device's state change within an update: the update ID, the device fingerprint, its
 * new status, optional detail text and a progress value, all fixed at construction.
 */
using Mivotra.SoftwareUpdate.Server.Generated.Models;

using System;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Interfaces;

public class UpdateStateChangedEventArgs : EventArgs
{
    public UpdateStateChangedEventArgs(
        string updateId,
        SystemFingerprint fingerprint,
        DeviceUpdate.StatusEnum status,
        string? statusDetail,
        int progress)
    {
        UpdateID = updateId;
        Fingerprint = fingerprint;
        Status = status;
        StatusDetail = statusDetail;
        Progress = progress;
    }

    public string UpdateID { get; }
    public SystemFingerprint Fingerprint { get; }
    public DeviceUpdate.StatusEnum Status { get; }
    public string? StatusDetail { get; }
    /// <summary>
    /// No range check is made here; the job state stores this value per device and averages it
    /// across devices.
    /// </summary>
    public int Progress { get; }
}
