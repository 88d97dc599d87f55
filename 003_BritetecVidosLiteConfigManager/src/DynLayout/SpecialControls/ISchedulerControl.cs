using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Interface for Recordig Schedler Control
    /// </summary>
    public interface ISchedulerControl
    {
        /// <summary>
        /// Event SchedulerValue changed
        /// </summary>
        event Action valueChanged;
        /// <summary>
        /// Event Toggle Recording
        /// </summary>
        event Action toggleRecording;
        /// <summary>
        /// Removes Holidays TabPage by tabpage name
        /// </summary>
        void RemoveTabPageHolidays();

        /// <summary>
        /// Initialize Control
        /// </summary>
        void Initialize(SharedSettingsRS settings);
        /// <summary>
        /// Sets Scheduler Values from Scheduler Bin in EncoderProfile
        /// </summary>
        bool SetSchedulerValues(SharedSettingsRS settings);
        /// <summary>
        /// Retrieve Scheduler Values
        /// </summary>
        void GetForwarderValues(SharedSettingsRS settings);
        /// <summary>
        /// Freezes / UnFreezes Control
        /// </summary>
        void Freeze(bool on);

        /// <summary>
        /// Enables schedule
        /// </summary>
        void Enable(SharedSettingsRS settings, bool enabled = true, bool isSave = false);

        /// <summary>
        /// Enables Picture Control
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Resets the SaveSchedule Variable to {0}
        /// </summary>
        void Reset();
        /// <summary>
        /// Returns true if able to recording state in dual VRM config
        /// </summary>
        bool CanToggleRecordingDualVRM();
        /// <summary>
        /// Checks Schedule if Data is valid
        /// </summary>
        bool IsValidData(SharedSettingsRS settings);
        /// <summary>
        /// Show Error Messsage
        /// </summary>
        void ErrorMessage(string error);
        /// <summary>
        /// Enable/Disable StartRecording button
        /// </summary>
        void EnableStartRecording(bool enabled);
    }
}
