/*
 * Two screen sizes, standard and large, each with a display resource key.
 */
using System;
using ixrinia.Resources;

namespace ixrinia.IDE {
    [Serializable]
    public enum ScreenSize {

        [EnumResourceStringKey("EnumScreenSize_Standard")]
        Standard,

        [EnumResourceStringKey("EnumScreenSize_Large")]
        Large
    }
}
