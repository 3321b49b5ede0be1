/*
 * Byte-backed field shift edit codes numbered 0 through 7, one byte each.
 */
namespace ixrinia.Communications
{
    public enum FieldShiftEditCodes : byte
    {
        AllCharacters = 0,
        AlphabeticOnly = 1,
        NumericShift = 2,
        NumericData = 3,
        KatakanaShift = 4,
        DigitsOnly = 5,
        MagneticStripe = 6,
        SignedNumeric = 7
    }
}
