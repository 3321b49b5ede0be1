using System;

namespace ixrinia.Recognition
{
    /// <summary>
    /// Bits of HostField.Flags as recognition names them. The stored bits are those of FF; the
    /// remaining ones are working marks of the recognition passes and are never saved.
    /// </summary>
    public static class FieldFlags
    {
        public const uint ZAPPED = FF.ZAPPED;
        public const uint ORIGINAL = FF.ORIGINAL;
        public const uint DONE = FF.DONE;
        public const uint ADDED = FF.ADDED;
        public const uint KNOWN = FF.KNOWN;
        public const uint FILTERED = FF.FILTERED;
        public const uint IDENTIFIED = FF.IDENTIFIED;
        public const uint BUNDLED = FF.BUNDLED;
        public const uint GROUP = FF.GROUP;
        public const uint SECTION = FF.SECTION;
        public const uint NOALIGN = FF.NOALIGN;
        public const uint NORESIZE = FF.NORESIZE;
        public const uint SAMEROW = FF.SAMEROW;
        public const uint NOXALIGN = FF.NOXALIGN;
        public const uint DATE = FF.DATE;
        public const uint EXTRACTLEVEL = FF.EXTRACTL;
        public const uint OVERLAP = FF.OVERLAPPED;
        public const uint UNSAVED = FF.UNSAVED;
        public const uint SPLIT = FF.SPLITFIELD;
        public const uint INPUTRECOG = FF.ALLNULLS;

        /// <summary>Created by recognition itself (not by the user in the editor).</summary>
        public const uint ADDEDINTERNALLY = 0x00010000;
        /// <summary>The field's text is not written back to the host screen.</summary>
        public const uint dontUpdateScreen = 0x00400000;
        /// <summary>The text is shown whole: layout must not cut it.</summary>
        public const uint IgnoreCut = 0x00800000;
        /// <summary>A rule (filter) gave the field its class: it is known and filtered.</summary>
        public const uint IdentifiedByRules = FF.KNOWN | FF.FILTERED;
        public const uint possAttrsPortal = 0x04000000;
        public const uint possChoicesPortal = 0x08000000;
        public const uint possChoicesIODesc = 0x10000000;
        public const uint isBlankAbove = 0x20000000;
        /// <summary>Layout moved the field's boundary.</summary>
        public const uint MOVED_BOUNDARY = 0x40000000;
    }

    /// <summary>
    /// The field flag bits HostField reads and writes by name.
    /// </summary>
    [Flags]
    public enum FieldFlagValues : uint
    {
        Zapped = FieldFlags.ZAPPED,
        Original = FieldFlags.ORIGINAL,
        Added = FieldFlags.ADDED,
        Known = FieldFlags.KNOWN,
        Filtered = FieldFlags.FILTERED,
        Recognised = FieldFlags.IDENTIFIED,
        GroupStart = FieldFlags.GROUP,
        AddedInternally = FieldFlags.ADDEDINTERNALLY,
        Unsaved = FieldFlags.UNSAVED,
    }

    /// <summary>
    /// Bits of the screen flags (HostScreen.AddFlag/RemoveFlag) as recognition names them; the
    /// layout is that of SF.
    /// </summary>
    public static class ScreenFlags
    {
        /// <summary>The screen shows in a window of its own (a popup).</summary>
        public const uint NEW_WINDOW = SF.POPUP;
        /// <summary>An error message from the host was found on the screen.</summary>
        public const uint HostErrMsg = SF.ERROR;
        /// <summary>The message line ends with "+": more messages (keys) follow.</summary>
        public const uint HasFnKeys = SF.ERRMORE;
        public const uint HasGrid = SF.GRID;
        public const uint IsMenu = SF.MENU;
        /// <summary>More than one screen ID (a continued chain) applied to the screen.</summary>
        public const uint SID_41 = SF.MULTMATCH;

        // Data stream marks of the previous screen; recognition clears them on every pass.
        public const uint SBA_FOR_8000 = 0x00000100;
        public const uint SBA_USED = 0x00000400;
        public const uint ATTRBS_FOR_8000 = 0x00000800;
        public const uint NID_25 = 0x00020000;
        public const uint NID_PLUSMIDDLE = 0x00040000;

        /// <summary>A rule asked for screen properties to be added.</summary>
        public const uint PropsAdded = 0x00080000;
    }

    /// <summary>
    /// Field and screen flag bits under the names the subfile passes use.
    /// </summary>
    internal static class Bits
    {
        public const uint FIELD_FILTERED = FF.FILTERED;
        public const uint FIELD_IDENTIFIED = FF.IDENTIFIED;
        public const uint FIELD_PAGEUP = FF.SPECIAL1;
        public const uint FIELD_PAGEDOWN = FF.SPECIAL2;
        public const uint SCREEN_ERROR_MESSAGE = SF.ERROR;
    }
}
