/*
 * The state a control shows next
 * to its value (validation result, changed value, lock). ChangedFromDefault is a flag that can be
 * combined with the others.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex
{
    [Flags]
    public enum ControlStatus
    {
        None = 0,
        NoStatus = 0x01,
        Default = 0x02,
        Validated = 0x04,
        Warning = 0x08,
        Error = 0x10,
        Locked = 0x20,
        Disabled = 0x40,
        ChangedFromDefault = 0x100
    }
}
