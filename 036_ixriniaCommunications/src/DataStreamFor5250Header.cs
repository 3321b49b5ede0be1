/*
 * Two-byte header with explicit offsets: an escape code byte at 0, then a value byte at 1.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    [StructLayout(LayoutKind.Explicit)]
    public struct DataStreamFor5250Header
    {
        [FieldOffset(0)]
        public byte EscCode;

        [FieldOffset(1)]
        public byte Value;
    }
}
