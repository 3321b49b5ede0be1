/*
 * Chooses whether a run starts with or without debugging, as passed to
 * IDeveloperRuntimeClient.Run.
 */
using ixrinia.Resources;

namespace ixrinia.IDE {
    public enum StartMode {

        [EnumResourceStringKey("StartMode_StartWithDebugging")]
        StartWithDebugging,

        [EnumResourceStringKey("StartMode_StartWithoutDebugging")]
        StartWithoutDebugging
    }
}
