/*
 * Double-byte character codes. DbcsChar puts shift and erase markers at the top of the 16-bit
 * range, with Space at 0x3000, and in DbcsType the names None and Open alias DbcsNone and
 * DbcsOpen.
 */
namespace ixrinia.Utilities;

public enum DbcsChar : ushort
{
    ShiftOut = 0xFFFF,
    ShiftIn = 0xFFFE,
    // Typed characters that stand for the Erase EOF and Erase Input keys.
    ERASE_EOF = 0xFFFD,
    ERASE_INPUT = 0xFFFC,

    Space = 0x3000
}

public enum DbcsType
{
    DbcsNone = 0xFF,
    DbcsOpen = 0x80,
    DbcsEither = 0x40,
    DbcsOnly = 0x00,
    DbcsGraphic = 0x20,

    None = DbcsNone,
    Open = DbcsOpen,
    Open2 = 0xC0,
    SBCS = 0x01,
    EBCDIC_SBCS = 0x02,
    Neither = 0x03,
    MixedBefore = 0x04,
    WDBCSOnly = 0x05,
    Unknown = 0x06,
    SO_SI_Unsupported = 0x07,
    Uninitialized = 0x08,
    HexData = 0x09,
    HexSquote = 0x0A,
    On = 0x0B,
    Variable = 0x0C,
}
