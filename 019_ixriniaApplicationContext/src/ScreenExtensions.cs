/*
 * Extension helpers for screens. One resolves the field a buddy facet points at. The other picks a
 * z-order above every existing field.
 */
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Communications;

namespace ixrinia.ApplicationContext;

public static class ScreenExtensions
{
    public static Field GetBuddyControl(this Screen screen, IBuddyFacet buddyFacet)
    {
        // A null facet or an empty control name gives null before any lookup.
        if (string.IsNullOrEmpty(buddyFacet?.BuddyControl))
        {
            return null;
        }

        Field buddyField = (Field)screen.FindFieldByName(buddyFacet.BuddyControl);
        if (buddyField == null)
        {
            return null;
        }

        // The field is dropped only when no property is named and the facet is the extended kind
        // with no key. A plain facet with no property still returns the field.
        if (string.IsNullOrEmpty(buddyFacet.BuddyProperty) && buddyFacet is IExtendedBuddyFacet buddyFacetExt && buddyFacetExt.BuddyKey == HostKey.None)
        {
            return null;
        }

        return buddyField;
    }

    public static int GetNextZOrder(this IScreen screen)
    {
        int maxZOrder = 0;
        foreach (IField field in screen.Fields)
        {
            // Using >= means a field at 0 still pushes the result to 1. For example, ZOrders 0, 3,
            // 2 step through 1, 4, 4 and give 4. No fields gives 0.
            if (field.ZOrder >= maxZOrder)
            {
                maxZOrder = field.ZOrder + 1;
            }
        }

        return maxZOrder;
    }
}
