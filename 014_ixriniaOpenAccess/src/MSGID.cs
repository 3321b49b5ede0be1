/*
 * Holds message identifiers as string constants, so callers can compare a received message ID
 * against named values instead of literals.
 */
namespace ixrinia.OpenAccess
{
    /// <summary>
    /// Some well known message IDs
    /// </summary>
    public static class MSGID
    {
        /// <summary>
        /// Because these are const, their values are inlined into every assembly that uses them, so
        /// changing one means rebuilding those assemblies.
        /// </summary>
        public const string AlreadyAtTop = "CPD2D0A";
        public const string AlreadyAtBottom = "CPD2D0B";
        public const string InvalidObjectName = "CPD4057";
        public const string InvalidFunctionKey = "CPD6A60";
        public const string RollPastRecord = "CPF5203";
        public const string InvalidNumericValue = "CPF520B";
        public const string InvalidName = "CPF5222";
        public const string InvalidValues = "CPF5223";
        public const string InvalidModulusCheck = "CPF5226";
        public const string CompEqual = "CPF522A";
        public const string CompNotEqual = "CPF522B";
        public const string CompLessThan = "CPF522C";
        public const string CompNotLessThan = "CPF522D";
        public const string CompGreaterThan = "CPF522E";
        public const string CompNotGreaterThan = "CPF522F";
        public const string InvalidRange = "CPF523A";
        /// <summary>
        /// Bottom and More are distinct identifiers from AlreadyAtTop and AlreadyAtBottom, so a
        /// check for one never matches the others.
        /// </summary>
        public const string Bottom = "CPX6AD1";
        public const string More = "CPX6AD2";
        public const string MandatoryFill = "KBD0014";
        public const string MandatoryEnter = "KBD0021";

    }
}
