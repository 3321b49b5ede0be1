/*
 * Byte fill codes; NoAdjust is 0 and the three other codes are 5 to 7.
 */
namespace ixrinia.Communications
{
    public enum RightAdjustFillCodes : byte
    {
        NoAdjust = 0,
        RightAdjustZeroFill = 0x5,
        RightAdjustBlankFill = 0x6,
        MandatoryFill = 0x7
    }
}
