/*
 * Horizontal alignment of a list view column: Left 0, Right 1, Centre 2.
 */
namespace ixrinia.Fields
{
    public enum ListViewColumnAlignment
    {
        Left,
        Right,
        Centre,
    }

}
