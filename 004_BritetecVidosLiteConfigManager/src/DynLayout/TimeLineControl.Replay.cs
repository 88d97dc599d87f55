/*
 * TimeLineControl's
 * constructor, which builds the panel (time and speed labels, error label, timeline) and wires
 * the buttons VideoButtons hands in, SetExpanded, and the replay connection: StartReplay connects
 * the RTSP tunnel of the recording, ConnectDeviceConnector the device (or the recording file) whose
 * media database is searched for the camera's track; the track found becomes the timeline's line,
 * played through the device's media session. The Disconnect helpers tear this down again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PhotonFlowLib;
using Mivotra.PhotonFlow.Timeline.WinForms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using WinUtil = Britetec.VidosLite.ConfigManager.Design.GalvoBex.WinUtil;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class TimeLineControl
    {
        /// <summary>
        /// Milliseconds a media database is given to answer a search.
        /// </summary>
        private const int SearchTimeout = 5000;

        public TimeLineControl(LiveVideo liveVideo, ISubDevice camera, DynImageButtonControl search, DynImageButtonControl back, DynImageButtonControl forward,
            DynImageButtonControl fastbackward, DynImageButtonControl fastforward, DynImageButtonControl start, DynImageButtonControl timeline)
        {
            newStyle = true;
            ControlHeight = new int[] { 110, 142 };
            m_mode = TLModeEn.LiveVideo;
            // Recording 1, the line ResetFileRecording returns to: with line 0 no track would
            // match (MatchesRecordingTrack compares the track's instance with the line minus one).
            m_recordingLine = 1;
            m_recordingSearchSessionEvents = new Dictionary<ISearchSession, _ISearchSessionEvents_Event>();
            m_recordingStart = new Time64Class();
            m_recordingEnd = new Time64Class();

            m_currentTimeStart = new Label { AutoSize = true, Dock = DockStyle.Left };
            m_currentSpeed = new Label { AutoSize = true, Dock = DockStyle.Right };
            m_errorLabel = new Label { AutoSize = true, Dock = DockStyle.Fill, ForeColor = Color.Red, TextAlign = ContentAlignment.MiddleCenter };
            var infoPanel = new Panel { Dock = DockStyle.Top, Height = WinUtil.REM_2 };
            infoPanel.Controls.Add(m_errorLabel);
            infoPanel.Controls.Add(m_currentSpeed);
            infoPanel.Controls.Add(m_currentTimeStart);

            m_timeline = new TimelinePanel { Dock = DockStyle.Fill };
            m_timeline.SteppingStarted += M_timeline_SteppingStarted;
            m_timeline.StepPerformed += M_timeline_StepPerformed;
            m_timeline.SeekPerformed += M_timeline_SeekPerformed;
            m_timeline.MouseDown += M_timeline_MouseDown;
            m_timeline.MouseUp += M_timeline_MouseUp;
            Controls.Add(m_timeline);
            Controls.Add(infoPanel);

            m_timer = new Timer { Interval = 100 };
            m_timer.Tick += PlaybackTimer;
            m_steptimer = new Timer { Interval = 200 };
            m_steptimer.Tick += StepTimer;

            m_buttonSearch = search;
            m_buttonBackward = back;
            m_buttonForward = forward;
            m_buttonFastBackward = fastbackward;
            m_buttonFastForward = fastforward;
            m_buttonPlayPause = start;
            m_buttonTimeLine = timeline;
            if (search != null)
                search.Click += ButtonSearch_Click;
            if (back != null)
            {
                back.MouseDown += ButtonBackward_MouseDown;
                back.MouseUp += ButtonBackward_MouseUp;
            }
            if (forward != null)
            {
                forward.MouseDown += ButtonForward_MouseDown;
                forward.MouseUp += ButtonForward_MouseUp;
            }
            if (fastbackward != null)
                fastbackward.Click += Fastback_Click;
            if (fastforward != null)
                fastforward.Click += Fastforward_Click;
            if (start != null)
                start.Click += ButtonPlayPause_Click;

            SetLiveVideo(liveVideo);
            m_camera = camera;
            Height = ControlHeight[newStyle ? 0 : 1];
            Visible = false;

            // A device that cannot tell its recordings has nothing to replay: OnValueResponseEvent
            // hides the panel on an error answer.
            camera?.Device?.ReadDeviceValue(OpCode.AmountRecordings, 0, new ValueOptions(OnValueResponseEvent));
        }

        /// <summary>
        /// Expanded is the recording mode: expanding loads the recording, collapsing returns to live
        /// video (reconnecting it only when reconnectLiveVideo is set).
        /// </summary>
        internal void SetExpanded(bool expanded, bool reconnectLiveVideo)
        {
            m_expanded = expanded;
            m_mode = expanded ? TLModeEn.Recording : TLModeEn.LiveVideo;
            if (alwaysInvisible)
            {
                Visible = false;
                Height = 0;
            }
            else
            {
                Height = ControlHeight[newStyle ? 0 : 1];
            }

            OnControlEvent(new TLControlEventArgs(expanded ? ControlEn.Recording : ControlEn.LiveVideo, ControlActionEn.MouseDown, GetStatus()), reconnectLiveVideo);
        }

        /// <summary>
        /// Connects the RTSP tunnel of recording m_recordingLine of the camera's line, pull stream
        /// pullstream; RtspDeviceConnector_ConnectResult goes on with ConnectDeviceConnector.
        /// </summary>
        private void StartReplay(uint pullstream)
        {
            string format = m_ctspecial ? urlResultFormatCT : urlResultFormat;
            m_deviceConnectorRtsp = new DeviceConnectorClass();
            m_deviceConnectorRtspEvents = (_IDeviceConnectorEvents_Event)m_deviceConnectorRtsp;
            m_deviceConnectorRtspEvents.ConnectResult += RtspDeviceConnector_ConnectResult;
            string progID = m_camera.Device.ProgID;
            m_url.Use(url =>
            {
                string replayUrl = string.Format(format, url.TrimEnd('/'), m_recordingLine, m_camera.ID, pullstream);
                Log("TimeLineControl.StartReplay: " + string.Format(format, m_url.URL.TrimEnd('/'), m_recordingLine, m_camera.ID, pullstream));
                m_deviceConnectorRtsp.ConnectAsync(replayUrl, progID);
            });
        }

        /// <summary>
        /// Connects the recording file, or else the device, whose media database holds the tracks.
        /// </summary>
        private void ConnectDeviceConnector()
        {
            m_deviceConnector = new DeviceConnectorClass();
            m_deviceConnectorEvents = (_IDeviceConnectorEvents_Event)m_deviceConnector;
            m_deviceConnectorEvents.ConnectResult += DeviceConnector_ConnectResult;
            string progID = m_camera.Device.ProgID;
            if (isFileRecording())
            {
                m_deviceConnector.ConnectAsync(m_recordingFile, progID);
            }
            else
            {
                m_url.Use(url => m_deviceConnector.ConnectAsync(url, progID));
            }
        }

        private void DeviceConnector_ConnectResult(ConnectResultEnum ConnectResult, string URL, IDeviceProxy pDeviceProxy)
        {
            Log($"TimeLineControl.DeviceConnector_ConnectResult: {ConnectResult}");
            if (ConnectResult != ConnectResultEnum.Success && ConnectResult != ConnectResultEnum.ConnectResult_Succeeded &&
                ConnectResult != ConnectResultEnum.ConnectResult_SucceededPartial && ConnectResult != ConnectResultEnum.BusyToBusy)
            {
                try
                {
                    pDeviceProxy?.Disconnect();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Log($"TimeLineControl.DeviceConnector_ConnectResult: {ex.Message}");
                }
                Error($"TimeLineControl.DeviceConnector_ConnectResult: {ConnectResult}", tr("Connection failed"));
                return;
            }

            m_deviceProxy = pDeviceProxy;
            m_mediaDatabase = pDeviceProxy?.MediaDatabase;
            m_mediaSession = pDeviceProxy?.MediaSession;
            if (m_mediaDatabase == null || m_mediaSession == null)
            {
                Error("TimeLineControl.DeviceConnector_ConnectResult: no media database", tr("No tracks found"));
                return;
            }

            m_playbackController = m_mediaSession.PlaybackController;
            m_playbackControllerEvents = m_playbackController as _IPlaybackControllerEvents_Event;
            if (m_playbackControllerEvents != null)
                m_playbackControllerEvents.PlaybackTime += PlaybackController_PlaybackTime;
            Timeline.PlaybackControler = m_playbackController;

            // The picture comes through the RTSP tunnel when there is one, else from the session.
            m_videoStream = m_deviceProxyRtsp?.VideoInputs != null && m_deviceProxyRtsp.VideoInputs.Count > 0
                ? m_deviceProxyRtsp.VideoInputs[1].Stream
                : m_mediaSession.VideoStream;
            m_videoStreamEvents = m_videoStream as _IDataStreamEvents_Event;
            if (m_videoStreamEvents != null)
                m_videoStreamEvents.ConnectionStateChanged += VideoStream_ConnectionStateChanged;
            m_cameo?.SetVideoStream(m_videoStream);
            m_cameoConnected = true;

            StartTrackSearch();
        }

        /// <summary>
        /// Searches the media database for the recordings of the camera; SearchSession_Progress
        /// reports when none matches.
        /// </summary>
        private void StartTrackSearch()
        {
            StopTrackSearch();
            m_trackSearchStatus = TrackSearchStatus.Searching;
            m_ss = m_mediaDatabase.CreateSearchSession();
            m_ssEvents = (_ISearchSessionEvents_Event)m_ss;
            m_ssEvents.ResultAvailable += SearchSession_ResultAvailable;
            m_ssEvents.Progress += SearchSession_Progress;
            m_ss.AddEventFilter(EventTypeEnum.RecordingAvailable);
            m_ss.Start(SearchTimeout);
        }

        /// <summary>
        /// The first track of the current session that matches the camera and recording becomes
        /// the timeline's line; its recordings are then searched for their start and end.
        /// </summary>
        private void SearchSession_ResultAvailable(SearchTypeEnum Type, ISearchResult pResult, ISearchSession pSearchSession)
        {
            if (pSearchSession != m_ss || m_trackSearchStatus == TrackSearchStatus.Found || pResult == null)
                return;

            // A file holds one recording only, so any of its tracks is the one.
            if (!isFileRecording() && !MatchesRecordingTrack(pResult.TrackID, m_trackid, m_recordingLine, m_camera.ID, null))
                return;

            m_trackSearchStatus = TrackSearchStatus.Found;
            int trackId = pResult.TrackID;

            var tracks = new TLTrackCollection();
            tracks.Add(new TLTrack(m_mediaDatabase, trackId));
            Timeline.Lines.Add(new TLLine(m_camera.Name, tracks));
            if (firstTrack)
            {
                firstTrack = false;
                Timeline.SelectedLine = Timeline.Lines[0];
            }

            ISearchSession session = m_mediaDatabase.CreateSearchSession();
            var sessionEvents = (_ISearchSessionEvents_Event)session;
            m_recordingSearchSessionEvents[session] = sessionEvents;
            sessionEvents.ResultAvailable += RecSearchSession_ResultAvailable;
            sessionEvents.Progress += RecSearchSession_Progress;
            session.AddEventFilter(EventTypeEnum.RecordingAvailable);
            session.AddIdentifierFilter(trackId);
            m_firstRecordingResult = true;
            session.Start(SearchTimeout);

            initialized = true;
            SetTrackAvailable();
        }

        private void StopTrackSearch()
        {
            if (m_ssEvents != null)
            {
                m_ssEvents.ResultAvailable -= SearchSession_ResultAvailable;
                m_ssEvents.Progress -= SearchSession_Progress;
            }
            StopSearchSession(m_ss);
            m_ss = null;
            m_ssEvents = null;
        }

        private void DisconnectDeviceProxy()
        {
            if (m_deviceConnectorEvents != null)
                m_deviceConnectorEvents.ConnectResult -= DeviceConnector_ConnectResult;
            m_deviceConnectorEvents = null;
            m_deviceConnector = null;
            try
            {
                m_deviceProxy?.Disconnect();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log($"TimeLineControl.DisconnectDeviceProxy: {ex.Message}");
            }
            m_deviceProxy = null;
            m_deviceProxyEvents = null;
        }

        private void DisconnectRTSP()
        {
            if (m_deviceConnectorRtspEvents != null)
                m_deviceConnectorRtspEvents.ConnectResult -= RtspDeviceConnector_ConnectResult;
            m_deviceConnectorRtspEvents = null;
            m_deviceConnectorRtsp = null;
            try
            {
                m_deviceProxyRtsp?.Disconnect();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log($"TimeLineControl.DisconnectRTSP: {ex.Message}");
            }
            m_deviceProxyRtsp = null;
            m_deviceProxyRtspEvents = null;
            m_cameoConnected = false;
        }

        /// <summary>
        /// Releases the recording searches, the playback and the video stream; connectors still
        /// waiting for an answer are dropped, so their late results are not heard.
        /// </summary>
        private void DisposeObjects()
        {
            foreach (var entry in m_recordingSearchSessionEvents)
            {
                entry.Value.ResultAvailable -= RecSearchSession_ResultAvailable;
                entry.Value.Progress -= RecSearchSession_Progress;
                StopSearchSession(entry.Key);
            }
            m_recordingSearchSessionEvents.Clear();

            if (m_playbackControllerEvents != null)
                m_playbackControllerEvents.PlaybackTime -= PlaybackController_PlaybackTime;
            m_playbackControllerEvents = null;
            m_playbackController = null;
            Timeline.PlaybackControler = null;

            if (m_videoStreamEvents != null)
                m_videoStreamEvents.ConnectionStateChanged -= VideoStream_ConnectionStateChanged;
            m_videoStreamEvents = null;
            m_videoStream = null;

            if (m_deviceConnectorEvents != null)
                m_deviceConnectorEvents.ConnectResult -= DeviceConnector_ConnectResult;
            if (m_deviceConnectorRtspEvents != null)
                m_deviceConnectorRtspEvents.ConnectResult -= RtspDeviceConnector_ConnectResult;
            m_deviceConnectorEvents = null;
            m_deviceConnector = null;
            m_deviceConnectorRtspEvents = null;
            m_deviceConnectorRtsp = null;

            m_mediaSession = null;
            m_mediaDatabase = null;
            m_recordingStart = new Time64Class();
            m_recordingEnd = new Time64Class();
        }
    }
}
