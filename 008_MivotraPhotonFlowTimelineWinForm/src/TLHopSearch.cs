/*
 * Keeps a buffer of recorded events around the current playback position and refreshes it by
 * running database searches when the position moves. Setting Position decides whether a new search
 * is needed, and DoHopSearch then hands off to DoSliceSearch. The search result callbacks send
 * each hit through AddResult into the pending buffers m_hopBufferNew and m_hopBufferSortedNew.
 * When both required sessions report full progress, the pending buffers are published through
 * HopBuffer and HopBufferSorted, and HopSearchFinished fires. The static HopFilter is shared by
 * every instance; changing it tells subscribers to search again with updated event filters.
 */
using System;
using System.Collections.Generic;
using PhotonFlowLib;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    internal partial class TLHopSearch : IDisposable
    {
        /// <summary>
        /// Playback position, in ticks, at which the last search started; Position measures the
        /// 30-second move threshold from here.
        /// </summary>
        private long m_posmTickLastSearch = 0;
        /// <summary>
        /// 600,000,000 ticks at 10,000 ticks per millisecond is 60,000 ms. It is compared against
        /// DateTime.Now, so it bounds wall-clock time between searches, not playback distance.
        /// </summary>
        private static long s_minuteTick = 600000000L; // one minute in ticks
        /// <summary>
        /// Published results: every mark in one flat collection, and the same marks grouped by
        /// MarkTypes in the dictionary below.
        /// </summary>
        private TLMarkCollection m_hopBuffer = null;
        private Dictionary<object, TLMarkCollection> m_hopBufferSorted = null;
        private readonly object m_hopBufferSortedLock = new object();
        /// <summary>
        /// Pending results filled by AddResult while searches run; they are swapped into the
        /// published fields once both required sessions finish.
        /// </summary>
        private TLMarkCollection m_hopBufferNew = null;
        private Dictionary<object, TLMarkCollection> m_hopBufferSortedNew = null;
        private static int s_numEvents = 75;
        private IMediaDatabase m_mdb = null;
        private int m_trackIndex;

        /// <summary>
        /// Each search session has its own LockHelper. The result handlers lock it and match the
        /// session by reference to know which direction a result came from.
        /// </summary>
        private ISearchSession2 m_ssForward = null;
        private _ISearchSessionEvents_Event m_ssForwardEvents;
        private LockHelper m_lhForward = new LockHelper();

        private ISearchSession2 m_ssBackward = null;
        private _ISearchSessionEvents_Event m_ssBackwardEvents;
        private LockHelper m_lhBackward = new LockHelper();

        /// <summary>
        /// The required sessions report through the Required handlers, and only their completion
        /// publishes the pending buffers.
        /// </summary>
        private ISearchSession2 m_ssForwardRequired = null;
        private _ISearchSessionEvents_Event m_ssForwardRequiredEvents;
        private LockHelper m_lhForwardRequired = new LockHelper();

        private ISearchSession2 m_ssBackwardRequired = null;
        private _ISearchSessionEvents_Event m_ssBackwardRequiredEvents;
        private LockHelper m_lhBackwardRequired = new LockHelper();

        /// <summary>
        /// While this is false, Position only records the new position and starts no search.
        /// </summary>
        private bool m_ssTimeSliceFinished = true;
        private LockHelper m_ssTimeSliceLock = new LockHelper();
        private DateTime m_minTime;
        private DateTime m_minTimeInit;
        private DateTime m_maxTime;
        private DateTime m_maxTimeInit;
        private DateTime m_curReplayPos = DateTime.MinValue;
        /// <summary>
        /// Latest and earliest buffered marks by start time. Position treats a playback position
        /// beyond them as having left the buffered range.
        /// </summary>
        private TLMark m_lastEvent = null;
        private TLMark m_firstEvent = null;
        private bool m_searchAlarms = false;
        /// <summary>
        /// Set when the set of searched event types must change. It forces the next Position
        /// assignment to search and skips the 30-second threshold.
        /// </summary>
        private bool m_ssTimeSliceUpdateFilters = false;

        private static IPlaybackController s_playbackController = null;
        private static _IPlaybackControllerEvents_Event s_playbackControllerEvents = null;

        private DateTime m_posUtc = DateTime.MinValue;
        /// <summary>
        /// Same position as m_posUtc, in the millisecond form that mark offsets are compared with.
        /// </summary>
        private ulong m_posMSec2000Utc = 0;

        /// <summary>
        /// Static, so one filter is shared by all instances.
        /// </summary>
        private static MarkTypes s_hopFilter = MarkTypes.No;
        
        /// <summary>
        /// Wall-clock ticks (DateTime.Now) at which the last search started.
        /// </summary>
        private long m_lastSearch = 0;
        private TLDatabaseReader m_parent;
        private int mycount;
        /// <summary>
        /// Feeds each playback time update into Position, which decides whether to search.
        /// </summary>
        private void s_playbackController_PlaybackTime(Time64 CurrentPlaybackTime)
        {
            this.Position = (CurrentPlaybackTime as ITime64).UTC;
        }

        private delegate void HopFilterChangedEvent();
        private static event HopFilterChangedEvent HopFilterChanged;

        public delegate void HopSearchFinishedEvent();
        public static event HopSearchFinishedEvent HopSearchFinished;

        /// <summary>
        /// Static setter: it notifies every HopFilterChanged subscriber so that instances can
        /// rebuild their filters.
        /// </summary>
        public static MarkTypes HopFilter
        {
            set
            {
                s_hopFilter = value;
                if (HopFilterChanged != null)
                    HopFilterChanged();
            }
        }
        public bool SearchAlarms
        {
            set
            {
                // Reassigning the current position after marking the filters dirty runs a new
                // search at once; assigning an unchanged value does nothing.
                if (this.m_searchAlarms != value)
                {
                    this.m_searchAlarms = value;
                    this.m_ssTimeSliceUpdateFilters = true;
                    this.Position = this.m_posUtc;
                }
            }
        }

        public static IPlaybackController PlaybackController
        {
            set
            {
                s_playbackController = value;
            }
        }

        public DateTime Position
        {
            set
            {
                // The position is stored before the early return, so a later re-trigger uses the
                // latest value.
                this.m_posUtc = value;
                m_posMSec2000Utc = Time.getms2000(value);
                if (!this.m_ssTimeSliceFinished)
                    return;

                // If the parent holds marks of a kind that the published buffer has no bucket for,
                // the filters are stale and a search is forced. Contact, relay and system marks
                // all map to InputAlarmRecording in AddResult, so they share one key.
                if (!this.HopBufferSorted.ContainsKey(MarkTypes.MotionRecording) && m_parent.MarksMotion.Count > 0)
                    this.m_ssTimeSliceUpdateFilters = true;
                else if (!this.HopBufferSorted.ContainsKey(MarkTypes.InputAlarmRecording) && m_parent.MarksRelay.Count > 0)
                    this.m_ssTimeSliceUpdateFilters = true;
                else if (!this.HopBufferSorted.ContainsKey(MarkTypes.InputAlarmRecording) && m_parent.MarksContact.Count > 0)
                    this.m_ssTimeSliceUpdateFilters = true;
                else if (!this.HopBufferSorted.ContainsKey(MarkTypes.InputAlarmRecording) && m_parent.MarksSystem.Count > 0)
                    this.m_ssTimeSliceUpdateFilters = true;
                else if (!this.HopBufferSorted.ContainsKey(MarkTypes.VideoLossRecording) && m_parent.MarksVideoLoss.Count > 0)
                    this.m_ssTimeSliceUpdateFilters = true;

                if (!this.m_ssTimeSliceUpdateFilters)
                {
                    // Skip the search when playback moved less than 30 seconds, in either
                    // direction, from where the last search started. Example: last search at
                    // 12:00:00 and position 12:00:20 gives 20 s and returns; 12:00:45 gives 45 s
                    // and continues.
                    long tickDiff = 0;
                    if (this.m_posmTickLastSearch > value.Ticks)
                        tickDiff = this.m_posmTickLastSearch - value.Ticks;
                    else
                        tickDiff = value.Ticks - this.m_posmTickLastSearch;

                    if (tickDiff < 30000/*ms*/ * TimeSpan.TicksPerMillisecond)
                        return;
                }
                // Search when nothing is buffered yet, or when the position reached the first mark
                // and the backward search had results. Likewise search past the last mark if the
                // forward search had results, after over a minute of wall-clock time, or when the
                // filters changed. A NoResults of zero means that direction found nothing, so
                // leaving the range there does not re-search.
                if (this.m_firstEvent == null ||
                    (this.m_firstEvent.StartUTCMsec2000Offset >= this.m_posMSec2000Utc && this.m_lhBackward.NoResults > 0) ||
                    (this.m_lastEvent.EndUTCMsec2000Offset <= this.m_posMSec2000Utc && this.m_lhForward.NoResults > 0) ||
                    DateTime.Now.Ticks-this.m_lastSearch>s_minuteTick ||
                    this.m_ssTimeSliceUpdateFilters)
                {
                    // Both reference points are reset before searching, so the next calls measure
                    // from this search.
                    this.m_lastSearch = DateTime.Now.Ticks;
                    this.m_posmTickLastSearch = value.Ticks;
                    this.DoHopSearch(value);
                }
            }
        }

        public Dictionary<object, TLMarkCollection> HopBufferSorted
        {
            get
            {
                lock (this.m_hopBufferSortedLock)
                {
                    return m_hopBufferSorted;
                }
            }
            set
            {
                lock (this.m_hopBufferSortedLock)
                {
                    m_hopBufferSorted = value;
                    // Each key is cast to MarkTypes; AddResult only ever adds MarkTypes keys.
                    foreach (MarkTypes key in m_hopBufferSorted.Keys)
                    {
                        TLMarkCollection tmp = m_hopBufferSorted[key];
                        // Sorting first makes the low and high indexes below the earliest and
                        // latest starts.
                        tmp.SortByStart();
                        // Workarround for setting first and last event;
                        TLMark first = null;
                        TLMark last = null;
                        // With more than 11 marks, the fifth mark from each end is used, pulling
                        // the range edges inward so Position re-searches before playback reaches
                        // the true edge. Example: 20 marks give first = index 4 and last = index
                        // 15. With 3 to 11 marks the ends are used; with 0 to 2 nothing changes.
                        if (tmp.Count > 11)
                        {
                            first = tmp[4] as TLMark;
                            last = tmp[tmp.Count - 5] as TLMark;
                        }
                        else if (tmp.Count > 2)
                        {
                            first = tmp[0] as TLMark;
                            last = tmp[tmp.Count - 1] as TLMark;
                        }
                        // The edges only ever move inward: first later, last earlier.
                        if (first != null && first.StartUTCMsec2000Offset > m_firstEvent.StartUTCMsec2000Offset)
                            m_firstEvent = first;

                        if (last != null && last.EndUTCMsec2000Offset < m_lastEvent.EndUTCMsec2000Offset)
                            m_lastEvent = last;

                    }
                }
            }
        }

        public TLMarkCollection HopBuffer
        {
            get
            {
                lock (this.m_hopBuffer)
                {
                    return m_hopBuffer;
                }
            }
            set
            {
                lock (this.m_hopBuffer)
                {
                    m_hopBuffer = value;
                }
            }
        }

        private void DoHopSearch(DateTime curReplayPos)
        {
            // Without a media database nothing is searched and no state changes.
            if (this.m_mdb == null)
                return;

            this.m_curReplayPos = curReplayPos;
            this.DoSliceSearch();
        }

        private void TLHopSearch_HopFilterChanged()
        {
            // Same forcing pattern as SearchAlarms: mark the filters dirty and reassign the
            // current position.
            this.m_ssTimeSliceUpdateFilters = true;
            this.Position = this.m_posUtc;
        }
        private static int count = 0;

        private void SliceSearch_ResultAvailable(SearchTypeEnum Type, ISearchResult Result, ISearchSession SearchSession)
        {
            // Results are routed by session identity. They are counted and buffered only while
            // that session is Running, so results arriving after Running is cleared are dropped.
            // NoResults feeds the range checks in Position.
            if (SearchSession == m_ssBackward)
            {
                lock (m_lhBackward)
                {
                    if (m_lhBackward.Running)
                    {
                        m_lhBackward.NoResults++;
                        AddResult(Result);
                    }
                }
            }
            else if (SearchSession == m_ssForward)
            {
                lock (m_lhForward)
                {
                    if (m_lhForward.Running)
                    {
                        m_lhForward.NoResults++;
                        AddResult(Result);
                    }
                }
            }
        }

        private void SliceSearch_ResultAvailableRequired(SearchTypeEnum Type, ISearchResult Result, ISearchSession SearchSession)
        {
            // Same routing and Running check as SliceSearch_ResultAvailable, for the required
            // sessions.
            if (SearchSession == m_ssBackwardRequired)
            {
                lock (m_lhBackwardRequired)
                {
                    if (m_lhBackwardRequired.Running)
                    {
                        m_lhBackwardRequired.NoResults++;
                        AddResult(Result);
                    }
                }
            }
            else if (SearchSession == m_ssForwardRequired)
            {
                lock (m_lhForwardRequired)
                {
                    if (m_lhForwardRequired.Running)
                    {
                        m_lhForwardRequired.NoResults++;
                        AddResult(Result);
                    }
                }
            }
        }

        private void SliceSearch_ProgressRequired(int Progress, ISearchSession SearchSession)
        {
            // Only completion matters. Each required session clears its Running flag at 100, and
            // the buffers are published only when both are done, in either order.
            if (Progress == 100)
            {
                if (SearchSession == m_ssBackwardRequired)
                    m_lhBackwardRequired.Running = false;
                else if (SearchSession == m_ssForwardRequired)
                    m_lhForwardRequired.Running = false;

                if (!m_lhBackwardRequired.Running && !m_lhForwardRequired.Running)
                {
                    // This hands over the pending collections themselves; the HopBufferSorted
                    // setter then sorts them and narrows the first and last events.
                    HopBuffer = m_hopBufferNew;
                    HopBufferSorted = m_hopBufferSortedNew;

                    if (HopSearchFinished != null)
                        HopSearchFinished();
                }
            }
        }

        private void AddResult(ISearchResult Result)
        {
            MarkTypes thisType = MarkTypes.No;
            // Contact, relay and system all become InputAlarmRecording; video loss and video
            // signal both become VideoLossRecording. Any other type keeps No and is dropped below.
            switch (Result.EventType)
            {
                case EventTypeEnum.eteAudioRecorded:
                    thisType = MarkTypes.Audio;
                    break;
                case EventTypeEnum.eteContact:
                    thisType = MarkTypes.InputAlarmRecording;
                    break;
                case EventTypeEnum.eteMotion:
                    thisType = MarkTypes.MotionRecording;
                    break;
                case EventTypeEnum.eteNone:
                    thisType = MarkTypes.NoRecording;
                    break;
                case EventTypeEnum.eteProtected:
                    thisType = MarkTypes.Protected;
                    break;
                case EventTypeEnum.eteRelay:
                    thisType = MarkTypes.InputAlarmRecording;
                    break;
                case EventTypeEnum.eteSystem:
                    thisType = MarkTypes.InputAlarmRecording;
                    break;
                case EventTypeEnum.eteVideoLoss:
                    thisType = MarkTypes.VideoLossRecording;
                    break;
                case EventTypeEnum.eteVideoRecorded:
                    thisType = MarkTypes.NormalRecording;
                    break;
                case EventTypeEnum.eteVideoSignal:
                    thisType = MarkTypes.VideoLossRecording;
                    break;
                case EventTypeEnum.eteBookmark:
                    thisType = MarkTypes.Bookmark;
                    break;
                default:
                    break;
            }

            if (thisType != MarkTypes.No)
            {
                TimeInterval64 timeInterval64 = new TimeInterval64(Result.StartTime, Result.EndTime);
                TLMark newMark = new TLMark(thisType, timeInterval64, Result.Text);
                this.UpdateRange(newMark, ref m_firstEvent, ref m_lastEvent);
                // Each mark goes into the flat buffer and into its type's bucket, which is created
                // on first use.
                m_hopBufferNew.Add(newMark);
                TLMarkCollection tmp = null;
                if (!m_hopBufferSortedNew.TryGetValue(thisType, out tmp))
                {
                    tmp = new TLMarkCollection();
                    m_hopBufferSortedNew.Add(thisType, tmp);
                }
                tmp.Add(newMark);
            }
        }

        private void UpdateRange(TLMark newVal, ref TLMark first, ref TLMark last)
        {
            // The first mark seeds both ends. After that only start times are compared, and at
            // most one end moves per call. Example: with first starting at 100 and last at 500, a
            // mark starting at 700 becomes last, one at 50 becomes first, and one at 300 changes
            // nothing.
            if (first == null && last == null)
            {
                first = newVal;
                last = newVal;
            }
            else if (newVal.StartUTCMsec2000Offset > last.StartUTCMsec2000Offset)
                last = newVal;
            else if (newVal.StartUTCMsec2000Offset < first.StartUTCMsec2000Offset)
                first = newVal;
        }

        private void AddEventFilter(ISearchSession ss, bool searchAlarms)
        {
            // Filters are cleared first, so a reused session carries no types from an earlier
            // search.
            ss.ClearEventFilter();

            if (searchAlarms)
            {
                // Each alarm type is requested when the global hop filter contains its mark type
                // or the parent already shows marks of that kind. Every AddEventFilter call has
                // its own try, so a rejected type only prints a message and the rest are still
                // added.
                try
                {
                    if ((s_hopFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording || this.m_parent.MarksContact.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteContact);
                }
                catch (Exception e)
                {
                    PrintMessage(e.ToString() + ": EventTypeEnum.eteContact");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording || this.m_parent.MarksRelay.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteRelay);
                }
                catch (Exception e)
                {
                    PrintMessage(e.ToString() + ": EventTypeEnum.eteRelay");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording || this.m_parent.MarksSystem.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteSystem);
                }
                catch (Exception e)
                {
                    PrintMessage(e.ToString() + ": EventTypeEnum.eteSystem");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.MotionRecording) == MarkTypes.MotionRecording || this.m_parent.MarksMotion.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteMotion);
                }
                catch (Exception e)
                {
                    PrintMessage(e.ToString() + ": EventTypeEnum.eteMotion");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording || this.m_parent.MarksVideoLoss.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteVideoLoss);
                }
                catch (Exception e)
                {
                    PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoLoss");
                }
                try
                {
                    if ((s_hopFilter & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording || this.m_parent.MarksVideoSignal.Count > 0)
                        ss.AddEventFilter(EventTypeEnum.eteVideoSignal);
                }
                catch (Exception e)
                {
                    PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoSignal");
                }
            }

            // These recording, bookmark and gap types are requested whether or not alarms are
            // searched.
            try
            {
                ss.AddEventFilter(EventTypeEnum.eteAudioRecorded);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteAudioRecorded");
            }

            try
            {
                ss.AddEventFilter(EventTypeEnum.eteNone);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteNone");
            }

            try
            {
                ss.AddEventFilter(EventTypeEnum.eteProtected);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteProtected");
            }

            try
            {
                ss.AddEventFilter(EventTypeEnum.eteBookmark);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteBookmark");
            }

            try
            {
                ss.AddEventFilter(EventTypeEnum.eteVideoRecorded);
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoRecorded");
            }
        }

        /// <summary>
        /// Per-session state; the instance also serves as the lock object for that session's result
        /// handler.
        /// </summary>
        private class LockHelper
        {
            public bool Running = false;
            public int NoResults = 0;
        }

        private void PrintMessage(string message)
        {
            // Debug.Print is conditional on DEBUG, so release builds print nothing.
            System.Diagnostics.Debug.Print(message);
        }
    }
}
