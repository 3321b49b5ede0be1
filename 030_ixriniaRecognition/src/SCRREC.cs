using System;
using System.Runtime.InteropServices;

namespace ixrinia.Recognition
{
    /// <summary>
    /// Screen record. Defines the SCRREC struct byte for byte for use with the hat resource.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    public struct SCRREC
    {
        /// <summary>
        /// Unsigned here but signed short in IDREC and PSREC; the same two bytes read alike only up
        /// to 32767. With 16 IDs the IDREC size is 22 + 2 * 16 = 54.
        /// </summary>
        [FieldOffset(0)]
        public UInt16 sSize;        //Should be (22 + (2 * sIDs)) for IDRECs, 8 for PSRECs

        [FieldOffset(2)]
        public short sRows;         //Host window height, from IDREC

        [FieldOffset(4)]
        public short sCols;         //Host window width, from IDREC

        /// <summary>
        /// Flags for how the host window dimensions specified in the IDREC for this screen are to be used 
        /// while searching...basically, this distills down DS/HA user workshop usage into a coherent purpose...
        /// </summary>
        [FieldOffset(6)]
        public UInt32 dwFlags;

        /// <summary>
        /// Offset 10 leaves dwFlags at 6 through 9 unaligned, which Explicit layout allows; the
        /// struct totals 12 bytes.
        /// </summary>
        [FieldOffset(10)]
        public short sProps;
    }
}
