using System;
using System.Runtime.InteropServices;

namespace ixrinia.Recognition
{
    /// <summary>
    /// Flag values
    /// </summary>
    [Flags]
    public enum FlagValues : uint
    {
        /// <summary>
        /// Field is zapped, ignore.
        /// </summary>
        ZAPPED = 0x00000001,

        /// <summary>
        /// Field is the original hatted field.
        /// </summary>
        ORIGINAL = 0x00000002,

        /// <summary>
        /// Field has been authored.
        /// </summary>
        DONE = 0x00000004,

        /// <summary>
        /// Field has been added in the editor.
        /// </summary>
        ADDED = 0x00000008,

        /// <summary>
        /// Field is a known field, has a DFSREC.
        /// </summary>
        KNOWN = 0x00000010,

        /// <summary>
        /// This field is identified (spectrum mode only)
        /// </summary>
        IDENTIFIED = 0x00000040,

        /// <summary>
        /// Field is a subfile (group) (graphical only)
        /// </summary>
        GROUP = 0x00000100,
    }

    /// <summary>
    /// Defines the FLDREC struct byte for byte for use with the hat resource.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct FLDREC
    {
        /// <summary>
        /// Total number of bytes of FLDREC. 
        /// </summary>
        [FieldOffset(0)] public short sSize;

        /// <summary>
        /// Starting row of the field.
        /// </summary>
        [FieldOffset(2)] public short sRow;

        /// <summary>
        /// Starting column of the field.
        /// </summary>
        [FieldOffset(4)] public short sCol;

        /// <summary>
        /// Length of the field.
        /// </summary>
        [FieldOffset(6)] public short sLen;

        /// <summary>
        /// Long integer returned by DSHOST_ClassifyField function that identifies the type of field (text field, pushbutton, Windows CE only).
        /// </summary>
        [FieldOffset(8)] public short sClass;

        /// <summary>
        /// Long integer containing bit flags that identify field attributes, such as intensity and alignment.
        /// </summary>
        [FieldOffset(10)] public uint dwFlags;

        /// <summary>
        /// Offset to the FLDPROP for this field.
        /// </summary>
        [FieldOffset(14)] public short sProps;
	}
}
