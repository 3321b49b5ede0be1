/*
 * Tab sizing modes: 0 normal, 1 fill to right, 2 fixed.
 */
namespace ixrinia.Fields
{
    public enum TabSizeMode : short
    {
        Normal,
        FillToRight,
        Fixed
    }
}
