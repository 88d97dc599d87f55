/*
 * Stores timeline tracks in a plain ArrayList and exposes them through ITLTrackCollection. Unlike
 * the mark collection, it takes no locks and raises no change notices, so callers must serialize
 * access themselves.
 */
using System;
using System.Collections;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// トラック情報を格納する TLTrack のコレクションクラス
	/// </summary>
	public class TLTrackCollection : ITLTrackCollection
	{
		ArrayList	list;
		/// <summary>
		/// コンストラクター
		/// </summary>
		public TLTrackCollection()
		{
			list = new ArrayList();
		}

		#region ITLTrackCollection

		/// <summary>
		/// ITLTrancks コレクションからインデックス指定で要素の取得
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public ITLTrack this[int index]
		{
			get
			{
				// A stored object that is not a TLTrack is returned as null.
				return list[index] as TLTrack;
			}
			set
			{
				list[index] = value;
			}
		}
		/// <summary>
		/// ITLTrack を追加
		/// </summary>
		/// <param name="track"></param>
		public void Add(ITLTrack track)
		{
			// Duplicates and null are accepted as ArrayList accepts them, and Remove drops only
			// the first match.
			list.Add(track);
		}
		/// <summary>
		/// ITLTrack を削除
		/// </summary>
		/// <param name="track"></param>
		public void Remove(ITLTrack track)
		{
			list.Remove( track );
		}
		/// <summary>
		/// インデックス指定で要素を削除
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			list.RemoveAt( index );
		}
		/// <summary>
		/// ITLTrack を渡し、コレクション内のインデックスを返す
		/// </summary>
		/// <param name="track"></param>
		/// <returns></returns>
		public int IndexOf(ITLTrack track)
		{
			return list.IndexOf( track );
		}

		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}
		/// <summary>
		/// カウント取得
		/// </summary>
		public int Count
		{
			get
			{
				return list.Count;
			}
		}
		/// <summary>
		/// インデックス指定で配列にコピー
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			// Each element must be a TLTrack and the array must have room from index onward, or
			// the cast or SetValue throws.
			foreach(TLTrack track in list) {
				array.SetValue(track, index);
				index++;
			}
		}

		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// The enumerator throws if the list changes while it is in use.
			return list.GetEnumerator();
		}

		#endregion
	}
}
