/*
 * The control of the snapshot view in a
 * page shown in the web view. The web page shows no video of the program's own, so it keeps what the
 * page sets (sizes, stream, buttons, URL, VCA configuration) and has nothing to connect or freeze.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class WebDynSnapshotViewControl : Controls.Web.Control, IDynSnapshotViewControl
	{
		private LiveVideoConfig m_config;

		public IDynControl ParentDynControl { get; set; }
		public int MaxWidth { get; set; }
		public int MaxHeight { get; set; }
		public int HeightOffset { get; set; }
		public int Stream { get; set; } = -1;
		public bool Autoconnect { get; set; } = true;
		public bool TimeLine { get; set; }
		public bool Recording { get; set; }
		public bool StreamSelector { get; set; }
		public bool PtzButton { get; set; }
		public bool VideoButtonsEnabled { get; set; } = true;
		public bool Visible { get; private set; } = true;
		public Url Url { get; set; }
		public ILiveVideo LiveVideo => null;
		public ConfigHelper Vca => null;

		/// <summary>The VCA configuration last handed in by SetValue (a LiveVideoConfig) or set here.</summary>
		public byte[] VCAConfig
		{
			get => m_config?.ByteConfig;
			set
			{
				if (m_config == null)
					m_config = new LiveVideoConfig();
				m_config.ByteConfig = value;
			}
		}

		public void Initialize(MonitorEncoder encoder, IDynControl parent, bool withContextMenu = true)
		{
			ParentDynControl = parent;
		}

		public IDevice GetDevice()
		{
			return ParentDynControl?.Info.IDynParentControl?.IResourceView?.Targets.FirstCamera()?.Device;
		}

		public void SetValue(string id, object val, ValueOptions vo = null)
		{
			if (val is LiveVideoConfig lvc)
				m_config = lvc;
		}

		public void Connect()
		{
		}

		public void Disconnect()
		{
		}

		public void ConfigureVideoButtons()
		{
		}

		public void Reset()
		{
			m_config = null;
		}

		public void Freeze(bool on)
		{
		}

		public void Cleanup()
		{
		}

		public void Hide()
		{
			Visible = false;
		}
	}
}
