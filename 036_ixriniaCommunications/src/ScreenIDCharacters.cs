/*
 * Holds the codes that PresentationSpace.SearchRow compares with a pattern for attribute and entry
 * cells. The fields are mutable statics, and the longer-named aliases copy their values once at
 * type initialization, so a later assignment to one does not change the other.
 */
namespace ixrinia.Communications
{
    public class ScreenIDCharacters
    {
        public static int IDC_PROTATTR40 = 224;
        public static int IDC_ENTRYATTR40 = 192;
        public static int IDC_PROTATTR = 17;
        public static int IDC_ENTRYATTR = 18;
        public static int IDC_ENTRYCHAR = 19;
        public static int ProtectedAttribute40 = IDC_PROTATTR40;
        public static int EntryAttribute40 = IDC_ENTRYATTR40;
        public static int ProtectedAttribute = IDC_PROTATTR;
        public static int EntryAttribute = IDC_ENTRYATTR;
        public static int EntryCharacter = IDC_ENTRYCHAR;

        public ScreenIDCharacters() { }
    }
}
