/*
 * Lays out a 6-byte property record header at fixed byte offsets, and an 8-byte form that embeds
 * it at offset 0 and adds a 16-bit field at offset 6.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Objects
{
    [StructLayout(LayoutKind.Explicit, Size = 6)]
    public struct PRPREC
    {
        [FieldOffset(0)]
        public ushort	usSize;         // size of the property record.
        [FieldOffset(2)]
        public short	sCode;
        [FieldOffset(4)]
        public byte		ucType;
        [FieldOffset(5)]
        public byte     ucVersion;      // Version
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct PRPREC2
    {
        [FieldOffset(0)]
        public PRPREC prpRec;
        [FieldOffset(6)]
        public ushort   usSizeHigh;
    }

}
