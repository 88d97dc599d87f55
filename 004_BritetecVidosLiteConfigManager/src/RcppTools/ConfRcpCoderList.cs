/*
 * The coders of one video line
 * (SC_CONF_RCP_CODER_LIST), read by CmMulticast once per media type with the extended entry format
 * (request payload: media type, direction 0, extended 1). Extended entries, big-endian: video 20
 * bytes (RCLVideoExtended), audio 12 bytes (RCLAudioExtended); a rest shorter than one entry is
 * ignored.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfRcpCoderList
    {
        public enum MediaTypeEn : byte
        {
            Video = 1,
            Audio = 2,
            Data = 3
        }

        public List<RCLVideoExtended> VideoExtended { get; } = new List<RCLVideoExtended>();

        public List<RCLAudioExtended> AudioExtended { get; } = new List<RCLAudioExtended>();

        /// <summary>Replaces the list of the media type with the entries in data.</summary>
        public void SetList(MediaTypeEn mediaType, byte[] data)
        {
            switch (mediaType)
            {
                case MediaTypeEn.Video:
                    VideoExtended.Clear();
                    for (int pos = 0; data != null && pos + RCLVideoExtended.Size <= data.Length; pos += RCLVideoExtended.Size)
                    {
                        VideoExtended.Add(new RCLVideoExtended(data, pos));
                    }
                    break;
                case MediaTypeEn.Audio:
                    AudioExtended.Clear();
                    for (int pos = 0; data != null && pos + RCLAudioExtended.Size <= data.Length; pos += RCLAudioExtended.Size)
                    {
                        AudioExtended.Add(new RCLAudioExtended(data, pos));
                    }
                    break;
            }
        }
    }
}
