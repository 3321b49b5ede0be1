/*
 * Byte flags in separate bits, 0x01 and 0x02, so both can be set together as 0x03.
 */
namespace ixrinia.Communications
{
    public enum UsageFlags : byte
    {
        DataWritten = 0x01,
        UnicodeData = 0x02
    }
}
