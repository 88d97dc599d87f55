/*
 * Byte orders; LSB aliases little-endian, while Network and MostSignificantByteFirst alias
 * big-endian.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
public enum ByteOrder : int
{
    LittleEndian,
    BigEndian,
    LSB = LittleEndian,
    Network = BigEndian,
    MostSignificantByteFirst = BigEndian
};
