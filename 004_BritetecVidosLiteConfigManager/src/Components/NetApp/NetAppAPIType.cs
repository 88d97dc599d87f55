/*
 * Interface kind used to reach an array; Unknown is the default 0.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum NetAppAPIType
    {
        Unknown,
        SYMbol,
        SANtricity
    }
}
