/*
 * Flag bits for host cell attributes that use only bits 20 to 27, 30 and 31 of the uint; for
 * example, Attribute is 2^20.
 */
using System;

namespace ixrinia.Communications
{
    [Flags]
    public enum HostAttributes : uint
    {
        None = 0u,
        Attribute = 1048576u,
        Display = 2097152u,
        Protected = 4194304u,
        ColumnSeparators = 8388608u,
        Intense = 16777216u,
        Reverse = 33554432u,
        Underline = 67108864u,
        Blinking = 134217728u,
        NullByte = 1073741824u,
        NoData = 2147483648u
    }
}
