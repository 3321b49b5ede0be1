/*
 * Defines named bit masks as constants, grouped by what they flag: identification bits, field and
 * screen descriptor bits, filter options, recognition options, display options and cursor choice
 * options. Callers combine them with | and test them with &. Each DEFAULT value is a preset
 * combination of the flags in its group.
 */
using System;

namespace ixrinia.Recognition
{
    // Identification bits.
    public class FC
    {
        /// <summary>
        /// Same values as the flag bits in IdentifyMapData (0x8000, 0x4000, 0x2000, 0x1000), but
        /// typed Int32 instead of UInt32.
        /// </summary>
        public const Int32 IDENTIFIED = 0x8000;
        public const Int32 SCREENID = 0x4000;
        public const Int32 NEWTEXT = 0x2000;
        public const Int32 NEWATTR = 0x1000;
    }

    // Field descriptor bits.
    public class FF
    {
        /// <summary>
        /// Each descriptor flag occupies its own bit, so several can be set at once; for example,
        /// ORIGINAL | KNOWN = 0x12.
        /// </summary>
        public const UInt32 ZAPPED = 0x000001;
        public const UInt32 ORIGINAL = 0x000002;
        public const UInt32 DONE = 0x000004;
        public const UInt32 ADDED = 0x000008;
        public const UInt32 KNOWN = 0x000010;
        public const UInt32 FILTERED = 0x000020;
        public const UInt32 IDENTIFIED = 0x000040;
        public const UInt32 BUNDLED = 0x000080;
        public const UInt32 GROUP = 0x000100;
        public const UInt32 SECTION = 0x000200;
        public const UInt32 NOALIGN = 0x000400;
        public const UInt32 NORESIZE = 0x000800;
        public const UInt32 SAMEROW = 0x001000;
        public const UInt32 NOXALIGN = 0x002000;
        public const UInt32 DATE = 0x004000;
        public const UInt32 EXTRACTL = 0x008000;

        public const UInt32 OVERLAPPED = 0x020000;

        public const UInt32 BUDDYFIELD = 0x040000;
        public const UInt32 UNSAVED = 0x080000;
        public const UInt32 SPLITFIELD = 0x100000;
        public const UInt32 ALLNULLS = 0x200000;
        public const UInt32 SPECIAL1 = 0x1000000;
        public const UInt32 SPECIAL2 = 0x2000000;
    }

    // Screen descriptor bits.
    public class SF
    {
        /// <summary>
        /// Single-bit screen flags that combine freely; for example, POPUP | ERROR gives 0x06.
        /// </summary>
        public const UInt32 HOST = 0x01;
        public const UInt32 POPUP = 0x02;
        public const UInt32 ERROR = 0x04;
        public const UInt32 ERRMORE = 0x08;
        public const UInt32 GRID = 0x10;
        public const UInt32 HELP = 0x20;
        public const UInt32 MENU = 0x40;
        public const UInt32 OS400 = 0x80;
        public const UInt32 MULTMATCH = 0x200;
        public const UInt32 SCROLLUP = 0x1000;
        public const UInt32 SCROLLDOWN = 0x2000;
        public const UInt32 SCROLLLEFT = 0x4000;
        public const UInt32 SCROLLRIGHT = 0x8000;
        public const UInt32 HASNOPS = 0x10000;
        public const UInt32 NOLAYOUT = 0x10000000;
    }

    public class FLT
    {
        // Field filter bit masks (formerly INIT_* and OPT_*) [OPEN_LOOKS FILTERS].
        public const Int16 SMARTCHOICES = 0x01;
        public const Int16 DATEFMT = 0x02;
        public const Int16 NUMRANGE = 0x04;

        /// <summary>
        /// -1 has all 16 bits set, so it includes SMARTCHOICES, DATEFMT and NUMRANGE.
        /// </summary>
        public const Int16 DEFAULT = -1;
    }

    public class REC
    {
        // Option flags for Identify() and PopulateScreen().
        public const Int16 SUBFILES = 0x0001;
        public const Int16 MENUS = 0x0002;
        public const Int16 MLES = 0x0004;
        public const Int16 COMBOBOXES = 0x0008;
        public const Int16 DATEFIELDS = 0x0010;
        public const Int16 RADIOBUTTONS = 0x0020;
        public const Int16 CHECKBOXES = 0x0040;
        public const Int16 URLS = 0x0080;
        public const Int16 SPINBUTTONS = 0x0100;
        public const Int16 PROMPTBUTTONS = 0x0200;
        public const Int16 HYPERLINKS = 0x0400;
        public const Int16 COMMANDENTRY = 0x0800;
        public const Int16 LINES = 0x1000;
        public const Int16 NUMERICFIELDS = 0x2000;
        /// <summary>
        /// -1 sets all 16 bits, which turns on every option flag listed above.
        /// </summary>
        public const Int16 DEFAULT = -1;

        // Extended Options flags for Identify() and PopulateScreen()
        public const Int16 EX_IGNOREUNWRITTEN = 0x01;

        public const Int16 EX_READONLYCONTROLS = 0x02;
        /// <summary>
        /// EX_DEFAULT is 0x01 | 0x02 = 0x03.
        /// </summary>
        public const Int16 EX_DEFAULT = ( EX_IGNOREUNWRITTEN | EX_READONLYCONTROLS );
    }

    public class SHOW
    {
        // Flags for SetOption().
        public const Int16 TITLE = 0x20;

        public const Int16 SCREENINFO = 0x08;
        public const Int16 SUBFILEOPTIONS = 0x04;
        public const Int16 FIELDCHOICES = 0x01;
        public const Int16 FIELDMARKERS = 0x02;
        public const Int16 OUTPUTBORDERS = 0x10;
        /// <summary>
        /// ~(0x02 | 0x10) = ~0x12, which is -19 as Int16: every bit is set except FIELDMARKERS and
        /// OUTPUTBORDERS.
        /// </summary>
        public const Int16 DEFAULT = ~( FIELDMARKERS | OUTPUTBORDERS );

        // Extended Options flags for SetOption().
        public const Int16 EX_XPTHEMES = 0x01;

        public const Int16 EX_IGNOREUNDERLINE = 0x02;
        public const Int16 EX_HIDELISTVALUES = 0x04;

        /// <summary>
        /// Only EX_XPTHEMES is on by default; EX_IGNOREUNDERLINE and EX_HIDELISTVALUES must be
        /// added explicitly.
        /// </summary>
        public const Int16 EX_DEFAULT = EX_XPTHEMES;
    }

    public class CHKOPT
    {
        // Cursor position field options passed in the iChkOpt parameter to
        // cpGetCursorWithFlags() and HAGetCursorWithFlags().
        public const Int16 EXPLCHOICES = 0x0001;

        public const Int16 USETRISTATE = 0x0004;
        /// <summary>
        /// The default is 0x0001; USETRISTATE (0x0004) has to be OR-ed in to get that behaviour.
        /// </summary>
        public const Int16 DEFAULT = ( EXPLCHOICES );
    }
}
