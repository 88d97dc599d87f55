/*
 * Encoding choices numbered 0 to 3: Unicode, BigEndianUnicode, UTF8, Default.
 */
using System.Text;

namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Encoding;

public enum EncodingType : int
{
    Unicode,
    BigEndianUnicode,
    UTF8,
    Default
}
