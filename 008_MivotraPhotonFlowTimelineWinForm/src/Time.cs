/*
 * Converts between DateTime, milliseconds since 2000-01-01 and the PhotonFlowLib Time64 type.
 */
using System;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// Time クラス: 日付と時間の変換
	/// </summary>
	class Time
	{
		static DateTime offset = new DateTime(2000, 1, 1, 0, 0, 0, 0);

		/// <summary>
		/// 2000年1月1日からのミリ秒に変換
		/// </summary>
		/// <param name="t">取得時間</param>
		/// <returns>2000年1月1日からのミリ秒</returns>
		public static ulong getms2000(DateTime t)
		{
			// Fractions of a millisecond are dropped; no clamping is applied to times before 2000.
			return (ulong)((t - offset).TotalMilliseconds);
		}

		/// <summary>
		/// 2000年1月1日からのミリ秒を、DateTime のデータ形式
		/// で返す
		/// </summary>
		/// <param name="msSince2000">2000年1月1日からのミリ秒</param>
		/// <returns>取得時間の System.DateTime オブジェクト</returns>
		public static DateTime getTime(ulong msSince2000)
		{
			// Reverses getms2000 for the values it produced; for example, 1500 gives 2000-01-01
			// 00:00:01.5.
			return offset.AddMilliseconds(msSince2000);
		}

		/// <summary>
		/// Photonflow 内部のデータ形式に変換
		/// </summary>
		/// <param name="timeUTC"></param>
		/// <returns></returns>
		public static PhotonFlowLib.Time64 getTime64(DateTime timeUTC)
		{
			// A new Time64Class is made on each call, and its UTC value is set through the ITime64
			// interface.
			PhotonFlowLib.Time64Class t64 = new PhotonFlowLib.Time64Class();
			((PhotonFlowLib.ITime64)t64).UTC = timeUTC;

			return t64;
		}
	}
}
