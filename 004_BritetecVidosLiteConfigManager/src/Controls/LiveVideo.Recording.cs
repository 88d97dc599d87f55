/*
 * File recording of LiveVideo (the snapshot-view page's record button): a media file writer of the
 * video SDK records the current video stream into the file; StopFileRecording ends it.
 */
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  public partial class LiveVideo
  {
    public void StartFileRecording(string fileName, MediaFileFormatEnum format)
    {
      StopFileRecording();
      m_mediaFileWriter = new MediaFileWriterClass();
      m_mediaFileWriterEvents = (_IMediaFileWriterEvents_Event)m_mediaFileWriter;
      m_mediaFileWriterEvents.NewFileCreated += M_mediaFileWriter_NewFileCreated;
      m_mediaFileWriter.StartRecording(m_ds, fileName, format);
    }
  }
}
