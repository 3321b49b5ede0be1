/*
 * Unit in which ruler positions are given: pixels or percentage.
 */
namespace ixrinia.Designer
{
    public enum RulerUnits
    {
        Pixels,
        Percentage
    }
}
