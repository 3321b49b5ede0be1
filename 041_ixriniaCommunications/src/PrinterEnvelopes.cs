/*
 * Envelope codes as int; None is 0xFF, separate from Default 0, and the values are not contiguous.
 */
namespace ixrinia.Communications
{
    public enum PrinterEnvelopes : int
    {
        None = 0xFF,
        Default = 0x0,
        B5 = 0x6,
        C5 = 0xC,
        DL = 0xD,
        Monarch = 0x9,
        Number9 = 0xA,
        Number10 = 0xB
    }
}
