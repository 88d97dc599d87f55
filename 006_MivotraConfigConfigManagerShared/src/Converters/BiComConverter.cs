/*
 * Maps BiCom data types to and from their short text codes, and derives numbered command strings
 * from a command mask; the two lookups are inverses over the same nine codes.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;

namespace Mivotra.Config.ConfigManager.Shared.Converters
{
  public static class BiComConverter
  {
    /// <summary>
    /// Reads mask characters 10 to 13 as hex, with dots counted as zero, adds index times 16, and
    /// writes the sum back as four uppercase hex digits. The rest of the mask is kept as is.
    /// Example: slot "1.00" with index 2 gives 0x1000 + 0x20, written "1020". The mask needs at
    /// least 14 characters, and sums past 0xFFFF wrap.
    /// </summary>
    public static string ConvertCommand(string commandMask, int index)
    {
      ushort baseNumber = System.Convert.ToUInt16(commandMask.Replace(".", "0").Substring(10, 4), 16);
      ushort commandNumber = (ushort) (baseNumber + (index << 4));
      return commandMask.Substring(0, 10) + commandNumber.ToString("X4") + commandMask.Substring(14);
    }

    public static string GetString(this BiComDataType dataType)
    {
      switch (dataType)
      {
        case BiComDataType.us:
          return "us";
        case BiComDataType.ss:
          return "ss";
        case BiComDataType.uc:
          return "uc";
        case BiComDataType.s:
          return "s";
        case BiComDataType.ul:
          return "ul";
        case BiComDataType.sl:
          return "sl";
        case BiComDataType.a:
          return "a";
        case BiComDataType.@as:
          return "as";
        case BiComDataType.al:
          return "al";
        default:
          return string.Empty;
      }
    }

    public static BiComDataType GetBiComDataType(string dataType)
    {
      // Null, empty and unrecognised codes all yield Unknown.
      if (string.IsNullOrEmpty(dataType))
        return BiComDataType.Unknown;
      switch (dataType)
      {
        case "us":
          return BiComDataType.us;
        case "ss":
          return BiComDataType.ss;
        case "uc":
          return BiComDataType.uc;
        case "ul":
          return BiComDataType.ul;
        case "sl":
          return BiComDataType.sl;
        case "as":
          return BiComDataType.@as;
        case "al":
          return BiComDataType.al;
        case "s":
          return BiComDataType.s;
        case "a":
          return BiComDataType.a;
        default:
          return BiComDataType.Unknown;
      }
    }
  }
}
