/*
 * Names the general, user and browser option sections, each with a resource key for display.
 */
using System;
using ixrinia.Resources;

namespace ixrinia.IDE {
    [Serializable]
    public enum OptionSection {
        [EnumResourceStringKey("OptionSection_General")]
        General,

        [EnumResourceStringKey("OptionSection_User")]
        User,

        [EnumResourceStringKey("OptionSection_Browser")]
        Browser
    }
}
