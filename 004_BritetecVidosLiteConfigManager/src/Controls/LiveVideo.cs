/*
 * Hosts an ActiveX video display (AxCameo) inside a user control and drives one live camera
 * connection through it. The Connect overloads record the camera, URL, stream and device class,
 * then start an asynchronous connect whose result is handled in OnConnectResult. Disconnect tears
 * down video, audio, display events and the device proxy in that order. Freezing, audio volume and
 * the Vca helper are kept in step with the connection through shared flags such as m_tryToConnect,
 * m_firstFrameWasSet and m_setFreezeFrame. On error the video is hidden and a rendered bitmap is
 * shown in a picture box, and a context menu and camera-control dialog expose audio, freeze and
 * PTZ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;
using AxPhotonFlowLib;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.ToolStrip;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using GalvoBex = Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  public partial class LiveVideo : UserControl, ILiveVideo
  {
    /// <summary>
    /// Routes every message from this control to the LiveVideo logging category, so all connect,
    /// audio and snapshot traces can be filtered together.
    /// </summary>
    static internal void Log(String msg)
    {
      CmLog.Log(LoggingCategory.LiveVideo, msg);
    }

    #region Member Variables
    #region Rcpp based
    private ConfigHelper m_vca;
    public ConfigHelper Vca { get { return m_vca; } }
    #endregion

    /// <summary>
    /// Sub-device last passed to SetVideoInput; it is compared against the next camera to decide
    /// whether VideoInputChanging fires.
    /// </summary>
    internal ISubDevice m_camera = null;

    public Control Control { get { return this; } }

    private Url m_url;
    public Url Url { get { return m_url; } private set { m_url = value; } }

    /// <summary>
    /// Index of the camera's video input on the device proxy; the same index also selects the audio
    /// input in ConnectAudioStream.
    /// </summary>
    private int m_videoInput;
    private int m_stream;

    internal SystemConfig.ISystemConfig SystemConfig;

    /// <summary>
    /// True while an asynchronous connect is pending; Connect returns early while it is set, and
    /// OnConnectResult clears it.
    /// </summary>
    bool m_tryToConnect;
    bool m_decodeAudio;
    bool m_hasRecording;
    bool m_contextMenuEnabled;
    DeviceClassType m_deviceClassType;
    string m_progID;
    /// <summary>
    /// Requested freeze state; m_setFreezeFrame records that it still has to be applied once a
    /// first frame exists.
    /// </summary>
    bool m_freezeFrame;
    bool m_freezeWithVCA;
    bool m_setFreezeFrame;
    // after the first frame appeared we can "freeze/unfreeze" with no flickering
    bool m_firstFrameWasSet;
    // it seems like we can kill the control in OnConnect(), which causes
    // a crash as soon as we setVideoSream and get camera controller.
    bool m_disposed;
    string m_onvifMediaProfileToken;
    private bool m_firstConnect;

    private ICameraController m_ptzController;
    private IDeviceConnector m_deviceConnector;
    private _IDeviceConnectorEvents_Event m_deviceConnectorEvents;
    private IDeviceProxy m_deviceProxy;
    private _IDeviceProxyEvents_Event m_deviceProxyEvents;
    private ICameo m_cameo;

    /// <summary>
    /// Guards against attaching the display's mouse and status handlers twice across repeated
    /// Connect calls; Disconnect resets it after detaching them.
    /// </summary>
    private bool m_axCameoEventsSubscribed = false;
    private AxCameo m_axCameo;

    private IDataStream m_ds;

    #region Audio
    private IAudioReceiver m_audioReceiver;
    private IDataStream m_audioStream;
    #endregion

    #region Recording
    private IMediaFileWriter m_mediaFileWriter;
    private _IMediaFileWriterEvents_Event m_mediaFileWriterEvents;
    #endregion

    private Britetec.VidosLite.ConfigManager.Dialogs.CameraControlDialog m_cameraControlDialog;
    private ContextMenuStrip m_menu;
    private ToolStripMenuItem m_menuItemAudio;
    private ToolStripMenuItem m_menuFreezeVideo;
    private ToolStripMenuItem m_ptz;
    private PictureBox m_pictureBoxBackground;
    private Bitmap m_errorBitmap;

    private System.ComponentModel.Container components = null;
    #endregion

    #region Events
    /// <summary>
    /// Raised with the display's video status, for example re-raised as Connected when Connect
    /// finds an existing connection.
    /// </summary>
    public delegate void VideoStatusChanged(ILiveVideo source, _ICameoEvents_VideoStatusEvent e);
    public event VideoStatusChanged videoStatusChanged;
    public event Action doubleClicked;
    /// <summary>
    /// Carries true while video is playing and false when frozen or disconnected.
    /// </summary>
    public event Action<bool> playbackChanged;
    public event Action<bool> onDecodeAudioClicked;
    #endregion

    /// <summary>
    /// Builds the display and a hidden background picture box, both filling a 384x216 control. The
    /// picture box only becomes visible through SetPictureAsError or LockScreen.
    /// </summary>
    private void InitializeComponent()
    {
      new ComponentResourceManager(typeof(LiveVideo));
      m_axCameo = new LiveVideoCameo();
      m_pictureBoxBackground = new PictureBox();
      ((ISupportInitialize)(m_axCameo)).BeginInit();
      SuspendLayout();
      // 
      // m_display
      // 
      m_axCameo.Dock = DockStyle.Fill;
      m_axCameo.Enabled = true;
      m_axCameo.Location = new Point(0, 0);
      m_axCameo.Margin = new Padding(0);
      m_axCameo.Padding = new Padding(0);
      m_axCameo.Name = "m_display";
      m_axCameo.Size = new Size(384, 216);
      m_axCameo.TabIndex = 1;
      // 
      // m_pictureBoxBackground
      // 
      m_pictureBoxBackground.Location = new Point(62, 128);
      m_pictureBoxBackground.Name = "m_pictureBoxBackground";
      m_pictureBoxBackground.Size = new Size(100, 50);
      m_pictureBoxBackground.SizeMode = PictureBoxSizeMode.AutoSize;
      m_pictureBoxBackground.TabIndex = 2;
      m_pictureBoxBackground.TabStop = false;
      m_pictureBoxBackground.Visible = false;
      // 
      // LiveVideo
      // 
      BorderStyle = BorderStyle.FixedSingle;
      Controls.Add(m_pictureBoxBackground);
      Controls.Add(m_axCameo);
      Name = "LiveVideo";
      Size = new Size(384, 216);
      Margin = new Padding(0);
      Padding = new Padding(0);
      Load += new EventHandler(LiveVideo_Load);
      try
      {
        Resize += new EventHandler(LiveVideo_Resize);
        ((ISupportInitialize)(m_axCameo)).EndInit();
      }
      catch (Exception x) { Log("LiveVideo.EndInit(): " + x); }
      ResumeLayout(false);
      PerformLayout();
    }

    #region LiveVideoCameo
    /// <summary>
    /// Display subclass that sets the video background picture as soon as the ActiveX interfaces
    /// are attached.
    /// </summary>
    private sealed class LiveVideoCameo : AxCameo
    {
      #region Protected methods
      protected override void AttachInterfaces()
      {
        base.AttachInterfaces();

        // The ActiveX object may not be in a usable state yet, so background-picture failures are
        // logged and the control still comes up.
        try
        {
          BackgroundPicture = IxdalinToolStripColorTable.VideoBackgroundPicture;
        }
        catch (AxHost.InvalidActiveXStateException x)
        {
          Log("LiveVideo.AttachInterfaces(): background picture " + x.Message);
        }
        catch (COMException x)
        {
          Log("LiveVideo.AttachInterfaces(): background picture " + x.Message);
        }
      }
      #endregion
    }
    #endregion

    #region Public properties
    #region Control overrides
    #endregion

    #region ILiveVideo
    /// <summary>
    /// When true, a freeze also freezes the VCA overlay (see SetFreezeFrame).
    /// </summary>
    public bool FreezeWithVCA { set { m_freezeWithVCA = value; } }
    public OverlayModeEnum OverlayMode { set { this.Cameo.OverlayMode = value; } }
    public bool EnableInWinPTZ { set { this.Cameo.EnableInWinPTZ = value; } }

    /// <summary>
    /// get the current resolution of the video stream as width x height (combined)
    /// </summary>
    public Size VideoResolution
    {
      // Reads width and height from the display each time; nothing is cached here.
      get { 
        return new Size(Cameo.VideoResolutionWidth, Cameo.VideoResolutionHeight); 
      }
    }

    public short VideoResolutionWidth
    {
      get
      {
        return this.Cameo.VideoResolutionWidth;
      }
    }

    /// <summary>
    /// gets the video resolution height
    /// </summary>
    public short VideoResolutionHeight
    {
      get
      {
        return this.Cameo.VideoResolutionHeight;
      }
    }

    /// <summary>
    ///  Save the current image
    /// </summary>
    /// <param name="path">a path where to save the image</param>
    /// <returns>true if succeeded</returns>
    public async Task<bool> SaveSnapshot(string path)
    {
      // Sets the capture format to automatic and forces alarms, rules and change-detection maps
      // and polygons into the overlay so they appear in the saved image. It then tries
      // CaptureSingleFrame up to 30 times, waiting 100 ms after each attempt, and restores the
      // previous display mode before returning.
      bool capturedSingleFrame = false;

      if (this.Cameo == null)
      {
        return false;
      }

      this.Cameo.CaptureFormat = ImageFormatEnum.ImageFormat_Auto;
      // make sure the VCA overlay is rendered even if VCA is disabled/not running
      var lastdisplaymode = ((IVcaConfig)this.Cameo.VcaConfig).DisplayMode;
      ((IVcaConfig)this.Cameo.VcaConfig).DisplayMode = (VcaDisplayModesEnum)((int)VcaDisplayModesEnum.VcaDisplayMode_ShowAlarms |
                                                               (int)VcaDisplayModesEnum.VcaDisplayMode_ShowRules |
                                                               (int)VcaDisplayModesEnum.VcaDisplayMode_ShowChangeDetectionMaps | 
                                                              (int)VcaDisplayModesEnum.VcaDisplayMode_ShowChangeDetectionPolygons);


      // The post-increment makes the condition true for retry 0 through 29, so 30 attempts of
      // about 100 ms each give the roughly 3 s limit. A capture that throws counts as a failed
      // attempt.
      int retry = 0;
      while (!capturedSingleFrame && (retry++ < 30)) // try for up to 3s to capture snapshot
      {
        try
        {
          capturedSingleFrame = this.Cameo.CaptureSingleFrame(path);
        }
        catch (Exception ex)
        {
          LiveVideo.Log("LiveVideo.CaptureSingleFrame failed: " + ex.Message);
          capturedSingleFrame = false;
        }
        // The delay also runs after a successful attempt, so the method returns about 100 ms after
        // the capture.
        await Task.Delay(100);
      }

      ((IVcaConfig)this.Cameo.VcaConfig).DisplayMode = lastdisplaymode;

      return capturedSingleFrame;
    }

    /// <summary>
    /// Creates the "camera control" menu item lazily on the first enable and only toggles Enabled
    /// afterwards. While the dialog is open the item is disabled rather than removed.
    /// </summary>
    public void SetPtz(bool enabled)
    {
      //Set the PTZ menu item
      if (enabled && m_ptz == null)
      {
        m_ptz = new ToolStripMenuItem();
        m_ptz.Text = LiveVideoDialog.CameraControl;
        m_ptz.Click += (o, a) => ShowCameraControlDialog();
        m_menu.Items.Add(m_ptz);
      }

      if (m_ptz != null)
      {
        m_ptz.Enabled = enabled;
      }
    }

    public int VideoInput { get { return m_videoInput; } }
    public int Stream { get { return m_stream; } }

    /// <summary>
    /// Casts the ActiveX object to ICameo once and caches it. Returns null only while m_axCameo is
    /// null.
    /// </summary>
    public ICameo Cameo
    {
      get
      {
        if (m_axCameo != null && m_cameo == null)
        {
          m_cameo = (ICameo)m_axCameo.GetOcx();
        }
        return m_cameo;
      }
    }
    public AxCameo AxCameo { get { return m_axCameo; } }

    public bool HasRecording
    {
      set
      {
        m_hasRecording = value;
      }
    }

    /// <summary>
    /// Maps true to volume 100 and false to 0 on the current audio stream. The stored flag changes
    /// even without a stream, and AddAudioStream reapplies it when a stream arrives.
    /// </summary>
    public bool DecodeAudio
    {
      get { return m_decodeAudio; }
      set
      {
        m_decodeAudio = value;
        int v = 0;
        if (value)
        {
          v = 100;
        }
        else
        {
          v = 0;
        }

        try
        {
          // Writes the volume only when it differs, avoiding a COM call on every toggle.
          if (m_audioStream != null && m_audioStream.Volume != v)
          {
            m_audioStream.Volume = v;
          }
        }
        catch (COMException x)
        {
          LiveVideo.Log("LiveVideo.DecodeAudio failed: " + x.Message);
        }
      }
    } // DecodeAudio

    public bool ContextMenuEnabled
    {
      get { return m_contextMenuEnabled; }
      set { m_contextMenuEnabled = value; }
    }

    public string ProgID { set { m_progID = value; } }

    public DeviceClassType DeviceClassType { set { m_deviceClassType = value; } }

    /// <summary>
    /// The SnapshotOnly restriction forces every assignment to true. Before the first frame the
    /// freeze is deferred by setting m_setFreezeFrame; afterwards it is applied at once. Rcpp
    /// devices also pass the state to Vca.
    /// </summary>
    public bool FreezeFrame
    {
      get { return m_freezeFrame; }
      set
      {
        if (Settings.Settings.Restrictions.HasFlag(Settings.Settings.RestrictionFlags.SnapshotOnly))
        {
          value = true;
        }

        m_freezeFrame = value;

        if (m_firstFrameWasSet)
        {
          SetFreezeFrame();
        }
        else
        {
          m_setFreezeFrame = true;
        }

        if (m_deviceClassType == DeviceClassType.Rcpp)
        {
          Vca.OnParentFreeze(value);
        }

        // The comparison prevents a loop with m_menuFreezeVideo_Click, which sets Checked before
        // assigning this property.
        if (m_menuFreezeVideo.Checked != value)
        {
          m_menuFreezeVideo.Checked = value;
        }
      }
    }

    /// <summary>
    /// Same visibility swap as SetPictureAsError, but shows a font glyph sized to the picture box
    /// width instead of error text.
    /// </summary>
    bool LockScreen
    {
      set
      {
        if (m_axCameo != null)
        {
          m_axCameo.Visible = !value;
        }

        if (m_pictureBoxBackground != null)
        {
          m_pictureBoxBackground.Visible = value;
        }

        if (value)
        {
          m_pictureBoxBackground.Image = IconManager.GetImageFromIxdalinFont("\ue1c8", IxdalinColors2.IxdalinDarkBlue, m_pictureBoxBackground.Width);
          UpdateControlLocation();
        }
      }
    }

    /// <summary>
    /// For Onvif, the URL suffix is stripped from the URL ID to find the device. The device's PTZ
    /// controller for the media profile token is then fetched or created, and the cached field is
    /// replaced and given the token only when the instance changes. Other classes read the
    /// controller of the video input on the device proxy. Without a device or proxy the result is
    /// null.
    /// </summary>
    public ICameraController CurrentCameraController
    {
      get
      {
        //CameraController might be zero even when we are connected, because it might not have been initialized yet.
        //Need to check every time instead of using the cached value in m_ptzController.
        if (m_deviceClassType == DeviceClassType.Onvif)
        {
          // Example: an ID of "cam1" plus suffix "_2" gives "cam1_2", and Replace restores "cam1".
          string id = m_url.ID;
          if (!string.IsNullOrEmpty(m_url.Suffix))
            id = m_url.ID.Replace(m_url.Suffix, "");

          var device = DeviceManager.GetDeviceByUrlID(id);
          if ((device != null) && (device.OnvifDeviceClass != null))
          {
            ICameraController ptzController = device.OnvifDeviceClass.GetCreatePtzController(m_onvifMediaProfileToken);
            if (ptzController != m_ptzController)
            {
              m_ptzController = ptzController;
              if (m_ptzController is OnvifPtzController)
                (m_ptzController as OnvifPtzController).MediaProfileToken = m_onvifMediaProfileToken;
            }
            return m_ptzController;
          }
        }
        else
        {
          if (m_deviceProxy == null)
            return null;

          if ((m_deviceProxy.VideoInputs.Count > 0) && (m_videoInput <= m_deviceProxy.VideoInputs.Count))
          {
            return m_deviceProxy.VideoInputs[m_videoInput].CameraController;
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Design size scaled by the Windows scale factor and truncated. For example, a WinScale of 1.5
    /// gives 792 x 445.
    /// </summary>
    public static System.Drawing.Size ControlSize16x9Medium => new Size((int)(GalvoBex.Scale.WinScale * 528), (int)(GalvoBex.Scale.WinScale * 297));
    public static System.Drawing.Size ControlSize4x3Medium => new Size((int)(GalvoBex.Scale.WinScale * 528), (int)(GalvoBex.Scale.WinScale * 432));
    #endregion
    #endregion

    /// <summary>
    /// Translates text in the "LiveVideo" context.
    /// </summary>
    public static string tr(string text)
    {
      return Translator.Translate("LiveVideo", text);
    }

    #region Private methods
    private void LiveVideo_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Disconnects the proxy and clears the field. COM failures are swallowed so teardown can
    /// continue.
    /// </summary>
    private void KillDeviceProxy()
    {
      if (m_deviceProxy != null)
      {
        try
        {
          m_deviceProxy.Disconnect();
          m_deviceProxy = null;
        }
        catch (COMException)
        {
        }
        catch (InvalidComObjectException)
        {
        }
        finally
        {
          m_deviceProxy = null;
        }
      }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Entry point for all Connect overloads. It does nothing after disposal or when MonitorEncoder
    /// is negative. It attaches display events once, prepares Vca for Rcpp and unfreezes the
    /// display. It then starts a new asynchronous connect only when no proxy exists and the URL is
    /// non-empty; otherwise it reuses the live connection.
    /// </summary>
    public void Connect()
    {
      if (m_disposed ||
        Settings.Settings.MonitorEncoder < 0)
        return;

      if (m_axCameo != null && !m_axCameoEventsSubscribed)
      {
        m_axCameo.MouseAction += new _ICameoEvents_MouseActionEventHandler(Display_MouseAction);
        m_axCameo.VideoStatus += new _ICameoEvents_VideoStatusEventHandler(Display_VideoStatus);

        m_axCameoEventsSubscribed = true;
      }

      if (m_deviceClassType == DeviceClassType.Rcpp)
      {
        //OnParentConnect() must be called before setVideoStream via ConnectAudioStream()
        Vca.OnParentConnect((IVcaConfig)this.Cameo?.VcaConfig);
      }

      this.Cameo?.FreezeFrame(false, false);

      // The flag is cleared on every call below, so audio decoding is taken from
      // Settings.EnableAudio at most once.
      if (m_firstConnect)
      {
        m_decodeAudio = Settings.Settings.EnableAudio;
      }
      m_firstConnect = false;

      // A connect is already in flight; a second ConnectAsync is not started until OnConnectResult
      // clears the flag.
      if (m_tryToConnect)
      {
        return;
      }

      // The URL protocol must pass the encryption check before any connect is attempted; on
      // failure the error bitmap replaces the video.
      if (CMSecurity.EncryptionPassed(m_url.Protocol) == CMSecurity.ConnectionReqStatus.Failed)
      {
        SetPictureAsError(tr("Security check failed"));
        return;
      }

      //check for existing m_deviceProxy because we might already be connected
      //user clicked rapidly and might not receive a connection status yet and try to connect again
      if ((m_deviceProxy == null) && (m_url.URL.Length > 0))
      {
        // A new stream has no frame yet, so a freeze that is already requested is carried into
        // m_setFreezeFrame to be applied after the first frame.
        m_firstFrameWasSet = false;
        m_setFreezeFrame |= m_freezeFrame;
        m_tryToConnect = true;
        m_url.Use(url =>
        {
          try
          {
            Log("LiveVideo.Connect: " + m_url?.ToString());
            // Only starts the connect; the proxy reaches this control later through
            // OnConnectResult. Synchronous failures are shown as the error picture.
            m_deviceConnector.ConnectAsync(url, m_progID);
          }
          catch (COMException x)
          {
            Log("LiveVideo.Connect: " + x.Message);
            m_tryToConnect = false;
            this.SetPictureAsError(x.Message);
          }
          catch (Exception ex)
          {
            Log("LiveVideo.Connect: " + ex.Message);
            m_tryToConnect = false;
            this.SetPictureAsError(ex.Message);
          }
        });
      }
      else
      {
        // Already connected: the freeze is reapplied and a Connected status is raised again so
        // listeners resynchronise without a reconnect.
        if (m_firstFrameWasSet)
        {
          if (m_freezeFrame)
          {
            SetFreezeFrame();
          }
          videoStatusChanged?.Invoke(this, new _ICameoEvents_VideoStatusEvent(VideoStatusEnum.VideoStatus_Connected, null, null));
        }
      }
    } // Connect


    /// <summary>
    /// Whole-device connect, always using camera 1, video input 1 and stream 1.
    /// </summary>
    public void Connect(IDevice device, Url url)
    {
      device.TryGetCamera(1, out ISubDevice camera);
      this.SetVideoInput(camera);
      this.m_progID = device.ProgID;
      DeviceClassType = device.DeviceClassType;
      m_url = url;
      m_videoInput = 1;
      m_stream = 1;
      Connect();
    }

    /// <summary>
    /// Sets the video input to the camera's ID and keeps the current stream. For Rcpp devices, Vca
    /// is detached first so that Connect can attach it again.
    /// </summary>
    public void Connect(ISubDevice camera, Url url, string onvifMediaProfileToken = null)
    {
      this.SetVideoInput(camera);
      m_url = url;
      this.m_progID = camera.Device.ProgID;
      m_onvifMediaProfileToken = onvifMediaProfileToken;
      DeviceClassType = camera.Device.DeviceClassType;
      m_videoInput = camera.ID;
      if (m_deviceClassType == DeviceClassType.Rcpp)
      { // VCA
        Vca.OnParentDisconnect();
      }
      Connect();
    }

    /// <summary>
    /// Raises VideoInputChanging when the device or the camera ID differs from the previous camera.
    /// The null-conditional comparisons treat a change from no camera to a camera as a change.
    /// </summary>
    private void SetVideoInput(ISubDevice camera)
    {
      if (m_camera?.Device != camera?.Device || m_camera?.ID != camera?.ID)
      {
        VideoInputChanging?.Invoke();
      }
      this.m_camera = camera;
    }

    /// <summary>
    /// An encoder of -1 keeps the previous stream. A supplied encoder is stored even when the
    /// camera is then rejected as null.
    /// </summary>
    public void Connect(ISubDevice camera, int encoder = -1)
    {
      if (encoder != -1)
        this.m_stream = encoder;

      if (camera == null || camera.Device == null)
        return;

      Connect(camera, ((IDeviceBase)camera.Device).URL, null);
    }

    /// <summary>
    /// Tears down in a fixed order: the video stream is set to null before audio is removed,
    /// display events are detached, and the device proxy is killed last.
    /// </summary>
    public void Disconnect()
    {
      //moved before return clause, as vca will always need this
      if (m_deviceClassType == DeviceClassType.Rcpp)
      { // VCA
        Vca.OnParentDisconnect();
      }

      //use proxy instead of security level, because we might not be connected yet, but did everything,
      //so that we are stuck in watching
      if (m_deviceProxy == null)
        return;

      playbackChanged?.Invoke(false);

      Log("LiveVideo.Disconnect: " + m_url?.ToString());

      // The video stream is set to null before the overlay cleanup that follows, and each failure
      // is logged so that audio removal and proxy shutdown still run.
      if (Cameo != null)
      {
        //Set video stream to null before CleanVcaOverlay (VCA).
        try
        {
          Cameo.SetVideoStream(null); //null disconnects video
        }
        catch (COMException x)
        {
          Log("LiveVideo.Disconnect SetVideoStream Error: " + x.Message);
        }
        catch (InvalidComObjectException x)
        {
          Log("LiveVideo.Disconnect SetVideoStream Error: " + x.Message);
        }
        catch (Exception x)
        {
          Log("LiveVideo.Disconnect SetVideoStream Error: " + x.Message);
        }

        // disconnect audio
        try
        {
          RemoveAudioStream();
        }
        catch (COMException x)
        {
          Log("LiveVideo.Disconnect RemoveAudioStream Error: " + x.Message);
        }
      }

      if (m_axCameo != null)
      {
        m_axCameo.MouseAction -= new _ICameoEvents_MouseActionEventHandler(Display_MouseAction);
        m_axCameo.VideoStatus -= new _ICameoEvents_VideoStatusEventHandler(Display_VideoStatus);

        m_axCameoEventsSubscribed = false;
      }

      //for rcpp we need to call this before killing the device proxy
      KillDeviceProxy();
    } // Disconnect

    /// <summary>
    /// Takes the audio input with the same index as the video input, if the device has that many
    /// audio inputs, and hands its stream to AddAudioStream.
    /// </summary>
    void ConnectAudioStream()
    {
      try
      {
        var audioInputs = m_deviceProxy.AudioInputs;
        if (m_videoInput <= audioInputs.Count)
        {
          IDataStream audioStream = m_deviceProxy.AudioInputs[m_videoInput].Stream;
          if (audioStream != null)
          {
            AddAudioStream(audioStream);
          }
        }
      }
      catch (COMException x)
      {
        Log("LiveVideo.ConnectAudioStream connect audio stream failed: " + x.Message);
      }
    }

    /// <summary>
    /// Stores the stream and reapplies the DecodeAudio volume to it. For Rcpp devices the streaming
    /// protocol follows the URL scheme: "http" and "https" give HTTP, anything else gives the
    /// default. The stream then goes to the audio receiver when one exists.
    /// </summary>
    void AddAudioStream(IDataStream audioStream)
    {
      try
      {
        if (audioStream != null)
        {
          m_audioStream = audioStream;
          DecodeAudio = m_decodeAudio;

          if (m_deviceClassType == DeviceClassType.Rcpp)
          {
            string protocol = m_url.Protocol;
            if (protocol == "http" || protocol == "https")
            {
              audioStream.Protocol = StreamingProtocolEnum.StreamingProtocol_HTTP;
            }
            else
            {
              audioStream.Protocol = StreamingProtocolEnum.StreamingProtocol_Default;
            }
          }

          if (m_audioReceiver != null)
          {
            m_audioReceiver.AddStream(audioStream);
          }
        }
      }
      catch (COMException x)
      {
        Log("LiveVideo.AddAudioStream failed: " + x.Message);
      }
    } // AddAudioStream

    /// <summary>
    /// The stored stream is cleared only when a receiver existed to remove it from.
    /// </summary>
    void RemoveAudioStream()
    {
      try
      {
        if (m_audioStream != null &&
          m_audioReceiver != null)
        {
          m_audioReceiver.RemoveStream(m_audioStream);
          m_audioStream = null;
        }
      }
      catch (COMException x)
      {
        Log("LiveVideo.RemoveAudioStream failed: " + x.Message);
      }
    } // RemoveAudioStream
    #endregion

    public void AddItemsToContextMenu(List<ToolStripMenuItem> items)
    {
      foreach (ToolStripMenuItem item in items)
      {
        m_menu.Items.Add(item);
      }
    }

    public void StopFileRecording()
    {
      if (m_mediaFileWriter != null)
      {
        m_mediaFileWriter.StopRecording();
      }
    }

    /// <summary>
    /// Handler with an empty body; nothing happens when a new file is created.
    /// </summary>
    void M_mediaFileWriter_NewFileCreated(string Filename)
    {
    }

    public void ShowPopUpMenu(int x, int y)
    {
      m_menu.Show(this, new Point(x, y));
    }

    /// <summary>
    /// Centres the picture box by its image size. For example, a 384x216 control with a 100x50
    /// image gives Top 83 and Left 142.
    /// </summary>
    void UpdateControlLocation()
    {
      // keep image centered
      if (m_pictureBoxBackground.Image != null)
      {
        m_pictureBoxBackground.Top = this.Height / 2 - m_pictureBoxBackground.Image.Height / 2;
        m_pictureBoxBackground.Left = this.Width / 2 - m_pictureBoxBackground.Image.Width / 2;
      }
    }

    /// <summary>
    /// Renders text in red on a dark gray bitmap the size of target, wrapped to the target width
    /// minus 6 rem and centred. If measuring throws, the size stays empty and the text starts at
    /// the centre point.
    /// </summary>
    public static Bitmap GetErrorBitmap(string text, Control target)
    {
      Bitmap result = new Bitmap(target.Width, target.Height, PixelFormat.Format32bppArgb);

      using (Graphics g = Graphics.FromImage(result))
      {
        g.Clear(IxdalinColors2.IxdalinDarkGray);

        // Create String Format
        StringFormat strFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);

        Font font = GalvoBex.IxdalinStyle.GetFontInfo(FontStyle.Regular, 72).Font;

        using (SolidBrush brush = new SolidBrush(IxdalinColors2.IxdalinRed_Error))
        {
          SizeF size = SizeF.Empty;
          try
          {
            size = g.MeasureString(text, font, target.Width - GalvoBex.WinUtil.REM(6), strFormat);
          }
          catch (Exception)
          { }
          g.DrawString(text, font, brush, (target.Width - size.Width) / 2, (target.Height - size.Height) / 2, strFormat);
        }
      }

      return result;
    }

    /// <summary>
    /// Null or empty text hides the error picture and shows the video again. Any other text hides
    /// the video and shows the rendered error bitmap centred.
    /// </summary>
    public void SetPictureAsError(string text)
    {
      bool lockScreen = !string.IsNullOrEmpty(text);
      if (m_axCameo != null)
      {
        m_axCameo.Visible = !lockScreen;
      }

      if (m_pictureBoxBackground != null)
      {
        m_pictureBoxBackground.Visible = lockScreen;
      }

      if (lockScreen)
      {
        Bitmap result = GetErrorBitmap(text, this);

        m_pictureBoxBackground.Image = result;
        m_errorBitmap?.Dispose();
        m_errorBitmap = result;
        UpdateControlLocation();
      }
    }

    /// <summary>
    /// checks if the aspect ratio is 16x9
    /// </summary>
    /// <param name="is16x9">true if it is, false otherwise</param>
    /// <returns>true if able to determine the aspect ratio, false otherwise</returns>
    public bool IsAspectRatio16x9(ref bool is16x9)
    {
      // Returns false without touching is16x9 when there is no display or the height is 0, which
      // covers the case where no frame has arrived yet.
      if (Cameo == null)
      {
        return false;
      }

      float width = Cameo.VideoResolutionWidth;
      float height = Cameo.VideoResolutionHeight;

      if (height == 0)
      {
        return false;
      }

      is16x9 = LiveVideoTools.IsAspectRatio16x9(width, height);
      return true;
    }

    /// <summary>
    /// Locked on this control so that show and close do not interleave. When no controller is
    /// available, the PTZ menu item is removed. Otherwise an open dialog is reused, or a new one is
    /// created, titled with the URL ID and placed at the control's top-right corner. The menu item
    /// stays disabled until the dialog closes.
    /// </summary>
    public void ShowCameraControlDialog()
    {
      lock (this)
      {
        ICameraController controller = CurrentCameraController;
        if (controller == null && m_ptz != null)
        {
          m_menu.Items.Remove(m_ptz);
          m_ptz = null;
          return;
        }

        CameraControlDialog dialog = m_cameraControlDialog;
        if (dialog == null)
        {
          SetPtz(false);

          dialog = new CameraControlDialog(controller);
          if (m_url != null)
          {
            dialog.Text = m_url.ID;
          }

          dialog.Closed += new EventHandler(controlDialogClosed);

          Point newloc = this.PointToScreen(new Point(this.Width, 0));
          Screen s = Screen.FromControl(this);
          // Flips the dialog to the left when it would pass the screen edge. For example, a right
          // edge of 1920, X of 1700 and width of 300 give an X of 1400.
          if (s.Bounds.Right < (newloc.X + dialog.Width))
          {
            newloc.X = newloc.X - dialog.Width;
          }
          dialog.Location = newloc;
          dialog.TopMost = true;
        }
        dialog.Show();
        dialog.BringToFront();
        dialog.Focus();
        m_cameraControlDialog = dialog;
      }
    }

    /// <summary>
    /// Detaches itself, forgets the dialog and re-enables PTZ. SetPtz recreates the menu item if it
    /// had been removed.
    /// </summary>
    void controlDialogClosed(object sender, EventArgs e)
    {
      CameraControlDialog dlg = sender as CameraControlDialog;
      if (dlg != null)
      {
        dlg.Closed -= new EventHandler(controlDialogClosed);
      }
      m_cameraControlDialog = null;
      SetPtz(true);
    }

    /// <summary>
    /// Close triggers controlDialogClosed, which clears m_cameraControlDialog.
    /// </summary>
    public void CloseCameraControlDialog()
    {
      lock (this)
      {
        CameraControlDialog dialog = m_cameraControlDialog;
        if (dialog == null)
        {
          return;
        }
        dialog.Close();
      }
    }

    void Display_MouseAction(object sender, _ICameoEvents_MouseActionEvent e)
    {
      switch (e.evt)
      {
        case MouseEventEnum.MouseEvent_DblClick:
          {
            doubleClicked?.Invoke();

            break;
          }

        // The cursor offset is measured from the display's screen origin. The display fills the
        // control from (0,0), so that offset is used as a position in this control.
        case MouseEventEnum.MouseEvent_RightClick:
          {
            if (m_contextMenuEnabled)
            {
              Point loc = m_axCameo.PointToScreen(new Point(0, 0));
              int offsetX = Cursor.Position.X - loc.X;
              int offsetY = Cursor.Position.Y - loc.Y;

              // The audio item is shown only when the connected device has audio inputs and audio
              // is enabled in the settings; its check mark mirrors m_decodeAudio.
              bool hasAudio = false;

              if (m_deviceProxy != null)
              {
                if (m_deviceProxy.AudioInputs != null && m_deviceProxy.AudioInputs.Count > 0)
                {
                  hasAudio = true;
                }
              }

              if (!Settings.Settings.EnableAudio)
              {
                hasAudio = false;
              }

              m_menuItemAudio.Visible = hasAudio;

              if (hasAudio)
              {
                m_menuItemAudio.Checked = m_decodeAudio;
              }

              m_menu.Show(this, new Point(offsetX, offsetY));
            }
            break;
          }
      }
    }

    /// <summary>
    /// Toggles decoding through the property, so the volume changes before listeners receive the
    /// new state.
    /// </summary>
    private void m_menuItemAudio_Click(object sender, EventArgs e)
    {
      DecodeAudio = !DecodeAudio;
      onDecodeAudioClicked?.Invoke(DecodeAudio);
    }

    private void m_menuFreezeVideo_Click(object sender, EventArgs e)
    {
      m_menuFreezeVideo.Checked = !m_menuFreezeVideo.Checked;
      FreezeFrame = m_menuFreezeVideo.Checked;
    }

    void LiveVideo_Resize(object sender, EventArgs e)
    {
      UpdateControlLocation();
    }

    /// <summary>
    /// Handles an asynchronous connect result and clears m_tryToConnect so a later Connect can run.
    /// On success the proxy is stored, and setup continues in OnConnectResultFinish only when the
    /// proxy has a video input for m_videoInput. On failure the returned proxy is disconnected.
    /// </summary>
    void OnConnectResult(ConnectResultEnum result, string url, IDeviceProxy deviceProxy)
    {
      if (m_disposed)
        return;

      Log("LiveVideo.OnConnectResult: " + result.ToString());
      m_tryToConnect = false;

      if (result == ConnectResultEnum.ConnectResult_Succeeded || result == ConnectResultEnum.ConnectResult_SucceededPartial)
      {
        m_deviceProxy = deviceProxy;
        if (m_deviceProxy != null && m_deviceProxy.VideoInputs != null && (m_deviceProxy.VideoInputs.Count > 0) &&
          (m_videoInput <= m_deviceProxy.VideoInputs.Count))
        {
          OnConnectResultFinish(result, url, deviceProxy);
          return;
        }
      }
      else
      { // kill the device proxy
        try
        {
          deviceProxy?.Disconnect();
        }
        catch (COMException) { /* ignore */ }
      }
    }

    /// <summary>
    /// Sets up a connected proxy: the display shows the stream of the video input (for Rcpp its
    /// protocol follows the URL, as for audio), audio follows it, the camera control item is
    /// offered when the input has a camera controller, and Initialized finishes the VCA set-up.
    /// </summary>
    void OnConnectResultFinish(ConnectResultEnum result, string url, IDeviceProxy deviceProxy)
    {
      try
      {
        m_ds = deviceProxy.VideoInputs[m_videoInput].Stream;
        if (m_ds != null && m_deviceClassType == DeviceClassType.Rcpp)
        {
          string protocol = m_url.Protocol;
          m_ds.Protocol = (protocol == "http" || protocol == "https") ? StreamingProtocolEnum.StreamingProtocol_HTTP : StreamingProtocolEnum.StreamingProtocol_Default;
        }
        Cameo?.SetVideoStream(m_ds);
        ConnectAudioStream();
        SetPtz(CurrentCameraController != null);
        playbackChanged?.Invoke(!m_freezeFrame);
        Initialized(result);
      }
      catch (COMException x)
      {
        Log("LiveVideo.OnConnectResultFinish failed: " + x.Message);
        SetPictureAsError(x.Message);
      }
    }

    /// <summary>
    /// Maps smoothness onto three linear ranges around a midpoint of 50. Below 50 the outlier
    /// threshold falls from 50 to 3 while debounce rises from 0 to 20 ms and the correction window
    /// from 500 to 1000 ms; above 50 they go from 3 to 0, 20 to 1000 ms and 1000 to 10000 ms.
    /// Exactly 50 keeps 3, 20 and 1000. A missing link in the timing chain returns without changes.
    /// </summary>
    private void ApplySmoothness(ILiveDataStream liveDataStream, int smoothness)//Rcpp//
    {
      // Adapt live parameters
      try
      {
        if (liveDataStream == null)
        {
          return;
        }
        IMediaItemTimingReceiver mediaItemTimingReceiver = liveDataStream.TimingReceiver;
        if (mediaItemTimingReceiver == null)
        {
          return;
        }
        IBasicLatencyStatisticsEstimator estimator = mediaItemTimingReceiver as IBasicLatencyStatisticsEstimator;
        if (estimator == null)
        {
          return;
        }
        IBasicLatencyStatisticsConfig statisticsConfig = estimator.Config;
        if (statisticsConfig == null)
        {
          return;
        }
        ILatencyStatisticsReceiver latencyStatisticsReceiver = estimator.LatencyStatisticsReceiver;
        if (latencyStatisticsReceiver == null)
        {
          return;
        }
        IBasicLatencyController controller = latencyStatisticsReceiver as IBasicLatencyController;
        if (controller == null)
        {
          return;
        }
        IBasicLatencyConfig controllerConfig = controller.Config;
        if (controllerConfig == null)
        {
          return;
        }

        int outlierThreshold = 3;
        int debounceThresholdInMs = 20;
        int correctionWindowInMs = 1000;

        if (smoothness < 50)
        {
          //Lower latency
          //outlierThreshold: From 50 to 3
          //debounceThresholdInMs: from 0 up to 20
          //CorrectionWindowInMs: from 500 up to 1000
          outlierThreshold = 50 + (-47 * smoothness) / 50;
          debounceThresholdInMs = (20 * smoothness) / 50;
          correctionWindowInMs = 500 + (500 * smoothness) / 50;
        }
        else if (smoothness > 50)
        {
          //Smooth Picture
          //outlierThreshold: from 3 down to 0
          //debounceThresholdInMs: from 20 up to 1000
          //CorrectionWindowInMs: from 1000 up to 10000
          outlierThreshold = 3 + (-3 * (smoothness - 50) / 50);
          debounceThresholdInMs = 20 + (980 * (smoothness - 50)) / 50;
          correctionWindowInMs = 1000 + (9000 * (smoothness - 50)) / 50;
        }

        statisticsConfig.OutlierThreshold = outlierThreshold;
        controllerConfig.DebounceThresholdInMs = debounceThresholdInMs;
        controllerConfig.CorrectionWindowInMs = correctionWindowInMs;
      }
      catch (Exception e)
      {
        Log("LiveVideo.ApplySmoothness: Failed to apply video smoothness: " + e.Message);
      }
    }

    /// <summary>
    /// On a partial success, Rcpp devices attach Vca to the display's VCA config and initialise its
    /// configuration; COM failures are logged.
    /// </summary>
    public void Initialized(ConnectResultEnum result)
    {
      Log("LiveVideo.Initialized: " + result.ToString());

      if (result == ConnectResultEnum.ConnectResult_SucceededPartial)
      {
        if (m_deviceClassType == DeviceClassType.Rcpp)
        {
          try
          {
            Vca.OnParentConnect(Cameo?.VcaConfig as IVcaConfig);
            Vca.Config.Initialize();
          }
          catch (COMException x)
          {
            Log("LiveVideo.Initialized failed: " + x.Message);
          }
        }
      }
    }

    /// <summary>
    /// Reports playback as the opposite of the freeze state. The display is frozen only when there
    /// is no recording, and the VCA overlay freezes with it only if FreezeWithVCA is set. Freezing
    /// an Rcpp device also passes this control to Vca.SetSnapshot.
    /// </summary>
    internal void SetFreezeFrame()
    {
      playbackChanged?.Invoke(!m_freezeFrame);

      if (!m_hasRecording)
      {
        Cameo?.FreezeFrame(m_freezeFrame, m_freezeFrame && m_freezeWithVCA);
      }

      if (m_freezeFrame && m_deviceClassType == DeviceClassType.Rcpp)
      {
        Vca.SetSnapshot(this, null, null);
      }
    }

    /// <summary>
    /// Raised from SetVideoInput before m_camera is replaced, so handlers still see the previous
    /// camera.
    /// </summary>
    internal event Action VideoInputChanging;
  }
}
