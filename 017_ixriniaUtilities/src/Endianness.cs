/*
 * Byte order choice, where Big and Little alias the full names.
 */
namespace ixrinia.Utilities;

public enum Endianness
{
    BigEndian = 0,
    LittleEndian = 1,
    Big = BigEndian,
    Little = LittleEndian,
}
