/*
 * Paper size codes; all fit in a byte except Custom, which is 0x100.
 */
namespace ixrinia.Communications
{
    public enum PrinterPaperSizes : int
    {
        Default = 0x0,
        A3 = 0x8,
        A4 = 0x9,
        A5 = 0xB,
        B4 = 0xC,
        B5 = 0xD,
        Executive = 7,
        Ledger = 0x4,
        Legal = 0x5,
        Letter = 0x1,
        Custom = 0x100
    }
}
