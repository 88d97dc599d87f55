/*
 * The search session of
 * SearchTimelineDialog. StartSearch opens a session on the configured media database, filtered to
 * the configured track, the chosen event type and the From/To range, and listens to its results
 * and progress; CleanupSearchSession stops and releases it.
 */
using System;
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public partial class SearchTimelineDialog
	{
		/// <summary>
		/// Milliseconds the media database is given to answer a search.
		/// </summary>
		private const int SearchTimeout = 5000;

		/// <summary>
		/// From and To are local times from the pickers; the session filters in UTC.
		/// </summary>
		private void StartSearch( DateTime from, DateTime to, SearchTypeItem selectedType )
		{
			ISearchSession session = m_mediaDatabase.CreateSearchSession();
			var sessionEvents = (_ISearchSessionEvents_Event)session;

			session.StartTimeFilter = new Time64Class { UTC = from.ToUniversalTime() };
			session.EndTimeFilter = new Time64Class { UTC = to.ToUniversalTime() };
			session.AddEventFilter( selectedType.EventType );
			session.AddIdentifierFilter( m_trackIndex );

			// Set before Start, so the callbacks of this session are recognised as current.
			m_searchSession = session;
			m_searchSessionEvents = sessionEvents;
			sessionEvents.ResultAvailable += SearchSession_ResultAvailable;
			sessionEvents.Progress += SearchSession_Progress;

			session.Start( SearchTimeout );
		}

		/// <summary>
		/// Detaches and stops the current session; late callbacks no longer match m_searchSession.
		/// Without harvestResults the buffered results are dropped as well.
		/// </summary>
		private void CleanupSearchSession( bool harvestResults )
		{
			ISearchSession session = m_searchSession;
			_ISearchSessionEvents_Event sessionEvents = m_searchSessionEvents;
			m_searchSession = null;
			m_searchSessionEvents = null;

			if( sessionEvents != null )
			{
				sessionEvents.ResultAvailable -= SearchSession_ResultAvailable;
				sessionEvents.Progress -= SearchSession_Progress;
			}

			try
			{
				if( session != null && !session.IsComplete )
					session.Stop();
			}
			catch( System.Runtime.InteropServices.COMException )
			{
			}

			if( !harvestResults )
			{
				lock( m_resultItemsLock )
					m_resultItems.Clear();
			}
		}
	}
}
