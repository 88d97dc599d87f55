/*
 * The constructor of LiveVideo. It builds
 * the display (InitializeComponent) and the context menu with the audio and freeze items whose click
 * handlers LiveVideo holds, keeps the camera and system configuration, and creates the VCA helper of
 * an RCP+ camera on the given synchronising object, and the video SDK's device connector whose
 * results OnConnectResult handles.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  public partial class LiveVideo
  {
    public LiveVideo(ISynchronizeInvoke sync, ISubDevice camera, SystemConfig.ISystemConfig systemConfig)
    {
      InitializeComponent();
      m_camera = camera;
      SystemConfig = systemConfig;
      m_vca = new ConfigHelper(sync, camera as Camera);

      m_menu = new ContextMenuStrip();
      m_menuItemAudio = new ToolStripMenuItem(tr("Audio"));
      m_menuItemAudio.Click += m_menuItemAudio_Click;
      m_menuFreezeVideo = new ToolStripMenuItem(tr("Freeze video"));
      m_menuFreezeVideo.Click += m_menuFreezeVideo_Click;
      m_menu.Items.Add(m_menuItemAudio);
      m_menu.Items.Add(m_menuFreezeVideo);

      // the video SDK's connector: Connect starts it, its result arrives in OnConnectResult
      m_deviceConnector = new PhotonFlowLib.DeviceConnectorClass();
      m_deviceConnectorEvents = (PhotonFlowLib._IDeviceConnectorEvents_Event)m_deviceConnector;
      m_deviceConnectorEvents.ConnectResult += OnConnectResult;
    }
  }
}
