/*
 * Stand-in for PhotonFlowLib, the COM video SDK (renderer, recording store, playback) that the
 * timeline control (Mivotra.PhotonFlow.Timeline.WinForms) and the program's TimeLineControl and
 * SearchTimelineDialog call. It holds only the members they use. It renders nothing and connects
 * to no device: a MediaDatabaseClass is given recordings (track, event type, time range, text),
 * and its search sessions answer from them: table searches list the matching recordings, timeline
 * searches return the column-by-row bitfield of the searched window. As with the COM library,
 * search events arrive later through the caller's message loop (SynchronizationContext).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PhotonFlowLib
{
	public enum SearchTypeEnum
	{
		eteTable,
		eteTimeline
	}

	public enum EventTypeEnum
	{
		eteNone,
		eteVideoRecorded,
		eteMotion,
		eteAudioRecorded,
		eteContact,
		eteProtected,
		eteRelay,
		eteSystem,
		eteVideoLoss,
		eteVideoSignal,
		eteOffline,
		eteBookmark,
		RecordingAvailable,
		EventTypeMotion,
		EventTypeAlarmRecord,
		EventTypeVideoRecord,
		EventTypeMotionRecord,
		EventTypeMotionTrigger
	}

	public interface ITime64
	{
		DateTime UTC { get; set; }
	}

	public interface Time64 : ITime64
	{
	}

	/// <summary>A new instance holds the SDK's "unset" time, 1900-01-01.</summary>
	public class Time64Class : Time64
	{
		public DateTime UTC { get; set; } = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

	public interface ISearchResult
	{
		Time64 StartTime { get; }
		Time64 EndTime { get; }
		EventTypeEnum EventType { get; }
		string Text { get; }
		/// <summary>The track the result belongs to.</summary>
		int TrackID { get; }
	}

	public interface ITimelineRowInfo
	{
		EventTypeEnum EventType { get; }
	}

	public interface ITimeline
	{
		Time64 StartTime { get; }
		Time64 EndTime { get; }
		int ColCount { get; }
		int RowCount { get; }
		/// <summary>Rows are numbered from 1.</summary>
		ITimelineRowInfo get_TimelineInfo(int row);
	}

	public interface ITimeline2 : ITimeline
	{
		/// <summary>Column-major bitfield: column c starts at byte c * ceil(RowCount / 8); row r
		/// is bit (r - 1) % 8 of byte (r - 1) / 8 within it.</summary>
		byte[] GetRawData2();
	}

	public delegate void _ISearchSessionEvents_ResultAvailableEventHandler(SearchTypeEnum Type, ISearchResult pResult, ISearchSession pSearchSession);
	public delegate void _ISearchSessionEvents_ProgressEventHandler(int Progress, ISearchSession pSearchSession);
	public delegate void _ISearchSessionEvents_TimelineAvailableEventHandler(SearchTypeEnum Type, ITimeline pTimeline, ISearchSession pSearchSession);

	public interface _ISearchSessionEvents_Event
	{
		event _ISearchSessionEvents_ResultAvailableEventHandler ResultAvailable;
		event _ISearchSessionEvents_ProgressEventHandler Progress;
		event _ISearchSessionEvents_TimelineAvailableEventHandler TimelineAvailable;
	}

	public interface ISearchSession
	{
		Time64 StartTimeFilter { get; set; }
		Time64 EndTimeFilter { get; set; }
		/// <summary>Seconds per timeline column; above 0 the session runs a timeline search.</summary>
		int TimelineGranularity { get; set; }
		bool IsComplete { get; }
		void AddEventFilter(EventTypeEnum eventType);
		void ClearEventFilter();
		void AddIdentifierFilter(int identifier);
		void Start(int timeout);
		void Stop();
	}

	/// <summary>Slice search: at most MaxResults results (0: all), nearest first in the search
	/// direction.</summary>
	public interface ISearchSession2 : ISearchSession
	{
		int MaxResults { get; set; }
		bool Backward { get; set; }
	}

	public interface IMediaDatabase
	{
		ISearchSession CreateSearchSession();
	}

	public delegate void _IPlaybackControllerEvents_PlaybackTimeEventHandler(Time64 CurrentPlaybackTime);
	public delegate void _IPlaybackControllerEvents_PlaybackSpeedEventHandler(int Rate);

	public interface _IPlaybackControllerEvents_Event
	{
		event _IPlaybackControllerEvents_PlaybackTimeEventHandler PlaybackTime;
		event _IPlaybackControllerEvents_PlaybackSpeedEventHandler PlaybackSpeed;
	}

	public interface IPlaybackController
	{
		void Play(int speed);
		void Step(object stream, int steps);
		void Seek(Time64 time);
		Time64 GetCurrentDisplayTime();
	}

	/// <summary>One recording or event that a MediaDatabaseClass is given.</summary>
	public class Recording : ISearchResult
	{
		public Recording(int track, EventTypeEnum eventType, DateTime startUtc, DateTime endUtc, string text)
		{
			Track = track;
			EventType = eventType;
			StartTime = new Time64Class { UTC = startUtc };
			EndTime = new Time64Class { UTC = endUtc };
			Text = text;
		}

		public int Track { get; }
		public int TrackID => Track;
		public EventTypeEnum EventType { get; }
		public Time64 StartTime { get; }
		public Time64 EndTime { get; }
		public string Text { get; }
	}

	/// <summary>A recording store holding the recordings it is given.</summary>
	public class MediaDatabaseClass : IMediaDatabase
	{
		private readonly List<Recording> m_recordings = new List<Recording>();

		public void AddRecording(int track, EventTypeEnum eventType, DateTime startUtc, DateTime endUtc, string text = null)
		{
			lock (m_recordings)
				m_recordings.Add(new Recording(track, eventType, startUtc, endUtc, text));
		}

		internal List<Recording> Snapshot()
		{
			lock (m_recordings)
				return new List<Recording>(m_recordings);
		}

		public ISearchSession CreateSearchSession()
		{
			return new SearchSessionClass(this);
		}
	}

	public class SearchSessionClass : ISearchSession2, _ISearchSessionEvents_Event
	{
		private readonly MediaDatabaseClass m_database;
		private readonly List<EventTypeEnum> m_eventFilter = new List<EventTypeEnum>();
		private readonly HashSet<int> m_identifierFilter = new HashSet<int>();
		private int m_run;

		public SearchSessionClass(MediaDatabaseClass database)
		{
			m_database = database;
			IsComplete = true;
		}

		public event _ISearchSessionEvents_ResultAvailableEventHandler ResultAvailable;
		public event _ISearchSessionEvents_ProgressEventHandler Progress;
		public event _ISearchSessionEvents_TimelineAvailableEventHandler TimelineAvailable;

		public Time64 StartTimeFilter { get; set; }
		public Time64 EndTimeFilter { get; set; }
		public int TimelineGranularity { get; set; }
		public int MaxResults { get; set; }
		public bool Backward { get; set; }
		public bool IsComplete { get; private set; }

		public void AddEventFilter(EventTypeEnum eventType)
		{
			if (!m_eventFilter.Contains(eventType))
				m_eventFilter.Add(eventType);
		}

		public void ClearEventFilter()
		{
			m_eventFilter.Clear();
		}

		public void AddIdentifierFilter(int identifier)
		{
			m_identifierFilter.Add(identifier);
		}

		/// <summary>Answers later through the caller's message loop: the results (or the
		/// timeline), then Progress 100.</summary>
		public void Start(int timeout)
		{
			int run = Interlocked.Increment(ref m_run);
			IsComplete = false;
			DateTime from = StartTimeFilter != null ? StartTimeFilter.UTC : DateTime.MinValue;
			DateTime to = EndTimeFilter != null ? EndTimeFilter.UTC : DateTime.MaxValue;
			List<Recording> matches = m_database.Snapshot().Where(r =>
				(m_identifierFilter.Count == 0 || m_identifierFilter.Contains(r.Track))
				&& (m_eventFilter.Count == 0 || m_eventFilter.Contains(r.EventType))
				&& r.StartTime.UTC <= to && r.EndTime.UTC >= from).ToList();
			Action answer;
			if (TimelineGranularity > 0)
			{
				TimelineClass timeline = new TimelineClass(matches, m_eventFilter, from, to, TimelineGranularity);
				answer = () => TimelineAvailable?.Invoke(SearchTypeEnum.eteTimeline, timeline, this);
			}
			else
			{
				IEnumerable<Recording> ordered = Backward
					? matches.OrderByDescending(r => r.StartTime.UTC)
					: matches.OrderBy(r => r.StartTime.UTC);
				List<Recording> results = (MaxResults > 0 ? ordered.Take(MaxResults) : ordered).ToList();
				answer = () =>
				{
					foreach (Recording r in results)
					{
						if (run != m_run)
							return;
						ResultAvailable?.Invoke(SearchTypeEnum.eteTable, r, this);
					}
				};
			}
			Post(() =>
			{
				if (run != m_run)
					return;
				answer();
				if (run != m_run)
					return;
				IsComplete = true;
				Progress?.Invoke(100, this);
			});
		}

		/// <summary>Drops the answers still to come and reports the end (Progress 100).</summary>
		public void Stop()
		{
			if (IsComplete)
				return;
			int run = Interlocked.Increment(ref m_run);
			IsComplete = true;
			Post(() => Progress?.Invoke(100, this));
		}

		private static void Post(Action action)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
				context.Post(_ => action(), null);
			else
				ThreadPool.QueueUserWorkItem(_ => action());
		}
	}

	public class TimelineRowInfoClass : ITimelineRowInfo
	{
		public TimelineRowInfoClass(EventTypeEnum eventType)
		{
			EventType = eventType;
		}

		public EventTypeEnum EventType { get; }
	}

	/// <summary>One row per event type searched (all types found when no filter was set); a bit
	/// is set where a recording of that type overlaps the column.</summary>
	public class TimelineClass : ITimeline2
	{
		private readonly List<EventTypeEnum> m_rows;
		private readonly byte[] m_raw;

		public TimelineClass(List<Recording> recordings, List<EventTypeEnum> eventFilter, DateTime from, DateTime to, int granularity)
		{
			m_rows = eventFilter.Count > 0
				? new List<EventTypeEnum>(eventFilter)
				: recordings.Select(r => r.EventType).Distinct().ToList();
			ColCount = Math.Max(1, (int)Math.Ceiling((to - from).TotalSeconds / granularity));
			StartTime = new Time64Class { UTC = from };
			EndTime = new Time64Class { UTC = from.AddSeconds((double)ColCount * granularity) };
			int bytesPerColumn = (m_rows.Count + 7) / 8;
			m_raw = new byte[Math.Max(1, ColCount * bytesPerColumn)];
			for (int row = 0; row < m_rows.Count; row++)
			{
				foreach (Recording r in recordings.Where(x => x.EventType == m_rows[row]))
				{
					int first = (int)Math.Floor((r.StartTime.UTC - from).TotalSeconds / granularity);
					int last = (int)Math.Ceiling((r.EndTime.UTC - from).TotalSeconds / granularity) - 1;
					for (int c = Math.Max(0, first); c <= Math.Min(ColCount - 1, last); c++)
						m_raw[c * bytesPerColumn + row / 8] |= (byte)(1 << (row % 8));
				}
			}
		}

		public Time64 StartTime { get; }
		public Time64 EndTime { get; }
		public int ColCount { get; }
		public int RowCount => m_rows.Count;

		public ITimelineRowInfo get_TimelineInfo(int row)
		{
			return new TimelineRowInfoClass(m_rows[row - 1]);
		}

		public byte[] GetRawData2()
		{
			return m_raw;
		}
	}

	/// <summary>Keeps the playback time and speed the caller sets and reports them; it decodes
	/// and shows no video, and time does not run on by itself. A step moves one frame (40 ms).</summary>
	public class PlaybackControllerClass : IPlaybackController, _IPlaybackControllerEvents_Event
	{
		private DateTime m_time = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public event _IPlaybackControllerEvents_PlaybackTimeEventHandler PlaybackTime;
		public event _IPlaybackControllerEvents_PlaybackSpeedEventHandler PlaybackSpeed;

		public int Speed { get; private set; }

		public void Play(int speed)
		{
			Speed = speed;
			PlaybackSpeed?.Invoke(speed);
		}

		public void Step(object stream, int steps)
		{
			m_time = m_time.AddMilliseconds(40.0 * steps);
			PlaybackTime?.Invoke(GetCurrentDisplayTime());
		}

		public void Seek(Time64 time)
		{
			m_time = time.UTC;
			PlaybackTime?.Invoke(GetCurrentDisplayTime());
		}

		public Time64 GetCurrentDisplayTime()
		{
			return new Time64Class { UTC = m_time };
		}
	}
}
