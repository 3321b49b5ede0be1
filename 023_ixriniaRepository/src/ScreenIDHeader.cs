/*
 * Fixed 22-byte header with explicit offsets and no padding. Each field's trailing comment gives
 * its width in bytes, and each offset is the previous offset plus that width, ending with sProps
 * at 20.
 */
using System.Runtime.InteropServices;


namespace ixrinia.Repository
{
#pragma warning disable CA1707
    [StructLayout(LayoutKind.Explicit, Size = 22)]
    public struct ScreenIDHeader
    {
        [FieldOffset(0)]
        public short sSize;             //   2
        /// <summary>
        /// Locale is 4 bytes at offset 2, so sCodePage starts at 6 rather than 4, and every later
        /// field shifts accordingly.
        /// </summary>
        [FieldOffset(2)]
        public uint Locale;             //   4
        [FieldOffset(6)]
        public short sCodePage;         //   2
        [FieldOffset(8)]
        public short sWinRow;           //   2
        [FieldOffset(10)]
        public short sWinCol;           //   2
        [FieldOffset(12)]
        public short sWinHeight;        //   2
        [FieldOffset(14)]
        public short sWinWidth;         //   2
        [FieldOffset(16)]
        public short sIDs;              //   2
        [FieldOffset(18)]
        public ushort wFlags;           //   2
        [FieldOffset(20)]
        public short sProps;            //   2
    }
#pragma warning restore CA1707
}
