/*
 * Pattern codes that SearchRow compares against screen cells: protected attribute, unprotected
 * attribute, and any unprotected field character.
 */
namespace ixrinia.Communications
{
    public class ScreenIDCharacters
    {
        public static int IDC_PROTATTR40 = 0XE0;
        public static int IDC_ENTRYATTR40 = 0xC0;
        public static int IDC_PROTATTR = 0X11;
        public static int IDC_ENTRYATTR = 0X12;
        public static int IDC_ENTRYCHAR = 0X13;
        /// <summary>
        /// These aliases copy the IDC values once, at type initialization; later assignments to the
        /// mutable IDC fields do not update them.
        /// </summary>
        public static int ProtectedAttribute40 = IDC_PROTATTR40;
        public static int EntryAttribute40 = IDC_ENTRYATTR40;
        public static int ProtectedAttribute = IDC_PROTATTR;
        public static int EntryAttribute = IDC_ENTRYATTR;
        public static int EntryCharacter = IDC_ENTRYCHAR;
    }
}
