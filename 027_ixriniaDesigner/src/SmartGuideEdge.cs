/*
 * Which edge or line of a control a guide refers to.
 */
namespace ixrinia.Designer
{
    public enum SmartGuideEdge
    {
        Unknown,
        Left,
        Right,
        Top,
        Bottom,
        Center,
        Baseline
    }
}
