/*
 * LiveVideo's handler of the
 * display's video status. The first playing frame marks m_firstFrameWasSet and applies a freeze that
 * was asked for before it (m_setFreezeFrame); every status is handed on to videoStatusChanged.
 */
using AxPhotonFlowLib;
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  public partial class LiveVideo
  {
    void Display_VideoStatus(object sender, _ICameoEvents_VideoStatusEvent e)
    {
      if (m_disposed)
        return;

      if (e.status == VideoStatusEnum.VideoPlaying && !m_firstFrameWasSet)
      {
        m_firstFrameWasSet = true;
        if (m_setFreezeFrame)
        {
          m_setFreezeFrame = false;
          SetFreezeFrame();
        }
      }

      videoStatusChanged?.Invoke(this, e);
    }
  }
}
