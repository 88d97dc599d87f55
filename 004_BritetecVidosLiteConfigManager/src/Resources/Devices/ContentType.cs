/*
 * The kinds of text ContentCheck
 * accepts (combinable).
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    [Flags]
    public enum ContentType
    {
        none = 0,
        host = 1,
        ipv4 = 2,
        ipv6 = 4,
    }
}
