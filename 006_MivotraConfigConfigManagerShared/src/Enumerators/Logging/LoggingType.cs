using System;

namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

[Flags]
public enum LoggingType : int
{
    None                    =   0x0000,

    //General
    Info                    =   0x0001,
    Debug                   =   0x0002,
    Diagnostics             =   0x0004,
    Warning                 =   0x0008,
    Error                   =   0x0010,
    InternalError           =   0x0020,
    Trace                   =   0x0040,
    Fatal                   =   0x4000,
    Undefined               =   0x10000,

    //Communication
    Request                 =   0x0080, 
    Read                    =   0x0100, 
    Received                =   0x0200, 
    ReadError               =   0x0400, 

    Write                   =   0x0800,
    Written                 =   0x1000,
    WriteError              =   0x2000,

    //MAnual com
    Message                 =   0x8000,

    //Areas
    DevConfigEvent          =   0x20000,
    Logging_Main            =   0x40000
}
