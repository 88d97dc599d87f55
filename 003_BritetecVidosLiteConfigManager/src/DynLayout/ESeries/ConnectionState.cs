/*
 * Flag values for connection state; Disconnected is zero, meaning no flag is set.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.ESeries
{
    using Controls;
    [Flags]
    public enum ConnectionState
    {
        Disconnected = 0,
        Connected = 1,
        Transferring = 2
    };

}
