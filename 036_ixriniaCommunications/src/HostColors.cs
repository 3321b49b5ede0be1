/*
 * Eight host colors numbered 0 to 7, stored as ushort, so they fit in three bits.
 */
namespace ixrinia.Communications
{
    public enum HostColors : ushort
    {
        Black = 0,
        Blue = 1,
        Green = 2,
        Cyan = 3,
        Red = 4,
        Magenta = 5,
        Yellow = 6,
        White = 7
    }
}
