/*
 * Stand-in for PhotonFlowLib (the COM video SDK), part four: the analytics (VCA) configuration
 * plug-in the program's VCA pages, ConfigHelper and LiveVideo call, with only the members they
 * use. No analytics plug-in is loaded and nothing is drawn: the objects keep what they are given
 * (configuration bytes, options, modes) and report their state changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PhotonFlowLib
{
	/// <summary>One VCA configuration buffer; ID is its viproc id (bytes 0..3, big-endian).</summary>
	public interface IVcaConfigData
	{
		byte[] Buffer { get; set; }
		int BufferSize { get; }
		uint ID { get; }
	}

	/// <summary>As in the COM interop assembly, "new VcaConfigData()" creates a VcaConfigDataClass.</summary>
	[ComImport, Guid("6E3A1C52-4B7D-4F0A-9C61-2D8E5B7A9F10"), CoClass(typeof(VcaConfigDataClass))]
	public interface VcaConfigData : IVcaConfigData
	{
	}

	public class VcaConfigDataClass : VcaConfigData
	{
		public byte[] Buffer { get; set; }

		public int BufferSize => Buffer?.Length ?? 0;

		public uint ID
		{
			get
			{
				if (Buffer == null || Buffer.Length < 4)
					return 0;
				return (uint)(Buffer[0] << 24 | Buffer[1] << 16 | Buffer[2] << 8 | Buffer[3]);
			}
		}
	}

	public delegate void _IVcaConfigEvents_StateChangedEventHandler(IVcaConfig EventSource, VcaConfigStateEnum State);

	public interface _IVcaConfigEvents_Event
	{
		event _IVcaConfigEvents_StateChangedEventHandler StateChanged;
	}

	/// <summary>The VCA configuration plug-in of a video window (ICameo.VcaConfig).</summary>
	public interface IVcaConfig
	{
		uint ViprocId { get; }
		VcaDisplayModesEnum DisplayMode { get; set; }
		VcaConfigData Configuration { get; set; }
		VcaConfigStateEnum State { get; set; }
		bool BackgroundImageSet { get; }
		Image BackgroundImage { set; }
		void AttachPlugin(uint viprocId, uint pluginID, uint mode, string lang);
		void UploadConfiguration();
		void DownloadConfiguration();
		void SetConfigTags(VcaConfigData pConfigTag);
		void Initialize();
		string GetOption(string Option);
		void SetOption(string Option, string Value);
		void Uninitialize();
		void PushMetadata(byte[] rtppacket);
	}

	/// <summary>
	/// The VCA configuration host of a display (CameoClass.VcaConfig). It loads no plug-in and draws nothing: it
	/// reports connecting while its display has a video stream (unknown without one) and connected once a plug-in is
	/// attached (then ready, where the plug-in takes no analytics configuration), and keeps the configuration, display
	/// mode and options it is given.
	/// </summary>
	public class VcaConfigHostClass : IVcaConfig, _IVcaConfigEvents_Event
	{
		private readonly Dictionary<string, string> m_options = new Dictionary<string, string>();
		private Image m_backgroundImage;

		public event _IVcaConfigEvents_StateChangedEventHandler StateChanged;

		public uint ViprocId { get; private set; }
		public uint PluginId { get; private set; }
		public VcaDisplayModesEnum DisplayMode { get; set; }
		public VcaConfigData Configuration { get; set; }
		public VcaConfigStateEnum State { get; set; }
		public bool BackgroundImageSet => m_backgroundImage != null;
		public Image BackgroundImage { set { m_backgroundImage = value; } }

		public void AttachPlugin(uint viprocId, uint pluginID, uint mode, string lang)
		{
			ViprocId = viprocId;
			PluginId = pluginID;
			Report(VcaConfigStateEnum.connected);
			// a plug-in without an analytics processor (viproc 0: display, tamper, ONVIF) has no configuration to wait for
			if (viprocId == 0)
				Report(VcaConfigStateEnum.VcaConfigurationRdy);
		}

		public void UploadConfiguration()
		{
		}

		public void DownloadConfiguration()
		{
		}

		public void SetConfigTags(VcaConfigData pConfigTag)
		{
			Configuration = pConfigTag;
		}

		public void Initialize()
		{
		}

		public void Uninitialize()
		{
			ViprocId = 0;
			PluginId = 0;
			State = VcaConfigStateEnum.unknown;
		}

		public string GetOption(string Option)
		{
			return m_options.TryGetValue(Option, out string value) ? value : "";
		}

		public void SetOption(string Option, string Value)
		{
			m_options[Option] = Value;
		}

		public void PushMetadata(byte[] rtppacket)
		{
		}

		/// <summary>The display's video stream was set (connecting) or dropped (unknown).</summary>
		internal void StreamChanged(bool connected)
		{
			Report(connected ? VcaConfigStateEnum.connecting : VcaConfigStateEnum.unknown);
		}

		private void Report(VcaConfigStateEnum state)
		{
			State = state;
			StateChanged?.Invoke(this, state);
		}
	}

	/// <summary>
	/// The VCA display control. CreateVcaConfig gives a control that keeps its configuration,
	/// options, modes and background image; it analyses and draws nothing.
	/// </summary>
	public class VcaConfig : Control
	{
		public enum DetectorModes
		{
			Vca = 0,
			modeVca = Vca,
			Tamper = 1,
			modeTamper = Tamper,
			OnvifSmartHome = 2,
			modeOnvifSmartHome = OnvifSmartHome,
			Snapshot = 3,
			AnalyticsDefault = 4
		}

		private readonly Dictionary<string, string> m_options = new Dictionary<string, string>();
		private readonly List<byte[]> m_metadata = new List<byte[]>();

		public uint ViprocId { get; private set; }
		public uint PluginId { get; private set; }
		public string Language { get; private set; }
		public DetectorModes DetectorMode { get; set; }
		public int DisplayMode { get; set; }
		public byte[] Configuration { get; set; }
		public new Image BackgroundImage { get; set; }
		public bool Connected { get; private set; }

		/// <summary>Metadata packets pushed since the control was created.</summary>
		public int MetadataCount => m_metadata.Count;

		public static VcaConfig CreateVcaConfig(uint viprocId, uint pluginID, string lang)
		{
			return new VcaConfig { ViprocId = viprocId, PluginId = pluginID, Language = lang, Connected = true };
		}

		public string GetOption(string option)
		{
			return m_options.TryGetValue(option, out string value) ? value : "";
		}

		public void SetOption(string option, string value)
		{
			m_options[option] = value;
		}

		public void Disconnect()
		{
			Connected = false;
		}

		public void PushMetadata(byte[] rtppacket)
		{
			if (rtppacket != null)
				m_metadata.Add(rtppacket);
		}
	}
}
