/*
 * Names the kinds of storage API, with Unknown as the zero default.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum NetAppAPIType
    {
        Unknown = 0,
        SYMbol = 1,
        SANtricity = 2
    }
}
