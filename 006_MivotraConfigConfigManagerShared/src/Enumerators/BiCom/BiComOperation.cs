namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum BiComOperation : int
{
    Error = 0x6F,
    Event = 0x70,
    EventLast = 0x7F,

    Get = 1,
    Set = 2,
    SetGet = 3,
    Inc = 4,
    IncGet = 5,
    Dec = 6,
    DecGet = 7,
    SetDefault = 8,
    SetGetDefault = 9,

    Nop = 10,
    GetMax = 11,
    GetMin = 12,
    GetAllowedValues = 13,
    GetAllowedOperations = 14,

    SpecOp80 = 0x80,
    SpecOp81 = 0x81,
    SpecOp82 = 0x82,
    SpecOp83 = 0x83,
    SpecOp84 = 0x84,

    // Names the program's BiCom reply handler (004 RcppDevice.ReadWrite.cs) uses. The 003 copy of that switch answers
    // 5 operations with an acknowledgement only and 9 with data, as the operations above do (a write alone
    // vs. a write or read that returns the value); the names are joined to them by those groups.
    CMDO_SENDMSG = Set,
    CMDO_SETMSG = Inc,
    CMDO_GETMSG = Dec,
    CMDO_GETGROUP = SetDefault,
    CMDO_GETINFO = Nop,
    CMDO_GET = Get,
    CMDO_SET = SetGet,
    CMDO_RELEASE = IncGet,
    CMDO_CLOSE = DecGet,
    CMDO_STORE = SetGetDefault,
    CMDO_RECALL = GetMax,
    CMDO_GETSTATUS = GetMin,
    CMDO_LOCK = GetAllowedValues,
    CMDO_RESPONSE = Event
};
