/*
 * Names the value kinds used for data, numbered 0 to 29; every later member is an alias sharing
 * one of those numbers under another spelling. Because aliases share values, ToString and a switch
 * see only one number per name, and two case labels on aliased members will not compile.
 */
using System;
using System.Text;

namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Data;
public enum DataType : int
{
    Unknown = 0,
    Bool = 1,
    Byte = 2,
    SByte = 3,
    Char = 4,
    Decimal = 5,
    Double = 6,
    Float = 7,
    /// <summary>
    /// Int8 and UInt8 are numbered apart from SByte and Byte, so matching signed or unsigned bytes
    /// needs both values.
    /// </summary>
    Int8 = 8,
    UInt8 = 9,
    Int16 = 10,
    UInt16 = 11,
    Int32 = 12,
    Integer = Int32,
    UInt32 = 13,
    Deg32 = 14,
    Int64 = 15,
    UInt64 = 16,
    Object = 17,
    String = 18,
    Ascii = 19,
    UTF8 = 20,
    UTF16BE = 21,
    UTF16LE = 22,
    Unicode = UTF16LE,
    DateTime = 23,
    IpAddress = 24,
    RGB = 25,
    Parser = 26,
    Custom = 27,
    SecureString = 28,
    AlphaNumeric = 29,
    IPAddress = IpAddress,

    // Names the struct controls of the program use (003 DynStructControl, 004 DynProfileStructControl)
    BOOL = Bool, TypeBoolean = Bool,
    INT8 = Int8, TypeInt8 = Int8,
    UINT8 = UInt8, TypeUInt8 = UInt8,
    INT16 = Int16, TypeInt16 = Int16,
    UINT16 = UInt16, TypeUInt16 = UInt16,
    INT32 = Int32, TypeInt32 = Int32,
    UINT32 = UInt32, TypeUInt32 = UInt32,
    DEG32 = Deg32, TypeDegree32 = Deg32,
    UINT64 = UInt64, TypeUInt64 = UInt64,
    ASCII = Ascii, TypeAscii = Ascii,
    /// <summary>
    /// UNICODE and TypeUnicode map to UTF16BE, unlike Unicode, which maps to UTF16LE.
    /// </summary>
    UNICODE = UTF16BE, TypeUnicode = UTF16BE,
    IP = IpAddress, TypeIPv4 = IpAddress,
    /// <summary>
    /// CFTPARAMLIST_2BBB and TypeUVarInt both share Parser's value, 26.
    /// </summary>
    CFTPARAMLIST_2BBB = Parser, TypeUVarInt = Parser,

    // Names of the program's binary parsers (004 EncoderStreamsControlManager)
    DATATYPE_UNSIGNED_WORD = UInt16, DATATYPE_UNSIGNED_DWORD = UInt32, DATATYPE_STRING = String
};
