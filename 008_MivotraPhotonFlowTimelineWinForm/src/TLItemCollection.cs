/*
 * Wraps an ArrayList of TLItem objects. Adding, removing and indexing stay internal to the
 * assembly, while the ICollection members are public for enumeration and copying; no locking is
 * done and no change notices are raised.
 */
using System;
using System.Collections;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// TLItem のコレクションクラス
	/// </summary>
	public class TLItemCollection : ICollection
	{
		ArrayList	list;	//リスト配列
        /// <summary>
		/// コンストラクター
		/// </summary>
		internal TLItemCollection()
		{
			list = new ArrayList();
		}

		#region TLItems

		/// <summary>
		/// インデックス指定更新・取得
		/// </summary>
		internal TLItem this[int index]
		{
			get
			{
				// An element that is not a TLItem is returned as null, and an index out of range
				// throws.
				return list[index] as TLItem;
			}
			set
			{
				list[index] = value;
			}
		}
		/// <summary>
		/// TLItem を追加
		/// </summary>
		/// <param name="item"></param>
		internal void Add(TLItem item)
		{
			list.Add(item);
		}
		/// <summary>
		/// TLItem を削除
		/// </summary>
		/// <param name="item"></param>
		internal void Remove(TLItem item)
		{
			list.Remove( item );
		}
		/// <summary>
		/// 指定したインデックスを削除
		/// </summary>
		/// <param name="index"></param>
		internal void RemoveAt(int index)
		{
			list.RemoveAt( index );
		}
		/// <summary>
		/// 指定した TLItem のインデックスを返す
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		internal int IndexOf(TLItem item)
		{
			return list.IndexOf( item );
		}

		#endregion

		#region ICollection メンバ

		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			// Each element must be a TLItem and the array needs room from index onward, or the
			// cast or SetValue throws.
			foreach(TLItem item in list) {
				array.SetValue(item, index);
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

		#endregion

		#region IEnumerable メンバ

		public IEnumerator GetEnumerator()
		{
			// Changing the list while it is being enumerated makes the enumerator throw.
			return list.GetEnumerator();
		}

		#endregion
	}
}
