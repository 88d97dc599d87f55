/*
 * Represents one timeline mark: a type, a time interval and optional text. Marks of the three
 * recording types (motion, video loss, input alarm) report an interval widened on both sides by
 * the shared pre-event offset; marks of other types report the interval unchanged.
 */
using System;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// マークを表現するクラス
	/// </summary>
	public class TLMark : IMark, IDisposable
	{
		private ITimeInterval			interval;
		private MarkTypes				type;
		private string					text;
		/// <summary>
		/// Static and shared by every mark, so changing it moves the widened bounds of all
		/// recording marks at once.
		/// </summary>
		private static ulong				s_preEventOffset = 0;
		/// <summary>
		/// Set to 1 for the three recording types and 0 otherwise; the getters multiply by it, so
		/// they need no branch.
		/// </summary>
		private ulong					m_useOffset;

		public TLMark(MarkTypes type, ITimeInterval interval)
		{
			Init( type, interval, null );
		}
		
		public TLMark(MarkTypes type, ITimeInterval interval, string additionInfo)
		{
			Init( type, interval, additionInfo );
		}
		private void Init(MarkTypes type, ITimeInterval interval, string additionInfo)
		{
			this.interval = interval;
			this.type = type;
			if( this.type == MarkTypes.MotionRecording || this.type == MarkTypes.VideoLossRecording || this.type == MarkTypes.InputAlarmRecording )
				m_useOffset = 1;
			else
				m_useOffset = 0;
			text = additionInfo;
		}
		
		~TLMark()
		{
			Dispose(false);
		}
		
		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing) 
		{
			if(!is_disposed) {
				is_disposed = true;
			}
		}
		#region IMark メンバ

		/// <summary>
		/// マークの時間情報（UTC ミリ秒）の取得・設定
		/// </summary>
		/// <value>ITimeInterval</value>
		public ITimeInterval TimeInterval
		{
			get
			{
				return interval;
			}
			set
			{
				interval = value;
			}
		}

		/// <summary>
		/// マーク情報の取得・設定
		/// </summary>
		/// <value>MarkTypes</value>
		public MarkTypes Type
		{
			get
			{
				return type;
			}
			set
			{
				// Recomputes the multiplier so the widening always follows the current type.
				if(value==MarkTypes.MotionRecording || value==MarkTypes.VideoLossRecording || value==MarkTypes.InputAlarmRecording)
					m_useOffset = 1;
				else
					m_useOffset = 0;
				type = value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		internal static ulong PreEventOffset
		{
			set
			{
				if(s_preEventOffset!=value)
					s_preEventOffset=value;
			}
		}

		public ulong StartUTCMsec2000Offset
		{
			get
			{
				// Example: with a start of 10000 and an offset of 3000, a MotionRecording mark
				// returns 7000 and a non-recording mark returns 10000; the end getter likewise
				// turns 15000 into 18000.
				return TimeInterval.StartUTCMsec2000-((s_preEventOffset)*m_useOffset);
			}
		}

		public ulong EndUTCMsec2000Offset
		{
			get
			{
				return TimeInterval.EndUTCMsec2000+((s_preEventOffset)*m_useOffset);
			}
		}
		#endregion
		bool is_disposed=false;
	}
}
