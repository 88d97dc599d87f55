/*
 * Holds timeline marks in a locked list and batches change notices through a Windows Forms timer.
 * Each changing call enables the timer when DataChanged has a subscriber. The tick 20 ms later
 * disables the timer and raises DataChanged once, so three Add calls within 20 ms fire a single
 * event. The tick runs on the UI thread's message loop, so handlers run there. Marks can be sorted
 * by their widened start or end and removed in bulk by type flags.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// マーククラスのコレクション
	/// </summary>
	public class TLMarkCollection : IMarkCollection
	{
		public delegate void DataChangedEvent();
		public event DataChangedEvent DataChanged = null;
		/// <summary>
		/// リスト
		/// </summary>
		ArrayList	list;
		/// <summary>
		/// コンストラクター
		/// </summary>
		public TLMarkCollection()
		{
			list = new ArrayList();
			// Enabling a timer that is already enabled leaves it running, so a burst of edits
			// shares one pending tick.
			m_DataChangedTimer = new System.Windows.Forms.Timer();
			m_DataChangedTimer.Interval = 20;
			m_DataChangedTimer.Enabled = false;
			m_DataChangedTimer.Tick += new EventHandler(m_DataChangedTimer_Elapsed);
		}
		/// <summary>
		/// デストラクター
		/// </summary>
		~TLMarkCollection()
		{
			Dispose(false);
		}
        
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing) 
		{
			// Removes the tick handler and disposes every mark, so the collection may hold only
			// TLMark objects; it is empty afterwards, and later calls do nothing.
			if(!is_disposed) {
				m_DataChangedTimer.Tick -= new EventHandler(m_DataChangedTimer_Elapsed);
				foreach(TLMark mark in list) {
					mark.Dispose();
				}
				list.Clear();
				if(disposing)
					m_DataChangedTimer.Dispose();
				is_disposed = true;
			}
		}
		#region	IMarkCollection
		/// <summary>
		/// 指定したインデックスのマーク取得・設定
		/// </summary>
		public IMark this[int index]
		{
			get
			{
				if(list == null)
					return null;
				TLMark	value=null;
				lock(list) {
					// An element that is not a TLMark comes back as null; an index out of range
					// throws ArgumentOutOfRangeException.
					value = list[index] as TLMark;
				}
				return value;
			}
			set
			{
				if(list == null)
					return;
				lock(list) {
					list[index] = value;
					if( DataChanged != null )
						m_DataChangedTimer.Enabled = true;
				}
			}
		}
		/// <summary>
		/// マークを追加
		/// </summary>
		/// <param name="mark"></param>
		public void Add(IMark mark)
		{
			lock(list) {
				list.Add(mark);
				if( DataChanged != null )
					m_DataChangedTimer.Enabled = true;
			}
		}
		/// <summary>
		/// マークを消去
		/// </summary>
		/// <param name="mark"></param>
		public void Remove(IMark mark)
		{
			lock(list)
				list.Remove(mark);
			if( DataChanged != null )
				m_DataChangedTimer.Enabled = true;
		}
		/// <summary>
		/// マークを消去
		/// </summary>
		/// <param name="types"></param>
		public void Remove(MarkTypes types)
		{
			lock(list) {
				ArrayList	newList = new ArrayList();
				// A mark is dropped when every flag bit of its Type lies inside types, that is
				// when Type & types equals Type; for example, a MotionRecording mark is always
				// removed by MotionRecording | VideoLossRecording.
				for(int  i=0; i<list.Count; i++)
					if((list[i] as IMark).Type!=((list[i] as IMark).Type & types))
						newList.Add(list[i]);
				// The filtered marks are copied back into the same list object, so the lock
				// object stays the same.
				list.Clear();
				list.AddRange(newList);
			}
			if( DataChanged != null )
				m_DataChangedTimer.Enabled = true;
		}
		/// <summary>
		/// マークを消去
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			lock(list)
				list.RemoveAt(index);
			if( DataChanged != null )
				m_DataChangedTimer.Enabled = true;
		}
		/// <summary>
		/// 指定したマークが見つかるインデックス返却
		/// </summary>
		/// <param name="mark"></param>
		/// <returns></returns>
		public int IndexOf(IMark mark)
		{
			lock(list) {
				return list.IndexOf(mark);
			}
		}
		#endregion //IMarkCollection

		#region ICollection メンバ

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
				lock(list) {
					return list.Count;
				}
			}
		}
		/// <summary>
		/// 指定したインデックスから配列にコピー
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			lock(list) {
				foreach(TLMark mark in list) {
					array.SetValue( mark, index );
					index++;
				}
			}
			if( DataChanged != null )
				m_DataChangedTimer.Enabled = true;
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
			return list.GetEnumerator();
		}

		#endregion
		/// <summary>
		/// The timer is disabled first so it fires once per burst; an edit made inside a handler
		/// starts a new 20 ms wait.
		/// </summary>
		private void m_DataChangedTimer_Elapsed(object sender, EventArgs e)
		{
			m_DataChangedTimer.Enabled = false;
			if( DataChanged != null )
				DataChanged();
		}
		
		public void SortByStart()
		{
			lock(list) {
				list.Sort(new CompareStart());
			}
		}
		
		public void SortByEnd()
		{
			lock(list) {
				list.Sort(new CompareEnd());
			}
		}
		
		private class CompareStart:IComparer {
			#region IComparer メンバ

			/// <summary>
			/// Orders by StartUTCMsec2000Offset, which already subtracts the pre-event offset for
			/// recording marks; both arguments must be TLMark, and marks with equal keys keep no
			/// guaranteed order.
			/// </summary>
			public int Compare(Object x, Object y)
			{
				if((x as TLMark).StartUTCMsec2000Offset < (y as TLMark).StartUTCMsec2000Offset)
					return -1;
				if((x as TLMark).StartUTCMsec2000Offset > (y as TLMark).StartUTCMsec2000Offset)
					return 1;
				return 0;
			}

			#endregion
		}

		private class CompareEnd:IComparer {
			#region IComparer メンバ

			/// <summary>
			/// Same as CompareStart but keyed on the widened end time.
			/// </summary>
			public int Compare(Object x, Object y)
			{
				if((x as TLMark).EndUTCMsec2000Offset < (y as TLMark).EndUTCMsec2000Offset)
					return -1;
				if((x as TLMark).EndUTCMsec2000Offset > (y as TLMark).EndUTCMsec2000Offset)
					return 1;
				return 0;
			}

			#endregion
		}

        private System.Windows.Forms.Timer
            m_DataChangedTimer;
        private bool
            is_disposed=false;
	}
}
