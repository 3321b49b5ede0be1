/*
 * Custom cursor shapes; POINTER is zero, so ARROW is one.
 */
namespace obderio.Web.Extensions
{
    public enum CustomCursorTypes
    {
        POINTER = 0,
        ARROW
    }
}
