/*
 * Defines bit-flag enums for settings policy, control recognition, screen identification and
 * display options, plus two plain enums for search and replace kinds. Flag values are combined
 * with bitwise OR and tested with AND or HasFlag. Several members are second names for the same
 * value, so converting a value back to a name may give either of them.
 */
using System;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// This enum has no base type, so it is int. DEFAULT is 65535, which sets bits 0 to 15,
    /// including the unnamed bits 3, 7, 10 and 12 to 15.
    /// </summary>
    [Flags]
    public enum SettingsPolicyFlags
    {
        NONE                    = 0,
        
        GENERAL_SETTINGS        = 1 << 0,
        REPOSITORY_SETTINGS     = 1 << 1,
        SIGNON_SETTINGS         = 1 << 2,

        APPEARANCE_SETTINGS     = 1 << 4,
        BACKGROUND_SETTINGS     = 1 << 5,
        MENU_SETTINGS           = 1 << 6,

        KEYBOARD_SETTINGS       = 1 << 8,

        COMMANDS_SETTINGS       = 1 << 9,

        PREFERENCE_SETTINGS     = 1 << 11,

        DEFAULT                 = ushort.MaxValue
    }

    [Flags]
    public enum RecogniseFlags : ushort
    {
        NONE                    = 0,
                                        
        SUBFILES                = 1 << 0,
        MENUS                   = 1 << 1,
        MLES                    = 1 << 2,
        COMBOBOXES              = 1 << 3,
        DATEFIELDS              = 1 << 4,
        RADIOBUTTONS            = 1 << 5,
        CHECKBOXES              = 1 << 6,
        URLS                    = 1 << 7,
        SPINBUTTONS             = 1 << 8,
        PROMPTBUTTONS           = 1 << 9,
        HYPERLINKS              = 1 << 10,
        COMMANDENTRY            = 1 << 11,
        LINES                   = 1 << 12,
        NUMERICFIELDS           = 1 << 13,

        /// <summary>
        /// DEFAULT sets all sixteen bits, so it also turns on bits 14 and 15, which have no name
        /// here.
        /// </summary>
        DEFAULT                 = ushort.MaxValue,

        // Names callers use for the flags above.
        All                     = DEFAULT,
        Subfiles                = SUBFILES,
        Menus                   = MENUS,
        MLEs                    = MLES,
        ComboBoxes              = COMBOBOXES,
        DateFields              = DATEFIELDS,
        RadioButtons            = RADIOBUTTONS,
        CheckBoxes              = CHECKBOXES,
        URLs                    = URLS,
        SpinButtons             = SPINBUTTONS,
        PromptButtons           = PROMPTBUTTONS,
        Hyperlinks              = HYPERLINKS,
        CommandEntry            = COMMANDENTRY,
        Lines                   = LINES,
        NumericFields           = NUMERICFIELDS
    }

    [Flags]
    public enum ScreenIDOptions : ushort
    {
        /// <summary>
        /// Ok is zero, and Host below shares that value. HasFlag(Host) therefore returns true for
        /// every value, so check for Ok or Host with equality instead.
        /// </summary>
        Ok                      = 0,
        Invalid                 = 1 << 0,
        HasNoPs                 = 1 << 1,
        Verify1                 = 1 << 2,
        Verify2                 = 1 << 3,
        IgnorePos               = 1 << 4,
        Generic                 = 1 << 5,
        Continue                = 1 << 6,
        Preserve                = 1 << 7,
        Moving                  = 1 << 8,
        Use24x80                = 1 << 9,
        MasterForm              = 1 << 10,
        GeneratedForm           = 1 << 11,
        Disabled                = 1 << 13,

        // Names callers use for the options above.
        IsInvalid               = Invalid,
        HasNoPS                 = HasNoPs,
        Added                   = HasNoPs,
        Host                    = Ok,
        VerifiedForm            = Verify1,
        VerifiedForm2           = Verify2,
        /// <summary>
        /// This is bits 2 and 3 together, which is 12. A value counts as this option only when both
        /// verify bits are set.
        /// </summary>
        SkipHostDataVerification = Verify1 | Verify2,
        Pseudo                  = Generic,
        IsMasterForm            = MasterForm,
        Program                 = GeneratedForm,

        // Options that no stored bit above holds.
        AllowReuse              = 1 << 12,
        /// <summary>
        /// Bit 12 and bit 14 do not overlap any named bit above, and bit 15 is still free.
        /// </summary>
        FormatUniquePrefix      = 1 << 14
    }

    [Flags]
    public enum ShowFlags : ushort
    {
        NONE                   = 0,

        TITLE                  = 1 << 5,
        SCREENINFO             = 1 << 3,
        SUBFILEOPTIONS         = 1 << 2,
        FIELDCHOICES           = 1 << 0,
        FIELDMARKERS           = 1 << 1,
        OUTPUTBORDERS          = 1 << 4,

        /// <summary>
        /// This clears FIELDMARKERS (2) and OUTPUTBORDERS (16) from 65535, which gives 65517. Every
        /// other named flag stays on, as do the unnamed bits 6 to 15.
        /// </summary>
        DEFAULT                = ushort.MaxValue & ~((1 << 1) | (1 << 4)),

        // Names callers use for the flags above.
        All                    = DEFAULT,
        Title                  = TITLE,
        ScreenInfo             = SCREENINFO,
        SubfileOptions         = SUBFILEOPTIONS,
        FieldChoices           = FIELDCHOICES,
        FieldMarkers           = FIELDMARKERS,
        OutputBorders          = OUTPUTBORDERS
    }

    [Flags]
    public enum ShowAdvancedFlags : ushort
    {
        NONE                   = 0,

        XPTHEMES               = 1 << 0,
        IGNOREUNDERLINE        = 1 << 1,

        /// <summary>
        /// DEFAULT is 1, the same as XPTHEMES, so IGNOREUNDERLINE is off by default.
        /// </summary>
        DEFAULT                = 1,

        // Name callers use for the flag above.
        IgnoreUnderline        = IGNOREUNDERLINE
    }

    /// <summary>
    /// This enum is not a flags enum, so its values 0, 1 and 2 are alternatives and should not be
    /// combined. Standard is 0, the same as OneToScreen.
    /// </summary>
    public enum SearchTypeOptions
    {
        OneToScreen,
        OneToField,
        ManyToField,
        Standard = OneToScreen
    }

    public enum ReplaceTypeOptions
    {
        /// <summary>
        /// None is 0, so a field of this type that is never assigned reads as None.
        /// </summary>
        None,
        Entire,
        Matched
    }
}
