/*
 * Records which track of a media database a timeline row shows, and owns a TLDatabaseReader built
 * for that database and track index.
 */
using System;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// トラック情報を記録
	/// </summary>
	public class TLTrack : ITLTrack, IDisposable
	{
		private PhotonFlowLib.IMediaDatabase mdb;
		private int index;
		private TLDatabaseReader dbr;

		#region Public 関数
		/// <summary>
		/// 動画データベースと、track index の(スコープ内での)記録を作成
		/// </summary>
		/// <param name="mdb">Database of the media</param>
		/// <param name="trackIndex">Track index in the scope</param>
		public TLTrack(PhotonFlowLib.IMediaDatabase mdb, int trackIndex)
		{
			this.mdb = mdb;
			index = trackIndex;
			// The reader is built once, here; setting Database or TrackIndex later does not
			// rebuild it, so it keeps reading the original pair.
			dbr = new TLDatabaseReader(mdb, index);
		}
		#endregion Public 関数

		public PhotonFlowLib.IMediaDatabase Database
		{
			get
			{
				return mdb;
			}
			set
			{
				mdb = value;
			}
		}
		public int TrackIndex
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}
		internal TLDatabaseReader DatabaseReader
		{
			get
			{
				return dbr;
			}
		}
		~TLTrack()
		{
			Dispose(false);
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_isDisposed)
			{
				// The reader is released only on an explicit Dispose; the finalizer path just sets
				// the flag.
				if (disposing)
				{
					DatabaseReader.Dispose();
				}
				m_isDisposed = true;
			}
		}
		#endregion

		private bool m_isDisposed = false;
	}
}
