/*
 * The constructor of LiveVideo. It builds
 * the display (InitializeComponent) and the context menu with the audio and freeze items whose click
 * handlers LiveVideo holds, keeps the camera and system configuration, and creates the VCA helper of
 * an RCP+ camera on the given synchronising object.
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
    }
  }
}
