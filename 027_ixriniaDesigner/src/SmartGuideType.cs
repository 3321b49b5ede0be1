/*
 * Kinds of smart guide the designer can show.
 */
namespace ixrinia.Designer
{
    public enum SmartGuideType
    {
        Alignment,
        EvenSpacing,
        Ruler,
        ParentEdge,
        ParentGutter
    }
}
