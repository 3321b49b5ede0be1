/*
 * Conversion option flags; Combine is the only non-zero bit.
 */
using System;

namespace ixrinia.Communications
{
    [Flags]
    public enum ConversionOptions
    {
        None = 0,
        Combine = 1
    }
}
