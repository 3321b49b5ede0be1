/*
 * Runnable bit flags, where TEMPFLAGS covers the low sixteen bits and so includes LOCAL.
 */
using System;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Runnable flags
    /// </summary>
    [Flags]
    public enum RunnableFlags : uint
    {
        LOCAL = 0x1000,
        TEMPFLAGS = 0xFFFF,
        SCRIPT = 0x00010000,
        HIDESMARTCLIENT = 0x00200000
    }
}
