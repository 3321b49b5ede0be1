/*
 * Eight-byte explicit layout: short at 0, uint at unaligned offset 2, short at 6, no padding.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct CONREC
    {
        [FieldOffset(0)]
        public short sSize;

        [FieldOffset(2)]
        public uint dwFlags;

        [FieldOffset(6)]
        public short sProps;
    }
}
