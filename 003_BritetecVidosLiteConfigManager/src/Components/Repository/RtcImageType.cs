/*
 * Names three image kinds, with Plain as the zero default.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public enum RtcImageType
    {
        Plain = 0,
        Encrypted = 1,
        Onvif = 2
    }
}
