/*
 * Reads the timeline of one camera, identified by index, from the media database and keeps one
 * mark collection per event type for the timeline to draw. A timeline search over a window three
 * times the visible range delivers a bitfield of columns by event rows to
 * ssTimeline_TimelineAvailable. There getTimelineData decodes the bitfield into marks per type,
 * each collection is swapped for the new one, and DataChanged is raised. When the coarse recording
 * data changes, StartRecordingSearch is called, and SsRecording_ResultAvailable merges its results
 * into exact periods in marksVideoRecordedPrecise; a separate event search adds typed marks to the
 * assigned line. Restarts are serialized: while a search is still running, StartTLSearch only
 * marks a restart as pending for OnTimelineProgress.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using PhotonFlowLib;


namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    internal partial class TLDatabaseReader : IDisposable
    {
        public delegate void DataChangedEvent();
        public delegate IPlaybackController PlaybackControlRequestedEvent();
        public delegate void TimelineAvailableEvent();

        private IMediaDatabase mdb;
        private int index;

        // Database search for timelines
        private ISearchSession ssTimeline;
        private _ISearchSessionEvents_Event ssTimelineEvents;

        private ISearchSession ssRecording;
        private _ISearchSessionEvents_Event ssRecordingEvents;

        private TLMarkCollection marksVideoRecorded;
        private TLMarkCollection marksMotion;
        private TLMarkCollection marksAudioRecorded;
        private TLMarkCollection marksContact;
        private TLMarkCollection marksNone;
        private TLMarkCollection marksProtected;
        private TLMarkCollection marksRelay;
        private TLMarkCollection marksSystem;
        private TLMarkCollection marksVideoLoss;
        private TLMarkCollection marksVideoSignal;
        private TLMarkCollection marksOffline;

        private TLMarkCollection marksVideoRecordedPrecise;
        /// <summary>
        /// The recording period that SsRecording_ResultAvailable is still extending. It moves into
        /// marksVideoRecordedPrecise only when a later result that doesn't touch it arrives, or
        /// when the search reaches 100%.
        /// </summary>
        private TLMark lastMark;
        private bool lastMarkStored;
        /// <summary>
        /// Time of the last recording search started from ssTimeline_TimelineAvailable; it keeps
        /// those starts at least two seconds apart.
        /// </summary>
        private DateTime lastCheck;

        /// <summary>
        /// The inner 80% of the last timeline search window, set in StartTLSearchImpl and tested by
        /// rangeIncluded.
        /// </summary>
        private TimeInterval minSearchRange;

        // Event search
        private ISearchSession ess;
        private int essProgress;
        private TLLine line;

        private TLHopSearch m_hopSearch;

        private DateTime m_curReplayPos;
        private IPlaybackController m_playbackController;
        private _IPlaybackControllerEvents_Event m_playbackControllerEvents;

        private TimeInterval m_range;
        private bool m_isDisposed;
        private int m_tlWidth;

        /// <summary>
        /// These events are static, so a handler hears every reader instance and learns nothing
        /// about which one raised the event.
        /// </summary>
        public static event DataChangedEvent DataChanged;

        public static event PlaybackControlRequestedEvent PlaybackControlRequested;
        public static event TimelineAvailableEvent TimelineAvailable;

        private void SsRecording_Progress(int Progress, ISearchSession pSearchSession)
        {
            // At 100% the held-back lastMark is added, since the merge only stores a mark once a
            // later one replaces it, and then TimelineAvailable is raised.
            if (Progress == 100)
            {
                if (lastMark != null && !lastMarkStored)
                {
                    marksVideoRecordedPrecise.Add(lastMark);
                    lastMarkStored = true;
                }

                if (TimelineAvailable != null)
                    TimelineAvailable();
            }
        }

        private void SsRecording_ResultAvailable(SearchTypeEnum Type, ISearchResult pResult, ISearchSession pSearchSession)
        {
            // Results from any other session are ignored.
            if (pSearchSession != ssRecording)
                return;

            // Each result is compared only with lastMark. With lastMark 10:00–10:05, a result
            // 10:03–10:08 extends its end to 10:08, and a result 10:04–10:05 changes nothing. A
            // result 10:06–10:07 stores lastMark and starts a new mark. A result starting exactly
            // at 10:05 still counts as touching.
            if (lastMark != null)
            {
                //is result earlier than or same as last mark's end point? 
                if (pResult.StartTime.UTC <= lastMark.TimeInterval.End.UTC)
                {
                    //if it is the same then merge
                    if (pResult.EndTime.UTC > lastMark.TimeInterval.End.UTC)
                    {
                        lastMark.TimeInterval.End = pResult.EndTime;
                    }
                }
                else
                {
                    //is not the same; add it
                    if (!lastMarkStored)
                        marksVideoRecordedPrecise.Add(lastMark);
                    lastMark = new TLMark(MarkTypes.NormalRecording, new TimeInterval64(pResult.StartTime, pResult.EndTime));
                    lastMarkStored = false;
                }
            }
            else
            {
                lastMark = new TLMark(MarkTypes.NormalRecording, new TimeInterval64(pResult.StartTime, pResult.EndTime));
            }
        }

        /// <summary>
        /// m_searchRunning is true from a successful ssTimeline.Start until that session reports
        /// 100%. m_searchPending records that StartTLSearch asked for a restart in the meantime.
        /// </summary>
        private bool m_searchRunning = false;
        private bool m_searchPending = false;
        private void OnTimelineProgress(int Progress, ISearchSession pSearchSession)
        {
            if (Progress == 100)
            {
                if (pSearchSession == ssTimeline)
                {
                    m_searchRunning = false;
                }
            }

            // The pending check runs on every progress callback, from any session, so a deferred
            // search starts at the next progress report and not only at completion.
            if (m_searchPending)
            {
                StartTLSearchImpl();
            }

        }

        ~TLDatabaseReader()
        {
            // Call Dispose with false.  Since we're in the
            // destructor call, the managed resources will be
            // disposed of anyways.
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources
            Dispose(true);

            // Tell the CLR that the Finalize method doesn't
            // have to be called (since we've already cleaned
            // up the resources) when this object gets
            // garbage collected.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Range (in time) of timelines
        /// </summary>
        public TimeInterval Range
        {
            get { return m_range; }
        }

        public TLHopSearch HopSearch
        {
            get { return m_hopSearch; }
        }

        /// <summary>
        /// Buffer containing all hopped search results
        /// </summary>
        public TLMarkCollection HopBuffer
        {
            get
            {
                // Null when no hop search exists.
                if (m_hopSearch == null)
                    return null;
                else
                    return m_hopSearch.HopBuffer;
            }
        }

        public Dictionary<Object, TLMarkCollection> HopBufferSorted
        {
            get
            {
                if (m_hopSearch == null)
                    return null;
                else
                    return m_hopSearch.HopBufferSorted;
            }
        }

        public TLLine Line
        {
            // The line that eventSS_ResultAvailable adds marks to; it has to be set before event
            // results arrive.
            set { line = value; }
        }

        public int Progress
        {
            // The last progress reported by the event search; stopEventSearch forces it to 100.
            get { return essProgress; }
        }

        public TLMarkCollection MarksVideoRecorded
        {
            get
            {
                // The lock spans only the read of the field. ssTimeline_TimelineAvailable locks
                // the old instance while it replaces it, so a caller gets either the old or the
                // new collection. The old one is disposed during that swap. Every getter below
                // follows the same pattern.
                lock (marksVideoRecorded)
                {
                    return marksVideoRecorded;
                }
            }
        }

        public TLMarkCollection MarksVideoRecordedPrecise
        {
            get
            {
                lock (marksVideoRecordedPrecise)
                {
                    return marksVideoRecordedPrecise;
                }
            }
        }

        public TLMarkCollection MarksMotion
        {
            get
            {
                lock (marksMotion)
                {
                    return marksMotion;
                }
            }
        }

        public TLMarkCollection MarksAudioRecorded
        {
            get
            {
                lock (marksAudioRecorded)
                {
                    return marksAudioRecorded;
                }
            }
        }

        public TLMarkCollection MarksContact
        {
            get
            {
                lock (marksContact)
                {
                    return marksContact;
                }
            }
        }

        public TLMarkCollection MarksNone
        {
            get
            {
                lock (marksNone)
                {
                    return marksNone;
                }
            }
        }

        public TLMarkCollection MarksProtected
        {
            get
            {
                lock (marksProtected)
                {
                    return marksProtected;
                }
            }
        }

        public TLMarkCollection MarksRelay
        {
            get
            {
                lock (marksRelay)
                {
                    return marksRelay;
                }
            }
        }

        public TLMarkCollection MarksSystem
        {
            get
            {
                lock (marksSystem)
                {
                    return marksSystem;
                }
            }
        }

        public TLMarkCollection MarksVideoLoss
        {
            get
            {
                lock (marksVideoLoss)
                {
                    return marksVideoLoss;
                }
            }
        }

        public TLMarkCollection MarksVideoSignal
        {
            get
            {
                lock (marksVideoSignal)
                {
                    return marksVideoSignal;
                }
            }
        }

        public TLMarkCollection MarksOffline
        {
            get
            {
                lock (marksOffline)
                {
                    return marksOffline;
                }
            }
        }

        /// <summary>
        /// Calculates the granularity of the timeline based on the given interval and timeline width to achieve the most complete results
        /// </summary>
        /// <param name="interval">Time interval shown by the timeline</param>
        /// <param name="timelineWidth">Width of the timeline</param>
        private int Granularity(TimeInterval interval, int timelineWidth)
        {
            // Seconds per pixel, minus 0.5, truncated toward zero. A 3600 s range on 800 px gives
            // 4.5 − 0.5 = 4. A 60 s range on 800 px gives 0.075 − 0.5 = −0.425, which truncates to
            // 0 and is raised to 1, so the result is at least 1 for non-negative lengths.
            int res = (int)(interval.Length.TotalSeconds / timelineWidth - 0.5);
            if (res == 0)
                return 1;
            else
                return res;
        }

        public bool rangeIncluded(TimeInterval range)
        {
            // True when the range lies inside the inner band of the last search window, which a
            // caller can use to keep the current data instead of restarting.
            return minSearchRange.Includes(range);
        }

        public void StopTLSearch()
        {
            if (ssTimeline != null)
            {
                // A failed Stop is only logged, so StartTLSearch still goes on to its restart
                // logic.
                try
                {
                    ssTimeline.Stop();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage("TLDatabaseReader", "StopTLSearch", ex.Message, ex.ToString());
                }
            }
        }

        public void StartTLSearch(TimeInterval interval, TimeInterval hopSearch, int timelineWidth)
        {
            m_range = interval;
            m_tlWidth = timelineWidth;

            // The running search is stopped first. If it hasn't reported completion yet, the new
            // search is only marked pending, and OnTimelineProgress starts it later. m_range and
            // m_tlWidth are stored before this, so a deferred start uses the newest values.
            StopTLSearch();

            if (m_searchRunning)
            {
                m_searchPending = true;
                return;
            }

            StartTLSearchImpl();
        }

        public void StartTLSearchImpl()
        {
            // Does nothing while no timeline session exists.
            if (ssTimeline != null)
            {
                try
                {
                    Time64 t1 = new Time64Class();
                    // The window reaches one range length beyond each side: a range of 10:00–11:00
                    // searches 09:00–12:00.
                    t1.UTC = m_range.begin.AddSeconds(-1 * m_range.Length.TotalSeconds);
                    ssTimeline.StartTimeFilter = t1;

                    Time64 t2 = new Time64Class();
                    t2.UTC = m_range.end.AddSeconds(m_range.Length.TotalSeconds);
                    ssTimeline.EndTimeFilter = t2;

                    // D is a tenth of the window. For the 3 h window above, D is 18 min, so
                    // minSearchRange is 09:18–11:42.
                    double D = (t2.UTC- t1.UTC).TotalSeconds * 0.1;

                    minSearchRange = new TimeInterval(t1.UTC.AddSeconds(D), t2.UTC.AddSeconds(-1 * D));

                    // Granularity comes from the visible range, not the window: a 1 h range on 800
                    // px gives 4 s per column, even though the window spans 3 h.
                    ssTimeline.TimelineGranularity = Granularity(m_range, m_tlWidth);

                    ssTimeline.AddIdentifierFilter(index);

                    //alarm filter only for ranges up to three hours
                    if ((t2.UTC - t1.UTC).TotalHours <= 3)
                        SearchAlarms = true;
                    else
                        SearchAlarms = false;

                    // start the search
                    ssTimeline.Start(5000);
                    // These flags change only if Start returns without throwing; a failure leaves
                    // them as they were.
                    m_searchRunning = true;
                    m_searchPending = false;
                }
                catch (Exception ex)
                {
                    Logger.LogMessage("TLDatabaseReader", "StartTLSearch", ex.Message, ex.ToString());
                }
            }
        }

        bool m_searchAlarms = false;
        private bool SearchAlarms
        {
            get { return m_searchAlarms; }
            set
            {
                // The hop search gets every assignment, but the session filters are rebuilt only
                // when the value changes.
                if (m_hopSearch != null)
                {
                    m_hopSearch.SearchAlarms = value;
                }

                if (value != m_searchAlarms)
                {
                    m_searchAlarms = value;

                    // True adds the three alarm types on top of the filters already set. False
                    // clears every filter and adds all other types. Because the field starts
                    // false, the non-alarm set is added only on a change from true to false.
                    if (value == true)
                    {
                        // Each filter is added in its own try, so a type the session rejects
                        // doesn't keep the others from being added.
                        try
                        {
                            ssTimeline.AddEventFilter(EventTypeEnum.eteMotion);
                        }
                        catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteMotion"); }

                        try
                        {
                            ssTimeline.AddEventFilter(EventTypeEnum.eteVideoLoss);
                        }
                        catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoLoss"); }

                        try
                        {
                            ssTimeline.AddEventFilter(EventTypeEnum.eteContact);
                        }
                        catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteContact"); }
                    }
                    else
                    {
                        ssTimeline.ClearEventFilter();

                        AddAllTimelineEventFilterBesideAlarm();
                    }
                }
            }
        }

        private void AddAllTimelineEventFilterBesideAlarm()
        {
            // Adds every type except eteMotion, eteVideoLoss and eteContact, which are added only
            // while SearchAlarms is true.
            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteAudioRecorded);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteAudioRecorded"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteNone);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteNone"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteProtected);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteProtected"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteRelay);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteRelay"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteSystem);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteSystem"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteVideoRecorded);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoRecorded"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteVideoSignal);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteVideoSignal"); }

            try
            {
                ssTimeline.AddEventFilter(EventTypeEnum.eteOffline);
            }
            catch (Exception e) { PrintMessage(e.ToString() + ": EventTypeEnum.eteOffline"); }
        }

        private void PrintMessage(string message)
        {
        }

        private void ssTimeline_TimelineAvailable(SearchTypeEnum Type, ITimeline Result, ISearchSession SearchSession)
        {
            //
            // Read the raw timeline bitfield data in one call.
            //
            byte[] rawTimeline = ((PhotonFlowLib.ITimeline2)Result).GetRawData2();

            // All eleven decodes below share this one raw array and the result's times and sizes,
            // which are read once here.
            DateTime resEndTime = Result.EndTime.UTC;
            DateTime resStartTime = Result.StartTime.UTC;

            int resColCount = Result.ColCount, resRowCount = Result.RowCount;

            TLMarkCollection tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteVideoRecorded);

            // The old instance is locked. A getter that reads the field before the swap locks the
            // same object, so it waits and returns either the old or the new collection.
            TLMarkCollection tempCollection = marksVideoRecorded;
            //is the new data different from old data?
            lock (tempCollection)
            {
                // A recording search starting from lastMark's end begins when the new data is
                // empty, has a different number of periods, or ends later than the old data.
                // lastCheck limits this to once every two seconds, and nothing starts while there
                // is no lastMark.
                if (tempMarks.Count == 0 ||
                    (marksVideoRecorded.Count != tempMarks.Count ||
                     marksVideoRecorded[marksVideoRecorded.Count - 1].TimeInterval.End.UTC <
                        tempMarks[tempMarks.Count - 1].TimeInterval.End.UTC))
                {
                    //check, if there's a lastMark
                    if (lastMark != null)
                    {
                            //then start a new search at this point,
                            //not to flood the database reader with the same requests
                            if ((DateTime.Now - lastCheck).TotalSeconds > 2)
                            {
                                lastCheck = DateTime.Now;
                                Trace.WriteLine("StartSearch:" + lastMark.TimeInterval.End.UTC.ToString());
                                this.StartRecordingSearch(lastMark.TimeInterval.End, index);
                            }
                    }
                }

                // The old collection is disposed before the field points to the new one; every
                // type below repeats the same swap.
                marksVideoRecorded.Dispose();
                marksVideoRecorded = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteMotion);

            tempCollection = marksMotion;
            lock (tempCollection)
            {
                marksMotion.Dispose();
                marksMotion = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteAudioRecorded);

            tempCollection = marksAudioRecorded;
            lock (tempCollection)
            {
                marksAudioRecorded.Dispose();
                marksAudioRecorded = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteContact);

            tempCollection = marksContact;
            lock (tempCollection)
            {
                marksContact.Dispose();
                marksContact = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteNone);

            tempCollection = marksNone;
            lock (tempCollection)
            {
                marksNone.Dispose();
                marksNone = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteProtected);

            tempCollection = marksProtected;
            lock (tempCollection)
            {
                marksProtected.Dispose();
                marksProtected = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteRelay);

            tempCollection = marksRelay;
            lock (tempCollection)
            {
                marksRelay.Dispose();
                marksRelay = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteSystem);

            tempCollection = marksSystem;
            lock (tempCollection)
            {
                marksSystem.Dispose();
                marksSystem = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteVideoLoss);

            tempCollection = marksVideoLoss;
            lock (tempCollection)
            {
                marksVideoLoss.Dispose();
                marksVideoLoss = tempMarks;
            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline, EventTypeEnum.eteVideoSignal);

            tempCollection = marksVideoSignal;
            lock (tempCollection)
            {
                marksVideoSignal.Dispose();
                marksVideoSignal = tempMarks;

            }

            tempMarks = getTimelineData(Result, resStartTime, resEndTime, resColCount, resRowCount, rawTimeline,
                EventTypeEnum.eteOffline);

            tempCollection = marksOffline;
            lock (tempCollection)
            {
                marksOffline.Dispose();
                marksOffline = tempMarks;
            }

            // DataChanged is raised once, after all collections have been replaced.
            if (DataChanged != null)
            {
                DataChanged();
            }
        }

        private TLMarkCollection getTimelineData(ITimeline Result, DateTime resStartTime, DateTime resEndTime, int resColCount, int resRowCount, byte[] array, EventTypeEnum type)
        {
            // Seconds per column: 3600 s over 720 columns gives 5 s.
            double colToSec = (resEndTime - resStartTime).TotalSeconds / resColCount;

            TLMarkCollection marks = new TLMarkCollection();
            DateTime markStart = new DateTime(2000, 1, 1);
            DateTime markEnd;

            // number of bytes of one column: one bit per row, rounded up
            int bytesPerColumn = resRowCount / 8 + (resRowCount % 8 > 0 ? 1 : 0);

            // determine array-row of relevant event type. Faster than it may 
            // seem, especially because of "break;"
            int row = 1;
            bool result_ok = false;

            // Rows are numbered from 1. The first row whose event type matches is used, and later
            // matches are ignored.
            for (row = 1; row <= resRowCount; row++)
            {
                ITimelineRowInfo pTimelineRowInfo = Result.get_TimelineInfo(row);
                {
                    if (pTimelineRowInfo.EventType == type)
                    {
                        result_ok = true;
                        break;
                    }
                }
            }

            // If there is no such timeline data, return
            // empty TLMarkCollection immediately
            if (!result_ok)
                return marks;

            // which bit of the bitfield of one column corresponds to the line
            int firstByte = row - 1, byte_n, row_n;

            // which byte of one column holds the line?
            byte_n = firstByte / 8;

            // Which bit in the given byte corresponds to the line?
            row_n = (firstByte % 8);

            // Calculate real index in the array
            int index;
            int temp;

            int column;
            bool mark_active = false;

            // Looping over the columns rather than rows
            for (column = 0; column < resColCount; column++)
            {
                // The data is column-major. Column c's bits start at byte c * bytesPerColumn, and
                // row r is bit (r − 1) % 8 of byte (r − 1) / 8 within it. With 10 rows,
                // bytesPerColumn is 2; a match at row 10 gives byte_n 1 and mask 2, so column 3 is
                // read from array[7] & 2.
                index = column * bytesPerColumn + byte_n;
                // (a and 2^n)==2^n gibt 1 wenn Spalte an Position Zeile[l1] aktiv
                temp = 1 << row_n;

                // If byte has byte_n of row_n'th byte is 1, timespan must be shown
                if ((array[index] & temp) != 0)
                {
                    // is this the first time a 1 appears in this row
                    if (!mark_active)
                    {
                        // A mark starts at the first set column and ends at the first clear one.
                        // At 5 s per column, set bits in columns 4 to 9 and a clear bit in column
                        // 10 give a mark from start + 20 s to start + 50 s.
                        mark_active = true;
                        markStart = resStartTime.AddSeconds((column) * colToSec);
                    }
                    else
                    {
                        // if no, continue summing
                    }
                }
                else
                {
                    // byte_n of row_n[j] byte is 0, calculate marks
                    // and store them in TLMarkCollection class
                    if (mark_active)
                    {
                        mark_active = false;
                        markEnd = resStartTime.AddSeconds((column) * colToSec);
                        // Every mark gets MarkTypes.NormalRecording whatever the event type; the
                        // collection it ends up in identifies the type.
                        marks.Add(new TLMark(MarkTypes.NormalRecording, new TimeInterval64(markStart, markEnd)));
                    }
                }
            }

            // edge case: everything from some time until the end is shown,
            // if this is so it has to be added separately
            if (mark_active)    // mark does not need to be checked for edge
            {
                // A run still open after the last column ends at resEndTime rather than at a
                // column boundary.
                mark_active = false;
                //still 1, but last one. So add up to the end
                marks.Add(new TLMark(MarkTypes.NormalRecording, new TimeInterval64(markStart, resEndTime)));
            }

            return marks;
        }

        public void stopEventSearch()
        {
            try
            {
                if (ess != null)
                {
                    ess.Stop();
                }

                // Progress is forced to 100 even when no event search exists, so Progress reads as
                // finished. If Stop throws, Progress keeps its old value.
                this.essProgress = 100;
            }
            catch (Exception ex)
            {
                Logger.LogMessage("TLDatabaseReader", "stopEventSearch", ex.Message, ex.ToString());
            }
        }

        private void eventSS_ResultAvailable(SearchTypeEnum Type, ISearchResult Result, ISearchSession SearchSession)
        {
            // Only table results from the current event session are used.
            if (SearchSession != ess || Type != SearchTypeEnum.eteTable)
            {
                return;
            }

            // Contact and relay map to InputAlarmRecording. Video signal, system and video loss
            // map to VideoLossRecording. Motion, video recorded, audio and protected map to their
            // own kinds. Any other type, such as eteNone or eteOffline, adds no mark.
            if (Result.EventType == EventTypeEnum.eteContact)
            {
                TLMark mark = new TLMark(MarkTypes.InputAlarmRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteRelay)
            {
                TLMark mark = new TLMark(MarkTypes.InputAlarmRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteVideoSignal)
            {
                TLMark mark = new TLMark(MarkTypes.VideoLossRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteMotion)
            {
                TLMark mark = new TLMark(MarkTypes.MotionRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteSystem)
            {
                TLMark mark = new TLMark(MarkTypes.VideoLossRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteVideoRecorded)
            {
                TLMark mark = new TLMark(MarkTypes.NormalRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteAudioRecorded)
            {
                TLMark mark = new TLMark(MarkTypes.Audio, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteVideoLoss)
            {
                TLMark mark = new TLMark(MarkTypes.VideoLossRecording, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
            else if (Result.EventType == EventTypeEnum.eteProtected)
            {
                TLMark mark = new TLMark(MarkTypes.Protected, new TimeInterval64(Result.StartTime, Result.EndTime));
                line.Marks.Add(mark);
            }
        }

        private void eventSS_Progress(int Progress, ISearchSession SearchSession)
        {
            if (SearchSession != ess)
            {
                return;
            }

            // Stored only for the current session, so Progress follows this search alone.
            essProgress = Progress;
        }

        private void PlaybackController_PlaybackTime(Time64 CurrentPlaybackTime)
        {
            // Keeps the controller's current playback position as UTC.
            m_curReplayPos = CurrentPlaybackTime.UTC;
        }

    }
}
