/*
 * Cursor kinds by int code, with -1 kept for the unspecified case.
 */
namespace ixrinia.Database
{
    public enum DBCursorTypeConstants
    {
        DBOpenDynamic = 2,
        DBOpenForwardOnly = 0,
        DBOpenKeyset = 1,
        DBOpenStatic = 3,
        DBOpenUnspecified = -1
    }
}
