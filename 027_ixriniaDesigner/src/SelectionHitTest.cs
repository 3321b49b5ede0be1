/*
 * Which part of a selection a point falls on.
 */
namespace ixrinia.Designer
{
    public enum SelectionHitTest
    {
        None,
        Control,
        MoveGlyph,
        CustomGlyph,
        SizeFirst,
        SizeLeft,
        SizeTopLeft,
        SizeTop,
        SizeTopRight,
        SizeRight,
        SizeBottomRight,
        SizeBottom,
        SizeBottomLeft,
        /// <summary>
        /// SizeLast shares SizeBottomLeft's value, so SizeFirst..SizeLast spans all sizing handles.
        /// </summary>
        SizeLast = SizeBottomLeft
    }
}
