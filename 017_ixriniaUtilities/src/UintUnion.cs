using System.Runtime.InteropServices;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A 32-bit value seen whole (<see cref="Number"/>) or as its low and high 16-bit words, as a
    /// DWORD made of two WORDs (for example a text selection: start in Low, end in High).
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct UintUnion
    {
        [FieldOffset(0)]
        public uint Number;

        [FieldOffset(0)]
        public ushort Low;

        [FieldOffset(2)]
        public ushort High;
    }
}
