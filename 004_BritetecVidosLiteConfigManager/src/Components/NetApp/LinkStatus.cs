/*
 * Link states numbered 0 to 4 to match the codes noted beside each member.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum LinkStatus
    {
        None=0, //symbol defines it as "0x0",
        Up=1, // symbol defines it as "0x1"
        Down=2, // symbol defines it as "0x2"
        Failed=3, // symbol defines it as "0x3"
        Undefinded=4 // symbol defines it as "0x4"
    }
}
