/*
 * Lists the kinds of link, by direction or by relation, each tagged with a resource key for its
 * display text. The enum is marked Serializable.
 */
using System;
using ixrinia.Resources;

namespace ixrinia.IDE {
    [Serializable]
    public enum LinkTypes {
        [EnumResourceStringKey("EnumLinkTypes_Hidden")]
        Hidden,

        [EnumResourceStringKey("EnumLinkTypes_Forwards")]
        Forwards,

        [EnumResourceStringKey("EnumLinkTypes_Backwards")]
        Backwards,

        [EnumResourceStringKey("EnumLinkTypes_BothWays")]
        BothWays,

        [EnumResourceStringKey("EnumLinkTypes_Ancestor")]
        Ancestor,

        [EnumResourceStringKey("EnumLinkTypes_Sibling")]
        Sibling,

        [EnumResourceStringKey("EnumLinkTypes_Other")]
        Other
    }
}
