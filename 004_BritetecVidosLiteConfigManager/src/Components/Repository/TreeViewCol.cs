/*
 * Grid column indexes, with Undefined at -1 meaning no column.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public enum TreeViewCol
    {
        Undefined = -1,
        IpAddress = 0,
        Status = 1,
        Progress = 2,
        IpAddressTarget = 3
    }
}
