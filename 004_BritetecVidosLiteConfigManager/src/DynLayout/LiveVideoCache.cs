/*
 * Keeps the video object of a
 * snapshot-view page while the page is frozen (another page shown), so that the page gets the same,
 * still connected video back when it is shown again, as long as device, video input and stream are
 * unchanged. A page that is disposed lets its cached video go.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class LiveVideoCache
	{
		private class Entry
		{
			public ILiveVideo Video;
			public IDevice Device;
			public int VideoInput;
		}

		public static readonly LiveVideoCache Instnace = new LiveVideoCache();

		private readonly Dictionary<DynSnapshotViewControl, Entry> m_entries = new Dictionary<DynSnapshotViewControl, Entry>();

		public void Cache(DynSnapshotViewControl owner, ILiveVideo video, int videoInput)
		{
			lock (m_entries)
				m_entries[owner] = new Entry { Video = video, Device = owner.GetDevice(), VideoInput = videoInput };
		}

		/// <summary>
		/// The video cached for owner when it shows the same device, input and stream (-1: any), else null.
		/// The entry is taken out of the cache either way. Profile and protocol are those the owner's
		/// buttons bar shows; the video keeps the ones it was connected with, so they select nothing more.
		/// </summary>
		public ILiveVideo Get(DynSnapshotViewControl owner, IDevice device, int videoInput, int stream, string profile, string protocol)
		{
			Entry entry;
			lock (m_entries)
			{
				if (!m_entries.TryGetValue(owner, out entry))
					return null;
				m_entries.Remove(owner);
			}
			if (entry.Device != device || entry.VideoInput != videoInput || (stream >= 0 && entry.Video.Stream != stream)
				|| entry.Video.Control == null || entry.Video.Control.IsDisposed)
				return null;
			return entry.Video;
		}

		public void OnOwnerDisposed(DynSnapshotViewControl owner, ILiveVideo video)
		{
			lock (m_entries)
				m_entries.Remove(owner);
		}
	}
}
