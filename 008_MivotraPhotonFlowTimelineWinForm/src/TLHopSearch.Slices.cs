/*
 * The other half of TLHopSearch: it opens the two required slice sessions (forward and backward
 * from the playback position, s_numEvents results each), follows the shared playback controller
 * and the static hop filter, and runs DoSliceSearch.
 */
using System;
using System.Collections.Generic;

using PhotonFlowLib;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
    internal partial class TLHopSearch
    {
        /// <summary>
        /// Sets up the hop search of one track. With a database it creates two ISearchSession2
        /// sessions and marks their filters for rebuilding, so the first DoSliceSearch adds them.
        /// DoSliceSearch then searches forward and backward from the playback position under
        /// m_ssTimeSliceLock, collecting into new buffers. Dispose undoes each subscription the
        /// constructor made and stops both sessions.
        /// </summary>
        public TLHopSearch(IMediaDatabase mdb, int trackIndex, TLDatabaseReader parent)
        {
            m_mdb = mdb;
            m_trackIndex = trackIndex;
            m_parent = parent;
            m_hopBuffer = new TLMarkCollection();
            m_hopBufferSorted = new Dictionary<object, TLMarkCollection>();

            // Without a database no session exists: DoSliceSearch then returns at once and Dispose
            // skips both sessions.
            if (mdb != null)
            {
                m_ssForwardRequired = mdb.CreateSearchSession() as ISearchSession2;
                m_ssForwardRequiredEvents = m_ssForwardRequired as _ISearchSessionEvents_Event;
                // Both sessions report to the same result and progress handlers.
                m_ssForwardRequiredEvents.ResultAvailable += SliceSearch_ResultAvailableRequired;
                m_ssForwardRequiredEvents.Progress += SliceSearch_ProgressRequired;

                m_ssBackwardRequired = mdb.CreateSearchSession() as ISearchSession2;
                m_ssBackwardRequiredEvents = m_ssBackwardRequired as _ISearchSessionEvents_Event;
                m_ssBackwardRequiredEvents.ResultAvailable += SliceSearch_ResultAvailableRequired;
                m_ssBackwardRequiredEvents.Progress += SliceSearch_ProgressRequired;
                // No filter is added yet; this flag makes the first DoSliceSearch add the event
                // filters and the track identifier to both sessions.
                m_ssTimeSliceUpdateFilters = true;
            }

            // Dispose removes this handler again; as long as it stays, the event keeps this search
            // reachable.
            HopFilterChanged += TLHopSearch_HopFilterChanged;

            // Follows the controller that the panel handed to PlaybackController before this
            // track was added.
            s_playbackControllerEvents = s_playbackController as _IPlaybackControllerEvents_Event;
            // The cast gives null when no controller was handed out or when it does not implement
            // the event interface, and the track then does not follow playback.
            if (s_playbackControllerEvents != null)
                s_playbackControllerEvents.PlaybackTime += s_playbackController_PlaybackTime;
        }

        /// <summary>
        /// Starts the forward and the backward slice from m_curReplayPos into fresh pending
        /// buffers; SliceSearch_ProgressRequired publishes them once both are done. The event
        /// filters are rebuilt when m_ssTimeSliceUpdateFilters asks for it.
        /// </summary>
        private void DoSliceSearch()
        {
            if (m_ssForwardRequired == null || m_ssBackwardRequired == null)
                return;
            // The lock keeps two slice starts from interleaving, and m_ssTimeSliceFinished stays
            // false while the sessions are being set up.
            lock (m_ssTimeSliceLock)
            {
                m_ssTimeSliceFinished = false;
                try
                {
                    // New collections for each run, so results of an earlier run never mix with
                    // this one.
                    m_hopBufferNew = new TLMarkCollection();
                    m_hopBufferSortedNew = new Dictionary<object, TLMarkCollection>();
                    m_firstEvent = null;
                    m_lastEvent = null;
                    Time64 pos = Time.getTime64(m_curReplayPos);

                    // The flag is cleared right after the filters are added, so later runs reuse
                    // the same filters until it is set again.
                    if (m_ssTimeSliceUpdateFilters)
                    {
                        AddEventFilter(m_ssForwardRequired, m_searchAlarms);
                        AddEventFilter(m_ssBackwardRequired, m_searchAlarms);
                        m_ssForwardRequired.AddIdentifierFilter(m_trackIndex);
                        m_ssBackwardRequired.AddIdentifierFilter(m_trackIndex);
                        m_ssTimeSliceUpdateFilters = false;
                    }

                    // Both holders are reset under their own locks before either session starts.
                    lock (m_lhForwardRequired)
                    {
                        m_lhForwardRequired.Running = true;
                        m_lhForwardRequired.NoResults = 0;
                    }
                    lock (m_lhBackwardRequired)
                    {
                        m_lhBackwardRequired.Running = true;
                        m_lhBackwardRequired.NoResults = 0;
                    }

                    // Forward runs from the position with no end, and backward runs up to the
                    // position with no start and Backward set; each is capped at s_numEvents
                    // results.
                    m_ssForwardRequired.StartTimeFilter = pos;
                    m_ssForwardRequired.EndTimeFilter = null;
                    m_ssForwardRequired.Backward = false;
                    m_ssForwardRequired.MaxResults = s_numEvents;
                    m_ssForwardRequired.Start(5000);

                    m_ssBackwardRequired.StartTimeFilter = null;
                    m_ssBackwardRequired.EndTimeFilter = pos;
                    m_ssBackwardRequired.Backward = true;
                    m_ssBackwardRequired.MaxResults = s_numEvents;
                    m_ssBackwardRequired.Start(5000);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage("TLHopSearch", "DoSliceSearch", ex.Message, ex.ToString());
                }
                finally
                {
                    // Set in finally, so a start that throws still leaves the flag true.
                    m_ssTimeSliceFinished = true;
                }
            }
        }

        public void Dispose()
        {
            // Handlers are removed before each Stop, so nothing raised while stopping reaches this
            // instance.
            HopFilterChanged -= TLHopSearch_HopFilterChanged;
            if (s_playbackControllerEvents != null)
                s_playbackControllerEvents.PlaybackTime -= s_playbackController_PlaybackTime;
            if (m_ssForwardRequiredEvents != null)
            {
                m_ssForwardRequiredEvents.ResultAvailable -= SliceSearch_ResultAvailableRequired;
                m_ssForwardRequiredEvents.Progress -= SliceSearch_ProgressRequired;
                m_ssForwardRequired.Stop();
            }
            if (m_ssBackwardRequiredEvents != null)
            {
                m_ssBackwardRequiredEvents.ResultAvailable -= SliceSearch_ResultAvailableRequired;
                m_ssBackwardRequiredEvents.Progress -= SliceSearch_ProgressRequired;
                m_ssBackwardRequired.Stop();
            }
        }
    }
}
