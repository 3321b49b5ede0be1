/*
 * Paper source codes; same-named members differ in value from PrinterPaperSizes, e.g. A4 is 0x4
 * here but 0x9 there, so a cast between the two enums does not keep the name.
 */
namespace ixrinia.Communications
{
    public enum PrinterPaperSources : int
    {
        None = 0xFF,
        Default = 0x0,
        A3 = 0xE,
        A4 = 0x4,
        A5 = 0x5,
        B4 = 0xF,
        B5 = 0x6,
        Executive = 3,
        Ledger = 0x10,
        Legal = 0x2,
        Letter = 0x1,
        Continuous80 = 0x7,
        Continuous132 = 0x8
    }
}
