/*
 * Hosts one camera's video in a layout panel. InitLiveVideoControl resolves the selected device
 * and camera input, then either reuses a video object from LiveVideoCache or creates a live or
 * snapshot viewer, and docks it above a VideoButtons bar. Button actions and double-clicks move
 * the video into a SingleVideoDialog and back. Freeze hands the video to the cache with its events
 * detached, and Freeze(false) takes it back. FitVideoSize fits the video to the width and page
 * height it has, and the resize and video-status handlers run it again. SetValue applies a
 * LiveVideoConfig to the analytics helper, and each analytics state is appended to States, whose
 * last entry drives VCAConfig and WndProc.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AxPhotonFlowLib;
using PhotonFlowLib;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	///     Summary description for DynSnapshotViewControl.
	/// </summary>
	public partial class DynSnapshotViewControl : UserControl, IDynSnapshotViewControl, IPropertyPanel
	{
		#region Variables

		/// <summary>
		/// One-based camera ID, not a list index; falls back to 1 when no camera is selected.
		/// GetDevice and GetCamera overwrite it as a side effect, and it keys the cache and the
		/// snapshot URL.
		/// </summary>
		internal int m_videoInput = 1;
		private IDynControl m_parent;
		private MonitorEncoder m_monitorEncoder;
		private int m_maxwidth;

		private int m_maxheight;

		/// <summary>
		/// Marker value for m_maxheight: when MaxHeight is set to it, the getter derives the height
		/// from the active tab page instead of returning a fixed number.
		/// </summary>
		internal const int PageMaxHeight = -1000;
		/// <summary>
		/// Subtracted from the tab page height when MaxHeight uses the PageMaxHeight marker.
		/// </summary>
		private int m_heightOffset = WinUtil.REM(10);
		private Url m_url;
		private SnapshotView m_snapshotView;
		private ILiveVideo m_liveVideo;
		private VideoButtons m_videoButtons;
		private bool m_videoButtonsEnabled = true;
		private bool m_graphicObjectSelected;
		private LiveVideoConfig m_config;
		private SingleVideoDialog m_dialog;
		/// <summary>
		/// -1 means no fixed stream; while it is -1, StreamSelector reports true whatever was
		/// assigned to it.
		/// </summary>
		private int m_stream = -1;

		private bool m_ptz;
		private bool m_recording;
		private bool m_export;
		private bool m_delete;
		private bool m_openFile;
		private bool m_timeline;

		private bool m_streamSelector;

		private Container components = null;
		/// <summary>
		/// History of analytics connection states in arrival order; ConnectionState reads only the
		/// last entry, and an empty list means Uninitialized.
		/// </summary>
		internal List<VcaConfigStateEnum> States = new List<VcaConfigStateEnum>();
		/// <summary>
		/// Size of the video control after the last fit. It is compared against new sizes to skip
		/// needless refits and repaints, and restores the panel when a width above 10000 arrives.
		/// Empty forces the next fit.
		/// </summary>
		private Size m_lastSize = System.Drawing.Size.Empty;
		private bool m_enableDoubleClick = true;
		private bool m_buttons = true;
		private bool m_autoconnect = true;

		/// <summary>
		/// Button bar height already added to the panel height, so OnButtonsSizeChanged can apply
		/// only the difference.
		/// </summary>
		private int lastButtonHeight = 0;
		#endregion

		#region Defines

		public const int WM_COPYDATA = 0x004A;
		public const int WM_CONFIGCHANGED = 0x0444;

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, int message, bool wParam, int lParam);

		#endregion

		#region Events

		/// <summary>
		/// Raised with true when the video reports a config change while analytics is connected and
		/// the parent is not frozen.
		/// </summary>
		public event ConfigChanged configurationChanged;
		/// <summary>
		/// Receives the low 16 bits and the upper bits of the message's lParam when a selection
		/// message arrives.
		/// </summary>
		public event SelectionChanged selectionChanged;

		#endregion

		#region Constructor / Destructor

		public DynSnapshotViewControl()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			//the groupbox background color in BS18 is white but the background should be black
			//these are our user controls visual attributes
			BackColor = ColorScheme.GroupBoxBackColor;

			//desired since some special windows forms designers do not work if this is not a form color
			BackColor = Color.RosyBrown;
		}

		/// <summary>
		///     Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// base.Dispose runs in the finally block, so the control is disposed even if closing
			// the dialog, detaching events or notifying the cache throws.
			try
			{
				if (disposing)
				{
					if (components != null)
						components.Dispose();

					// Closing the dialog before detaching events lets DialogClosed run while the
					// video and buttons are still wired.
					if (m_dialog != null)
					{
						m_dialog.Close();
						m_dialog = null;
					}
					// Detached here to avoid a Dispose exception while the form closes.
					RemoveVideoEvents();

					LiveVideoCache.Instnace.OnOwnerDisposed(this, LiveVideo);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		#region WndProc

		/// <summary>
		/// Only the two listed messages are inspected; every message, including these, still
		/// reaches base.WndProc. With wParam 1 the message is a selection: an lParam of 0x00030005
		/// gives selectionChanged(5, 3) and marks a graphic object as selected, which blocks
		/// double-click popping out. Any other wParam is treated as a configuration change.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_COPYDATA:
				case WM_CONFIGCHANGED:
					if ((int)m.WParam == 1)
					{
						selectionChanged?.Invoke((int)m.LParam & 0xFFFF, (int)m.LParam >> 16);
						// Kept so OnDoubleClick ignores double-clicks made while a drawn analytics
						// object is selected.
						m_graphicObjectSelected = ((int)m.LParam >> 16) != 0;
					}
					else if (Vca != null && Vca.ConnectionState != VcaConfigStateEnum.Disconnected &&
					         configurationChanged != null && ParentDynControl.State != ControlState.Freeze)
					{
						configurationChanged(true);
					}
					break;
			}

			base.WndProc(ref m);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Assigning a parent immediately builds or reuses the video control, so the parent's
		/// resource view should already be able to resolve a device.
		/// </summary>
		public IDynControl ParentDynControl
		{
			get => m_parent;
			set
			{
				m_parent = value;
				InitLiveVideoControl();
			}
		}

		/// <summary>
		/// Enable/Disable VideoButtons
		/// </summary>
		public bool VideoButtonsEnabled
		{
			get => m_videoButtonsEnabled;
			// Turning the buttons off removes and drops the bar; turning them back on has no
			// effect until InitLiveVideoControl runs again and creates a new bar.
			set
			{
				m_videoButtonsEnabled = value;
				if (m_videoButtons != null && !value)
				{
					Controls.Remove(m_videoButtons);
					m_videoButtons = null;
				}
			}
		}

		public bool TimeLine
		{
			get => m_timeline;
			// The flag-style setters below store the value and forward it only when the bar
			// exists. A bar created later receives all stored flags through SetModes in
			// InitLiveVideoControl.
			set
			{
				m_timeline = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.TimeLine = value;
				}
			}
		}

		public bool StreamSelector
		{
			// Example: with Stream left at -1, StreamSelector is true even after assigning false.
			get => m_streamSelector || m_stream == -1;
			set
			{
				m_streamSelector = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.StreamSelector = value;
				}
			}
		}

		public TimeLineControl TimeLineControl
		{
			get
			{
				// Null when the timeline is off or there is no button bar.
				if (!TimeLine || m_videoButtons == null)
					return null;
				return m_videoButtons.TimeLineControl;
			}
		}

		public bool PtzButton
		{
			get => m_ptz;
			set
			{
				m_ptz = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.PtzButton = value;
				}

				//really bad circular dependency ;-) but no other way to initially open it without raising exceptions
				if (m_liveVideo is LiveVideo video)
					video.SetPtz(value);
			}
		}

		public bool Recording
		{
			get => m_recording;
			set
			{
				m_recording = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.Recording = value;
				}
			}
		}

		public bool Delete
		{
			get => m_delete;
			set
			{
				m_delete = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.Delete = value;
				}
			}
		}

		public bool Export
		{
			get => m_export;
			set
			{
				m_export = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.Export = value;
				}
			}
		}

		public bool OpenFile
		{
			get => m_openFile;
			set
			{
				m_openFile = value;
				if (m_videoButtons != null)
				{
					m_videoButtons.OpenFile = value;
				}
			}
		}

		public int HeightOffset
		{
			set => m_heightOffset = value;
			get => m_heightOffset;
		}

		public int MaxWidth
		{
			set => m_maxwidth = value;
		}

		public int MaxHeight
		{
			// Example: m_maxheight equal to PageMaxHeight, active tab page 800 high and
			// HeightOffset 40 gives 760. Without an active page it gives 0, and any other stored
			// value is returned unchanged.
			get =>
				m_maxheight == PageMaxHeight
					? FormsDynTabPage.ActivePage?.TabPage != null
						? FormsDynTabPage.ActivePage.TabPage.Height - m_heightOffset
						: 0
					: m_maxheight;
			set => m_maxheight = value;
		}

        public bool DoubleClickEnable
        {
            get => m_enableDoubleClick;
            set => m_enableDoubleClick = value;
        }

        public bool Autoconnect
		{
			get => m_autoconnect;
			set => m_autoconnect = value;
		}

		public int Stream
		{
			get => m_stream;
			// All modes are resent, not just the stream, because StreamSelector depends on
			// m_stream.
			set
			{
				m_stream = value;

				if (m_videoButtons != null)
					m_videoButtons.SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
			}
		}

		public byte[] VCAConfig
		{
			get
			{
				// Shares the lock on this control with the setter and OnConnectionStateChanged, so
				// a config read does not overlap a config write or the ConfigOk handling.
				lock (this)
				{
					// Outside ConfigOk the last config passed to SetValue is returned instead, or
					// null after Reset or before any SetValue.
					if (ConnectionState != VcaConfigStateEnum.ConfigOk)
						return m_config?.ByteConfig;
					if (Vca == null)
						return null;

					if (Vca.Config == null || Vca.Config?.Configuration == null)
						return null;

					// we don't want xml features
					return Vca.Config.Configuration.Buffer;
				}
			}
			set
			{
				//the photnf flow class expects the older implementation of the interface
				lock (this)
				{
					// The raw bytes are wrapped in a new VcaConfigData and replace the helper's
					// configuration object as a whole.
					VcaConfigData config = new VcaConfigData();
					config.Buffer = value;
                    if (Vca != null)
                    {
                        Vca.Config.Configuration = config;
                    }
                }
			}
		}

		public Url Url
		{
			set => m_url = value;
			get => m_url;
		}

		public ILiveVideo LiveVideo => m_liveVideo;

		/// <summary>
		/// Example: States holding Connecting then ConfigOk reports ConfigOk; an empty list reports
		/// Uninitialized.
		/// </summary>
		private VcaConfigStateEnum ConnectionState
		{
			get
			{
				if (States.Count == 0)
					return VcaConfigStateEnum.Uninitialized;
				return States.Last();
			}
		}

		public ConfigHelper Vca
		{
			// Delegates to the current video object; when no video object exists it returns null.
			get
			{
				if (m_liveVideo != null) return m_liveVideo.Vca;
				return null;
			}
		}

		#endregion

		#region IPropertyPanel 

        /// <inheritdoc />
        public void SetValue(string id, object val, ValueOptions vo = null)
		{
			// Values that are not a LiveVideoConfig are ignored. The accepted one is cached in
			// m_config for VCAConfig and OnConnectionStateChanged.
			if (Vca == null)
				return;

			if (!(val is LiveVideoConfig lvc))
				return;

			m_config = lvc;

			Vca.SupportVcaConfig = lvc.SupportVcaConfig;

			Vca.ViprocId = 0;
			Vca.VcaConfigDetectorMode = lvc.DetectorModes;

			if ((m_liveVideo != null) && (m_liveVideo.Control != null) && !m_liveVideo.Control.IsDisposed)
			{
				//Important: first set the overlay and context menu since the creation of the vca plugin depends on the overlay mode
				m_liveVideo.OverlayMode = lvc.OverlayMode;
				m_liveVideo.ContextMenuEnabled = lvc.ContextMenuEnabled;

				if (m_liveVideo is LiveVideo)
					(m_liveVideo as LiveVideo).EnableInWinPTZ = true;
			}

			// Unsubscribing first keeps repeated SetValue calls from attaching the handler more
			// than once.
			Vca.vcaStateChanged -= OnConnectionStateChanged;
			Vca.vcaStateChanged += OnConnectionStateChanged;

			// Assigned before the reload, download or external-config decision below.
			Vca.ExternalConfiguration = lvc.ByteConfig;

			// Example: helper on plugin 3 and config asking for plugin 5 gives true. It is
			// computed before SetPluginID changes the ID, and success is false whenever the helper
			// was not connected.
			var recreatePlugin = Vca.PluginId != lvc.PluginID;
			var isValid = Vca.IsConnected;
			var success = Vca.SetPluginID(lvc.PluginID) && isValid;
			var wasValidAndStillConnectedDisconnect = false;

			// Not connected: only Connect is called, and no reload happens unless recreatePlugin
			// is still true from the ID comparison. Failed states: reload only if SetPluginID
			// failed, even with an unchanged ID. ConfigOk with a new ID: reload only if
			// SetPluginID failed. ConfigOk with the same ID: the config is refreshed instead.
			// Other states keep the plain ID comparison.
			if (!isValid)
			{
				Connect();
			}
			else if (ConnectionState == VcaConfigStateEnum.Disconnected ||
			         ConnectionState == VcaConfigStateEnum.CryptErr ||
			         ConnectionState == VcaConfigStateEnum.Error ||
			         ConnectionState == VcaConfigStateEnum.AuthenticationError ||
			         ConnectionState == VcaConfigStateEnum.PluginConfigFailed ||
			         ConnectionState == VcaConfigStateEnum.XMLErr)
			{
				recreatePlugin = !success;
			}
			else if (ConnectionState == VcaConfigStateEnum.ConfigOk)
			{
				if (recreatePlugin)
				{
					recreatePlugin = !success;
				}
				else
				{
					wasValidAndStillConnectedDisconnect = true;
				}
			}

			if (recreatePlugin)
			{
				Vca.ReloadPlugin(false);
			}
			else if (wasValidAndStillConnectedDisconnect)
			{
				// With analytics configuration supported, the external bytes are used if
				// UseExternalConfig accepts them, otherwise the config is downloaded. Without
				// support, only the display plugin is attached.
				if (Vca.SupportVcaConfig)
				{
					if (!Vca.UseExternalConfig())
					{
						Vca.DownloadConfig();
					}
				}
				else
				{
					Vca.AttachDisplayPlugin();
				}
			}

			// Set last so it applies after any reload or download started above.
			Vca.VcaDisplayModes = lvc.VcaDisplayModes;
		}

		#endregion


		#region Resize 

		/// <summary>
		/// Only while the video sits in this panel, not in the floating dialog. Example: a 640x360
		/// video with a 40 high bar sizes the panel to 640x400.
		/// </summary>
		private void OnLiveVideoSizeChanged(object sender, EventArgs e)
		{
			if (m_liveVideo.Control.Parent == this)
			{
				Width = m_liveVideo.Control.Width;
				lastButtonHeight = m_videoButtons != null ? m_videoButtons.Height : 0;
				Height = m_liveVideo.Control.Height + lastButtonHeight;
			}
		}
		/// <summary>
		/// Applies only the change in bar height. Example: the bar grows from 40 to 64, so the
		/// panel grows by 24 from 400 to 424.
		/// </summary>
		private void OnButtonsSizeChanged(object sender, EventArgs e)
		{
			if (m_liveVideo.Control.Parent == this)
			{
				int height = m_videoButtons != null ? m_videoButtons.Height : 0;
				Height += height - lastButtonHeight;
				lastButtonHeight = height;
			}
		}
		#endregion

		#region Options 

		/// <summary>
		/// Sets whether the entire metadata should be sent.
		/// </summary>
		/// <param name="options"></param>
		private void SetVideoOptions(Dictionary<string, string> options)
		{
			if (Vca == null)
				return;
			if (options != null)
			{
				// Each option is applied on its own, and a failing one is swallowed so the rest
				// are still applied; null options do nothing.
				foreach (KeyValuePair<string, string> option in options)
				{
					try
					{
						Vca.Config.SetOption(option.Key, option.Value);
					}
					catch (Exception)
					{
					}
				}
			}
		}
		#endregion

		public void ConfigureVideoButtons()
		{
			bool showPTZ = false;

			IDevice device = GetDevice();
			if (device != null)
			{
				// ONVIF-typed PTZ cameras are excluded here, but any device with a non-null
				// OnvifDeviceClass shows PTZ anyway.
				showPTZ = device.IsPTZCamera && device.Type != DeviceType.CameraOnvif;

				if (device.OnvifDeviceClass != null)
					showPTZ = true;
			}

			// Goes through PtzButton so the bar and an existing LiveVideo are updated together.
			PtzButton = showPTZ;
		}

		/// <summary>
		/// Passed to VideoButtons as a delegate. Like GetDevice, it sets m_videoInput from the
		/// chosen camera.
		/// </summary>
		public ISubDevice GetCamera()
		{
			IIoTarget target = m_parent.Info.IDynParentControl.IResourceView.Targets;
			ISubDevice camera = null;
			if (target.SelectionMode == TargetMode.VideoInputs)
			{
				// take the 1st camera from the list of selected cameras, but not the current selected or focused camera
				camera = target.Cameras.FirstOrDefault();
			}

			if (target.SelectionMode == TargetMode.Devices)
			{
				IDevice device = target.Devices.FirstOrDefault();
				if (device != null)
				{
					// show first camera and activate double click
					camera = device.Camera.FirstOrDefault().Value;
				}
			}

			m_videoInput = camera != null ? camera.ID : 1; // The ID is the correct VideoInput number. The loop index is 0 based.

			return camera;
		}

		public IDevice GetDevice()
		{
			// Null when any link from the parent to the resource view is missing; m_videoInput is
			// then left unchanged.
			if (m_parent?.Info?.IDynParentControl?.IResourceView == null)
				return null;

			var target = m_parent.Info.IDynParentControl.IResourceView.Targets;
			IDevice device = null;
			ISubDevice camera = null;

			if (target.SelectionMode == TargetMode.VideoInputs)
			{
				camera = target.Cameras.FirstOrDefault();
				if (camera != null)
				{
					device = camera.Device;
				}
			}

			if (target.SelectionMode == TargetMode.Devices)
			{
				device = target.Devices.FirstOrDefault();
				if (device != null)
				{
					camera = device.Camera.FirstOrDefault().Value;
				}
			}

			m_videoInput = camera != null ? camera.ID : 1; // The ID is the correct VideoInput number. The loop index is 0 based.
			// The selected device is passed through LiveVideoTools.LiveVideoDevice before being
			// returned, so callers get that result rather than the raw selection.
			return LiveVideoTools.LiveVideoDevice(device);
		}

		public void Reset()
		{
			// After this, VCAConfig returns null outside ConfigOk, and the helper no longer
			// carries the previous bytes.
			m_config = null;
			if (Vca != null)
				Vca.ExternalConfiguration = null;
		}

		private void AttachVideoEvents()
		{
			if (Vca != null)
			{
				//we want to forward all events to the dyn control including closed ones
				//stateChanged but not changed callback
				Vca.vcaStateChanged += OnConnectionStateChangedLocal;
			}

			if (m_liveVideo == null)
				return;

			m_liveVideo.doubleClicked += OnDoubleClick;
			m_liveVideo.videoStatusChanged += OnVideoStatusChanged;
			m_liveVideo.Control.SizeChanged += OnLiveVideoSizeChanged;
			m_liveVideo.Control.MouseDoubleClick += MouseDoubleClickSnapshotView;
		}

		/// <summary>
		/// Reads the helper and control from the current m_liveVideo, so it has to run before that
		/// field points to another video object.
		/// </summary>
		private void RemoveVideoEvents()
		{
			if (m_liveVideo == null)
				return;
			var oldvca = m_liveVideo.Vca;
			if (oldvca != null)
				oldvca.vcaStateChanged -= OnConnectionStateChangedLocal;

			m_liveVideo.doubleClicked -= OnDoubleClick;
			m_liveVideo.videoStatusChanged -= OnVideoStatusChanged;
			var oldcontrol = m_liveVideo.Control;
			if (oldcontrol != null)
			{
				oldcontrol.SizeChanged -= OnLiveVideoSizeChanged;
				oldcontrol.MouseDoubleClick -= MouseDoubleClickSnapshotView;
			}
		}

		/// <summary>
		///     Initializes the ActiveX Control ipCamViewer when the parent control has been assigned.
		/// </summary>
		private void InitLiveVideoControl(bool withContextMenu=true)
		{
            // Also sets m_videoInput, which the cache lookup below needs.
            if (GetDevice() == null)
                return;

            // The profile and protocol chosen in the bar, or empty strings without a bar, are part
            // of the cache key together with device, input and stream.
            string profile = "";
            string protocol = "";
            if (m_videoButtons != null)
            {
                if (m_videoButtons.m_comboBoxProfile != null)
                {
                    profile = m_videoButtons.m_comboBoxProfile.ValueString;
                }

                if (m_videoButtons.m_comboBoxProtocol != null)
                {
                    protocol = m_videoButtons.m_comboBoxProtocol.ValueString;
                }
            }

            // A cached video already hosted here only needs refitting. When there is no cached
            // video and the current one is hosted here, nothing is rebuilt.
            var oldLiveVideo = LiveVideoCache.Instnace.Get(this, GetDevice(), m_videoInput, m_stream, profile, protocol);
			var oldLVCreated = false;
			if (oldLiveVideo != null)
			{
				oldLiveVideo.FreezeWithVCA = true;

				m_liveVideo = oldLiveVideo;
				oldLVCreated = true;

				if (oldLiveVideo.Control != null)
				{
					if (oldLiveVideo.Control.Parent == this)
					{
						FitVideoSize(oldLiveVideo);
						return;
					}
				}
			}

			//in a floating window we assume already everything initialized
			if ((oldLiveVideo == null) && (m_liveVideo != null) &&
			    ((m_liveVideo.Control.Parent == this) || ((m_dialog != null) && !m_liveVideo.Control.IsDisposed)))
				return;

			// Removes the bar too; it is added back below when buttons are enabled.
			Controls.Clear();

			if ((m_liveVideo == null) || m_liveVideo.Control.IsDisposed)
			{
				// MPEG (the H.264 stream) gets a LiveVideo, every other encoder a SnapshotView. Initialize forces
				// JPEG when the media feature is missing.
				if (m_monitorEncoder == MonitorEncoder.MPEG)
					m_liveVideo = new LiveVideo(m_parent.Info.Sync,
						m_parent.Info.IDynParentControl.IResourceView.Targets.FirstCamera(), m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig);
				else
					m_liveVideo = new SnapshotView(m_parent.Info.Sync,
						m_parent.Info.IDynParentControl.IResourceView.Targets.FirstCamera());

				oldLVCreated = false;
			}
			else if (m_liveVideo.Vca != null)
			{
				// Events were detached while the video was frozen or reused, so its current state
				// is recorded directly to keep ConnectionState accurate.
				States.Add(m_liveVideo.Vca.ConnectionState);
			}


			//really bad circular dependency ;-) but no other way to initially open it without raising exceptions
			if (m_liveVideo is LiveVideo video)
				video.SetPtz(m_ptz);

			m_liveVideo.Control.Dock = DockStyle.Top;

			m_liveVideo.ContextMenuEnabled = withContextMenu;

			AttachVideoEvents();


			try
			{
				Controls.Add(m_liveVideo.Control);

				if (m_videoButtonsEnabled)
				{
					if (m_videoButtons == null)
					{
						// The bar is created once and reused; later calls only re-add it and
						// resend the modes.
						m_videoButtons = new VideoButtons(m_liveVideo, GetCamera);
						m_videoButtons.Dock = DockStyle.Bottom;
						m_videoButtons.onAction += Buttons_onAction;
						m_videoButtons.SizeChanged += OnButtonsSizeChanged;
					}
					Controls.Add(m_videoButtons);
					
					//In case the device changed in another configmanager
					m_videoButtons.SetModes(PtzButton, TimeLine, StreamSelector, Recording, Export, Delete, OpenFile);
					
					//The state is automatically determined by the timelinecontrol
					m_videoButtons.Stream = m_liveVideo.Stream;
				}
				FitVideoSize(m_liveVideo);
				// For a cached video, clearing m_lastSize makes the second fit compare against an
				// empty size, so the panel is always invalidated and repainted.
				if (oldLVCreated)
				{
					//the m_lastsize is still correct since it referes to the window size which did not change
					if (!m_liveVideo.VideoResolution.IsEmpty)
					{
						m_lastSize = Size.Empty;
						FitVideoSize(m_liveVideo);
						m_lastSize = new Size(m_liveVideo.Control.Width, m_liveVideo.Control.Height);
					}
				}
			}
			catch (Exception e1)
			{
				// Failures while building the panel are only logged, so the panel can be left
				// without buttons or without a fitted size.
				CmLog.Log(LoggingCategory.Error, e1.Message);
			}
		}

		#region VideoButtonsActions

		private void Buttons_onAction(VideoButtons.Actions targetAction)
		{
			// Taken once so every case works on the same video object.
			var video = m_liveVideo;
			if (video == null)
				return;

			switch (targetAction)
			{
				//step 1 of 2, OnVideoStatusChanged handles step 2
				case VideoButtons.Actions.SwitchToFloating:
					ShowAsForm();
					break;

				case VideoButtons.Actions.SwitchToDocked:
					//A dialog is alread there so we close it
					if (m_dialog != null)
						m_dialog.Close();

					break;

				// From the docked panel this first opens the dialog, then maximizes it; SetSize is
				// skipped if no dialog could be created.
				case VideoButtons.Actions.Maximize:
					// If from embedded page, transfer to dialog
					if (m_dialog == null)
						ShowAsForm();

					if (m_dialog != null)
						m_dialog.SetSize(true);

					break;

				case VideoButtons.Actions.ShowPTZ:
					if (video is LiveVideo)
						(video as LiveVideo).ShowCameraControlDialog();
					break;

				case VideoButtons.Actions.SetStandardSize:
					if (m_dialog != null)
					{
						m_dialog.SetSize(false);
					}

					break;

				case VideoButtons.Actions.Play:
					video.FreezeFrame = false;

					break;

				case VideoButtons.Actions.Pause:
					video.FreezeFrame = true;

					break;

				// Audio toggles apply only to LiveVideo; a SnapshotView ignores them.
				case VideoButtons.Actions.AudioSwitchOn:
					if (video is LiveVideo)
						(video as LiveVideo).DecodeAudio = true;

					break;

				case VideoButtons.Actions.AudioSwitchOff:
					if (video is LiveVideo)
						(video as LiveVideo).DecodeAudio = false;

					break;

				case VideoButtons.Actions.Search:
					break;

				case VideoButtons.Actions.FastBackward:
					break;

				case VideoButtons.Actions.Backward:
					break;

				case VideoButtons.Actions.Forward:
					break;

				case VideoButtons.Actions.FastForward:
					break;

				case VideoButtons.Actions.StreamSwitch:
					//Handled in VideoButtons:only apply if different to allow faster switch
					break;
				
				case VideoButtons.Actions.TimeLineOn:
				case VideoButtons.Actions.TimeLineOff:
					break;
			}
		}

		#endregion

		#region Init LiveVideoControls
		public void Initialize(MonitorEncoder encoder,
		                       IDynControl parent, bool withContextMenu=true)
		{
			// Assigned to the field rather than ParentDynControl, so InitLiveVideoControl runs
			// only once, after the encoder is set.
			m_parent = parent;
			var oldLiveVideo = m_liveVideo;

			if (!Settings.Settings.MediaFeatureInstaled())
			{
				encoder = MonitorEncoder.JPEG;
			}
			m_monitorEncoder = encoder;

			// The old control is disposed, so InitLiveVideoControl builds a new video object
			// unless the cache returns one.
			if (oldLiveVideo != null)
			{
				RemoveVideoEvents();
				if (oldLiveVideo.Vca != null)
					oldLiveVideo.Vca.vcaStateChanged -= OnConnectionStateChanged;
				Controls.Remove(oldLiveVideo.Control);
				oldLiveVideo.Disconnect();
				oldLiveVideo.Control.Dispose();
			}

			InitLiveVideoControl(withContextMenu);
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// DynSnapshotViewControl
			// 
			SuspendLayout();
			BackColor = Color.LightGray;

			

			Name = "DynSnapshotViewControl";
			Size = new Size(384, 288);
			ResumeLayout(false);
		}

		#endregion

		/// <summary>
		///     Switches between FreezeFrame-Mode and normal mode.
		/// </summary>
		public void Freeze(bool on)
		{
			// Only a video hosted here is cached; a video shown in the floating dialog stays there
			// with its events attached.
			if (on)
			{
				//Since we will have multible objects we can close them in a cache
				if ((m_liveVideo != null) && (m_liveVideo.Control.Parent == this))
				{
					RemoveVideoEvents();
					LiveVideoCache.Instnace.Cache(this, m_liveVideo, m_videoInput);
					if (m_liveVideo is LiveVideo)
						(m_liveVideo as LiveVideo).CloseCameraControlDialog();
				}
			}
			else
			{
				// May pick up the video cached by Freeze(true). The bar is then pointed at
				// whichever video object resulted and set back to playing.
				InitLiveVideoControl();

				// We want to see a current frame
				if (m_liveVideo != null)
				{
					m_liveVideo.FreezeFrame = false;
					if (!m_liveVideo.VideoResolution.IsEmpty)
					{
						m_lastSize = Size.Empty;
						FitVideoSize(m_liveVideo);
					}
				}

				if (m_videoButtons != null)
				{
					m_videoButtons.SetVideoControl(m_liveVideo);
					m_videoButtons.Freeze(false);
					m_videoButtons.SetPlaybackActive(true);
				}
			}
		}

		/// <summary>
		/// Releases the ressources the Snapshot viewer control has allocated.
		/// Here: Release the Cam ressources
		/// </summary>
		public void Cleanup()
		{
			// The unsubscribe and disconnect failures are swallowed so m_videoButtons.Cleanup
			// still runs.
			m_snapshotView?.Cleanup();

			//we might crash sometimes if we don't do an unregister here!
			try
			{
				RemoveVideoEvents();
				m_liveVideo?.Disconnect();
			}
			catch (Exception)
			{
			}

			m_videoButtons?.Cleanup();
		}

		private void MouseDoubleClickSnapshotView(object sender, MouseEventArgs e)
		{
			OnDoubleClick();
		}

		private void OnDoubleClick()
		{
			// Ignored when double-click is disabled, an analytics object is selected or the frame
			// is frozen. With a dialog open in JPEG mode, the snapshot is reconnected before the
			// dialog handles the click. Without a dialog, the video is popped out.
			if (!m_enableDoubleClick)
				return;

			if (m_graphicObjectSelected)
				return;

			//in case freeze frame is enabled we disable the doubleclick
			if (m_liveVideo != null && m_liveVideo.FreezeFrame)
				return;
            if (m_dialog != null)
			{
				if (m_monitorEncoder == MonitorEncoder.JPEG)
				{
					var device = GetDevice(); //Has side effects to properly set m_videoInput

					if (device != null && device.Camera.TryGetValue(m_videoInput, out var camera))
						m_liveVideo.Connect(camera, new Url(device.GetSnapshotURL(m_videoInput)));
				}

				m_dialog.OnDoubleClick();
			}
			else
			{
				ShowAsForm();
			}
		}

		/// <summary>
		/// Creates/Sets up the form for a single video
		/// </summary>
		private void ShowAsForm()
		{
			// Only runs while the video is hosted in this panel. The bar moves into the dialog and
			// is returned by DialogClosed.
			if ((m_liveVideo?.Control != null) && (m_liveVideo.Control.Parent == this))
			{
				m_dialog = new SingleVideoDialog(true, m_liveVideo);
				m_dialog.FormClosed += DialogClosed;
				m_dialog.fullScreenModeChanged += SetButtonSatusFromDialog;

				// this sets the video buttons to the form (m_videoButtons.Dock = DockStyle.Fill;)
				if (m_videoButtons != null)
					m_dialog.ShowPlayerNavigation(m_videoButtons);

				m_dialog.Show();
			}
		}

        private void SetButtonSatusFromDialog()
        {
			if (m_liveVideo == null)
				return;
			// First flag: a dialog exists and is borderless. Second flag: the video control is
			// hosted outside this panel.
			var lvisembeded = (m_dialog != null) && (m_dialog.FormBorderStyle == FormBorderStyle.None);
			var liveVideoHastParent = m_liveVideo.Control.Parent != this;
			// Dialog is not always null and can point to dispoed objects here
			m_videoButtons?.SetVideoState(lvisembeded, liveVideoHastParent);
		}

		private void DialogClosed(object sender, FormClosedEventArgs e)
		{
			// Handlers are detached and the field cleared before the bar is docked back, so a
			// later pop-out creates a fresh dialog.
			if (m_dialog != null)
			{
				m_dialog.FormClosed -= DialogClosed;
				m_dialog.fullScreenModeChanged -= SetButtonSatusFromDialog;
				m_dialog = null;
				if (m_videoButtons != null)
				{
					m_videoButtons.Dock = DockStyle.Bottom;
					Controls.Add(m_videoButtons);
				}
			}

			SetButtonSatusFromDialog();
		}

		private string GetSnapshotURL()
		{
			// Size class from panel width: 256 or less gives S, more than 700 gives XL, and 640
			// gives M. A jpegSize layout attribute overrides this choice.
			var jpegSize = "M";

			if (Width <= 256)
				jpegSize = "S";

			if (Width > 700)
				jpegSize = "XL";

			var VCD = true;

			// bool.TryParse sets VCD to false when the attribute is not a valid boolean, so only a
			// missing attribute keeps the default true.
			if (m_parent.Info.ConfigXmlNode.Attributes.TryGetValue("vcd", out var vcdstring))
				bool.TryParse(vcdstring, out VCD);

			if (m_parent.Info.ConfigXmlNode.Attributes.TryGetValue("jpegSize", out var jpegSizeString))
				jpegSize = jpegSizeString;

			// Null when no device resolves.
			return GetDevice()?.GetSnapshotURL(m_videoInput, jpegSize, VCD);
		}

		#region Overriden Methods

		public void Disconnect()
		{
			//Disconnect Child contolls before modifing anything
			if (m_dialog != null)
				m_dialog.Close();

			if (m_liveVideo != null)
				m_liveVideo.Disconnect();
		}

		protected override void OnResize(EventArgs e)
		{
			//ignore this
			if (Size.Width > 10000)
			{
				Size = m_lastSize;
			}

			base.OnResize(e);
			if ((m_liveVideo != null) && (m_liveVideo.Control.Parent == this))
				FitVideoSize(m_liveVideo);

			// Updated only when the width changed.
			if (m_lastSize.Width != Size.Width)
			{
				m_lastSize = Size;
			}
			//VideoButtons are docked to the bottom and we have to recompute the top
			//that's easier than converting the const Width and Height Pallete zero.
			if (m_videoButtons != null && m_liveVideo != null && m_liveVideo.Control != null)
			{
				// Places the bar directly below the video and keeps it above the video in z-order.
				m_videoButtons.Top = m_liveVideo.Control.Bottom;
			}

			//m_videoButtons needs to be always visible
			m_videoButtons?.BringToFront();
			m_videoButtons?.Invalidate();
		}

		#endregion

		#region ConnectionState

		private void OnConnectionStateChangedLocal(VcaConfigStateEnum state)
		{
			States.Add(state);
		}

		/// <summary>
		///     Listening to the ipCamViwer control's connection state.
		/// </summary>
		/// <param name="obj"></param>
		private void OnConnectionStateChanged(PhotonFlowLib.VcaConfigStateEnum obj)
		{
			if ((obj == VcaConfigStateEnum.ConfigOk))
			{
				lock (this)
				{
					// Under the VCAConfig lock: ignored without a parent, while frozen, or before
					// SetValue supplied a config. Otherwise it applies the options, tells the
					// parent a value arrived and reapplies the display modes.
					if ((m_parent == null) || (m_parent.State == ControlState.Freeze) || m_config == null)
						return;

					SetVideoOptions(m_config.Options);
					m_parent.SendEventValueReceived();

					//That we redraw everthing when a new config is received
					if (Vca != null)
					{
						Vca.VcaDisplayModes = m_config.VcaDisplayModes;
					}
				}
			}
			else if (obj == VcaConfigStateEnum.Error)
			{
				m_parent.AddErrorMessage("Cannot connect");
			}
		}

		#endregion

		#region onVideoStatusChanged

		private void OnVideoStatusChanged(ILiveVideo source, _ICameoEvents_VideoStatusEvent e)
		{
			if (source.VideoResolution.IsEmpty)
			{
				return;
			}

			if ((m_dialog != null) || (e.status != VideoStatusEnum.VideoStreamInfoCome))
			{
				// Example: 1280x720 rounds to 1.78, and a last size of 640x360 also rounds to
				// 1.78, so the event is ignored.
				var actRatio = (double) source.VideoResolution.Width / source.VideoResolution.Height;
				if (!m_lastSize.IsEmpty)
				{
					//No Resizing when the side is unavailable and we have the final aspect ratio
					if ((m_parent != null) && (source.Control != null) &&
					    (m_parent.Info.IDynParentControl is FormsDynTabPage activePage) &&
					    (source.Control.Height > (int) (activePage.TabPage.Height * 0.9)))
					{
						m_lastSize = Size.Empty;
					}

					var lastRatio = (double) m_lastSize.Width / m_lastSize.Height;
					if (Math.Round(actRatio, 2) == Math.Round(lastRatio, 2))
						return;
				}
			}

			//double click maximised the video control and refitting the size when the min <--> max trigger even fires destroys the first maximized setting
			if ((e.status != VideoStatusEnum.VideoPlaying) || m_lastSize.IsEmpty ||
			    (m_lastSize.Width != source.Control.Width) || (m_lastSize.Height != source.Control.Height))
			{
				FitVideoSize(source);
				// A refit can change the width class of the snapshot URL, so JPEG mode reconnects,
				// but only when the URL changed and the camera input exists.
				if (m_monitorEncoder == MonitorEncoder.JPEG)
				{
					var snapshotUrl = new Url(GetSnapshotURL());
					var device = GetDevice();

					if (!m_liveVideo.Url.Equals(snapshotUrl) &&
					    device != null && device.Camera.TryGetValue(m_videoInput, out var camera))
						m_liveVideo.Connect(camera, snapshotUrl);
				}
			}

			m_lastSize = source.Control.Size;

			m_videoButtons?.SetPlaybackActive(!m_liveVideo.FreezeFrame);
		}
		#endregion

		#region FitVideoSize
		private void FitVideoSize(ILiveVideo video)
		{
			// Available width starts from the parent's width, or the MaxWidth value without a
			// parent. A width of exactly ushort.MaxValue is replaced by the tab page width.
			var parentWidth = Parent != null ? Parent.Width : m_maxwidth;

			if (parentWidth == ushort.MaxValue && m_parent != null)
			{
				parentWidth = (m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Width;
			}

			if (Parent != null)
			{
				if (Parent is TableLayoutPanel)
				{
					TableLayoutPanel tableLayoutPanel = Parent as TableLayoutPanel;
					try
					{
						// In a table the width is the sum of the spanned columns. Example: column
						// 1 with span 2 and column widths 100, 300, 200 gives 500. Errors keep the
						// earlier width.
						TableLayoutPanelCellPosition c = tableLayoutPanel.GetCellPosition(this);
						int colSpan = tableLayoutPanel.GetColumnSpan(this);
						int width = 0;
						for (int i = c.Column; i < c.Column + colSpan; i++)
						{
							if (i >= 0)
								width += tableLayoutPanel.GetColumnWidths()[i];
						}

						parentWidth = width;
					}
					catch
					{
						// fail silently
					}
				}

				if (m_parent != null)
				{
					// The width is capped at the tab page width, then reduced by this control's
					// padding and margin.
					if (parentWidth > (m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Width)
					{
						parentWidth = (m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Width;
					}
				}

				parentWidth -= Padding.Left + Padding.Right + Margin.Left + Margin.Right;
			}

			// MaxHeight here may be the page-derived value when m_maxheight holds the
			// PageMaxHeight marker.
			LiveVideoTools.FitSize(video, parentWidth, MaxHeight, m_maxwidth);

			///if height changes, it means the technical range has changed which needs to redraw controls
			if (m_lastSize.Height != video.Control.Height || m_lastSize.Width != video.Control.Width)
			{
				Invalidate();
				Refresh();
			}

			m_lastSize = new Size(video.Control.Width, video.Control.Height);
		}

		#endregion

		void IDynSnapshotViewControl.Hide()
		{
			//Avoid naming conflics with ehs
			Hide();
		}



		private static LiveVideoConfig DisplayConfig = new LiveVideoConfig 
        {
                                                        SupportVcaConfig = false,
                                                        OverlayMode = OverlayModeEnum.OVERLAY_MODE_MASK,
                                                        DetectorModes = VcaConfig.DetectorModes.AnalyticsDefault,
                                                        VcaDisplayModes = VcaDisplayModesEnum.None,
                                                        ContextMenuEnabled = true,
                                                        ByteConfig = null,
                                                        PluginID = 0 };

		private void ConnectIfSuccessful(bool successfull)
		{
			if (successfull)
				Connect();
		}
		private void ReconnectIfSuccessful(bool successfull)
		{
			if (successfull)
				Connect();
		}
	}
}
