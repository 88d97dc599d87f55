/*
 * DynSnapshotViewControl.Connect, the
 * "connect" setter, autoconnect and the reconnects after a VCA change. It builds or reuses the video
 * object, then connects it: to the URL set from the page when there is one, in JPEG mode to the
 * snapshot URL of the selected video input, else to the selected camera with the chosen stream.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public partial class DynSnapshotViewControl
	{
		public void Connect()
		{
			if (m_parent == null)
				return;
			InitLiveVideoControl();
			// GetDevice also sets m_videoInput.
			IDevice device = GetDevice();
			if (m_liveVideo == null || device == null)
				return;

			if (m_url != null)
				m_liveVideo.Connect(device, m_url);
			else if (m_monitorEncoder == MonitorEncoder.JPEG)
			{
				if (device.Camera.TryGetValue(m_videoInput, out var camera))
					m_liveVideo.Connect(camera, new Url(GetSnapshotURL()));
			}
			else
				m_liveVideo.Connect(GetCamera(), m_stream);
		}
	}
}
