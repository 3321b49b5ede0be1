/*
 * Pairs an integer value and a mask with a string value.
 */
namespace ixrinia.Communications
{
    public struct Conversion
    {
        public int iValue;
        public int iMask;
        public string pszValue;
    }
}
