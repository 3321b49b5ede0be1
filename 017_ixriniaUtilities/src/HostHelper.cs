using System;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
    /// <summary>
    /// Utility functions for dealing with internal character format.
    /// </summary>
    public static class HostHelper
    {
        /// <summary>
        /// Color codes 0–7 sit in bits 16–18 of a cell value, the bits covered by ColorMask.
        /// </summary>
        public const int PS_BLACK = 0;       /* 
							   *  Primary Attribute: BLACK
							   */
        public const int PS_BLUE = 1;       /*
							   *  Primary Attribute: BLUE
							   */
        public const int PS_GREEN = 2;       /*
							   *  Primary Attribute: GREEN
							   */
        public const int PS_CYAN = 3;       /*
							   *  Primary Attribute: CYAN
							   */
        public const int PS_RED = 4;       /*
							   *  Primary Attribute: RED
							   */
        public const int PS_MAGENTA = 5;       /*
							   *  Primary Attribute: MAGENTA
							   */
        public const int PS_YELLOW = 6;       /*
							   *  Primary Attribute: YELLOW
							   */
        public const int PS_WHITE = 7;       /*
							   *  Primary Attribute: WHITE
							   */
        public const uint PS_ATTRIBUTE = 0x100000;       /*
							   *  ( Attribute defined )
							   */
        public const uint PS_DISPLAY = 0x200000;
        public const uint PS_PROTECTED = 0x400000;
        public const uint PS_COLSEPS = 0x800000;
        public const uint PS_INTENSE = 0x1000000;       /*
							   *  Secondary Attribute: INTENSE
							   */
        public const uint PS_REVERSE = 0x2000000;       /*
							   *  Secondary Attribute: REVERSE
							   */
        public const uint PS_UNDERLINE = 0x4000000;       /*
							   *  Secondary Attribute: UNDERLINE
							   */
        public const uint PS_BLINKING = 0x8000000;       /*
							   *  Secondary Attribute: BLINKING
							   */
        public const uint PS_DBCS = 0x10800000;
        /*
		 * used to define DBCS string
		 */
        public const uint PS_RESERVED1 = 0x20000000;       /*
							   *  Reserved for Internal Use
							   */
        public const uint PS_RESERVED2 = 0x40000000;       /*
							   *  Reserved for Internal Use
							   */
        public const uint PS_RESERVED3 = 0x80000000;       /*
							   *  Reserved for Internal Use
							   */
        public const uint PS_UNICODE = 0x20000000; /* This is a UniChar Char */
        /// <summary>
        /// PS_UNICODE, PS_NULLBYTE and PS_NODATA share their bits with PS_RESERVED1, PS_RESERVED2
        /// and PS_RESERVED3.
        /// </summary>
        public const uint PS_NULLBYTE = 0x40000000; /* This is a null char */
        public const uint PS_NODATA = 0x80000000;
        /// <summary>
        /// Equals PS_PROTECTED | PS_DISPLAY | PS_ATTRIBUTE with the color field holding PS_GREEN (2
        /// &lt;&lt; 16).
        /// </summary>
        public const uint PS_DEFAULT = 0x720000;

        public const uint ColorMask = 0x70000;

        /// <summary>
        /// The character code is in the low 16 bits and the attributes are in the upper 16. For
        /// 0x00720041, PS_CHAR gives 'A', PS_ATTR gives 0x72 and PS_COLOR gives 2.
        /// </summary>
        public static char PS_CHAR(uint x)
        {
            return (char)(x & 0xFFFF);
        }

        public static char PS_DBCHAR(uint x)
        {
            return (char)(x & 0xFFFF);
        }

        public static UInt16 PS_ATTR(uint x)
        {
            return (UInt16)((x & 0xFFFF0000) >> 16);
        }

        public static UInt16 PS_COLOR(uint x)
        {
            return (UInt16)((x & ColorMask) >> 16);
        }
    }
}
