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
    SpecOp84 = 0x84
};
