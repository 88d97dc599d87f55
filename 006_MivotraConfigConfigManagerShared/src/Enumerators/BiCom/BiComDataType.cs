namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
// Data type tags of BiCom values: the short wire names (us, ss, ...) that BiComConverter maps and the names
// the program's BiCom/Bilinx code and value views switch on.
public enum BiComDataType : int
{
    Unknown = 0,
    us,
    ss,
    uc,
    s,
    ul,
    sl,
    a,
    @as,
    al,

    UnknownDataType,
    U8,
    U16,
    U32,
    U64,
    S8,
    S16,
    S32,
    S64,
    Float,
    Double,
    String,
    AsciiBin,
    AsciiStr,
    AsciiList,

    Int16,
    Int32,
    UInt16,
    UInt32,
    XmlTypeInt16,
    XmlTypeInt32,
    XmlTypeUint16,
    XmlTypeUint32,

    Array,
    UsArray,
    UlArray,
    Usi,
    Ssi,
    Uci,
    Uli,
    Sli
}
