using System.Runtime.InteropServices;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Low-level representation of a runnable.  This is used when a runnable is stored.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 10)]
    public struct MACREC
    {
        /// <summary>
        /// Explicit 10-byte layout used when storing a runnable; offsets must not change or stored
        /// data would be misread.
        /// </summary>
        [FieldOffset(0)]
        public short sSize;

        /// <summary>
        /// A 4-byte flags field sits at offset 2, so the next field is at offset 6.
        /// </summary>
        [FieldOffset(2)]
        public RunnableFlags dwFlags;

        [FieldOffset(6)]
        public short sProps;

        [FieldOffset(8)]
        public short sActions;
    }
}
