/*
 * Three change states; HasNotChanged is the default zero value.
 */
namespace ixrinia.IDE
{
    public enum EnumChanged
    {
        HasNotChanged,
        HasChanged,
        HasNeverChanged,
    }
}
