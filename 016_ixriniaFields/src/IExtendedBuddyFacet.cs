/*
 * Extends the buddy facet with a settable HostKey and a settable string value.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Communications;

namespace ixrinia.Fields
{
    public interface IExtendedBuddyFacet : IBuddyFacet
    {
        HostKey BuddyKey { get; set; }
        String BuddyValue { get; set; }
    }
}
