//
// IDREC -- Screen Identification record
//
// Every screen in a HAT file contains one (and only one) screen ID block.
// The file manager puts up to 16 unique key strings in this block...plus
// one special string...called the "change key". These strings are then
// used for several tasks:
//
// 1) Identify unique screens as they are presented to DSHOST.
//
// 2) Uniquely identify screens based on wildcard characters in the identification
// keys. Note that either a '?' or '*' will match all characters in the screen
// stream. The '?' is used to locate a single character match, and the '*' is
// used to specify a wildcard in the string. Note that '*' spans multiple
// characters, but only one wildcard can exist in the string, so...
//
// "South Reg*ss" will match "South Region, USA" but not "South Regional Office"
// "South Region, US?" will match "South Region, UST" but not "South Region, USA, GOV"
//
// 3) Identify the screens for authoring purposes with the demo build of a
// HA Terminal.
//

using System.Runtime.InteropServices;

namespace ixrinia.Recognition
{
    /// <summary>
    /// Size 22 covers only the fixed header; the record on disk is longer by two bytes per ID, e.g.
    /// 3 IDs gives sSize 28, since (28 - 22) / 2 = 3.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 22)]
    public struct IDREC
    {
        /// <summary>
        /// This record is variable in length...Values of sSize for
        /// IDREC: (sSize - 22) / 2 = number of IDs in screen.
        /// </summary>
        [FieldOffset(0)]
        public short sSize;

        /// <summary>
        /// [FIELD OFFSET = 2] Screen locale
        /// </summary>
        [FieldOffset(2)] public uint Locale;

        /// <summary>
        /// [FIELD OFFSET = 6] Screen code page
        /// </summary>
        [FieldOffset(6)] public short sCodePage;

        /// <summary>
        /// [FIELD OFFSET = 8] Top row in host window
        /// </summary>
        [FieldOffset(8)] public short sWinRow;

        /// <summary>
        /// [FIELD OFFSET = 10] Left column in host window
        /// </summary>
        [FieldOffset(10)] public short sWinCol;

        /// <summary>
        /// [FIELD OFFSET = 12] Number of rows in host window
        /// </summary>
        [FieldOffset(12)] public short sWinHeight;

        /// <summary>
        /// [FIELD OFFSET = 14] Number of columns in host window
        /// </summary>
        [FieldOffset(14)] public short sWinWidth;

        /// <summary>
        /// [FIELD OFFSET = 16] Long integer representing the number of
        /// IDs in IDREC. (May be obsolete)
        /// </summary>
        [FieldOffset(16)] public short sIDs;

        /// <summary>
        /// [FIELD OFFSET = 18] Used to flag the ID as being "special" and
        /// to define what type of ID it is to the rest
        /// of the authoring system.
        /// </summary>

        [FieldOffset(18)] public ushort wFlags;

		/// <summary>
		/// Offset to property data.
		/// </summary>
		[FieldOffset(20)] public short sProps;
    }
}
