namespace ixrinia.Utilities;

/// <summary>
/// The shift markers sit at the top of the ushort range, outside normal character values.
/// </summary>
public enum DbcsChar : ushort
{
    ShiftOut = 0xFFFF,
    ShiftIn = 0xFFFE,

    Space = 0x3000
}

public enum DbcsType
{
    /// <summary>
    /// These are bit values; DbcsOnly is zero.
    /// </summary>
    DbcsNone = 0xFF,
    DbcsOpen = 0x80,
    DbcsEither = 0x40,
    DbcsOnly = 0x00,
    DbcsGraphic = 0x20,
}
