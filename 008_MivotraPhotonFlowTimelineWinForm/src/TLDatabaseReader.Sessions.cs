/*
 * The other half of TLDatabaseReader: it opens the reader's search sessions on the media database
 * and wires their events, starts the recording search and the event search, takes the playback
 * controller that the panel hands out, and releases all of it in Dispose.
 */
using System;

using PhotonFlowLib;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    internal partial class TLDatabaseReader
    {
        public TLDatabaseReader(IMediaDatabase mdb, int index)
        {
            this.mdb = mdb;
            this.index = index;
            marksVideoRecorded = new TLMarkCollection();
            marksMotion = new TLMarkCollection();
            marksAudioRecorded = new TLMarkCollection();
            marksContact = new TLMarkCollection();
            marksNone = new TLMarkCollection();
            marksProtected = new TLMarkCollection();
            marksRelay = new TLMarkCollection();
            marksSystem = new TLMarkCollection();
            marksVideoLoss = new TLMarkCollection();
            marksVideoSignal = new TLMarkCollection();
            marksOffline = new TLMarkCollection();
            marksVideoRecordedPrecise = new TLMarkCollection();
            lastCheck = DateTime.Now;

            if (PlaybackControlRequested != null)
            {
                m_playbackController = PlaybackControlRequested();
                m_playbackControllerEvents = m_playbackController as _IPlaybackControllerEvents_Event;
                if (m_playbackControllerEvents != null)
                    m_playbackControllerEvents.PlaybackTime += PlaybackController_PlaybackTime;
            }

            if (mdb != null)
            {
                ssTimeline = mdb.CreateSearchSession();
                ssTimelineEvents = ssTimeline as _ISearchSessionEvents_Event;
                ssTimelineEvents.TimelineAvailable += ssTimeline_TimelineAvailable;
                ssTimelineEvents.Progress += OnTimelineProgress;
                // SearchAlarms starts false, so its setter adds these only on a change back from
                // true: the session starts with them here.
                AddAllTimelineEventFilterBesideAlarm();

                ssRecording = mdb.CreateSearchSession();
                ssRecordingEvents = ssRecording as _ISearchSessionEvents_Event;
                ssRecordingEvents.ResultAvailable += SsRecording_ResultAvailable;
                ssRecordingEvents.Progress += SsRecording_Progress;
            }

            m_hopSearch = new TLHopSearch(mdb, index, this);

            // The exact recording periods are read once from the start; ssTimeline_TimelineAvailable
            // continues from the last one when the recordings grow.
            if (mdb != null)
                StartRecordingSearch(Time.getTime64(new DateTime(2000, 1, 1)), index);
        }

        /// <summary>
        /// Searches the recordings of track index from start on; SsRecording_ResultAvailable merges
        /// the results into marksVideoRecordedPrecise.
        /// </summary>
        public void StartRecordingSearch(Time64 start, int index)
        {
            if (ssRecording == null)
                return;
            try
            {
                ssRecording.ClearEventFilter();
                ssRecording.AddEventFilter(EventTypeEnum.eteVideoRecorded);
                ssRecording.AddIdentifierFilter(index);
                ssRecording.StartTimeFilter = start;
                ssRecording.Start(5000);
            }
            catch (Exception ex)
            {
                Logger.LogMessage("TLDatabaseReader", "StartRecordingSearch", ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Searches the events of the given mark types within range; eventSS_ResultAvailable adds
        /// each one to the line as a mark. The event types follow the mapping used there.
        /// </summary>
        public void StartEventSearch(MarkTypes type, TimeInterval range)
        {
            stopEventSearch();
            if (mdb == null)
                return;
            try
            {
                ess = mdb.CreateSearchSession();
                _ISearchSessionEvents_Event events = ess as _ISearchSessionEvents_Event;
                events.ResultAvailable += eventSS_ResultAvailable;
                events.Progress += eventSS_Progress;
                if ((type & MarkTypes.NormalRecording) != 0)
                    ess.AddEventFilter(EventTypeEnum.eteVideoRecorded);
                if ((type & MarkTypes.MotionRecording) != 0)
                    ess.AddEventFilter(EventTypeEnum.eteMotion);
                if ((type & MarkTypes.InputAlarmRecording) != 0)
                {
                    ess.AddEventFilter(EventTypeEnum.eteContact);
                    ess.AddEventFilter(EventTypeEnum.eteRelay);
                }
                if ((type & MarkTypes.VideoLossRecording) != 0)
                {
                    ess.AddEventFilter(EventTypeEnum.eteVideoLoss);
                    ess.AddEventFilter(EventTypeEnum.eteVideoSignal);
                    ess.AddEventFilter(EventTypeEnum.eteSystem);
                }
                if ((type & MarkTypes.Audio) != 0)
                    ess.AddEventFilter(EventTypeEnum.eteAudioRecorded);
                if ((type & MarkTypes.Protected) != 0)
                    ess.AddEventFilter(EventTypeEnum.eteProtected);
                ess.AddIdentifierFilter(index);
                ess.StartTimeFilter = Time.getTime64(range.begin);
                ess.EndTimeFilter = Time.getTime64(range.end);
                essProgress = 0;
                ess.Start(5000);
            }
            catch (Exception ex)
            {
                Logger.LogMessage("TLDatabaseReader", "StartEventSearch", ex.Message, ex.ToString());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_isDisposed)
                return;
            if (disposing)
            {
                StopTLSearch();
                stopEventSearch();
                if (ssTimelineEvents != null)
                {
                    ssTimelineEvents.TimelineAvailable -= ssTimeline_TimelineAvailable;
                    ssTimelineEvents.Progress -= OnTimelineProgress;
                }
                if (ssRecordingEvents != null)
                {
                    ssRecordingEvents.ResultAvailable -= SsRecording_ResultAvailable;
                    ssRecordingEvents.Progress -= SsRecording_Progress;
                }
                if (m_playbackControllerEvents != null)
                    m_playbackControllerEvents.PlaybackTime -= PlaybackController_PlaybackTime;
                if (m_hopSearch != null)
                    m_hopSearch.Dispose();
            }
            m_isDisposed = true;
        }
    }
}
