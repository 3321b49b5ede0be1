/*
 * Names the cursor location, client side or server side, by int code.
 */
namespace ixrinia.Database
{
    public enum DBCursorLocationConstants
    {
        DBUseClient = 3,
        DBUseServer = 2
    }
}
