/*
 * Drives a camera view's switch between live video and recorded playback, and keeps the play,
 * step, wind, search and timeline buttons in step with the playback speed and mode. Every user or
 * playback action becomes a TLControlEventArgs passed through OnControlEvent, which decides
 * whether the live picture should freeze and then raises valueChanged. Loading a recording first
 * disconnects everything through Disconnect, which backs up the VCA configuration that
 * ConnectLiveVideo later restores. Search-session and stream callbacks fill in the recording's
 * start and end, loop file playback, report missing tracks and retry a lost stream up to three
 * times.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PhotonFlowLib;
using Mivotra.PhotonFlow.Timeline.WinForms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;
using AxPhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class TimeLineControl : Panel
    {
        public enum TrackSearchStatus
        {
            Unknown,
            Searching,
            Found,
            NotFound
        }

        /// <summary>
        /// Translates UI text, using the class name as the translation context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate(nameof(TimeLineControl), text);
        }


        /// <summary>
        /// Raised inside OnControlEvent just before the live video's FreezeFrame is set, with the
        /// freeze value about to be applied; afterFreeze is raised right after it.
        /// </summary>
        public Action<bool, TLStatus, TLControlEventArgs> beforeFreeze;
        public Action<bool, TLStatus, TLControlEventArgs> afterFreeze;

        public event Action<int> playbackSpeedChanged;
        public event Action<TLControlEventArgs> valueChanged;
        public event Action<string> error;

        private TLModeEn m_mode;
        /// <summary>
        /// Playback speed in hundredths: 100 is normal forward speed, 0 is paused, and negative
        /// values play backward; a nonzero value is what IsPlaying and TLStatus.Play report.
        /// </summary>
        private int m_speed;
        private TLBackFwStatusEn m_backFwStatus;
        private bool m_expanded;
        private int[] ControlHeight;

        private TimelinePanel m_timeline;

        private IDataStream m_videoStream;
        private _IDataStreamEvents_Event m_videoStreamEvents;

        private ICameo m_cameo;
        private AxCameo m_axCameo;

        private IPlaybackController m_playbackController;
        private _IPlaybackControllerEvents_Event m_playbackControllerEvents;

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
        private Timer m_timer;
        private Timer m_steptimer;
        private bool newStyle;
        /// <summary>
        /// Signed step size for frame stepping: it starts at 1 or -1 on button press and grows in
        /// magnitude while StepTimer keeps firing.
        /// </summary>
        private int m_step;
        /// <summary>
        /// Set on timeline mouse-down and cleared once the displayed time has caught up, so a
        /// delayed MouseUp event can still be raised from PlaybackTimer.
        /// </summary>
        private bool m_timelineclicked;

        #region Track search

        private TrackSearchStatus m_trackSearchStatus;
        private SearchTimelineDialog m_searchDialog;
        /// <summary>
        /// Only sessions held as keys here are accepted by the recording-search callbacks; results
        /// from any other session are ignored.
        /// </summary>
        private Dictionary<ISearchSession, _ISearchSessionEvents_Event> m_recordingSearchSessionEvents;
        private ILine m_searchLine;

        private VcaConfiguration vcaConfigBackup;
        bool initialized = false;
        bool firstTrack = false;
        Url m_url;
        /// <summary>
        /// Zero means no configured track; LoadRecording sets it from the system configuration on
        /// the storage-manager path.
        /// </summary>
        uint m_trackid = 0;

        private IDeviceConnector m_deviceConnectorRtsp;
        private _IDeviceConnectorEvents_Event m_deviceConnectorRtspEvents;
        private IDeviceConnector m_deviceConnector;
        private _IDeviceConnectorEvents_Event m_deviceConnectorEvents;

        private IDeviceProxy m_deviceProxyRtsp;
        private _IDeviceProxyEvents_Event m_deviceProxyRtspEvents;

        private IDeviceProxy m_deviceProxy;
        private _IDeviceProxyEvents_Event m_deviceProxyEvents;

        private IMediaDatabase m_mediaDatabase;
        private IMediaSession m_mediaSession;

        private bool m_cameoConnected;
        /// <summary>
        /// Counts reconnects after a lost stream; it is reset to zero whenever the RTSP connector
        /// reports success.
        /// </summary>
        private int m_rtspConnectionRetryCount;

        /// <summary>
        /// The two tunnel formats share base URL, rec, line and inst placeholders and differ only
        /// in the trailing vcd parameter.
        /// </summary>
        private static string urlResultFormatCT = "{0}/rtsp_tunnel?rec={1}&line={2}&inst={3}";
        private static string urlResultFormat = "{0}/rtsp_tunnel?rec={1}&line={2}&inst={3}&vcd=1";

        #endregion

        public TimelinePanel Timeline
        {
            get { return m_timeline; }
        }

        public bool CameraTrainerSpecials
        {
            set { m_ctspecial = value; }
        }

        public bool IsPlaying
        {
            get { return m_speed != 0; }
        }

        public TrackSearchStatus TrackStatus
        {
            get { return m_trackSearchStatus; }
        }

        public ICameo Cameo
        {
            set { m_cameo = value; }
        }

        public AxCameo AxCameo
        {
            set { m_axCameo = value; }
        }

        /// <summary>
        /// Sets the enabled state of the timeline and the stepping and winding buttons; timeline
        /// range selection is switched off whichever value is set, and play/pause and search are
        /// not touched.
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

        private LiveVideo m_liveVideo;
        private ISubDevice m_camera;
        private bool m_ctspecial;
        private uint m_recordingLine = 0;
        private string m_recordingFile;
        /// <summary>
        /// A recording start whose ticks equal this value is treated as not yet known, both when
        /// taking the first search result and when looping file playback.
        /// </summary>
        private const long Time64UninitializedTicks = 599264352000000000L;

        internal bool ResetFileRecording()
        {
            if (!isFileRecording())
            {
                return false;
            }

            m_recordingLine = 1;
            m_recordingFile = "";
            return true;
        }

        private bool isFileRecording()
        {
            return m_recordingLine > 9;
        }

        public uint RecordingStream
        {
            get { return m_recordingLine; }
        }

        bool m_freeze;

        /// <summary>
        /// Hiding alone is not enough: the height drops to zero and an expanded timeline is
        /// collapsed through its own button, which is then disabled so the user cannot reopen it.
        /// </summary>
        public void SetInvisible()
        {
            alwaysInvisible = true;
            //don't see this panel
            //it does not matter if this panel is visible or not - we know what user wanted
            //therfore we must keep track of it in alwaysInvisible
            Visible = false;
            //set the height to 0 so that we have more spave for the image
            Height = 0;
            if (m_expanded)
            {
                m_buttonTimeLine.PerformClick();
            }
            m_buttonTimeLine.Enabled = false;
        }

        private bool alwaysInvisible = false; // whether the panel should allways be invisible or not
        private int m_lastLiveVideoFreezeState = -1;

        public TLModeEn Mode
        {
            get { return m_mode; }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set { SetExpanded(value, true); }
        }


        /// <summary>
        /// Setting the message also raises the error event, including when it is cleared with null.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorLabel.Text; }
            private set
            {
                m_errorLabel.Text = value;

                if (error != null)
                    error(value);
            }
        }


        #region searchSession

        private ISearchSession m_ss;
        private _ISearchSessionEvents_Event m_ssEvents = null;

        bool m_firstRecordingResult;
        private Time64 m_recordingStart;
        private Time64 m_recordingEnd;

        #endregion

        /// <summary>
        /// Changes are applied only when the speed differs or force is true; for example Play(-200)
        /// shows "-2.00x", and Play(0) empties the label.
        /// </summary>
        public void Play(int speed, bool force = false)
        {
            Log("Play " + speed);

            if ((m_speed != speed) || force)
            {
                m_speed = speed;

                if (speed == 0)
                    m_currentSpeed.Text = String.Empty;
                else
                {
                    m_currentSpeed.Text = string.Format("{0:0.00}x", (double)m_speed / 100);
                }

                bool playback = (m_mode == TLModeEn.Recording);

                // The timeline playback itself follows the speed only in Recording mode, but the
                // labels, buttons and events below are updated in every mode.
                if (playback)
                {
                    Log("Timeline playback speed: " + m_speed);
                    Timeline.Play(m_speed);
                }


                // Winding stays available only while playing and below 16x in that direction, so
                // repeated doubling from 100 stops after reaching 1600.
                m_buttonFastForward.Enabled = playback && m_speed != 0 && m_speed < 1600;
                m_buttonFastBackward.Enabled = playback && m_speed != 0 && m_speed > -1600;

                // Single-frame stepping is offered only while paused in Recording mode.
                m_buttonForward.Enabled = playback && m_speed == 0;
                m_buttonBackward.Enabled = playback && m_speed == 0;

                if (playbackSpeedChanged != null)
                    playbackSpeedChanged(m_speed);

                OnControlEvent(new TLControlEventArgs(m_speed != 0 ? ControlEn.Play : ControlEn.Stop, ControlActionEn.Click, GetStatus()), true);
            }
        }

        public void Seek(Time64 time)
        {
            if (m_mode == TLModeEn.Recording)
            {
                Log("Timeline seek: " + time.UTC);

                Timeline.Seek(time.UTC);

                OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()), true);
            }
        }

        public void Zoom(ITimeInterval interval)
        {
            if (m_mode == TLModeEn.Recording)
            {
                Log("Timeline zoom: " + interval);

                Timeline.Zoom = interval;
            }
        }

        /// <summary>
        /// Reporting a Recording MouseUp lets OnControlEvent unfreeze the picture; when paused,
        /// Play(0, true) is forced so the buttons are refreshed even though the speed has not
        /// changed.
        /// </summary>
        public void SetTrackAvailable()
        {
            if (m_mode == TLModeEn.Recording)
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Recording, ControlActionEn.MouseUp, GetStatus()), true);

                if (m_speed == 0)
                    Play(0, true);
            }

            ErrorMessage = null;
        }

        public void Cleanup()
        {
            Disconnect();
            m_timer.Stop();
        }

        /// <summary>
        /// Freezing sets the speed to 100 directly, without going through Play, so the speed label
        /// and buttons are not updated; unfreezing only clears the flag.
        /// </summary>
        public void Freeze(bool freeze)
        {
            ErrorMessage = null;
            m_freeze = freeze;
            if (freeze)
            {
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
        /// On an error response the panel is hidden on the UI thread; if the window handle does not
        /// exist yet, hiding is deferred until HandleCreated, because BeginInvoke needs a handle.
        /// </summary>
        void OnValueResponseEvent(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                if (IsHandleCreated)
                {
                    BeginInvoke((Action)SetInvisible);
                }
                else
                {
                    HandleCreated += OnHandleCreated;
                }
            }
        }

        private void OnHandleCreated(object sender, EventArgs e)
        {
            // Unsubscribes first so the deferred hide runs only once.
            HandleCreated -= OnHandleCreated;
            BeginInvoke((Action)SetInvisible);
        }

        /// <summary>
        /// While frozen, any call with reconnectLiveVideo true returns at once, so no freeze change
        /// and no valueChanged event take place.
        /// </summary>
        private void OnControlEvent(TLControlEventArgs controlEventArgs, bool reconnectLiveVideo = true)
        {
            if (this.m_freeze & reconnectLiveVideo)
                return;

            if (controlEventArgs.Action == ControlActionEn.MouseDown)
            {
                switch (controlEventArgs.Control)
                {
                    case ControlEn.LiveVideo:
                    {

                        // Camera-trainer mode keeps the live video's HasRecording flag unchanged
                        // when switching modes.
                        if (!m_ctspecial)
                            m_liveVideo.HasRecording = false;

                        if (reconnectLiveVideo)
                        {
                            ConnectLiveVideo();
                        }
                        else
                        {
                            Play(0);
                            Disconnect();
                            ErrorMessage = null;
                        }
                        break;
                    }
                    case ControlEn.Recording:
                    {
                        // Remembers whether the live picture was frozen before entering playback
                        // (1 frozen, 0 running, -1 no live video) so that returning to live can
                        // restore it.
                        if (m_liveVideo != null)
                            m_lastLiveVideoFreezeState = m_liveVideo.FreezeFrame ? 1 : 0;
                        else
                            m_lastLiveVideoFreezeState = -1;

                        this.LoadRecording();
                        break;
                    }
                }
            }


            var status = GetStatus();

            if (m_liveVideo != null && status != null)
            {
                // Controls not handled below leave freeze true; Timeline and PlayPause freeze only
                // on MouseUp, Recording never freezes, and LiveVideo restores the state remembered
                // above, treating -1 as frozen.
                bool freeze = true;

                if (controlEventArgs.Control == ControlEn.Timeline)
                    freeze = controlEventArgs.Action == ControlActionEn.MouseUp;
                else if (controlEventArgs.Control == ControlEn.PlayPause)
                    freeze = controlEventArgs.Action == ControlActionEn.MouseUp;
                else if (controlEventArgs.Control == ControlEn.Recording)
                    freeze = false;
                else if (controlEventArgs.Control == ControlEn.LiveVideo)
                    freeze = m_lastLiveVideoFreezeState != 0;

                // A playing status always overrides the choice, so the picture never freezes
                // during playback.
                freeze = freeze && !status.Play;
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

            if (valueChanged != null)
                valueChanged(controlEventArgs);
        }

        /// <summary>
        /// A null argument is ignored, keeping the previous live video; otherwise the speed mirrors
        /// the current freeze state, 0 when frozen and 100 when running.
        /// </summary>
        public void SetLiveVideo(LiveVideo liveVideo)
        {
            if (liveVideo == null)
                return;

            m_liveVideo = liveVideo;
            m_cameo = liveVideo.Cameo;
            m_axCameo = liveVideo.AxCameo;
            liveVideo.FreezeWithVCA = false;
            m_speed = liveVideo.FreezeFrame
                ? 0
                : 100;
        }

        void M_timeline_SteppingStarted()
        {
            OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseDown, GetStatus()), true);
        }

        void M_timeline_StepPerformed()
        {
            // The Step MouseUp is reported only once the shown picture has caught up with the
            // playback time.
            bool endReached = CheckAndDisplayTime();

            if (endReached)
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseUp, GetStatus()), true);
            }
        }

        void M_timeline_SeekPerformed(Time64 time)
        {
        }

        /// <summary>
        /// Builds a fresh snapshot on each call, so later speed or mode changes do not alter
        /// statuses already handed out.
        /// </summary>
        public TLStatus GetStatus()
        {
            return new TLStatus(m_mode, m_speed != 0, m_backFwStatus);
        }

        void M_timeline_MouseDown(object sender, MouseEventArgs e)
        {
            m_timelineclicked = true;
            OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseDown, GetStatus()), true);
        }

        void M_timeline_MouseUp(object sender, MouseEventArgs e)
        {
            // If the picture has not caught up yet, m_timelineclicked stays set and PlaybackTimer
            // raises the MouseUp later.
            bool endReached = CheckAndDisplayTime();

            //disable responding to cptimeline in playbackTimer till end of playback
            if (endReached)
            {
                m_timelineclicked = false;
                OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()), true);
            }
        }

        /// <summary>
        /// Stepping only takes effect in Recording mode; m_step is sent as it is, so a held button
        /// sends growing steps.
        /// </summary>
        private void SetStep()
        {
            if (m_mode == TLModeEn.Recording)
            {
                Log("Timeline steps: " + m_step);

                Timeline.Step(m_step);
            }
        }

        private void ButtonBackward_MouseDown(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.Backward;
            m_step = -1;
            // Stepping starts only when paused; during playback the press only records the
            // direction in m_backFwStatus.
            if (m_speed == 0)
            {
                SetStep();
                m_steptimer.Start();
            }
        }

        private void ButtonBackward_MouseUp(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.None;
            if (m_speed == 0)
            {
                m_steptimer.Stop();
            }
        }

        private void ButtonSearch_Click(object sender, EventArgs e)
        {
            // The dialog is created lazily and recreated after it has been disposed, and the
            // result handler is attached only to a new instance.
            if (m_searchDialog == null || m_searchDialog.IsDisposed)
            {
                m_searchDialog = new SearchTimelineDialog();
                m_searchDialog.SearchResultSelected += SearchDialog_SearchResultSelected;
            }

            ConfigureSearchDialog();

            if (m_searchDialog.Visible)
            {
                m_searchDialog.Activate();
            }
            else
            {
                m_searchDialog.Show(FindForm());
            }
        }

        /// <summary>
        /// Searches the first track of the selected line, or of the first line when none is
        /// selected; with no track the dialog receives a null database and index -1.
        /// </summary>
        private void ConfigureSearchDialog()
        {
            ILine selectedLine = null;
            ITLTrack trackToSearch = null;

            if (Timeline != null)
            {
                selectedLine = Timeline.SelectedLine;

                if (selectedLine == null && Timeline.Lines.Count > 0)
                {
                    selectedLine = Timeline.Lines[0];
                }
            }

            if (selectedLine != null && selectedLine.Tracks != null && selectedLine.Tracks.Count > 0)
            {
                trackToSearch = selectedLine.Tracks[0];
            }

            // The line is kept so that a chosen result can reselect it on the timeline even if the
            // selection changed meanwhile.
            m_searchLine = selectedLine;

            if (m_searchDialog != null)
            {
                m_searchDialog.ConfigureSearchTrack(trackToSearch != null ? trackToSearch.Database : null, trackToSearch != null ? trackToSearch.TrackIndex : -1);
            }
        }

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

            // The zoom pads the event by its own duration on both sides, with a minimum of 30
            // seconds; a 10-second event gets 30 seconds either side, and a 2-minute event is
            // shown in a 6-minute window.
            TimeSpan eventDuration = endTimeUtc - startTimeUtc;

            if (eventDuration < TimeSpan.FromSeconds(30))
            {
                eventDuration = TimeSpan.FromSeconds(30);
            }

            Timeline.Zoom = new TimeInterval64(startTimeUtc.Add(-eventDuration), endTimeUtc.Add(eventDuration));
            Timeline.Seek(startTimeUtc);
        }

        private void ButtonPlayPause_Click(object sender, EventArgs e)
        {
            // Ignored while the timeline is collapsed; otherwise it toggles between paused and
            // normal speed, setting FreezeWithVCA only when pausing.
            if (m_expanded)
            {
                bool playback = m_speed == 0;

                m_liveVideo.FreezeWithVCA = !playback;

                if (playback)
                {
                    Play(100);
                }
                else
                {
                    Play(0);
                }
            }
        }

        private void ButtonForward_MouseDown(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.Forward;
            m_step = 1;

            //not playing? -> step frame by frame
            if (m_speed == 0)
            {
                SetStep();
                m_steptimer.Start();
            }

            // Only in Live mode does the forward button report a step event here; the backward
            // button never does.
            if (m_mode == TLModeEn.LiveVideo)
            {
                OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseDown, GetStatus()), true);
            }
        }

        private void ButtonForward_MouseUp(object sender, MouseEventArgs e)
        {
            m_backFwStatus = TLBackFwStatusEn.None;
            //not playing? -> stop frame by frame stepping
            if (m_speed == 0)
            {
                m_steptimer.Stop();
                if (m_mode == TLModeEn.LiveVideo)
                {
                    OnControlEvent(new TLControlEventArgs(ControlEn.Step, ControlActionEn.MouseUp, GetStatus()), true);
                }
            }
        }

        /// <summary>
        /// Doubles an ongoing forward speed (100, 200, 400, and so on); when paused or playing
        /// backward it restarts at normal forward speed; Fastback_Click does the same in reverse.
        /// </summary>
        private void Fastforward_Click(object sender, EventArgs e)
        {
            if (m_speed > 0)
                Play(m_speed * 2);
            else
                Play(100);
        }

        private void Fastback_Click(object sender, EventArgs e)
        {
            if (m_speed < 0)
                Play(m_speed * 2);
            else
                Play(-100);
        }

        /// <summary>
        /// Returns true only when the playback controller's display time and the Cameo time are
        /// less than one second apart, for example 0.4 seconds for 12:00:00.4 against 12:00:00.0.
        /// Any missing value makes the difference null, so the comparison yields false.
        /// </summary>
        private bool CheckAndDisplayTime()
        {
            if (m_cameo == null || m_axCameo == null || m_axCameo.IsDisposed)
            {
                return false;
            }

            DateTime? displayTime = m_playbackController?.GetCurrentDisplayTime()?.UTC;
            DateTime? cameoTime = m_cameo?.CameoInformation?.Time;
            double? diff = (displayTime - cameoTime)?.Duration().TotalSeconds;
            // Shows the Cameo time in local time, or clears the label when no Cameo time is
            // available.
            m_currentTimeStart.Text = cameoTime?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            return diff < 1.0;
        }

        /// <summary>
        /// Polls until the displayed picture catches up, then raises a pending timeline MouseUp and
        /// stops itself; PlaybackController_PlaybackTime restarts it.
        /// </summary>
        private void PlaybackTimer(Object myObject, EventArgs myEventArgs)
        {
            bool endReached = CheckAndDisplayTime();

            if (endReached)
            {
                //check if user did a selection
                if (m_timelineclicked)
                {
                    m_timelineclicked = false;
                    OnControlEvent(new TLControlEventArgs(ControlEn.Timeline, ControlActionEn.MouseUp, GetStatus()), true);
                }
                m_timer.Stop();
            }
        }

        private void StepTimer(Object myObject, EventArgs myEventArgs)
        {
            // Each tick grows the step size away from zero, so a held button steps 1, 2, 3 frames
            // and so on, or -1, -2, -3 backward.
            m_step = m_step > 0
                ? m_step + 1
                : m_step - 1;
            System.Diagnostics.Trace.WriteLine("Step:" + m_step);

            SetStep();
        }

        private static void Log(string msg)
        {
            CmLog.Log(LoggingCategory.LiveVideo | LoggingCategory.VCA, msg);
        }

        /// <summary>
        /// The detailed text goes to the log and the short text to the error label.
        /// </summary>
        private void Error(String msg, String msgUI)
        {
            ErrorMessage = msgUI;
            CmLog.Log(LoggingType.Error, msg);
        }

        /// <summary>
        /// While paused and not yet caught up, the poll timer is started so the final time and
        /// pending events are handled once the picture settles.
        /// </summary>
        void PlaybackController_PlaybackTime(Time64 CurrentPlaybackTime)
        {
            if (!CheckAndDisplayTime() && m_speed == 0)
            {
                m_timer.Start();
            }

            // File playback loops: once the playback time is within 100 ms of the recording's end,
            // it seeks back to the start, but only after a real start time is known.
            if (isFileRecording())
            {
                if (m_recordingStart.UTC.Ticks != Time64UninitializedTicks)
                {
                    var UTC = CurrentPlaybackTime.UTC;
                    if (UTC.CompareTo(m_recordingEnd.UTC.AddMilliseconds(-100)) >= 0)
                    {
                        Timeline.PlaybackControler.Seek(m_recordingStart);
                    }
                }
            }
        }

        /// <summary>
        /// A device without an HTTP URL leaves m_url null, which LoadRecording then rejects;
        /// otherwise the credentials are copied from the device's main URL.
        /// </summary>
        private void SetUrl(IDevice device)
        {
            if (device.HttpUrl == null)
            {
                m_url = null;
                return;
            }

            m_url = new Url(device.HttpUrl);
            m_url.Username = device.URL.Username;
            m_url.SecurePassword = device.URL.SecurePassword;
        }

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
        /// The order matters: playback is stopped and everything disconnected before the new camera
        /// and URL are set, so the stale connections are torn down first.
        /// </summary>
        private void LoadRecording()
        {
            try
            {
                var camera = m_liveVideo.m_camera;
                if (camera == null)
                {
                    Error("No active video input for timeline playback", TimeLineControl.tr("No tracks found"));
                    return;
                }

                ErrorMessage = null;
                Play(0);
                Disconnect();
                m_camera = camera;
                m_trackid = 0;
                uint pullstream = 1;

                SetUrl(m_camera.Device);
                if (!m_ctspecial)
                    m_liveVideo.HasRecording = true;
                // On the storage-manager path the configured track ID and the system
                // configuration's device URL are used, and the connector is started before the
                // HTTP check below, so that check does not apply there.
                if (!isFileRecording() && m_liveVideo.SystemConfig != null && m_liveVideo.SystemConfig.IsStorageManagerFamily)
                {
                    var device = m_liveVideo.SystemConfig.GetDeviceByUrlID(m_camera.Device.URL.ID);
                    var scc = device?.GetCamera(m_camera.ID);

                    if (scc != null && scc.TrackID != 0 && !m_cameoConnected)
                    {
                        m_trackid = scc.TrackID;
                        SetUrl(m_liveVideo.SystemConfig.Device);
                        RecControlsEnabled = true;
                        ConnectDeviceConnector();
                        return;
                    }
                }

                if (m_url == null || (m_url.Protocol != "http" && m_url.Protocol != "https"))
                {
                    Error("Invalid URL", TimeLineControl.tr("Invalid URL or protocol"));
                    return;
                }

                RecControlsEnabled = true;
                // When already connected, only the controls are re-enabled; otherwise file
                // recordings go through the device connector and camera recordings replay pull
                // stream 1.
                if (!m_cameoConnected)
                {
                    if (isFileRecording())
                    {
                        ConnectDeviceConnector();
                    }
                    else
                    {
                        StartReplay(pullstream);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Error("Error", ex.Message);
            }
        }

        /// <summary>
        /// Reapplies the VCA configuration buffer that Disconnect saved, and does nothing when no
        /// backup exists.
        /// </summary>
        private void RestoreConfig()
        {
            if (m_liveVideo != null && vcaConfigBackup != null)
            {
                m_liveVideo.Vca.ExternalConfiguration = vcaConfigBackup.Buffer;
            }
        }

        /// <summary>
        /// Announces a Recording Change directly through valueChanged, bypassing OnControlEvent and
        /// its freeze handling.
        /// </summary>
        private void LiveVideo_vcaStateChanged(VcaConfigStateEnum state)
        {
            TimeLineControl.Log("Timeline.StateChanged: " + state);
            if (state == VcaConfigStateEnum.HasActiveConfig)
            {
                valueChanged?.Invoke(new TLControlEventArgs(ControlEn.Recording, ControlActionEn.Change, new TLStatus(TLModeEn.Recording, IsPlaying, TLBackFwStatusEn.None)));
            }
        }

        private void ConnectLiveVideo()
        {
            Play(0);
            Disconnect();
            ErrorMessage = null;
            m_liveVideo?.Connect();
            RestoreConfig();
        }

        /// <summary>
        /// The VCA backup is taken first, while the live video still holds its configuration, so
        /// that ConnectLiveVideo can restore it afterwards.
        /// </summary>
        private void Disconnect()
        {
            if (m_liveVideo != null && m_liveVideo.Vca.Config != null && m_liveVideo.Vca.Config.Configuration != null && m_liveVideo.Vca.Config.Configuration.Buffer != null)
            {
                vcaConfigBackup = new VcaConfiguration(m_liveVideo.Vca.Config.Configuration.Buffer);
            }

            RecControlsEnabled = false;
            firstTrack = true;
            initialized = false;
            m_trackSearchStatus = TrackSearchStatus.Unknown;
            StopTrackSearch();
            m_liveVideo?.Disconnect();
            // The device proxy and RTSP connection are torn down only when the Cameo reports a
            // connection.
            if (m_cameoConnected)
            {
                DisconnectDeviceProxy();
                DisconnectRTSP();
            }
            if (m_searchDialog != null)
            {
                m_searchDialog.Close();
                m_searchDialog.Dispose();
                m_searchDialog = null;
            }
            DisposeObjects();
            m_searchLine = null;
            this.Timeline.Lines.Clear();
        }

        /// <summary>
        /// Only sessions that have not completed are stopped, and COM errors are logged rather than
        /// thrown, so teardown always goes on.
        /// </summary>
        private static void StopSearchSession(ISearchSession session)
        {
            try
            {
                if (session != null && !session.IsComplete)
                {
                    session.Stop();
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                TimeLineControl.Log($"TimeLineControl.StopSearchSession: {ex.Message}");
            }
        }

        private void RtspDeviceConnector_ConnectResult(ConnectResultEnum ConnectResult, string URL, IDeviceProxy pDeviceProxy)
        {
            TimeLineControl.Log($"DynTimeLineBase.ConnectResult: {ConnectResult}");
            // BusyToBusy counts as success; the proxy is kept, the retry count is reset, and
            // connecting continues with the main device connector.
            if (ConnectResult == ConnectResultEnum.Success ||
                           ConnectResult == ConnectResultEnum.BusyToBusy)
            {
                m_deviceProxyRtsp = pDeviceProxy;
                m_rtspConnectionRetryCount = 0;
                this.ConnectDeviceConnector();
            }
            else
            {
                try
                {
                    // A failed attempt still releases any proxy that came back; a COM error while
                    // releasing it is shown to the user.
                    if (pDeviceProxy != null)
                    {
                        pDeviceProxy.Disconnect();
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Error($"DynTimeLineBase.RtspDeviceConnector_ConnectResult: {ex.Message}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Reports missing tracks only for the current session once it reaches 100% without a track
        /// having been found.
        /// </summary>
        private void SearchSession_Progress(int Progress, ISearchSession pSearchSession)
        {
            if (pSearchSession == this.m_ss && m_trackSearchStatus != TrackSearchStatus.Found && Progress == 100)
            {
                this.Error($"DynTimeLineBase.TrackAvailable: No tracks found", TimeLineControl.tr("No tracks found"));
            }
        }

        void RecSearchSession_ResultAvailable(SearchTypeEnum Type, ISearchResult pResult, ISearchSession pSearchSession)
        {
            if (m_recordingSearchSessionEvents.ContainsKey(pSearchSession) &&
                pResult.EventType == EventTypeEnum.RecordingAvailable)
            {
                // Only the first result with a known start time fixes the start; results whose
                // start equals the unset value leave the flag set so that a later result can
                // provide it.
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
                // The end is overwritten on every result, so the last result received sets it.
                m_recordingEnd = pResult.EndTime;
            }
        }

        /// <summary>
        /// Once the recording search completes and a start is known, file recordings are zoomed to
        /// their range padded by a fortieth on each side; a 40-minute recording gets 1 minute
        /// either side, 42 minutes in all.
        /// </summary>
        void RecSearchSession_Progress(int Progress, ISearchSession pSearchSession)
        {
            if (m_recordingSearchSessionEvents.ContainsKey(pSearchSession) && Progress == 100 && !m_firstRecordingResult)
            {
                if (isFileRecording())
                {
                    Time64 start = new Time64Class();
                    Time64 end = new Time64Class();
                    var zoom = (m_recordingEnd.UTC.Subtract(m_recordingStart.UTC).Ticks) / 40;
                    start.UTC = m_recordingStart.UTC.AddTicks(-zoom);
                    end.UTC = m_recordingEnd.UTC.AddTicks(zoom);

                    Zoom(new TimeInterval64(start, end));
                }
            }
        }

        /// <summary>
        /// The bits of trackId from bit 17 upward must equal recordingInstance minus one; for
        /// example trackId 131077 shifted gives 1, matching instance 2. With no configured track,
        /// any source, or a source equal to videoInput, matches; otherwise the exact track ID must
        /// match.
        /// </summary>
        internal static bool MatchesRecordingTrack(int trackId, uint configuredTrackId, uint recordingInstance, int videoInput, int? sourceId)
        {
            if ((long)(recordingInstance - 1) == (trackId >> 17))
            {
                if (configuredTrackId == 0)
                {
                    return sourceId == null || (sourceId.GetValueOrDefault() == videoInput);
                }

                if (configuredTrackId == trackId)
                    return true;
            }

            return false;
        }

        private void VideoStream_ConnectionStateChanged(IDataStream pDataStream, ConnectResultEnum State)
        {
            if (State == ConnectResultEnum.ConnectionLost)
            {
                // Passing null as the UI text clears the error label while the detailed message is
                // logged.
                Error("Connection lost!", null);
                // The post-increment allows three reloads (counts 0, 1 and 2) before giving up,
                // until a successful RTSP connect resets the count.
                if (m_rtspConnectionRetryCount++ < 3)
                {
                    LoadRecording();
                }
            }
        }
    }
}
