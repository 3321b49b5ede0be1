/*
 * Names a scroll direction: up, down, left, right, or None.
 */
namespace ixrinia.Fields
{
    public enum LastScrollAction
    {
        None,
        Up,
        Down,
        Left,
        Right,
    }
}
