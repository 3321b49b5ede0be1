/*
 * Defines keyboard key identifiers and the numbered key error codes.
 */
namespace ixrinia.Communications
{
    #region Key type definitions
    /// <summary>
    /// Members take implicit values counting up from 0, so KC_UNDEFINED is 0 and is also
    /// default(KeyConstants). KC_PF1 through KC_PF24 run unbroken from 18 to 41, so PFn is KC_PF1 +
    /// (n − 1); for example, PF12 = 18 + 11 = 29. Inserting a member anywhere but the end shifts
    /// every later value.
    /// </summary>
    public enum KeyConstants
    {
        KC_UNDEFINED,
        KC_TEXT,
        KC_UP,
        KC_DOWN,
        KC_LEFT,
        KC_RIGHT,
        KC_NEWLINE,
        KC_HOME,
        KC_TAB,
        KC_BACKTAB,
        KC_END,
        KC_INSERT,
        KC_DELETE,
        KC_BACKSPACE,
        KC_ERASEEOF,
        KC_ERASEINP,
        KC_DUP,
        KC_FIELDMARK,
        KC_PF1,
        KC_PF2,
        KC_PF3,
        KC_PF4,
        KC_PF5,
        KC_PF6,
        KC_PF7,
        KC_PF8,
        KC_PF9,
        KC_PF10,
        KC_PF11,
        KC_PF12,
        KC_PF13,
        KC_PF14,
        KC_PF15,
        KC_PF16,
        KC_PF17,
        KC_PF18,
        KC_PF19,
        KC_PF20,
        KC_PF21,
        KC_PF22,
        KC_PF23,
        KC_PF24,
        KC_CLEAR,
        KC_ENTER,
        KC_PA1,
        KC_PA2,
        KC_PA3,
        KC_SYSREQ,
        KC_RESET,
        KC_ATTN,
        KC_PRTSCRN,
        KC_HELP,
        KC_ROLLDOWN,
        KC_ROLLUP,
        KC_FIELDEXIT,
        KC_FIELDPLUS,
        KC_FIELDMINUS,
        KC_TESTREQ,
        KC_ATTRIBUTE,
        KC_AUTOENTER,
        KC_RECBACKSPACE,
    }

    /// <summary>
    /// Values are explicit and have gaps, such as nothing at 1, at 10 to 15, or at 42 to 47.
    /// Casting an arbitrary number can therefore give an unnamed value, which Enum.IsDefined
    /// detects. MANDATORY_ENTER_1 (7) and MANDATORY_ENTER_2 (33) are separate codes.
    /// </summary>
    public enum KeyErrors
    {
        NO_HELP = 0,
        KEY_UNDEF = 2,
        BAD_COMMAND = 3,
        KB_NO_DATA = 4,
        PROTECTED = 5,
        BADSYSREQ = 6,
        MANDATORY_ENTER_1 = 7,
        ALPHABETIC_ONLY = 8,
        NUMERIC_CHAR = 9,
        NUMERIC_ONLY = 16,
        BAD_SIGNPOS = 17,
        NO_INSERT = 18,
        BAD_INSERT = 19,
        MANDATORY_FILL = 20,
        CHECK_DIGIT = 21,
        INVAL_F_MINUS = 22,
        FIELD_MUST_FILL = 23,
        BAD_EXIT = 24,
        NO_DUPLICATE = 25,
        NO_ENTER = 32,
        MANDATORY_ENTER_2 = 33,
        BAD_F_STATUS = 34,
        BAD_HEX_KEY = 35,
        DIGITS_ONLY = 36,
        ONLY_NUMBER = 38,
        UNDEF_KEY = 39,
        BAD_DIACRITIC = 41,
        PRESS_RESET = 48,
        X_SYSTEM = 240,
        CLEAR_ERROR = 241
    }
    #endregion
}
