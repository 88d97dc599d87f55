/*
 * One entry of ConnectBannerSalvo:
 * a video line, a banner position and the sequence shown there (0 = none).
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConnectBannerSalvoItem
    {
        public ConnectBannerSalvoItem(ushort line, ushort position, ushort bannerSalvoIdentifier)
        {
            Line = line;
            Position = position;
            BannerSalvoIdentifier = bannerSalvoIdentifier;
        }

        public ushort Line { get; }

        public ushort Position { get; }

        public ushort BannerSalvoIdentifier { get; set; }
    }
}
