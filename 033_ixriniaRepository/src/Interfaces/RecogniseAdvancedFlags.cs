/*
 * Bit flags for advanced recognition options, stored in 16 bits and combined with bitwise OR.
 */
using System;

namespace ixrinia.Repository.Interfaces
{
    [Flags()]
    public enum RecogniseAdvancedFlags : UInt16
    {
        NONE                       =  0,
        IGNOREUNWRITTEN            =  1,
        READONLYCONTROLS           =  2,
        DONTAUTODETECTDATEFORMATS  =  256,
        /// <summary>
        /// DEFAULT is 1 | 2 = 3, so it sets both low bits and leaves bit 256 clear.
        /// </summary>
        DEFAULT                    =  IGNOREUNWRITTEN | READONLYCONTROLS,

        // Names callers use for the flags above.
        IgnoreUnwritten            =  IGNOREUNWRITTEN,
        ReadOnlyControls           =  READONLYCONTROLS,
        AutoDetectDateFormats      =  DONTAUTODETECTDATEFORMATS
    }
}
