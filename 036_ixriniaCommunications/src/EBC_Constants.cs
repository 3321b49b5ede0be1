/*
 * Named single-byte character codes for space, zero, minus, plus and duplicate.
 */
namespace ixrinia.Communications
{
    public enum EBC_Constants
    {
        EBCSPACE = 64,
        DUPCHAR = 28,
        EBCZERO = 240,
        EBCMINUS = 96,
        EBCPLUS = 78
    }
}
