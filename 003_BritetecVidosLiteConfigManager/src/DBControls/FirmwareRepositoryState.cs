/*
 * Defines three immutable event-argument types whose get-only properties are set once in their
 * constructors: one reports a firmware state change with both the new and previous state, one
 * reports a repository action with an optional set of devices, and one reports download progress
 * with an optional time estimate and status message.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class FirmwareStateChangedEventArgs : EventArgs
    {
        public FirmwareRepositoryState State { get; }
        public FirmwareRepositoryState PreviousState { get; }

        public FirmwareStateChangedEventArgs(FirmwareRepositoryState state, FirmwareRepositoryState previousState)
        {
            State = state;
            PreviousState = previousState;
        }
    }

    public class FirmwareRepositoryActionEventArgs : EventArgs
    {
        public FirmwareRepositoryAction Action { get; }
        public IEnumerable<IDevice> Devices { get; }

        /// <summary>
        /// Devices stays null when the caller omits it, so handlers must check for null before
        /// enumerating it.
        /// </summary>
        public FirmwareRepositoryActionEventArgs(FirmwareRepositoryAction action,
            IEnumerable<IDevice> devices = null)
        {
            Action = action;
            Devices = devices;
        }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public int ProgressPercentage { get; }
        public TimeSpan? EstimatedTimeRemaining { get; }
        public string StatusMessage { get; }

        /// <summary>
        /// The percentage is stored as given; nothing here clamps it to 0–100, and the time
        /// estimate and message may each be null.
        /// </summary>
        public DownloadProgressEventArgs(int progressPercentage,
            TimeSpan? estimatedTimeRemaining = null,
            string statusMessage = null)
        {
            ProgressPercentage = progressPercentage;
            EstimatedTimeRemaining = estimatedTimeRemaining;
            StatusMessage = statusMessage;
        }
    }
}
