/*
 * Lists the link states a port can report, with None as zero.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum LinkStatus
    {
        None = 0,
        Up = 1,
        Down = 2,
        Failed = 3,
        Undefinded = 4
    }
}
