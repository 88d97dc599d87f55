/*
 * Drives playback of recorded video next to a live video view and keeps the two in step. Buttons,
 * the timeline and the playback controller's callbacks turn user actions into TLControlEventArgs.
 * Those events pass through OnControlEvent, which decides whether the live picture is frozen and
 * then notifies subscribers. Loading a recording pauses playback and disconnects the current
 * source. It then builds an HTTP(S) URL from the camera's device, or from a storage-manager
 * device, and either connects the device connector or starts a replay. Recording search results
 * fix the start and end of a file recording, which sets the zoom and lets playback loop back to
 * the start.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.AxCameoLib;
using Ixdalin.VideoSDK.CameoLib;
using Ixdalin.VideoSDK.Device;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.Live;
using Ixdalin.VideoSDK.MediaDatabase;
using Ixdalin.VideoSDK.Timeline;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.CamerastiCollectors;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.Filters;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class TimeLineControl : Panel
    {
        /// <summary>
        /// Called by OnControlEvent just before and just after FreezeFrame is set on the live
        /// video. Each call gets the computed freeze flag, the status snapshot and the triggering
        /// event.
        /// </summary>
        public Action<bool, TLStatus, TLControlEventArgs> beforeFreeze;
        public Action<bool, TLStatus, TLControlEventArgs> afterFreeze;

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("TimeLineControl", text);
        }

        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.LiveVideo | LoggingCategory.VCA, msg);
        }

        /// <summary>
        /// Writing ErrorMessage also raises the error event. A null msgUI, as passed on connection
        /// loss, empties the label but still logs msg.
        /// </summary>
        private void Error(string msg, string msgUI)
        {
            ErrorMessage = msgUI;
            CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, msg);
        }

        /// <summary>
        /// Play, Seek, Zoom and SetStep act on the timeline only when this is Recording.
        /// </summary>
        private TLModeEn m_mode;
        /// <summary>
        /// Speed in hundredths of normal speed: 100 is 1x, negative values play in reverse, and 0
        /// means paused.
        /// </summary>
        private int m_speed;
        private TLBackFwStatusEn m_backFwStatus;
        /// <summary>
        /// The play/pause button reacts only while this is true.
        /// </summary>
        private bool m_expanded;
        private int[] ControlHeight = { 110, 142 };

        private TLPanel m_timeline;
        private Ixdalin.VideoSDK.DataStream m_videoStream;
        private AxCameo m_display;
        private PlaybackController m_playbackController;
        private Label m_currentTimeStart;
        private Label m_currentSpeed;

        private Label m_errorLabel;
        private DynImageButtonControl m_buttonSearch;
        private DynImageButtonControl m_buttonFastBackward;
        private DynImageButtonControl m_buttonBackward;
        private DynImageButtonControl m_buttonPlayPause;
        private DynImageButtonControl m_buttonForward;
        private DynImageButtonControl m_buttonFastForward;
        private DynImageButtonControl m_buttonTimeLine;

        /// <summary>
        /// Polls until the display time catches up with the playback time; PlaybackTimer stops it
        /// once they agree.
        /// </summary>
        private Timer m_timer;
        /// <summary>
        /// Repeats timeline steps while a step button is held down.
        /// </summary>
        private Timer m_steptimer;

        private bool newStyle = true;
        /// <summary>
        /// Signed step count. Each StepTimer tick moves it one further from zero, e.g. -1, -2, -3.
        /// </summary>
        private int m_step;
        /// <summary>
        /// Set on timeline mouse down. If the display has not caught up by mouse up, the flag stays
        /// set so PlaybackTimer can send the MouseUp event later.
        /// </summary>
        private bool m_timelineclicked;
        private TrackSearchStatus m_trackSearchStatus;
        private SearchTimelineDialog m_searchDialog;
        /// <summary>
        /// The line used to configure the search dialog; it is selected again when a result is
        /// chosen.
        /// </summary>
        private Ixdalin.VideoSDK.Timeline.ILine m_searchLine;

        public event Action<int> playbackSpeedChanged;
        public event Action<TLControlEventArgs> valueChanged;
        public event Action<string> error;

        /// <summary>
        /// Captured by Disconnect and written back by RestoreConfig after the live video
        /// reconnects.
        /// </summary>
        private VcaConfiguration vcaConfigBackup;

        private bool initialized;
        private bool firstTrack;

        private Britetec.VidosLite.ConfigManager.RcppTools.Url m_url;
        private uint m_trackid;

        private DeviceConnector m_deviceConnectorRtsp;
        private DeviceConnector m_deviceConnector;
        private DeviceProxy m_deviceProxyRtsp;
        private DeviceProxy m_deviceProxy;
        private MediaDatabase m_mediaDatabase;
        private MediaSession m_mediaSession;
        /// <summary>
        /// While false, LoadRecording starts a new connection; while true, Disconnect tears down
        /// the proxy and RTSP connections.
        /// </summary>
        private bool m_cameoConnected;
        /// <summary>
        /// Reset on a successful RTSP connect and incremented on each communication abort.
        /// </summary>
        private int m_rtspConnectionRetryCount;


        private LiveVideo m_liveVideo;

        private Camera m_camera;

        /// <summary>
        /// When set, the live video's HasRecording flag is left untouched on switching between live
        /// and recording.
        /// </summary>
        private bool m_ctspecial;

        /// <summary>
        /// Recording line number; isFileRecording treats values above 9 as a file recording.
        /// </summary>
        private uint m_recordingLine;
        private string m_recordingFile;

        /// <summary>
        /// Sentinel tick count that means a recording start time has not been set yet.
        /// </summary>
        private const long Time64UninitializedTicks = 599264352000000000L;

        /// <summary>
        /// While true, the next VideoLossEnd result with a valid start time fixes m_recordingStart.
        /// </summary>
        private bool m_firstRecordingResult;
        private Time64 m_recordingStart;
        private Time64 m_recordingEnd;

        private bool isFileRecording()
        {
            return m_recordingLine > 9u;
        }

        public TLPanel Timeline
        {
            get { return m_timeline; }
        }

        public Ixdalin.VideoSDK.DataStream DataStream
        {
            get { return m_videoStream; }
            set { m_videoStream = value; }
        }

        public bool CameraTrainerSpecials
        {
            set { m_ctspecial = value; }
        }

        /// <summary>
        /// True for any nonzero speed, including reverse play.
        /// </summary>
        public bool IsPlaying
        {
            get { return m_speed != 0; }
        }

        public TrackSearchStatus TrackStatus
        {
            get { return m_trackSearchStatus; }
        }

        public Ixdalin.VideoSDK.AxCameoLib.AxCameo Display
        {
            set { m_display = value; }
        }

        /// <summary>
        /// Setter only. Timeline selection is switched off whatever the value, and the play/pause
        /// and search buttons are not touched.
        /// </summary>
        public bool RecControlsEnabled
        {
            set
            {

                m_timeline.Enabled = value;
                m_timeline.EnableSelection = false;
                m_buttonFastBackward.Enabled = value;
                m_buttonFastForward.Enabled = value;
                m_buttonBackward.Enabled = value;
                m_buttonForward.Enabled = value;
            }
        }

        public uint RecordingStream
        {
            get { return m_recordingLine; }
        }

        /// <summary>
        /// The panel is collapsed first, while its toggle button is still enabled, and the button
        /// is then disabled so it cannot be expanded again.
        /// </summary>
        public void SetInvisible()
        {
            alwaysInvisible = true;
            Visible = false;
            Height = 0;
            if (m_expanded)
            {
                m_buttonTimeLine.PerformClick();
            }
            m_buttonTimeLine.Enabled = false;
        }

        public TLModeEn Mode
        {
            get { return m_mode; }
        }

        public bool Expanded
        {
            get { return m_expanded; }
        }

        /// <summary>
        /// The setter raises the error event for every value, including null.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorLabel.Text; }
            private set
            {
                m_errorLabel.Text = value;
                error?.Invoke(value);
            }
        }

        /// <summary>
        /// The same speed is ignored unless force is set. m_speed, the label and the events are
        /// updated in every mode, but the timeline plays only in Recording mode.
        /// </summary>
        public void Play(int speed, bool force = false)
        {
            Log("Play " + speed);

            if (m_speed == speed && !force)
                return;

            m_speed = speed;

            if (speed == 0)
                m_currentSpeed.Text = string.Empty;
            else
                m_currentSpeed.Text = string.Format("{0:0.00}x", (m_speed / 100));

            bool isRecordingMode = (m_mode == TLModeEn.Recording);


            if (isRecordingMode)
            {
                Log("Timeline playback speed: " + m_speed);
                Timeline.Play(m_speed);
            }

            // Doubling stops at the ±1600 limit. For example, 100→200→400→800→1600, and at 1600
            // fast forward is disabled.
            m_buttonFastForward.Enabled =
                isRecordingMode &&
                m_speed != 0 &&
                m_speed < 1600;

            m_buttonFastBackward.Enabled =
                isRecordingMode &&
                m_speed != 0 &&
                m_speed > -1600;

            // Single-step buttons are usable only while paused.
            m_buttonForward.Enabled = isRecordingMode && m_speed == 0;
            m_buttonBackward.Enabled = isRecordingMode && m_speed == 0;

            if (playbackSpeedChanged != null)
                playbackSpeedChanged.Invoke(m_speed);

            // A paused speed is reported as a Forward_Backward event; any playing speed is
            // reported as Fastforward_Fastbackward.
            OnControlEvent(
                new TLControlEventArgs(
                    m_speed == 0
                        ? ControlEn.Forward_Backward
                        : ControlEn.Fastforward_Fastbackward,
                    ControlActionEn.Click,
                    GetStatus()
                )
            );
        }

        /// <summary>
        /// Reported as a timeline MouseUp, so OnControlEvent freezes the live picture again while
        /// paused.
        /// </summary>
        public void Seek(Time64 time)
        {
            if (m_mode != TLModeEn.Recording)
                return;

            Log("Timeline seek: " + time.UTC);
            Timeline.Seek(time.UTC);

            OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()));
        }

        public void Zoom(ITimeInterval interval)
        {
            if (m_mode != TLModeEn.Recording)
                return;

            Log("Timeline zoom: " + interval);
            Timeline.Zoom = interval;
        }

        /// <summary>
        /// Sends MouseUp rather than MouseDown, so OnControlEvent does not reload the recording.
        /// </summary>
        public void SetTrackAvailable()
        {
            if (m_mode == TLModeEn.Recording)
            {
                OnControlEvent(
                    new TLControlEventArgs(
                        ControlEn.Recording,
                        ControlActionEn.MouseUp,
                        GetStatus()
                    )
                );

                // Play(0) alone would be skipped by its same-speed guard, so force is used to
                // refresh the buttons and raise the events again.
                if (m_speed == 0)
                {
                    Play(0, true);
                }
            }

            ErrorMessage = null;
        }

        public void Cleanup()
        {
            Disconnect();
            m_timer.Stop();
        }

        /// <summary>
        /// While m_freeze is true, OnControlEvent returns at once, so no freezing or valueChanged
        /// events happen. Unfreezing only clears the flag and the error.
        /// </summary>
        public void Freeze(bool freeze)
        {
            ErrorMessage = null;
            m_freeze = freeze;
            if (freeze)
            {
                // set back to normal 1x speed on freeze
                m_speed = 100;

                if (m_liveVideo != null)
                {
                    m_liveVideo.Vca.vcaStateChanged -= LiveVideo_vcaStateChanged;
                }

                if (m_searchDialog != null)
                {
                    m_searchDialog.Close();
                    m_searchDialog.Dispose();
                    m_searchDialog = null;
                }
            }
        }

        /// <summary>
        /// On an error response the control is hidden on the UI thread. BeginInvoke needs a window
        /// handle, so without one the call waits for HandleCreated.
        /// </summary>
        private void OnValueResponseEvent(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(SetInvisible));
                }
                else
                {
                    HandleCreated += OnHandleCreated;
                }
            }
        }

        private void OnHandleCreated(object sender, EventArgs e)
        {
            // Unsubscribes first so the hide runs only once.
            this.HandleCreated -= OnHandleCreated;
            BeginInvoke(new Action(SetInvisible));
        }

        /// <summary>
        /// Central event path. A MouseDown on LiveVideo reconnects the live video, and a MouseDown
        /// on Recording loads the recording. The live freeze state is then decided before
        /// valueChanged is raised.
        /// </summary>
        private void OnControlEvent(TLControlEventArgs controlEventArgs)
        {
            if (m_freeze)
            {
                return;
            }

            if (controlEventArgs.Action == ControlActionEn.MouseDown)
            {
                if (controlEventArgs.Control == ControlEn.LiveVideo)
                {
                    if (!m_ctspecial)
                    {
                        m_liveVideo.HasRecording = false;
                    }

                    ConnectLiveVideo();
                }
                else if (controlEventArgs.Control == ControlEn.Recording)
                {
                    // Remembers the live picture's freeze state as 1 (frozen) or 0, or -1 without
                    // live video. A later LiveVideo event restores it.
                    if (m_liveVideo != null)
                        m_lastLiveVideoFreezeState = m_liveVideo.FreezeFrame ? 1 : 0;

                    else
                        m_lastLiveVideoFreezeState = -1;

                    LoadRecording();
                }
            }

            var status = GetStatus();
            if (m_liveVideo != null && status != null)
            {
                // Controls not listed below default to frozen. For example, a timeline MouseUp
                // while paused freezes, and the same event at speed 200 does not, because of the
                // playing check below.
                var freeze = true;

                if (controlEventArgs.Control == ControlEn.Timeline)
                {
                    freeze = controlEventArgs.Action == ControlActionEn.MouseUp;
                }
                else if (controlEventArgs.Control == ControlEn.Step)
                {
                    freeze = controlEventArgs.Action == ControlActionEn.MouseUp;
                }
                else if (controlEventArgs.Control == ControlEn.Recording)
                {
                    freeze = false;
                }
                else if (controlEventArgs.Control == ControlEn.LiveVideo)
                {
                    // Both -1 and 1 count as frozen.
                    freeze = m_lastLiveVideoFreezeState != 0;
                }

                freeze = freeze && (!status.Play);

                if (beforeFreeze != null)
                {
                    beforeFreeze(freeze, status, controlEventArgs);
                }

                m_liveVideo.FreezeFrame = freeze;

                if (afterFreeze != null)
                {
                    afterFreeze(freeze, status, controlEventArgs);
                }
            }

            // Raised for every event that passes the m_freeze guard, after the freeze state has
            // been applied.
            if (valueChanged != null)
            {
                valueChanged(controlEventArgs);
            }
        }

        /// <summary>
        /// A null argument is ignored. The starting speed mirrors the live picture: frozen means
        /// paused (0), otherwise 100. Play is not called, so the label and buttons keep their
        /// state.
        /// </summary>
        public void SetLiveVideo(LiveVideo liveVideo)
        {
            if (liveVideo == null)
                return;

            m_liveVideo = liveVideo;
            m_display = liveVideo.Display;

            liveVideo.FreezeWithVCA = false;
            m_speed = liveVideo.FreezeFrame ? 0 : 100;
        }

        /// <summary>
        /// A Step MouseDown unfreezes the live picture while stepping.
        /// </summary>
        private void M_timeline_SteppingStarted()
        {
            OnControlEvent(
                new TLControlEventArgs(
                    ControlEn.Step,
                    ControlActionEn.MouseDown,
                    GetStatus()
                )
            );
        }

        /// <summary>
        /// The MouseUp that refreezes the picture is sent only once the displayed frame is within a
        /// second of the playback time.
        /// </summary>
        private void M_timeline_StepPerformed()
        {
            if (CheckAndDisplayTime())
            {
                OnControlEvent(
                    new TLControlEventArgs(
                        ControlEn.Step,
                        ControlActionEn.MouseUp,
                        GetStatus()
                    )
                );
            }
        }

        private void M_timeline_SeekPerformed(Time64 time)
        {
        }

        /// <summary>
        /// A new snapshot on each call; Play is true for any nonzero speed.
        /// </summary>
        public TLStatus GetStatus()
        {
            return new TLStatus(m_mode, m_speed != 0, m_backFwStatus);
        }

        private void M_timeline_MouseDown(object sender, MouseEventArgs e)
        {
            m_timelineclicked = true;

            OnControlEvent(
                new TLControlEventArgs(
                    ControlEn.Timeline,
                    ControlActionEn.MouseDown,
                    GetStatus()
                )
            );
        }


        /// <summary>
        /// If the display is not yet in sync, m_timelineclicked stays set and PlaybackTimer sends
        /// this event later.
        /// </summary>
        private void M_timeline_MouseUp(object sender, MouseEventArgs e)
        {
            if (CheckAndDisplayTime())
            {
                m_timelineclicked = false;

                OnControlEvent(
                    new TLControlEventArgs(
                        ControlEn.Timeline,
                        ControlActionEn.MouseUp,
                        GetStatus()
                    )
                );
            }
        }

        /// <summary>
        /// Passes the accumulated m_step, so a held button steps by growing amounts.
        /// </summary>
        private void SetStep()
        {
            if (m_mode != TLModeEn.Recording)
                return;

            Log("Timeline steps: " + m_step);
            Timeline.Step(m_step);
        }

        /// <summary>
        /// The direction is recorded even while playing. When paused, one step back is taken at
        /// once and the step timer continues from there.
        /// </summary>
        private void ButtonBackward_MouseDown(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.Backward;
            m_step = -1;
            if (m_speed == 0)
            {
                SetStep();
                m_steptimer.Start();
            }
        }

        /// <summary>
        /// m_step keeps its last value until the next MouseDown resets it.
        /// </summary>
        private void ButtonBackward_MouseUp(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.None;
            if (m_speed == 0)
            {
                m_steptimer.Stop();
            }
        }

        /// <summary>
        /// The dialog is created on first use or after being disposed, and the handler is attached
        /// once per instance. The track is reconfigured on every click, even when the dialog is
        /// already visible.
        /// </summary>
        private void ButtonSearch_Click(object sender, EventArgs e)
        {
            if (m_searchDialog == null || m_searchDialog.IsDisposed)
            {
                m_searchDialog = new SearchTimelineDialog();
                m_searchDialog.SearchResultSelected += SearchDialog_SearchResultSelected;
            }

            ConfigureSearchDialog();

            if (m_searchDialog.Visible)
            {
                m_searchDialog.Activate();
                return;
            }

            m_searchDialog.Show(FindForm());
        }

        /// <summary>
        /// Uses the selected line, else the first line, and the first track of that line. Without a
        /// track the dialog gets a null database and index -1.
        /// </summary>
        private void ConfigureSearchDialog()
        {
            Ixdalin.VideoSDK.Timeline.ILine searchLine = null;
            ITLTrack searchTrack = null;

            if (Timeline != null)
            {
                searchLine = Timeline.SelectedLine;
                if (searchLine == null && Timeline.Lines.Count > 0)
                {
                    searchLine = Timeline.Lines[0];
                }

            }

            if (searchLine != null && searchLine.Tracks != null && searchLine.Tracks.Count > 0)
            {
                searchTrack = searchLine.Tracks[0];
            }

            m_searchLine = searchLine;

            if (m_searchDialog != null)
            {
                m_searchDialog.ConfigureSearchTrack(
                    searchTrack?.Database,
                    searchTrack?.TrackIndex ?? -1);
            }
        }

        /// <summary>
        /// The view is zoomed out by the result's length on each side, at least 30 seconds, before
        /// seeking to its start. For example, a 10:00:00–10:00:10 result zooms to
        /// 09:59:30–10:00:40, and a two-minute result adds two minutes on each side.
        /// </summary>
        private void SearchDialog_SearchResultSelected(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            if (Timeline == null)
            {
                return;
            }

            if (m_searchLine != null)
            {
                Timeline.SelectedLine = m_searchLine;
            }

            Timeline.SelectedTimeRange = new TimeInterval64(startTimeUtc, endTimeUtc);

            TimeSpan duration = endTimeUtc - startTimeUtc;
            if (duration < TimeSpan.FromSeconds(30))
            {
                duration = TimeSpan.FromSeconds(30);
            }

            Timeline.Zoom = new TimeInterval64(startTimeUtc.Add(-duration), endTimeUtc.Add(duration));

            Timeline.Seek(startTimeUtc);
        }

        /// <summary>
        /// Paused goes to 1x with FreezeWithVCA off; playing goes to paused with FreezeWithVCA on.
        /// </summary>
        private void ButtonPlayPause_Click(object sender, EventArgs e)
        {
            if (m_expanded)
            {
                bool param = (m_speed == 0);
                m_liveVideo.FreezeWithVCA = !param;
                Play(param ? 100 : 0);
            }
        }

        private void ButtonForward_MouseDown(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.Forward;
            m_step = +1;
            if (m_speed == 0)
            {
                SetStep();
                m_steptimer.Start();
            }

            if (m_mode == TLModeEn.Recording)
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseDown, GetStatus()));
            }
        }

        private void ButtonForward_MouseUp(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.None;
            if (m_speed == 0)
            {
                m_steptimer.Stop();
                if (m_mode == TLModeEn.Recording)
                {
                    OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseUp, GetStatus()));
                }
            }
        }

        /// <summary>
        /// From pause or reverse, this jumps to 1x forward; otherwise it doubles, e.g. 200→400.
        /// </summary>
        private void Fastforward_Click(object sender, EventArgs e)
        {
            if (m_speed <= 0)
            {
                Play(100);
                return;
            }

            Play(m_speed * 2);
        }

        /// <summary>
        /// Mirror of fast forward: from pause or forward it goes to -100, then -200, -400 and so
        /// on.
        /// </summary>
        private void Fastback_Click(object sender, EventArgs e)
        {
            if (m_speed >= 0)
            {
                Play(-100);
                return;
            }

            Play(m_speed * 2);
        }

        /// <summary>
        /// Compares the playback controller's time with the time shown by the display. Any null
        /// makes the lifted comparison false, so the result is true only when both are known and
        /// less than one second apart. The label shows the display time in local time, or is
        /// emptied when that time is unknown.
        /// </summary>
        private bool CheckAndDisplayTime()
        {
            bool result = false;

            if (m_display == null || m_display.IsDisposed)
            {
                return result;
            }

            var cameoTime = m_playbackController?.GetCurrentDisplayTime()?.UTC;
            var displayTime = m_display.CameoInformation?.Time;
            var timeDif = cameoTime - displayTime;

            if (timeDif?.Duration().TotalSeconds < 1)
            {
                result = true;
            }

            m_currentTimeStart.Text = displayTime?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            return result;
        }

        /// <summary>
        /// Once in sync, a deferred timeline MouseUp is sent at most once and polling stops.
        /// </summary>
        private void PlaybackTimer(object myObject, EventArgs myEventArgs)
        {
            if (CheckAndDisplayTime())
            {
                if (m_timelineclicked)
                {
                    m_timelineclicked = false;

                    OnControlEvent(
                        new TLControlEventArgs(
                            ControlEn.Timeline,
                            ControlActionEn.MouseUp,
                            GetStatus()
                        )
                    );
                }

                m_timer.Stop();
            }
        }

        /// <summary>
        /// Holding a step button makes each tick step further, e.g. +2, +3, +4.
        /// </summary>
        private void StepTimer(object myObject, EventArgs myEventArgs)
        {
            if (m_step > 0)
            {
                m_step += 1;
            }
            else
            {
                m_step -= 1;
            }

            Trace.WriteLine("Step:" + m_step);
            SetStep();
        }

        /// <summary>
        /// When paused and the display lags behind, polling starts.
        /// </summary>
        private void PlaybackController_PlaybackTime(Time64 CurrentPlaybackTime)
        {
            if (!CheckAndDisplayTime())
            {
                if (m_speed == 0)
                {
                    m_timer.Start();
                }
            }

            // Once the start time is known, a file recording loops: playback seeks back to the
            // start when it comes within 100 ms of the end. For example, with an end of
            // 10:05:00.000, any time from 10:04:59.900 seeks to the start.
            if (isFileRecording())
            {
                var ds = m_recordingStart.UTC;
                if (ds.Ticks != Time64UninitializedTicks)
                {
                    var ct = CurrentPlaybackTime.UTC;
                    if (ct.CompareTo(m_recordingEnd.UTC.AddMilliseconds(-100)) >= 0)
                        (Timeline.PlaybackControler as PlaybackController).Seek(m_recordingStart);
                }
            }
        }

        /// <summary>
        /// Credentials are copied from the device's URL. A null HttpUrl clears m_url, which makes
        /// LoadRecording report an invalid URL.
        /// </summary>
        private void SetUrl(IDevice device)
        {
            if (device.HttpUrl == null)
            {
                m_url = null;
                return;
            }

            m_url = new Britetec.VidosLite.ConfigManager.RcppTools.Url(device.HttpUrl);
            m_url.Username = device.URL.Username;
            m_url.SecurePassword = device.URL.SecurePassword;
        }

        /// <summary>
        /// An empty file name means a recording on the device rather than a file.
        /// </summary>
        public void LoadRecording(uint stream)
        {
            m_recordingLine = stream;
            m_recordingFile = "";
            LoadRecording();
        }

        public void LoadRecording(string filename, uint stream)
        {
            m_recordingLine = stream;
            m_recordingFile = "file://" + filename;
            LoadRecording();
        }

        /// <summary>
        /// rtsp_tunnel query templates with four placeholders; the second also appends vcd=1.
        /// </summary>
        static string urlResultFormatCT = "{0}/rtsp_tunnel?rec={1}&line={2}&inst={3}";

        static string urlResultFormat = "{0}/rtsp_tunnel?rec={1}&line={2}&inst={3}&vcd=1";

        /// <summary>
        /// Order matters: playback is paused and the old source disconnected, which backs up the
        /// VCA configuration and clears the timeline lines, before any new connection. Without a
        /// camera the method stops silently after that.
        /// </summary>
        private void LoadRecording()
        {
            try
            {
                ErrorMessage = null;
                Play(0, false);
                Disconnect();

                if (m_camera == null)
                {
                    return;
                }

                m_trackid = 0;
                uint replayTrack = 1;

                SetUrl(m_camera.Device);

                if (!m_ctspecial)
                {
                    m_liveVideo.HasRecording = true;
                }

                // Storage-manager systems take the URL from the storage device and the track ID
                // from the camera's configuration, then connect directly. If the camera is not
                // found there, the method falls through with the storage URL.
                if (m_liveVideo.SystemConfig != null && m_liveVideo.SystemConfig.IsStorageManagerFamily)
                {
                    SetUrl(m_liveVideo.SystemConfig.Device);

                    SCDevice scDevice = m_liveVideo.SystemConfig.GetDeviceByUrlID(m_camera.Device.URL.ID);

                    if (scDevice != null)
                    {
                        SCCamera scCam = scDevice.GetCamera(m_camera.ID);
                        var xmlDb = scDevice.DbXML;

                        if (scCam != null && !m_cameoConnected)
                        {
                            m_trackid = scCam.TrackID;
                            RecControlsEnabled = true;
                            ConnectDeviceConnector();
                            return;
                        }
                    }
                }

                // Only http and https URLs are accepted.
                if (m_url == null || (m_url.Protocol != "http" && m_url.Protocol != "https"))
                {
                    Error("Invalid URL", tr("Invalid URL or protocol"));
                    return;
                }

                RecControlsEnabled = true;

                // File recordings go through the device connector; device recordings start a
                // replay of track 1.
                if (!m_cameoConnected)
                {
                    if (isFileRecording())
                    {
                        ConnectDeviceConnector();
                    }
                    else
                    {
                        StartReplay(replayTrack);
                    }
                }
            }
            catch (Exception e)
            {
                Error("Error", e.Message);
            }
        }

        /// <summary>
        /// Writes back the buffer captured by the last Disconnect, if any.
        /// </summary>
        private void RestoreConfig()
        {
            if (m_liveVideo != null && vcaConfigBackup != null)
            {
                m_liveVideo.Vca.ExternalConfiguration = vcaConfigBackup.Buffer;
            }
        }

        /// <summary>
        /// Bypasses OnControlEvent, so no freeze decision is made and m_freeze does not suppress
        /// this event.
        /// </summary>
        private void LiveVideo_vcaStateChanged(VcaConfigStates state)
        {
            Log("Timeline.StateChanged: " + state.ToString());
            if (state == VcaConfigStates.Activate && valueChanged != null)
            {
                valueChanged(new TLControlEventArgs(
                    ControlEn.Recording,
                    ControlActionEn.Change,
                    new TLStatus(TLModeEn.Recording, IsPlaying, TLBackFwStatusEn.None)
                ));
            }
        }

        /// <summary>
        /// Disconnect backs up the VCA configuration before the live video reconnects, so
        /// RestoreConfig can apply it afterwards.
        /// </summary>
        private void ConnectLiveVideo()
        {
            Play(0, false);
            Disconnect();
            ErrorMessage = null;

            if (m_liveVideo != null)
            {
                m_liveVideo.Connect();
                RestoreConfig();
            }
        }

        private void Disconnect()
        {
            // The backup is refreshed only when the whole configuration chain exists; otherwise
            // the previous backup is kept.
            if (m_liveVideo != null &&
                m_liveVideo.Vca.Config != null &&
                ((IVcaConfig)m_liveVideo.Vca.Config).Configuration != null &&
                ((IVcaConfig)m_liveVideo.Vca.Config).Configuration.Buffer != null)
            {
                vcaConfigBackup = new VcaConfiguration(((IVcaConfig)m_liveVideo.Vca.Config).Configuration.Buffer);
            }

            RecControlsEnabled = false;
            firstTrack = true;

            m_liveVideo?.Disconnect();

            if (m_cameoConnected)
            {
                DisconnectDeviceProxy();
                DisconnectRTSP();
            }

            // The dialog was configured from lines that are cleared below, so it is closed too.
            if (m_searchDialog != null)
            {
                m_searchDialog.Close();
                m_searchDialog.Dispose();
                m_searchDialog = null;
            }

            DisposeObjects();
            Timeline.Lines.Clear();
        }

        private void RtspDeviceConnector_ConnectResult(ConnectResultEnum ConnectResult, string URL, DeviceProxy pDeviceProxy)
        {
            Log("DynTimeLineBase.ConnectResult: " + ConnectResult);
            // AccessGenericDevice is accepted like Success: the proxy is kept, retries are reset
            // and the device connector is connected next.
            if (ConnectResult == ConnectResultEnum.Success
             || ConnectResult == ConnectResultEnum.AccessGenericDevice)
            {
                m_deviceProxyRtsp = pDeviceProxy;
                m_rtspConnectionRetryCount = 0;
                ConnectDeviceConnector();
            }
            else
            {
                // For any other result the returned proxy is disconnected; COM failures during
                // that are reported as errors.
                try
                {
                    if (pDeviceProxy != null)
                    {
                        pDeviceProxy.Disconnect();
                    }
                }
                catch (COMException e)
                {
                    Error("DynTimeLineBase.RtspDeviceConnector_ConnectResult: " + e.Message, e.Message);
                }
            }
        }

        /// <summary>
        /// Only a finished search (100%) without a found track is reported.
        /// </summary>
        private void SearchSession_Progress(int Progress, SearchSession pSearchSession)
        {
            if (m_trackSearchStatus != TrackSearchStatus.Found && Progress == 100)
            {
                Error("DynTimeLineBase.TrackAvailable: No tracks found", tr("No tracks found"));
            }
        }

        /// <summary>
        /// Only VideoLossEnd results are used. The first one with a valid start fixes the start
        /// (and seeks there for files); every such result moves the end, so the last one wins.
        /// </summary>
        private void RecSearchSession_ResultAvailable(SearchTypeEnum Type, SearchResult pResult, SearchSession pSearchSession)
        {
            if (pResult.EventType == EventTypeEnum.VideoLossEnd)
            {
                if (m_firstRecordingResult)
                {
                    m_recordingStart = pResult.StartTime;
                    if (m_recordingStart.UTC.Ticks != Time64UninitializedTicks)
                    {
                        m_firstRecordingResult = false;

                        if (isFileRecording())
                        {
                            Timeline.Seek(m_recordingStart.UTC);
                        }
                    }
                }

                m_recordingEnd = pResult.EndTime;
            }
        }

        /// <summary>
        /// Once the search finishes and a start is known, a file recording is zoomed with 1/40 of
        /// its length as padding on each side. For example, a 40-minute recording gets one minute
        /// before and after.
        /// </summary>
        private void RecSearchSession_Progress(int Progress, SearchSession pSearchSession)
        {
            if (Progress == 100 && !m_firstRecordingResult && isFileRecording())
            {
                Time64 start = new Time64Class();
                Time64 end = new Time64Class();

                long space = (m_recordingEnd.UTC - m_recordingStart.UTC).Ticks / 40;

                start.UTC = m_recordingStart.UTC.AddTicks(-space);
                end.UTC = m_recordingEnd.UTC.AddTicks(space);

                Zoom(new TimeInterval64(start, end));
            }
        }

        private bool m_freeze;

        /// <summary>
        /// Exposed through TrackStatus. SearchSession_Progress treats anything other than Found as
        /// a failure when the search completes.
        /// </summary>
        public enum TrackSearchStatus
        {
            Unknown = 0,
            Searching = 1,
            Found = 2,
            NotFound = 3
        }

        /// <summary>
        /// Other exception types propagate to the caller.
        /// </summary>
        private static string SafeLogValue(Func<object> getter)
        {
            try { return Convert.ToString(getter()); }
            catch (Exception ex) when (ex is COMException || ex is NotImplementedException) { return "n/a"; }
        }

        /// <summary>
        /// Only CommunicationAbort triggers a reload. The post-increment allows reloads at counts
        /// 0, 1 and 2, so three in a row until a successful RTSP connect resets the count.
        /// </summary>
        private void M_videoStream_ConnectionStateChanged(DataStream pDataStream, ConnectResultEnum State)
        {
            if (State == ConnectResultEnum.CommunicationAbort)
            {
                Error("Connection lost!", null);
                if (m_rtspConnectionRetryCount++ < 3)
                {
                    LoadRecording();
                }
            }
        }

        private bool alwaysInvisible = false;

        /// <summary>
        /// 1 means frozen, 0 not frozen, and -1 no live video; read when a LiveVideo event decides
        /// the freeze state.
        /// </summary>
        private int m_lastLiveVideoFreezeState = 0;
    }
}
