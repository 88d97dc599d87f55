/*
 * Drives a firmware update for one device through a state machine held in State. TryInit fills a
 * version-sorted list of firmware files and queues the device, and StartUpdate prepares and starts
 * an upload of one version through the device. The device's upload-status and initial-values
 * events then move the state through Running and Booting to Available. There HandleAvailable
 * starts the next version in the list or sets Done, so several files are applied in ascending
 * version order. While Booting, a ten-second timer polls RCPP devices for boot progress before
 * moving on. Errors below a configured retry limit, raised while Running or Queued, terminate the
 * upload and restart it after five seconds; Done, Aborted or a final Error dispose the upload
 * client and schedule device cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Timer = System.Timers.Timer;
using Ixdalin.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Runtime management of firmware update for single device.
    /// </summary>
    internal class DeviceFirmwareUpdate : IFirmwareUpdate, IDisposable
    {
        /// <summary>
        /// Control names handed to LogTelemetry. The progress name is sent only at 0, at each
        /// multiple of 25 and at 98 or more percent. The status name is sent on every real state
        /// change.
        /// </summary>
        public const string TelemetryEventProgress = "fw-update-progress";
        public const string TelemetryEventStatus = "fw-update-status";

        /// <summary>
        /// Callback given to the constructor. It is invoked on every Progress set and every stored
        /// State change with the state, the progress and the kept error message; it may be null.
        /// </summary>
        private Action<FirmwareUpdateState, int, string> notifyChanged;

        /// <summary>
        /// Keyed by Version, so SortedList keeps the files in ascending version order.
        /// HandleAvailable walks it by index, and Finished compares against its last key. TryInit
        /// replaces its contents, while ResetFinishedStates and Dispose empty it.
        /// </summary>
        public SortedList<Version, TargetFile> FirmwareFiles { get; set; } = new SortedList<Version, TargetFile>();

        /// <summary>
        /// Raised with the old and new state only after the new state has been stored, so handlers
        /// that read State see the new value.
        /// </summary>
        public event Action<IFirmwareUpdate, FirmwareUpdateState, FirmwareUpdateState> stateChanged;

        /// <summary>
        /// Raised on every assignment of CurrentUpload, even when the version did not change.
        /// </summary>
        public event Action<IFirmwareUpdate, Version> uploadVersionChanged;

        /// <summary>
        /// Carries the state, a short message and a tooltip text. Error messages come from
        /// SetErrorMessage and StartUpdate, and non-error messages come from the device status
        /// handler.
        /// </summary>
        public event Action<IFirmwareUpdate, FirmwareUpdateState, string, string> updateMessage;

        public event Action<IFirmwareUpdate, int> uploadProgressChanged;

        /// <summary>
        /// Raised in the retry path after the upload has been terminated and before the delayed
        /// restart is scheduled.
        /// </summary>
        public event Action<IFirmwareUpdate> retry;

        public IDevice Device { get; private set; }

        /// <summary>
        /// Backing field of State. Only the State setter writes it, and it does so after all the
        /// side effects of the transition have run.
        /// </summary>
        private FirmwareUpdateState m_fwUpdateStatus;

        /// <summary>
        /// Number of errors since the last init. A fatal error code sets it straight to
        /// m_retryCount, so no retry follows.
        /// </summary>
        private int m_errorCount; // retry
        /// <summary>
        /// Most severe code kept by SetErrorMessage; 0 means none. Codes at or above
        /// ERROR_CODE_START count as fatal.
        /// </summary>
        private int m_errorCode; // retry
        /// <summary>
        /// Message that goes with m_errorCode. StateMessage appends it to the error text and
        /// notifyChanged passes it on.
        /// </summary>
        private string m_errorMessage;

        private int m_progress;

        /// <summary>
        /// With the default retry count of 3, the third non-fatal Error makes this true, while any
        /// fatal code makes it true at once. With a configured count of 0 it is always true.
        /// </summary>
        public bool MaxErrorCountReached => m_errorCount >= m_retryCount;

        /// <summary>
        /// Upload client taken from StartFirmwareUpload's arguments. It is passed to
        /// TerminateFirmwareUpload and released only through ThreadSafeRuntimeDispose.
        /// </summary>
        private IFirmwareUpload m_runtime;
        private Version m_currentUpload;

        /// <summary>
        /// Initial-value states that count as loaded; either one lets the Booting state advance to
        /// Available.
        /// </summary>
        private readonly InitialValuesState[] LoadedStates = new[]
        {
            InitialValuesState.PartialComplete, InitialValuesState.Complete
        };

        /// <summary>
        /// Time of the last Error. A Completed status within five seconds of it does not move the
        /// state to Booting. MinValue lets the first Completed status through.
        /// </summary>
        private DateTime m_errorTime = DateTime.MinValue;

        /// <summary>
        /// Retry limit read from the application config; it defaults to 3 when the value is
        /// missing.
        /// </summary>
        private int m_retryCount = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/Retry", 3);

        /// <summary>
        /// Created on entering Booting and deleted on any later state change, on reset and on
        /// dispose.
        /// </summary>
        private Timer m_bootStateTimer;

        /// <summary>
        /// Minimum version of firmware file which can be applied to device.
        /// </summary>
        public Version MinVersion { get; set; }

        /// <summary>
        /// Note that upload needs to be aborted in Device thread.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        public Version CurrentUpload
        {
            get => m_currentUpload;
            // Logs only on a real change but always raises uploadVersionChanged. TryInit sets it
            // to null so that StartUpdate falls back to the lowest version.
            private set
            {
                if (m_currentUpload != value)
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: CurrentUpload version changed from {m_currentUpload} to {value}");
                }
                m_currentUpload = value;
                uploadVersionChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Progress in percent.
        /// </summary>
        public int Progress
        {
            get => m_progress;
            // Logs and sends telemetry only when the value changes to 0, a multiple of 25, or 98
            // or more. For example, 50 and 99 are logged but 51 is not. Both events fire on every
            // set.
            private set
            {
                if (m_progress != value)
                {
                    if( value == 0 || value % 25 == 0 || value >= 98 )
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Upload progress {value}%");
                        LogTelemetry( TelemetryEventProgress, "Progress", value.ToString() );
                    }
                }
                m_progress = value;
                uploadProgressChanged?.Invoke(this, value);
                notifyChanged?.Invoke(State, value, m_errorMessage);
            }
        }

        /// <summary>
        /// Reports whether the update no longer needs this device. Example: with files 7.0 and 8.0,
        /// Booting on 7.0 gives false because another file follows, while Booting on 8.0 gives
        /// true. A null version, or one with major 0, falls back to State &gt;= Booting.
        /// </summary>
        public bool Finished
        {
            get
            {
                if (State >= FirmwareUpdateState.Done)
                    return true;

                var cu = CurrentUpload;
                if (cu != null && cu.Major != 0 && FirmwareFiles.Count > 0)
                {
                    if (State == FirmwareUpdateState.Booting || State == FirmwareUpdateState.Available)
                        return FirmwareFiles.Last().Key.Equals(cu);
                }
                return State >= FirmwareUpdateState.Booting;
            }
        }

        public FirmwareUpdateState State
        {
            get => m_fwUpdateStatus;
            // Central transition point, and setting the same value does nothing. Error and
            // Available can return early: in the retry path Error is never stored, so the state
            // stays Running or Queued. Available is never stored either, because HandleAvailable
            // sets the following state itself.
            set
            {
                if (m_fwUpdateStatus != value) // ignore changes to same states
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: State changing from {m_fwUpdateStatus} to {value}");
                    LogTelemetry( TelemetryEventStatus, "State", value.ToString() );

                    // Every change stops boot polling; only the Booting case below creates a fresh
                    // timer.
                    DeleteBootStateTimer();

                    switch (value)
                    {
                        case FirmwareUpdateState.Error:
                            // Fatal codes, such as 101 for an empty or failed list and 199 for an
                            // impossible upload, use up all retries at once.
                            if (m_errorCode >= ERROR_CODE_START)
                            {
                                m_errorCount = m_retryCount; // don't retry fatal errors
                                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Error code {m_errorCode} >= {ERROR_CODE_START}, setting error count to max ({m_retryCount})");
                            }
                            else
                            {
                                ++m_errorCount;
                                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Error count incremented to {m_errorCount}/{m_retryCount}");
                            }
                            m_errorTime = DateTime.Now;
                            // in case of error
                            if (!MaxErrorCountReached && (this.m_fwUpdateStatus == FirmwareUpdateState.Running || this.m_fwUpdateStatus == FirmwareUpdateState.Queued))
                            {
                                // try to clean-up firmware upload
                                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Retry attempt {m_errorCount}/{m_retryCount}, terminating upload");
                                // Retry path: the running upload is terminated, its client
                                // released and the device pinged to re-evaluate its status before
                                // the retry event fires.
                                Device.TerminateFirmwareUpload(this.m_runtime);

                                ThreadSafeRuntimeDispose();

                                // trigger reevaluation of device operational status
                                Device.Ping(PingProtocolEn.Default);

                                retry?.Invoke(this);
                                
                                // after a while try again
                                Task.Delay(5000).ContinueWith(t =>
                                {
                                    // The restart goes ahead only if the stored state is still the
                                    // Running or Queued state that was kept by the early return.
                                    // An Abort or another transition within the five seconds
                                    // cancels it.
                                    if (State != FirmwareUpdateState.Running && State != FirmwareUpdateState.Queued)
                                        return;
                                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Restarting update after retry delay");
                                    // Retries the same version. If none was set, StartUpdate picks
                                    // the lowest version.
                                    StartUpdate(this.CurrentUpload);
                                });
                                // Returning here skips storing Error and skips all notifications,
                                // so observers never see Error during a retry.
                                return;
                            }
                            // The limit has been reached, so control falls through to the terminal
                            // cleanup below.
                            if (MaxErrorCountReached)
                            {
                                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Max error count reached ({m_retryCount}), no more retries");
                            }
                            break;
                        case FirmwareUpdateState.Booting:
                            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Entering Booting state, resetting capabilities and starting boot state timer");
                            // Capabilities are reset for the rebooting device, and the timer polls
                            // every ten seconds until the device is booted and its initial values
                            // are loaded.
                            Device.ResetCapabilities();
                            m_bootStateTimer = new Timer(10000);
                            m_bootStateTimer.Elapsed += OnBootStateTimerElapsed;
                            m_bootStateTimer.Start();
                            break;
                        case FirmwareUpdateState.Available:
                            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware available, handling available state");
                            // The state becomes Running, Error or Done inside HandleAvailable,
                            // which is why this case returns without storing Available.
                            HandleAvailable();
                            return;
                        case FirmwareUpdateState.Aborted:
                            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware update aborted, terminating upload");
                            // Terminates the current upload. The cleanup below then releases the
                            // client.
                            Device.TerminateFirmwareUpload(this.m_runtime);
                            break;
                    }
                    // Terminal outcomes: the client is released now, and device cleanup plus a
                    // ping follow three seconds later on a pool thread.
                    if (value == FirmwareUpdateState.Done || value == FirmwareUpdateState.Aborted ||
                        (value == FirmwareUpdateState.Error && MaxErrorCountReached))
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware update finished with state {value}, cleaning up");
                        ThreadSafeRuntimeDispose();

                        System.Threading.Tasks.Task.Delay(3000).ContinueWith(t =>
                        {
                            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Cleanup initiated");
                            Device.CleanupFirmwareUpload();
                            Device.Ping(PingProtocolEn.Default);
                        });
                    }
                    // The field is stored before the callbacks and events run, so re-entrant reads
                    // of State see the new value.
                    var oldState = m_fwUpdateStatus;
                    m_fwUpdateStatus = value;
                    notifyChanged?.Invoke(value, Progress, m_errorMessage);
                    stateChanged?.Invoke(this, oldState, value);
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: State changed from {oldState} to {value}");
                }
            }
        }

        public string StateMessage
        {
            get
            {
                // Each state maps to translated text. For Error, the kept message is appended
                // after a blank line when one exists.
                switch (State)
                {
                    case FirmwareUpdateState.None: 
                        return FirmwareUploadDialog.tr("Not initialized");
                    case FirmwareUpdateState.Inited:
                        return FirmwareUploadDialog.tr("Initialized");
                    case FirmwareUpdateState.Queued:
                        return FirmwareUploadDialog.tr("Queued for update");
                    case FirmwareUpdateState.Running:
                        return FirmwareUploadDialog.tr("Updating firmware");
                    case FirmwareUpdateState.Booting:
                        return FirmwareUploadDialog.tr("Rebooting device");
                    case FirmwareUpdateState.Available:
                        return FirmwareUploadDialog.tr("Firmware update available");
                    case FirmwareUpdateState.Done:
                        return FirmwareUploadDialog.tr("Firmware update completed.");
                    case FirmwareUpdateState.Aborted:
                        return FirmwareUploadDialog.tr("Firmware update aborted");
                    case FirmwareUpdateState.Error:
                        var errorStatus = FirmwareUploadDialog.tr("Firmware update error");
                        if (!string.IsNullOrEmpty(m_errorMessage))
                        {
                            errorStatus += "\r\n\r\n";
                            errorStatus += m_errorMessage;
                        }
                        return errorStatus;
                    default:
                        return FirmwareUploadDialog.tr("Unknown state");
                }
            }
        }

        public DeviceFirmwareUpdate(IDevice device, Action<FirmwareUpdateState, int, string> action)
        {
            // Subscribes to the device's events, and Dispose removes these subscriptions. The
            // callback may be null, since every call uses the null-conditional operator.
            notifyChanged = action;
            Device = device;
            Device.initialValuesReceived += OnInitialValuesReceived;
            Device.firmwareUploadStatusChanged += OnFirmwareUploadStatusChanged;
            
            CmLog.Log(LoggingCategory.FirmwareUpload, $"DeviceFirmwareUpdate initialized for device {Device.URL.ID}");
        }

        /// <summary>
        /// Runs on a timer thread. The timer is stopped while the device reads are awaited, which
        /// can take up to five seconds each, so ticks do not overlap. The finally block restarts
        /// the timer unless DeleteBootStateTimer has already set the field to null.
        /// </summary>
        private async void OnBootStateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                // avoid multithread timer access
                m_bootStateTimer?.Stop();
            }

            try
            {

                if (State == FirmwareUpdateState.Booting)
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Boot state timer elapsed, checking boot status");

                    // Only RCPP devices report a boot state; other classes go straight to the
                    // initial-values check.
                    if (Device.DeviceClassType == DeviceClassType.Rcpp)
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: RCPP device, checking boot state");
                        var bootState = await GetBootState();

                        // A null result means a timeout or cancellation, and the next tick tries
                        // again. A read error gives progress 0 instead, which the not-booted check
                        // below handles.
                        if (bootState == null)
                        {
                            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Boot state result is null, device may still be booting");
                            return;
                        }

                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Boot state progress: {bootState.Progress}%, Booted: {bootState.Booted}");
                        if (!bootState.Booted)
                            return;

                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Device booted, getting current firmware version");
                        // The device reports itself booted, so its running firmware version is
                        // read before initial values are checked.
                        await GetCurrentFwVersion();
                    }

                    // check if initial values are loaded to go to Available state
                    if (LoadedStates.Contains(Device.InitialValuesState))
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Initial values loaded (state: {Device.InitialValuesState}), transitioning to Available");
                        // The same transition can come from OnInitialValuesReceived, so the
                        // Booting state is checked again under the lock.
                        lock (this)
                        {
                            if (State == FirmwareUpdateState.Booting)
                                State = FirmwareUpdateState.Available;
                        }
                    }
                    else
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Initial values not loaded (state: {Device.InitialValuesState}), loading initial values");
                        // Starts loading the initial values. When they arrive,
                        // OnInitialValuesReceived or a later tick performs the transition.
                        Device.LoadInitialValues();
                    }
                }
                else
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Boot state timer elapsed but state is {State}, not Booting. Exiting.");
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation ends this tick quietly, and the finally block still restarts the
                // timer.
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Upload task cancelled in rebooting state");
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Exception in boot state timer: {ex.Message}");
            }
            finally
            {
                lock (this )
                {
                    // avoid multithread timer access
                    m_bootStateTimer?.Start();
                }
            }
        }

        private void DeleteBootStateTimer()
        {
            // May be called when no timer exists. The handler is detached first and the field is
            // set to null, so the finally block in the elapsed handler cannot restart a disposed
            // timer.
            lock (this)
            {
                if (m_bootStateTimer == null)
                    return;

                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Deleting boot state timer");
                m_bootStateTimer.Elapsed -= OnBootStateTimerElapsed;
                m_bootStateTimer.Stop();
                m_bootStateTimer.Dispose();
                m_bootStateTimer = null;
            }
        }

        /// <summary>
        /// Decides what follows a finished reboot. Example: files 7.0, 7.5 and 8.0 with
        /// CurrentUpload 7.5 give index 1 below 2, so 8.0 is started. If a CPPx camera already
        /// reports 8.0, isLastFw is true and the state becomes Done.
        /// </summary>
        private void HandleAvailable() // update finished
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Handling Available state");
            var isLastFw = false;
            var lastIndex = FirmwareFiles.Count - 1;

            //Abort if potential downgrade
            Version currentDeviceFw;
            // Only CPPx cameras with an RCPP class and a parseable software version are checked
            // against the list.
            if (Device.RcppDeviceClass != null && Device.TypeInfo.IsCPPxCamera && Version.TryParse(Device.RcppDeviceClass.SWVersionHR, out currentDeviceFw))
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Current firmware version: {currentDeviceFw}");
                var fwVersionIndex = FirmwareFiles.IndexOfKey(currentDeviceFw);
                // A reported version that is not one of the list's keys means the requested update
                // did not take effect, so the device is put into Error.
                if (fwVersionIndex == -1)
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Version mismatch - expected {CurrentUpload}, but current is {currentDeviceFw}");
                    updateMessage?.Invoke(this, FirmwareUpdateState.Error, FirmwareUploadDialog.tr("Update not applied"),
                        string.Format(FirmwareUploadDialog.tr("Update to version {0} requested, but current version is {1}."), CurrentUpload, currentDeviceFw));
                    State = FirmwareUpdateState.Error;
                    return;
                }
                isLastFw = fwVersionIndex == lastIndex;
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware index {fwVersionIndex}/{lastIndex}, isLastFw: {isLastFw}");
            }
            var currentIndex = FirmwareFiles.IndexOfKey(CurrentUpload);
            if (isLastFw==false && currentIndex < lastIndex) //start next update
            {
                var nextVersion = FirmwareFiles.Keys[currentIndex + 1];
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: More updates available, starting next update to version {nextVersion}");
                // Progress restarts for the next file, and Running is stored in place of Available
                // before the new upload begins.
                Progress = 0; // reset for next update
                State = FirmwareUpdateState.Running;
                StartUpdate(nextVersion);
                return;
            }
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: All firmware updates completed successfully");
            State = FirmwareUpdateState.Done;
        }

        private void OnInitialValuesReceived(IDevice sender, bool succeeded)
        {
            // Only events from this device that arrive while it is Booting and not cancelled are
            // handled.
            if (sender != Device || CancellationToken.IsCancellationRequested || State != FirmwareUpdateState.Booting )
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: OnInitialValuesReceived ignored - sender match: {sender == Device}, cancelled: {CancellationToken.IsCancellationRequested}, state: {State}");
                return;
            }
            
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Initial values received, succeeded: {succeeded}, InitialValuesState: {Device.InitialValuesState}");
            // needed for devices which do not have bootState transition 
            if (LoadedStates.Contains(Device.InitialValuesState))
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Initial values loaded successfully, transitioning to Available");
                lock (this)
                {
                    if (State == FirmwareUpdateState.Booting)
                        State = FirmwareUpdateState.Available;
                }
            }
        }

        private void OnFirmwareUploadStatusChanged(FirmwareUploadEventArgs args)
        {
            // After cancellation, device status events no longer change state or progress.
            if (CancellationToken.IsCancellationRequested)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: OnFirmwareUploadStatusChanged ignored - cancellation requested");
                return;
            }

            // do not log everytime. It spams the log file
            if (args.FirmwareUploadStatus != FirmwareUploadStatusEn.UpdatingDevice)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware upload status changed to {args.FirmwareUploadStatus}");
            }

            switch (args.FirmwareUploadStatus)
            {
                // The file transfer is under way. For DivarAN3k5k devices, 100 percent moves the
                // state straight to Booting.
                case FirmwareUploadStatusEn.UploadingFile:
                    State = FirmwareUpdateState.Running;
                    Progress = args.Progress;
                    if (Device.DeviceClassType == DeviceClassType.DivarAN3k5k && args.Progress == 100)
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: DivarAN3k5k upload complete, transitioning to Booting");
                        State = FirmwareUpdateState.Booting;
                    }
                    break;
                case FirmwareUploadStatusEn.UpdatingDevice:
                    // Only progress changes; the state is left as it is.
                    Progress = args.Progress;
                    break;
                case FirmwareUploadStatusEn.Reboot:
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Reboot status received, resetting capabilities");
                    Device.ResetCapabilities();
                    // ONVIF devices enter Booting on the reboot status. Other classes wait for
                    // Completed.
                    if (Device.DeviceClassType == DeviceClassType.Onvif)
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: ONVIF device rebooting");
                        State = FirmwareUpdateState.Booting;
                    }
                    break;
                case FirmwareUploadStatusEn.Completed:
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware upload completed");
                    var utcNow = DateTime.Now;
                    // Booting is entered only if no error is current and more than five seconds
                    // have passed since the last one. Example: an error at t followed by Completed
                    // at t+3 s keeps the current state.
                    if (State != FirmwareUpdateState.Error && utcNow.Subtract(m_errorTime).TotalSeconds > 5)
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Upload completed successfully, transitioning to Booting");
                        State = FirmwareUpdateState.Booting; // wait for state and reboot
                    }
                    else
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Upload completed but within error window, state: {State}");
                    }
                    break;
                case FirmwareUploadStatusEn.Failed:
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware upload failed - Message: {args.Message}, ErrorCode: {args.ErrorCode}");
                    // SetErrorMessage records the message and code and then sets the Error state,
                    // which runs the retry logic.
                    SetErrorMessage(args.Message, args.TooltipText, args.ErrorCode);
                    break;
            }

            // Errors are skipped here because SetErrorMessage has already raised updateMessage. In
            // Booting without a device message, the default "Rebooting" text is supplied.
            if (State != FirmwareUpdateState.Error)
            {
                if (!args.MessageIsSet && State == FirmwareUpdateState.Booting)
                {
                    args.Message = FirmwareUploadDialog.tr("Rebooting");
                }
                updateMessage?.Invoke(this, State, args.MessageIsSet ? args.Message : null, args.TooltipTextIsSet ? args.TooltipText : null);
            }
        }

        private void OnFwVersion(string cmd, object value, ValueOptions vo)
        {
            // Shared response handler for the software-version and minimum-version reads. The
            // awaiting TaskCompletionSource travels in vo.Tag.
            var tcs = vo.Tag as TaskCompletionSource<Version>;

            if (vo.Error || value == null)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: OnFwVersion - Error or null value for command {cmd}");
                // Read errors complete the task with null instead of faulting, so the awaiting
                // caller receives null.
                tcs?.SetResult(null);
                return;
            }

            // The raw numeric value is turned into a human-readable firmware string by
            // VersionTools and then parsed as a Version.
            var key = Convert.ToUInt32(value);
            var strFw = VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, ConvertArray.ToBinAscii(key),
                true);
            if (Version.TryParse(strFw, out Version fwVersion))
            {
                // When the command string contains the identifier checked here, the parsed version
                // is also kept as MinVersion for the upload-possibility check.
                if (cmd.ToLower().Contains("0bab0830")) // set min version before upload
                {
                    MinVersion = fwVersion;
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: MinVersion set to {fwVersion}");
                }
                else
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware version retrieved: {fwVersion}");
                }
                tcs?.SetResult(fwVersion);
            }
            else
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Failed to parse firmware version: {strFw}");
                tcs?.SetResult(null);
            }
        }

        private void OnValueResponseBootStatus(string cmd, object value, ValueOptions vo)
        {
            // Without a completion source there is no waiter, so the response is dropped.
            var tcs = vo.Tag as TaskCompletionSource<BootState>;
            if (tcs == null)
                return;

            if (vo.Error || value == null)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Boot status - Error or null value");
                // An error gives progress 0, not null, so the caller treats the device as not yet
                // booted.
                tcs.SetResult(new BootState());
                return;
            }

            // The response value is unboxed directly as ulong.
            var progress = (ulong)value;
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Boot status progress: {progress}%");
            tcs.SetResult(new BootState { Progress = progress });
        }

        private class BootState
        {
            /// <summary>
            /// A device counts as booted once it reports 100 percent or more.
            /// </summary>
            public bool Booted => Progress >= 100;
            public ulong Progress { get; set; }
        }

        /// <summary>
        /// Create instance of update runtime. 
        /// </summary>
        /// <param name="firmwareFiles"></param>
        /// <returns>Returns false in case of firmware files are incompatible with device</returns>
        public bool TryInit(SortedList<Version, TargetFile> firmwareFiles)
        {
            // Refuses while an update is in progress, meaning states from Queued up to but not
            // including Done, and leaves everything unchanged.
            if (State >= FirmwareUpdateState.Queued && State < FirmwareUpdateState.Done)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware update can not be initilized - State is {State}");
                return false;
            }

            // A missing or empty list is recorded with a fatal code, so the resulting Error is not
            // retried.
            if (firmwareFiles == null || firmwareFiles.Count == 0)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Init called with empty firmware files list");
                SetErrorMessage(FirmwareUploadDialog.tr("No firmware files available for update."), null, ERROR_CODE_START);
                return false;
            }

            // The given entries are copied into this object's own list, which replaces any earlier
            // files.
            FirmwareFiles.Clear();
            // sorted list will sort versions by version
            firmwareFiles.ForEach(kvp => FirmwareFiles.Add(kvp.Key, kvp.Value));
            
            State = FirmwareUpdateState.Queued;
            // Error tracking starts over, and CurrentUpload is cleared so that StartUpdate picks
            // the lowest version.
            m_errorCount = 0;
            m_errorMessage = null;
            m_errorCode = 0;
            Progress = 0;
            CurrentUpload = null;
            
            return true;
        }

        /// <summary>
        /// Codes from this value upward are fatal: the State setter exhausts retries for them, and
        /// SetErrorMessage lets them replace non-fatal codes.
        /// </summary>
        private const int ERROR_CODE_START = 101;
        /// <summary>
        /// Used when the helper reports that an upload is impossible for this device.
        /// </summary>
        private const int ERROR_CODE_IMMPOSIBILE_UPLOAD = 199;
        /// <summary>
        /// Create instance of update runtime. 
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="checkFirmwareCompatibility"></param>
        /// <returns>Returns false in case of firmware files are incompatible with device</returns>
        public bool TryInit(FirmwareHelper helper, bool checkFirmwareCompatibility)
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Init called, checkFirmwareCompatibility: {checkFirmwareCompatibility}, Current State: {State}");
            
            // Same in-progress guard as the other overload.
            if (State >= FirmwareUpdateState.Queued && State < FirmwareUpdateState.Done)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Init skipped - State is {State}");
                return false;
            }

            try
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Initializing firmware list");
                // The helper builds the firmware list for this device and this update object. Any
                // exception becomes a fatal error.
                helper.InitFirmwareList(Device, this, checkFirmwareCompatibility);
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware list initialized, {FirmwareFiles.Count} firmware file(s) available");
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Exception during firmware list initialization: {e.Message}");
                SetErrorMessage(FirmwareUploadDialog.tr("Failed to initialize firmware update: ") + e.Message, null, ERROR_CODE_START);
                return false;
            }

            Message message;
            // Checks the list against the device and MinVersion. A refusal is recorded with the
            // impossible-upload code together with the helper's short text and tooltip.
            if (!helper.IsPossibleFirmwareUpload(checkFirmwareCompatibility, Device, MinVersion, out message))
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware upload not possible - {message.Short}");
                SetErrorMessage(message.Short, message.ToolTip, ERROR_CODE_IMMPOSIBILE_UPLOAD);
                return false;
            }
            else
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware upload is possible, transitioning to Queued state");
                State = FirmwareUpdateState.Queued;
            }

            // Error state and progress are reset only after the upload has been accepted.
            m_errorCount = 0;
            m_errorMessage = null;
            m_errorCode = 0;
            Progress = 0;
            CurrentUpload = null;
            return true;
        }

        public void Abort()
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Abort called, Finished: {Finished}, Current State: {State}");
            
            // A finished update is not aborted. Example: Booting on the last file counts as
            // finished and stays as it is, while Booting on an intermediate file is aborted.
            if (!Finished)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Aborting firmware update");
                State = FirmwareUpdateState.Aborted;
            }
        }

        public void StartUpdate(Version version = null)
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: StartUpdate called with version: {version}");
            
            // Without an explicit version, the lowest version in the list is used.
            if (version == null && FirmwareFiles.Count > 0)
            {
                version = FirmwareFiles.FirstOrDefault().Key;
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: No version specified, using first available: {version}");
            }

            // The count check comes first, so a null version never reaches TryGetValue when the
            // list is empty.
            if (FirmwareFiles.Count == 0 || !FirmwareFiles.TryGetValue(version, out TargetFile resultFile))
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware file not found for version {version}");
                // State is set before the message is sent, so this failure counts against the
                // retry limit like any other error.
                State = FirmwareUpdateState.Error;
                updateMessage?.Invoke(this, FirmwareUpdateState.Error, FirmwareUploadDialog.tr("Firmware image not found."), null );
                return;
            }

            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Starting firmware upload for version {version}, File: {resultFile.FullPath}");
            CurrentUpload = version;
            var args = new StartFirmwareUploadArgs(resultFile);
            
            // The device prepares for the upload first; on failure no client is kept.
            var retVal = Device.PrepareToFirmwareUpload(args);

            if (retVal.Error)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: PrepareToFirmwareUpload failed: {retVal.ErrorMessage}");
                State = FirmwareUpdateState.Error;
                updateMessage?.Invoke(this, FirmwareUpdateState.Error, retVal.ErrorMessage,null);
                return;
            }

            // Cancellation between preparation and start ends in Aborted, which also terminates
            // the current upload.
            if (CancellationToken.IsCancellationRequested)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware update cancelled before starting");
                State = FirmwareUpdateState.Aborted;
                updateMessage?.Invoke(this, FirmwareUpdateState.Error, FirmwareUploadDialog.tr("Firmware update cancelled."), null);
                return;
            }

            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: PrepareToFirmwareUpload succeeded, starting upload");
            retVal = Device.StartFirmwareUpload(args);
            if (retVal.Error)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: StartFirmwareUpload failed: {retVal.ErrorMessage}");
                // A failed start releases the client that the device left in the arguments.
                args.Client?.Dispose();
                State = FirmwareUpdateState.Error;
                updateMessage?.Invoke(this, FirmwareUpdateState.Error, retVal.ErrorMessage,null);
            }
            else
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Firmware upload started successfully");
                // The client is stored before Running is set, so any later terminate or dispose
                // reaches it.
                m_runtime = args.Client;
                State = FirmwareUpdateState.Running;
            }
        }

        public void ResetFinishedStates()
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: ResetFinishedStates called, Current State: {State}");
            
            // Only finished states are reset, back to Inited with an empty list. The upload
            // version is cleared through its field, so no version event is raised.
            if (State >= FirmwareUpdateState.Done)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Resetting finished state to Inited");
                DeleteBootStateTimer();
                State = FirmwareUpdateState.Inited;
                Progress = 0;
                m_errorCode = 0;
                m_errorCount = 0;
                m_errorMessage = null;
                m_currentUpload = null;
                FirmwareFiles.Clear();
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: State reset complete");
            }
        }

        public void ExcludeFromUplaod()
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: ExcludeFromUplaod called, Current State: {State}");
            
            // Only a device in Inited is excluded; it is moved to None.
            if (State == FirmwareUpdateState.Inited)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Excluding from upload, setting state to None");
                State = FirmwareUpdateState.None;
            }
        }

        /// <summary>
        /// Returns null on cancellation, on timeout and for non-RCPP devices. On RCPP devices, the
        /// response is routed to OnValueResponseBootStatus, which completes the task passed in
        /// ValueOptions.
        /// </summary>
        private async Task<BootState> GetBootState(int timeoutMs = 5000)
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetBootState called with timeout {timeoutMs}ms");
            
            if (CancellationToken.IsCancellationRequested)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetBootState cancelled");
                return null;
            }

            var tcs = new TaskCompletionSource<BootState>();
            if (Device.DeviceClassType == DeviceClassType.Rcpp)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Reading CONF_BOOT_STATE from RCPP device");
                Device.ReadDeviceValue(FwUpdateReboot.CONF_BOOT_STATE, 0, new ValueOptions(OnValueResponseBootStatus, tcs));
                // Whichever comes first wins, the response or the delay. Cancelling the token ends
                // the delay, so the method returns null.
                var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs, this.CancellationToken));

                if (completed == tcs.Task)
                {
                    var result = await tcs.Task;
                    return result;
                }
                else
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetBootState timed out after {timeoutMs}ms");
                    return null;
                }
            }
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Not an RCPP device, returning null boot state");
            return null;
        }
        
        /// <summary>
        /// Reads the running software version from RCPP devices. It returns null on cancellation,
        /// timeout, read error, an unparseable value or a non-RCPP device.
        /// </summary>
        public async Task<Version> GetCurrentFwVersion(int timeoutMs = 5000)
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetCurrentFwVersion called with timeout {timeoutMs}ms");
            
            if (CancellationToken.IsCancellationRequested)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetCurrentFwVersion cancelled");
                return null;
            }

            var tcs = new TaskCompletionSource<Version>();
            if (Device.DeviceClassType == DeviceClassType.Rcpp)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Reading CONF_SOFTWARE_VERSION from RCPP device");
                Device.ReadDeviceValue(FwUpdateReboot.CONF_SOFTWARE_VERSION, 0, new ValueOptions(OnFwVersion, tcs));
                var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs, this.CancellationToken));

                if (completed == tcs.Task)
                {
                    var result = await tcs.Task;
                    return result;
                }
                else
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetCurrentFwVersion timed out after {timeoutMs}ms");
                    return null;
                }
            }
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Not an RCPP device, returning null version");
            return null;
        }
        
        /// <summary>
        /// Gated on the CPPx camera type instead of the device class. The response goes through
        /// OnFwVersion like the software-version read.
        /// </summary>
        public async Task<Version> GetLatestMinFwVersion(int timeoutMs = 5000)
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetLatestMinFwVersion called with timeout {timeoutMs}ms");
            
            if (CancellationToken.IsCancellationRequested)
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetLatestMinFwVersion cancelled");
                return null;
            }

            var tcs = new TaskCompletionSource<Version>();
            if (Device.TypeInfo.IsCPPxCamera )
            {
                CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Reading CONF_FW_MIN_VERSION from RCPP device");
                Device.ReadDeviceValue(FwUpdateReboot.CONF_FW_MIN_VERSION, 0, new ValueOptions(OnFwVersion, tcs));
                var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs, this.CancellationToken));

                if (completed == tcs.Task)
                {
                    var result = await tcs.Task;
                    return result;
                }
                else
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: GetLatestMinFwVersion timed out after {timeoutMs}ms");
                    return null;
                }
            }
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Not an RCPP device, returning null version");
            return null;
        }

        public void SetErrorMessage(string message, string tooltip = null, int errorCode = 0)
        {
            // The log text adds the tooltip only when a message is present.
            var msg = $"Firmware update error for device {Device.URL.ID}";
            if (!string.IsNullOrEmpty(message))
            {
                msg += ": " + message;
                if (!string.IsNullOrEmpty(tooltip))
                {
                    msg += "\tDetails: (" + tooltip + ")";
                }
            }
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: {msg}");
            // Decides which code and message are kept. Nothing stored means the new ones are
            // taken; a stored 5 gives way to 101, a stored 101 stays against 3 and gives way to
            // 199.
            if (m_errorCode==0 || ( (m_errorCode < ERROR_CODE_START && errorCode >= ERROR_CODE_START) || errorCode > m_errorCode) )
            {
                m_errorCode = errorCode;
                m_errorMessage = message;
            }

            updateMessage?.Invoke(this, FirmwareUpdateState.Error, message, tooltip);
            // Set after m_errorCode so the State setter already sees a fatal code. If the state is
            // already Error, the setter ignores it and no retry is counted.
            State = FirmwareUpdateState.Error;
        }

        private void ThreadSafeRuntimeDispose()
        {
            // The State setter, the retry path and Dispose all release the client. The lock and
            // the null check ensure this happens only once.
            lock (this)
            {
                if (m_runtime != null)
                {
                    CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Disposing runtime client");
                    try
                    {
                        m_runtime.Dispose();
                    }
                    catch (ObjectDisposedException ex)
                    {
                        CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Runtime client already disposed: {ex.Message}");
                    }
                    m_runtime = null;
                }
            }
        }
        
        /// <summary>
        /// Releases the client, detaches from the device's events, empties the list and stops any
        /// boot polling.
        /// </summary>
        public void Dispose()
        {
            CmLog.Log(LoggingCategory.FirmwareUpload, $"Device {Device.URL.ID}: Disposing DeviceFirmwareUpdate");
            ThreadSafeRuntimeDispose();
            Device.initialValuesReceived -= OnInitialValuesReceived;
            Device.firmwareUploadStatusChanged -= OnFirmwareUploadStatusChanged;
            FirmwareFiles.Clear();
            DeleteBootStateTimer();
        }

        private void LogTelemetry( string control, string controlLabel, string value )
        {
            // Each event carries this instance's task id and the current upload version, or
            // "unknown" when there is none.
            var fwVersion = m_currentUpload == null ? "unknown" : m_currentUpload.ToString();
            var ioTarget = new IoTarget( new[] { Device } );
            var args = new AuditTrailEventArgs( ioTarget, new AuditTrailEventArgs.Event(
                "FirmwareUpdate",
                m_taskGuid.ToString(),
                fwVersion,
                null,
                control,
                controlLabel,
                value,
                value ) );
            TelemetryLogger.Instance.Log( args );
        }

        /// <summary>
        /// One id for each instance, so all telemetry from this object shares it. TryInit and
        /// ResetFinishedStates do not renew it.
        /// </summary>
        private Guid m_taskGuid = Guid.NewGuid();
    }
}
