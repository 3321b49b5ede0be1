/*
 * Tab styles 0 to 3; Buttons and FlatButtons are marked NewlookObsolete.
 */
namespace ixrinia.Fields
{
    using ixrinia.Objects;
    public enum TabStyle : short
    {
        Normal,
        [NewlookObsolete(true)]
        Buttons,

        [NewlookObsolete(true)]
        FlatButtons,

        Custom,
    }
}
