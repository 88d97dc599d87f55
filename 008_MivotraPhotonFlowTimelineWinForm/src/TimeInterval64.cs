/*
 * Keeps a time interval both as UTC DateTime values and as milliseconds since 2000-01-01, the form
 * TLMark uses for widening and sorting. Both constructors pass through Init, which orders the
 * endpoints so that start never exceeds end.
 */
using System;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{

	/// <summary>
	/// 開始時間と終了時間を2000年からのミリ秒で記録
	/// </summary>
	public class TimeInterval64 : ITimeInterval
	{
		ulong	msec2000Start;
		ulong	msec2000End;
		DateTime m_start;
		DateTime m_end;
		static DateTime offset = new DateTime(2000, 1, 1, 0, 0, 0, 0);

		#region Public 関数

		/// <summary>
		/// Photonflowlib で使用するのデータ形式から
		/// TimeInterval64 オブジェクトを作成
		/// </summary>
		/// <param name="start">第一引数。開始時間</param>
		/// <param name="end">第二引数。終了時間</param>
		public TimeInterval64(PhotonFlowLib.Time64 start, PhotonFlowLib.Time64 end)
		{
			Init(((PhotonFlowLib.ITime64)start).UTC, ((PhotonFlowLib.ITime64)end).UTC);
		}

		/// <summary>
		/// System.DateTime オブジェクトから
		/// TimeInterval64 オブジェクトを作成
		/// </summary>
		/// <param name="startUTC">開始時間</param>
		/// <param name="endUTC">終了時間</param>
		public TimeInterval64(DateTime startUTC, DateTime endUTC)
		{
			Init(startUTC, endUTC);
		}
		#endregion Public 関数

		#region Private 関数
		private void Init(DateTime start, DateTime end)
		{
			// Arguments given in reverse order are swapped; equal values take the else branch and
			// give a zero-length interval.
			if (start<end)
			{
				msec2000Start = getms2000(start);
				msec2000End = getms2000(end);
				m_start = start;
				m_end = end;
			}
			else
			{
				msec2000Start = getms2000(end);
				msec2000End = getms2000(start);
				m_start = end;
				m_end = start;
			}
		}

		private ulong getms2000(DateTime t)
		{
			ulong ret = 0;
			// Times before 2000 give a negative value and are clamped to 0, and fractions are
			// dropped; for example, 2000-01-01 00:00:01.5 gives 1500.
			Double work = (t - offset).TotalMilliseconds;
			if (work > 0)
				ret = (ulong)work;
			return ret;
		}
		#endregion Private 関数

		#region ITimeInterval メンバ
		/// <summary>
		/// TimeInterval64 オブジェクトの開始時間情報を取得・設定
		/// </summary>
		public PhotonFlowLib.Time64 Start
		{
			get
			{
				// A new Time64 object is built from the stored DateTime on every read.
				return Time.getTime64(m_start);
			}
			set
			{
				// Each setter writes one endpoint without reordering, so start can end up after
				// end.
				msec2000Start = getms2000(((PhotonFlowLib.ITime64)value).UTC);
				m_start = ((PhotonFlowLib.ITime64)value).UTC;
			}
		}
		/// <summary>
		/// TimeInterval64 オブジェクトの終了時間情報を取得・設定
		/// </summary>
		public PhotonFlowLib.Time64 End
		{
			get
			{
				return Time.getTime64(m_end);
			}
			set
			{
				msec2000End = getms2000(((PhotonFlowLib.ITime64)value).UTC);
				m_end = ((PhotonFlowLib.ITime64)value).UTC;
			}
		}

		public ulong	StartUTCMsec2000
		{
			get
			{
				return msec2000Start;
			}
		}

		public ulong	EndUTCMsec2000
		{
			get
			{
				return msec2000End;
			}
		}
		#endregion
	}
}
