/*
 * Value type for a half-open time range [begin, end), with helpers to build, shift, grow,
 * intersect and test ranges. The two-date constructor orders its arguments, and Grow, Add and
 * FromCenterLength all go through it; the begin-and-length constructor does not.
 */
using System;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// 時間区間を表す値型　データ：開始, 終了
	/// </summary>
	public struct TimeInterval
	{
    	public DateTime begin;
		public DateTime end;

		/// <summary>
		/// オーバーライド
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The closing bracket is printed as '[', matching the end that Contains excludes.
			return "["+begin.ToString()+", " + end.ToString() + "[";
		}

		/// <summary>
		/// 開始時間と終了時間から時間軸の切片を構築
		/// </summary>
		/// <param name="b">Beginning of time</param>
		/// <param name="e">End of time</param>
		public TimeInterval(DateTime b, DateTime e)
		{
			if (b < e)
			{
				begin = b; end= e;
			}
			else
			{
				begin = e; end = b;
			}
		}

		/// <summary>
		/// 開始時間と長さから時間軸の切片を構築
		/// </summary>
		/// <param name="b">Beginning of time</param>
		/// <param name="length">Length of time</param>
		public TimeInterval(DateTime b, TimeSpan length)
		{
			// No reordering happens here, so a negative length leaves end before begin.
			begin = b; end = b+length;
		}

		/// <summary>
		///  中心軸と間隔から時間軸の切片を構築
		/// </summary>
		/// <param name="center"></param>
		/// <param name="length"></param>
		/// <returns>TimeInterval 構造体</returns>
		public static TimeInterval FromCenterLength(DateTime center, TimeSpan length)
		{
			// Halves the ticks with integer division; a 10 s length around 12:00:00 gives 11:59:55
			// to 12:00:05.
			TimeSpan g = TimeSpan.FromTicks(length.Ticks/2);
			return new TimeInterval(center-g, center+g);
		}

		/// <summary>
		/// 時間間隔取得
		/// </summary>
		public TimeSpan Length
		{ get { return end - begin; }
		}

		/// <summary>
		/// 指定時間が含まれるか否かの判定
		/// </summary>
		/// <param name="t">判定用の時間</param>
		/// <returns>指定した時間が含まれならtrue, それ以外はfalse</returns>
		public bool Contains(DateTime t)
		{
			return begin<=t && t<end;
		}

		/// <summary>
		/// 時間軸の中心を取得
		/// </summary>
		public DateTime Center
		{
			get {
				return begin+TimeSpan.FromTicks(Length.Ticks/2); }
		}
		/// <summary>
		/// 指定時間を足す
		/// </summary>
		/// <param name="t">加える時間</param>
		/// <returns>加えた後の時間</returns>
		public TimeInterval Grow(TimeSpan t)
		{
			return new TimeInterval(begin-t, end+t);
		}
		/// <summary>
		/// 指定比を足す | 構造体メソッド
		/// </summary>
		/// <param name="fraction">加える比</param>
		/// <returns>加えた後の時間</returns>
		public TimeInterval Grow(Double fraction)
		{
			// Each side grows by Length × fraction, so a 10 s range with fraction 0.1 becomes 12
			// s; a negative fraction shrinks it, and the constructor reorders the ends if they
			// would cross.
			return Grow( TimeSpan.FromSeconds(Length.TotalSeconds*fraction));
		}
		/// <summary>
		/// 時間軸の切片が互に重なるかの判定
		/// </summary>
		/// <param name="t"></param>
		/// <returns>2つの切片が重なるならtrue, それ以外はfalse</returns>
		public bool Intersects(TimeInterval t)
		{
			// Two ranges meet when the begin of either one lies inside the other; a zero-length
			// range contains nothing itself.
			return Contains(t.begin) || t.Contains(begin);
		}
		/// <summary>
		/// 指定時間を足す
		/// </summary>
		/// <param name="t">加える時間</param>
		/// <returns>加えた後の時間</returns>
		public TimeInterval Add(TimeSpan t)
		{
			return new TimeInterval(begin+t, end+t);
		}
		
		public TimeInterval And(TimeInterval c)
		{
			TimeInterval	intr;
			intr.begin = (begin<c.begin)?c.begin:begin;
			intr.end = (end<c.end)?end:c.end;
			// Disjoint inputs are clamped to an empty range at the later begin; for example, [1,5)
			// And [3,8) gives [3,5), while [1,2) And [4,6) gives [4,4).
			intr.end = (intr.begin<intr.end)?intr.end:intr.begin;
			return intr;
		}
		public bool Includes(TimeInterval time)
		{
			// Both ends are inclusive here, so a range includes itself.
			return begin<=time.begin && time.end<=end;
		}

		public static TimeInterval LastDays(int n)
		{
			DateTime today=DateTime.Today.ToUniversalTime();
			// Starts from today's local midnight expressed in UTC; the range spans n days ending
			// at the next local midnight, so n = 1 covers only today.
			return new TimeInterval(today-new System.TimeSpan(n-1, 0, 0, 0, 0), today+new System.TimeSpan(1, 0, 0, 0, 0));
		}
	}
}
