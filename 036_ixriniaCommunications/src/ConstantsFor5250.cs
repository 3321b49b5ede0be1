/*
 * Internal 5250 constants; some names share values, e.g. NUMERICPUNCTUATION and EAFixedLength are
 * both 3.
 */
namespace ixrinia.Communications
{
    internal enum ConstantsFor5250
    {
        ALPHA = 0,
        ALL = 1,
        DIGITS = 2,
        NUMERICPUNCTUATION = 3,
        PLUS = 4,
        EAFixedLength = 3,
        WSFOrderDefSelFld = 80,
        WSFOrderDefWindow = 81,
        WSFOrderDefBox = 88
    }
}
