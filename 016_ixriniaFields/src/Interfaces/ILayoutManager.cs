/*
 * Creates a screen layout from a screen and its property bag, and releases it again.
 */
namespace ixrinia.Fields.Interfaces
{
    using ixrinia.Objects;

    public interface ILayoutManager
    {
        IScreenLayout CreateScreenLayout(IScreen screen, PropertyBag properyBag);
        void ReleaseScreenLayout(IScreenLayout screenLayout);
    }
}
