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
    SecureString = 28
};
