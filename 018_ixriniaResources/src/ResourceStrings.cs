/*
 * Provides culture-dependent text as read-only static string properties, each of which fetches its
 * value on demand by passing a fixed key to ResourceManager.GetString together with the shared
 * resourceCulture field. No property stores its result, so every read performs a new lookup and
 * reflects whatever resourceCulture holds at that moment; changing that field changes the text
 * returned by all of these properties at once. Each key literal is spelled exactly like its
 * property name, but the literal, not the name, decides which entry is found. The properties do
 * not depend on one another and need no call order; they share only ResourceManager and
 * resourceCulture.
 */
namespace ixrinia.Resources {
    public partial class ResourceStrings {
        
        /// <summary>
        /// The lookup key is the literal inside the getter, not the property name. Renaming this
        /// property leaves the key FTPTCPIPERROR unchanged, while editing the literal quietly
        /// points the property at a different entry and produces no compile error.
        /// </summary>
        public static string FTPTCPIPERROR {
            get {
                // resourceCulture is read here on every call rather than when the class is first
                // used, so a culture assigned after startup still takes effect on the next read of
                // this or any neighbouring property.
                return ResourceManager.GetString("FTPTCPIPERROR", resourceCulture);
            }
        }
        
        /// <summary>
        /// There is no setter, so callers cannot replace this text at run time. What it returns can
        /// change only through the resource entry named FTPUPLOADFAIL or through the value of
        /// resourceCulture.
        /// </summary>
        public static string FTPUPLOADFAIL {
            get {
                return ResourceManager.GetString("FTPUPLOADFAIL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key FTRANSF is kept exactly as spelled, short form included. The literal must match
        /// the entry name character for character, so expanding or correcting it here without
        /// renaming the entry too would break the lookup for every caller.
        /// </summary>
        public static string FTRANSF {
            get {
                return ResourceManager.GetString("FTRANSF", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter runs the lookup on every access. Code that reads FUNCTIONKEYS inside a loop
        /// repeats that lookup on each pass, so a caller that needs the text many times can read it
        /// once into a local.
        /// </summary>
        public static string FUNCTIONKEYS {
            get {
                return ResourceManager.GetString("FUNCTIONKEYS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Two reads of GENERALLOCKED with a change to resourceCulture between them can return
        /// different text for the same key, because the culture is taken at the moment of each
        /// read. MACROLOCKED further down is a separate entry and is not tied to this one.
        /// </summary>
        public static string GENERALLOCKED {
            get {
                return ResourceManager.GetString("GENERALLOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        /// Being static, this is read as ResourceStrings.GENKEYSTROKES with no instance, and every
        /// caller shares the same ResourceManager and resourceCulture rather than holding its own.
        /// </summary>
        public static string GENKEYSTROKES {
            get {
                return ResourceManager.GetString("GENKEYSTROKES", resourceCulture);
            }
        }
        
        /// <summary>
        /// GLOBAL in capitals is an ordinary identifier, since C# identifiers are case-sensitive
        /// and the contextual keyword global is lower case, so the property name needs no escaping.
        /// </summary>
        public static string GLOBAL {
            get {
                return ResourceManager.GetString("GLOBAL", resourceCulture);
            }
        }
        
        public static string GOTOMACROSCRIPT {
            get {
                return ResourceManager.GetString("GOTOMACROSCRIPT", resourceCulture);
            }
        }
        
        /// <summary>
        /// GREEN, GREY and MAGENTA return strings, not colour values. Because the text follows
        /// resourceCulture, comparing it with a fixed literal elsewhere can stop matching once the
        /// culture changes; the property itself is the stable handle.
        /// </summary>
        public static string GREEN {
            get {
                return ResourceManager.GetString("GREEN", resourceCulture);
            }
        }
        
        public static string GREY {
            get {
                return ResourceManager.GetString("GREY", resourceCulture);
            }
        }
        
        public static string GROUP {
            get {
                return ResourceManager.GetString("GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        /// HELP, HELPKEY, HELPSCREEN, HELPTEXT and the later LOCALHELPKEY are five separate keys.
        /// The shared stem creates no link in the lookup, so each must exist as its own entry and
        /// can hold unrelated text.
        /// </summary>
        public static string HELP {
            get {
                return ResourceManager.GetString("HELP", resourceCulture);
            }
        }
        
        /// <summary>
        /// BROWSEFILTER and BROWSETITLE keys come in pairs here for HELP, HYPERLINK, ICON, IMAGE
        /// and INI. Each half is looked up on its own, so a caller reading both makes two
        /// independent lookups, and an edit to one half leaves the other unchanged.
        /// </summary>
        public static string HELPBROWSEFILTER {
            get {
                return ResourceManager.GetString("HELPBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string HELPBROWSETITLE {
            get {
                return ResourceManager.GetString("HELPBROWSETITLE", resourceCulture);
            }
        }
        
        public static string HELPKEY {
            get {
                return ResourceManager.GetString("HELPKEY", resourceCulture);
            }
        }
        
        public static string HELPSCREEN {
            get {
                return ResourceManager.GetString("HELPSCREEN", resourceCulture);
            }
        }
        
        public static string HELPTEXT {
            get {
                return ResourceManager.GetString("HELPTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        /// HIGHLIGHT and HIGHLIGHTTEXT differ only by a suffix, and the literal is all that
        /// separates them. An edit that dropped the suffix here would make both properties return
        /// the same entry, with no compile error.
        /// </summary>
        public static string HIGHLIGHT {
            get {
                return ResourceManager.GetString("HIGHLIGHT", resourceCulture);
            }
        }
        
        public static string HIGHLIGHTTEXT {
            get {
                return ResourceManager.GetString("HIGHLIGHTTEXT", resourceCulture);
            }
        }
        
        /// <summary>
        /// HLPA, HLPENTER, HLPSELECT and HLPTHE are kept exactly as spelled. A typo in one literal
        /// breaks only that property and leaves the neighbouring HLP entries working, which makes
        /// such a slip easy to miss.
        /// </summary>
        public static string HLPA {
            get {
                return ResourceManager.GetString("HLPA", resourceCulture);
            }
        }
        
        public static string HLPENTER {
            get {
                return ResourceManager.GetString("HLPENTER", resourceCulture);
            }
        }
        
        public static string HLPSELECT {
            get {
                return ResourceManager.GetString("HLPSELECT", resourceCulture);
            }
        }
        
        public static string HLPTHE {
            get {
                return ResourceManager.GetString("HLPTHE", resourceCulture);
            }
        }
        
        /// <summary>
        /// HOMEFIELDKEY and HOMEKEY name two entries that are maintained separately. Each property
        /// passes its own full literal, so the longer key is not reached by asking for the shorter
        /// one.
        /// </summary>
        public static string HOMEFIELDKEY {
            get {
                return ResourceManager.GetString("HOMEFIELDKEY", resourceCulture);
            }
        }
        
        public static string HOMEKEY {
            get {
                return ResourceManager.GetString("HOMEKEY", resourceCulture);
            }
        }
        
        /// <summary>
        /// Error texts such as HOOKFAIL are fetched the same way as labels. A caller that builds a
        /// message from this property on a failure path therefore still runs a ResourceManager
        /// lookup at that point.
        /// </summary>
        public static string HOOKFAIL {
            get {
                return ResourceManager.GetString("HOOKFAIL", resourceCulture);
            }
        }
        
        public static string HOSTMSGS {
            get {
                return ResourceManager.GetString("HOSTMSGS", resourceCulture);
            }
        }
        
        /// <summary>
        /// HOSTSCREENHASNOSCRNID keeps its long run-together spelling in both the property name and
        /// the literal. Both have to change together to keep callers and the entry lined up.
        /// </summary>
        public static string HOSTSCREENHASNOSCRNID {
            get {
                return ResourceManager.GetString("HOSTSCREENHASNOSCRNID", resourceCulture);
            }
        }
        
        /// <summary>
        /// HOVERCOLOR and HTTPHOVERCOLOR are separate entries. Reading one never returns the
        /// other's text, so a change meant for both must be made to both entries.
        /// </summary>
        public static string HOVERCOLOR {
            get {
                return ResourceManager.GetString("HOVERCOLOR", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HTTP-prefixed keys from HTTPBACKGROUND to HTTPURL are the longest run in this block.
        /// They are independent lookups, and the getters make no use of the shared prefix.
        /// </summary>
        public static string HTTPBACKGROUND {
            get {
                return ResourceManager.GetString("HTTPBACKGROUND", resourceCulture);
            }
        }
        
        public static string HTTPCHECKBOX {
            get {
                return ResourceManager.GetString("HTTPCHECKBOX", resourceCulture);
            }
        }
        
        public static string HTTPEDITFIELD {
            get {
                return ResourceManager.GetString("HTTPEDITFIELD", resourceCulture);
            }
        }
        
        public static string HTTPERRORMSG {
            get {
                return ResourceManager.GetString("HTTPERRORMSG", resourceCulture);
            }
        }
        
        /// <summary>
        /// HTTPFIXEDINPUT and HTTPFIXEDPROTECTED, like HTTPUNKNOWNINPUT and HTTPUNKNOWNPROTECTED
        /// below, form INPUT/PROTECTED pairs. Each side is its own key, so another variant would
        /// need a new property and a new entry rather than a change to these.
        /// </summary>
        public static string HTTPFIXEDINPUT {
            get {
                return ResourceManager.GetString("HTTPFIXEDINPUT", resourceCulture);
            }
        }
        
        public static string HTTPFIXEDPROTECTED {
            get {
                return ResourceManager.GetString("HTTPFIXEDPROTECTED", resourceCulture);
            }
        }
        
        public static string HTTPFLDCHOICE {
            get {
                return ResourceManager.GetString("HTTPFLDCHOICE", resourceCulture);
            }
        }
        
        public static string HTTPFLDPROMPT {
            get {
                return ResourceManager.GetString("HTTPFLDPROMPT", resourceCulture);
            }
        }
        
        public static string HTTPFNCKEY {
            get {
                return ResourceManager.GetString("HTTPFNCKEY", resourceCulture);
            }
        }
        
        /// <summary>
        /// HTTPGETFAIL and HTTPPUTFAIL are separate texts that callers choose by property. The
        /// getter takes no arguments and does no formatting, so any value to be placed into the
        /// text is added by the caller after the lookup.
        /// </summary>
        public static string HTTPGETFAIL {
            get {
                return ResourceManager.GetString("HTTPGETFAIL", resourceCulture);
            }
        }
        
        public static string HTTPHOVERCOLOR {
            get {
                return ResourceManager.GetString("HTTPHOVERCOLOR", resourceCulture);
            }
        }
        
        public static string HTTPINSTRUCTION {
            get {
                return ResourceManager.GetString("HTTPINSTRUCTION", resourceCulture);
            }
        }
        
        public static string HTTPMENUHDR {
            get {
                return ResourceManager.GetString("HTTPMENUHDR", resourceCulture);
            }
        }
        
        public static string HTTPMENUITEM {
            get {
                return ResourceManager.GetString("HTTPMENUITEM", resourceCulture);
            }
        }
        
        /// <summary>
        /// HTTPMLE and MLE further down share an ending but are separate keys. Editing one entry
        /// does not change the text the other returns.
        /// </summary>
        public static string HTTPMLE {
            get {
                return ResourceManager.GetString("HTTPMLE", resourceCulture);
            }
        }
        
        public static string HTTPOUTPUT {
            get {
                return ResourceManager.GetString("HTTPOUTPUT", resourceCulture);
            }
        }
        
        public static string HTTPPUSHBUTTON {
            get {
                return ResourceManager.GetString("HTTPPUSHBUTTON", resourceCulture);
            }
        }
        
        public static string HTTPPUTFAIL {
            get {
                return ResourceManager.GetString("HTTPPUTFAIL", resourceCulture);
            }
        }
        
        public static string HTTPRADIOBUTTON {
            get {
                return ResourceManager.GetString("HTTPRADIOBUTTON", resourceCulture);
            }
        }
        
        public static string HTTPSCREENINFO {
            get {
                return ResourceManager.GetString("HTTPSCREENINFO", resourceCulture);
            }
        }
        
        /// <summary>
        /// HTTPSUBFILECELL and HTTPSUBFILECELLALT are looked up independently. The ALT text is not
        /// derived from the base entry here, so editing one leaves the other as it was.
        /// </summary>
        public static string HTTPSUBFILECELL {
            get {
                return ResourceManager.GetString("HTTPSUBFILECELL", resourceCulture);
            }
        }
        
        public static string HTTPSUBFILECELLALT {
            get {
                return ResourceManager.GetString("HTTPSUBFILECELLALT", resourceCulture);
            }
        }
        
        public static string HTTPSUBFILEHDR {
            get {
                return ResourceManager.GetString("HTTPSUBFILEHDR", resourceCulture);
            }
        }
        
        public static string HTTPSUBFILEINPUT {
            get {
                return ResourceManager.GetString("HTTPSUBFILEINPUT", resourceCulture);
            }
        }
        
        public static string HTTPSUBFILEOPT {
            get {
                return ResourceManager.GetString("HTTPSUBFILEOPT", resourceCulture);
            }
        }
        
        public static string HTTPTEXT {
            get {
                return ResourceManager.GetString("HTTPTEXT", resourceCulture);
            }
        }
        
        public static string HTTPTITLE {
            get {
                return ResourceManager.GetString("HTTPTITLE", resourceCulture);
            }
        }
        
        public static string HTTPUNKNOWNINPUT {
            get {
                return ResourceManager.GetString("HTTPUNKNOWNINPUT", resourceCulture);
            }
        }
        
        public static string HTTPUNKNOWNPROTECTED {
            get {
                return ResourceManager.GetString("HTTPUNKNOWNPROTECTED", resourceCulture);
            }
        }
        
        /// <summary>
        /// HTTPURL returns whatever text the entry holds for the current culture. The getter does
        /// not parse or check it, so callers receive the raw resource text.
        /// </summary>
        public static string HTTPURL {
            get {
                return ResourceManager.GetString("HTTPURL", resourceCulture);
            }
        }
        
        public static string HYPERLINK {
            get {
                return ResourceManager.GetString("HYPERLINK", resourceCulture);
            }
        }
        
        public static string HYPERLINKBROWSEFILTER {
            get {
                return ResourceManager.GetString("HYPERLINKBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string HYPERLINKBROWSETITLE {
            get {
                return ResourceManager.GetString("HYPERLINKBROWSETITLE", resourceCulture);
            }
        }
        
        public static string ICONBROWSEFILTER {
            get {
                return ResourceManager.GetString("ICONBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string ICONBROWSETITLE {
            get {
                return ResourceManager.GetString("ICONBROWSETITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// IDENTIFY has no argument and no caching, like its neighbours: the same key is looked up
        /// fresh on each read.
        /// </summary>
        public static string IDENTIFY {
            get {
                return ResourceManager.GetString("IDENTIFY", resourceCulture);
            }
        }
        
        /// <summary>
        /// IGNORE and IGNOREBUTTON are two keys. The BUTTON form is its own entry, so the bare word
        /// and the button text can differ for any culture.
        /// </summary>
        public static string IGNORE {
            get {
                return ResourceManager.GetString("IGNORE", resourceCulture);
            }
        }
        
        public static string IGNOREBUTTON {
            get {
                return ResourceManager.GetString("IGNOREBUTTON", resourceCulture);
            }
        }
        
        /// <summary>
        /// ILOOK, ILOOKCLIENTS, ILOOKEXP and ILOOKKEY form a set of four keys. LITECLIENT and
        /// LOOKDIRECT below use the same suffixes, CLIENTS, EXP and KEY, so each set is a parallel
        /// group of independent lookups. Adding the same kinds of text under another name means
        /// adding four properties of this shape.
        /// </summary>
        public static string ILOOK {
            get {
                return ResourceManager.GetString("ILOOK", resourceCulture);
            }
        }
        
        public static string ILOOKCLIENTS {
            get {
                return ResourceManager.GetString("ILOOKCLIENTS", resourceCulture);
            }
        }
        
        public static string ILOOKEXP {
            get {
                return ResourceManager.GetString("ILOOKEXP", resourceCulture);
            }
        }
        
        public static string ILOOKKEY {
            get {
                return ResourceManager.GetString("ILOOKKEY", resourceCulture);
            }
        }
        
        public static string IMAGEBROWSEFILTER {
            get {
                return ResourceManager.GetString("IMAGEBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string IMAGEBROWSETITLE {
            get {
                return ResourceManager.GetString("IMAGEBROWSETITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// INACTIVEBORDER, INACTIVETITLEBAR and INACTIVETITLEBARTEXT are three keys. As with the
        /// other TEXT suffixes in this class, the suffixed key is an entry of its own.
        /// </summary>
        public static string INACTIVEBORDER {
            get {
                return ResourceManager.GetString("INACTIVEBORDER", resourceCulture);
            }
        }
        
        public static string INACTIVETITLEBAR {
            get {
                return ResourceManager.GetString("INACTIVETITLEBAR", resourceCulture);
            }
        }
        
        public static string INACTIVETITLEBARTEXT {
            get {
                return ResourceManager.GetString("INACTIVETITLEBARTEXT", resourceCulture);
            }
        }
        
        public static string INCOMPATSCREEN {
            get {
                return ResourceManager.GetString("INCOMPATSCREEN", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key mixes upper and lower case, unlike most of its neighbours, and the literal is
        /// passed exactly as written. Callers must use the same casing because C# identifiers are
        /// case-sensitive. Properties here are ordered by name ignoring case, which is why it sits
        /// between INCOMPATSCREEN and INFORMATION.
        /// </summary>
        public static string IncorrectReleaseFormat {
            get {
                return ResourceManager.GetString("IncorrectReleaseFormat", resourceCulture);
            }
        }
        
        public static string INFORMATION {
            get {
                return ResourceManager.GetString("INFORMATION", resourceCulture);
            }
        }
        
        public static string INIBROWSEFILTER {
            get {
                return ResourceManager.GetString("INIBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string INIBROWSETITLE {
            get {
                return ResourceManager.GetString("INIBROWSETITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// INSERTTYPE and INSKEY share only their first letters. They are unrelated entries, each
        /// reached through its own literal.
        /// </summary>
        public static string INSERTTYPE {
            get {
                return ResourceManager.GetString("INSERTTYPE", resourceCulture);
            }
        }
        
        public static string INSKEY {
            get {
                return ResourceManager.GetString("INSKEY", resourceCulture);
            }
        }
        
        public static string INSTRUCTION {
            get {
                return ResourceManager.GetString("INSTRUCTION", resourceCulture);
            }
        }
        
        public static string INTENSE {
            get {
                return ResourceManager.GetString("INTENSE", resourceCulture);
            }
        }
        
        /// <summary>
        /// INTERNALERROR is still a normal lookup through ResourceManager. Code that reports an
        /// internal failure with it relies on resource lookup still working at that moment.
        /// </summary>
        public static string INTERNALERROR {
            get {
                return ResourceManager.GetString("INTERNALERROR", resourceCulture);
            }
        }
        
        public static string INTERNETTITLE {
            get {
                return ResourceManager.GetString("INTERNETTITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// INVALIDARGUMENT, INVALIDINARGUMENT and INVALIDOUTARGUMENT differ by one inner syllable.
        /// The literal alone decides which entry is read, so a slip that turns one key into another
        /// makes the property return the other's text with no compile error.
        /// </summary>
        public static string INVALIDARGUMENT {
            get {
                return ResourceManager.GetString("INVALIDARGUMENT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Invalid keys appear in two spellings, all capitals such as INVALIDCONNECTION and
        /// mixed case such as InvalidClient. They are distinct entries even where the words
        /// overlap, as with INVALIDPARM and InvalidParameters.
        /// </summary>
        public static string InvalidCertificate {
            get {
                return ResourceManager.GetString("InvalidCertificate", resourceCulture);
            }
        }
        
        public static string InvalidClient {
            get {
                return ResourceManager.GetString("InvalidClient", resourceCulture);
            }
        }
        
        public static string InvalidColor {
            get {
                return ResourceManager.GetString("InvalidColor", resourceCulture);
            }
        }
        
        public static string INVALIDCONNECTION {
            get {
                return ResourceManager.GetString("INVALIDCONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// INVALIDCONTROL, INVALIDCONTROLNAME and INVALIDCONTROLTYPE are three entries. None of
        /// them falls back to another inside these getters; a caller gets exactly the key it names.
        /// </summary>
        public static string INVALIDCONTROL {
            get {
                return ResourceManager.GetString("INVALIDCONTROL", resourceCulture);
            }
        }
        
        public static string INVALIDCONTROLNAME {
            get {
                return ResourceManager.GetString("INVALIDCONTROLNAME", resourceCulture);
            }
        }
        
        public static string INVALIDCONTROLTYPE {
            get {
                return ResourceManager.GetString("INVALIDCONTROLTYPE", resourceCulture);
            }
        }
        
        public static string INVALIDDIMTYPE {
            get {
                return ResourceManager.GetString("INVALIDDIMTYPE", resourceCulture);
            }
        }
        
        public static string InvalidFeature {
            get {
                return ResourceManager.GetString("InvalidFeature", resourceCulture);
            }
        }
        
        public static string INVALIDINARGUMENT {
            get {
                return ResourceManager.GetString("INVALIDINARGUMENT", resourceCulture);
            }
        }
        
        public static string InvalidInputText {
            get {
                return ResourceManager.GetString("InvalidInputText", resourceCulture);
            }
        }
        
        public static string InvalidLicenseHandle {
            get {
                return ResourceManager.GetString("InvalidLicenseHandle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The 1 and 2 suffixes here and on INVALIDSOARCHITECTLICENSE make two separate entries for
        /// one name. This getter returns only the 1 entry, and the 2 entry is read through its own
        /// property.
        /// </summary>
        public static string INVALIDLITECLIENTLICENSE1 {
            get {
                return ResourceManager.GetString("INVALIDLITECLIENTLICENSE1", resourceCulture);
            }
        }
        
        public static string INVALIDLITECLIENTLICENSE2 {
            get {
                return ResourceManager.GetString("INVALIDLITECLIENTLICENSE2", resourceCulture);
            }
        }
        
        public static string INVALIDMETHOD {
            get {
                return ResourceManager.GetString("INVALIDMETHOD", resourceCulture);
            }
        }
        
        /// <summary>
        /// InvalidNewPassword, NEWPWDBLANK and NEWPWDSDONTMATCH are three separate texts. None of
        /// these getters takes or returns a password value; each returns only message text.
        /// </summary>
        public static string InvalidNewPassword {
            get {
                return ResourceManager.GetString("InvalidNewPassword", resourceCulture);
            }
        }
        
        public static string INVALIDOBJECT {
            get {
                return ResourceManager.GetString("INVALIDOBJECT", resourceCulture);
            }
        }
        
        public static string INVALIDOUTARGUMENT {
            get {
                return ResourceManager.GetString("INVALIDOUTARGUMENT", resourceCulture);
            }
        }
        
        public static string InvalidParameters {
            get {
                return ResourceManager.GetString("InvalidParameters", resourceCulture);
            }
        }
        
        /// <summary>
        /// INVALIDPARM, InvalidParameters, MANDATORYPARM and METHODINVALIDPARM are four distinct
        /// keys. The matching words do not link them, so edits to one entry do not carry over to
        /// the others.
        /// </summary>
        public static string INVALIDPARM {
            get {
                return ResourceManager.GetString("INVALIDPARM", resourceCulture);
            }
        }
        
        public static string InvalidProductID {
            get {
                return ResourceManager.GetString("InvalidProductID", resourceCulture);
            }
        }
        
        public static string InvalidRelease {
            get {
                return ResourceManager.GetString("InvalidRelease", resourceCulture);
            }
        }
        
        public static string InvalidRequest {
            get {
                return ResourceManager.GetString("InvalidRequest", resourceCulture);
            }
        }
        
        public static string INVALIDRETURN {
            get {
                return ResourceManager.GetString("INVALIDRETURN", resourceCulture);
            }
        }
        
        public static string INVALIDSOARCHITECTLICENSE1 {
            get {
                return ResourceManager.GetString("INVALIDSOARCHITECTLICENSE1", resourceCulture);
            }
        }
        
        public static string INVALIDSOARCHITECTLICENSE2 {
            get {
                return ResourceManager.GetString("INVALIDSOARCHITECTLICENSE2", resourceCulture);
            }
        }
        
        public static string INVALIDSUBSCRIPT {
            get {
                return ResourceManager.GetString("INVALIDSUBSCRIPT", resourceCulture);
            }
        }
        
        public static string INVALIDTYPEELEMENT {
            get {
                return ResourceManager.GetString("INVALIDTYPEELEMENT", resourceCulture);
            }
        }
        
        public static string INVALIDURL {
            get {
                return ResourceManager.GetString("INVALIDURL", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter takes no input, so no user name or password passes through it. It returns
        /// only the stored message for the current culture.
        /// </summary>
        public static string InvalidUsernameOrPassword {
            get {
                return ResourceManager.GetString("InvalidUsernameOrPassword", resourceCulture);
            }
        }
        
        public static string ISERDIP {
            get {
                return ResourceManager.GetString("ISERDIP", resourceCulture);
            }
        }
        
        public static string ISERPRT {
            get {
                return ResourceManager.GetString("ISERPRT", resourceCulture);
            }
        }
        
        /// <summary>
        /// LABELTOOWIDE is returned as plain text. Nothing here measures a label; the getter only
        /// looks up the entry.
        /// </summary>
        public static string LABELTOOWIDE {
            get {
                return ResourceManager.GetString("LABELTOOWIDE", resourceCulture);
            }
        }
        
        /// <summary>
        /// LEFT, LEFTCOLUMN and LEFTKEY share a stem but are separate entries. LEFTALTKEY,
        /// LEFTCTRLKEY, LEFTSHIFTKEY and LEFTWINKEY are sorted in among them, so a new LEFT key
        /// belongs where its full name sorts.
        /// </summary>
        public static string LEFT {
            get {
                return ResourceManager.GetString("LEFT", resourceCulture);
            }
        }
        
        public static string LEFTALTKEY {
            get {
                return ResourceManager.GetString("LEFTALTKEY", resourceCulture);
            }
        }
        
        public static string LEFTCOLUMN {
            get {
                return ResourceManager.GetString("LEFTCOLUMN", resourceCulture);
            }
        }
        
        public static string LEFTCTRLKEY {
            get {
                return ResourceManager.GetString("LEFTCTRLKEY", resourceCulture);
            }
        }
        
        public static string LEFTKEY {
            get {
                return ResourceManager.GetString("LEFTKEY", resourceCulture);
            }
        }
        
        public static string LEFTSHIFTKEY {
            get {
                return ResourceManager.GetString("LEFTSHIFTKEY", resourceCulture);
            }
        }
        
        public static string LEFTWINKEY {
            get {
                return ResourceManager.GetString("LEFTWINKEY", resourceCulture);
            }
        }
        
        public static string LEVEL {
            get {
                return ResourceManager.GetString("LEVEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// LIBRARYBLANK, LICENSEKEYBLANK and NEWPWDBLANK share the BLANK ending but are separate
        /// entries. Each caller reports its own blank field through its own property.
        /// </summary>
        public static string LIBRARYBLANK {
            get {
                return ResourceManager.GetString("LIBRARYBLANK", resourceCulture);
            }
        }
        
        public static string LICENSEEXPIRED {
            get {
                return ResourceManager.GetString("LICENSEEXPIRED", resourceCulture);
            }
        }
        
        /// <summary>
        /// LicenseInfoNotAvailable and LicenseInfoNotFound are two distinct entries. These getters
        /// take no input, so the choice between them is made entirely by the caller.
        /// </summary>
        public static string LicenseInfoNotAvailable {
            get {
                return ResourceManager.GetString("LicenseInfoNotAvailable", resourceCulture);
            }
        }
        
        public static string LicenseInfoNotFound {
            get {
                return ResourceManager.GetString("LicenseInfoNotFound", resourceCulture);
            }
        }
        
        public static string LICENSEKEYBLANK {
            get {
                return ResourceManager.GetString("LICENSEKEYBLANK", resourceCulture);
            }
        }
        
        public static string LICENSEKEYINVALID {
            get {
                return ResourceManager.GetString("LICENSEKEYINVALID", resourceCulture);
            }
        }
        
        /// <summary>
        /// LicenseManagerNotFound uses the mixed-case spelling, so the literal must keep that
        /// casing exactly when it is copied or moved.
        /// </summary>
        public static string LicenseManagerNotFound {
            get {
                return ResourceManager.GetString("LicenseManagerNotFound", resourceCulture);
            }
        }
        
        public static string LICENSEWIZTITLE {
            get {
                return ResourceManager.GetString("LICENSEWIZTITLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The LICWIZEND keys run from LICWIZENDCLIENT to LICWIZENDREGISTER, nine in all. The four
        /// LICWIZENDHOST keys, ending LITE, SMRT, SOA and STD, are parallel: code chooses among
        /// them by property, and a fifth variant would need a new property and entry.
        /// </summary>
        public static string LICWIZENDCLIENT {
            get {
                return ResourceManager.GetString("LICWIZENDCLIENT", resourceCulture);
            }
        }
        
        /// <summary>
        /// LICWIZENDCONFIGFAIL and LICWIZENDCONFIGOK here, and LICWIZMSGCONFIGFAIL and
        /// LICWIZMSGCONFIGOK below, are two FAIL/OK pairs under different prefixes. All four are
        /// separate lookups, so editing one pair does not change the other.
        /// </summary>
        public static string LICWIZENDCONFIGFAIL {
            get {
                return ResourceManager.GetString("LICWIZENDCONFIGFAIL", resourceCulture);
            }
        }
        
        public static string LICWIZENDCONFIGOK {
            get {
                return ResourceManager.GetString("LICWIZENDCONFIGOK", resourceCulture);
            }
        }
        
        public static string LICWIZENDEVAL {
            get {
                return ResourceManager.GetString("LICWIZENDEVAL", resourceCulture);
            }
        }
        
        public static string LICWIZENDHOSTLITE {
            get {
                return ResourceManager.GetString("LICWIZENDHOSTLITE", resourceCulture);
            }
        }
        
        public static string LICWIZENDHOSTSMRT {
            get {
                return ResourceManager.GetString("LICWIZENDHOSTSMRT", resourceCulture);
            }
        }
        
        public static string LICWIZENDHOSTSOA {
            get {
                return ResourceManager.GetString("LICWIZENDHOSTSOA", resourceCulture);
            }
        }
        
        public static string LICWIZENDHOSTSTD {
            get {
                return ResourceManager.GetString("LICWIZENDHOSTSTD", resourceCulture);
            }
        }
        
        public static string LICWIZENDREGISTER {
            get {
                return ResourceManager.GetString("LICWIZENDREGISTER", resourceCulture);
            }
        }
        
        /// <summary>
        /// There are four LICWIZMETHOD keys, ending EVAL, EXP, LITECLIENT and SOARCHITECT. Their
        /// endings repeat names used by other keys in this block, but each is still looked up by
        /// its own full literal.
        /// </summary>
        public static string LICWIZMETHODEVAL {
            get {
                return ResourceManager.GetString("LICWIZMETHODEVAL", resourceCulture);
            }
        }
        
        public static string LICWIZMETHODEXP {
            get {
                return ResourceManager.GetString("LICWIZMETHODEXP", resourceCulture);
            }
        }
        
        public static string LICWIZMETHODLITECLIENT {
            get {
                return ResourceManager.GetString("LICWIZMETHODLITECLIENT", resourceCulture);
            }
        }
        
        public static string LICWIZMETHODSOARCHITECT {
            get {
                return ResourceManager.GetString("LICWIZMETHODSOARCHITECT", resourceCulture);
            }
        }
        
        /// <summary>
        /// Here the number sits inside the key, as in MSG1 and MSG2, not at the end as in the
        /// LICENSE1 and LICENSE2 keys above. The literal must keep that exact position for the
        /// entry to be found.
        /// </summary>
        public static string LICWIZMSG1EVAL {
            get {
                return ResourceManager.GetString("LICWIZMSG1EVAL", resourceCulture);
            }
        }
        
        public static string LICWIZMSG1HOST {
            get {
                return ResourceManager.GetString("LICWIZMSG1HOST", resourceCulture);
            }
        }
        
        public static string LICWIZMSG2HOST {
            get {
                return ResourceManager.GetString("LICWIZMSG2HOST", resourceCulture);
            }
        }
        
        public static string LICWIZMSGCONFIGFAIL {
            get {
                return ResourceManager.GetString("LICWIZMSGCONFIGFAIL", resourceCulture);
            }
        }
        
        public static string LICWIZMSGCONFIGOK {
            get {
                return ResourceManager.GetString("LICWIZMSGCONFIGOK", resourceCulture);
            }
        }
        
        public static string LICWIZUSEEVAL {
            get {
                return ResourceManager.GetString("LICWIZUSEEVAL", resourceCulture);
            }
        }
        
        /// <summary>
        /// LINE and LINENUM are separate keys. The NUM text is not built from LINE here, so each is
        /// read and edited on its own.
        /// </summary>
        public static string LINE {
            get {
                return ResourceManager.GetString("LINE", resourceCulture);
            }
        }
        
        public static string LINENUM {
            get {
                return ResourceManager.GetString("LINENUM", resourceCulture);
            }
        }
        
        public static string LITECLIENT {
            get {
                return ResourceManager.GetString("LITECLIENT", resourceCulture);
            }
        }
        
        public static string LITECLIENTCLIENTS {
            get {
                return ResourceManager.GetString("LITECLIENTCLIENTS", resourceCulture);
            }
        }
        
        public static string LITECLIENTEXP {
            get {
                return ResourceManager.GetString("LITECLIENTEXP", resourceCulture);
            }
        }
        
        public static string LITECLIENTKEY {
            get {
                return ResourceManager.GetString("LITECLIENTKEY", resourceCulture);
            }
        }
        
        /// <summary>
        /// LITERALNOTALLOWED returns only message text. The getter does not inspect any literal and
        /// has no input to check.
        /// </summary>
        public static string LITERALNOTALLOWED {
            get {
                return ResourceManager.GetString("LITERALNOTALLOWED", resourceCulture);
            }
        }
        
        public static string LOADDLLFAIL {
            get {
                return ResourceManager.GetString("LOADDLLFAIL", resourceCulture);
            }
        }
        
        /// <summary>
        /// LOCALHELPKEY and LOCALPRINTKEY pair with the earlier HELPKEY but are separate entries.
        /// The LOCAL prefix gives them no shared lookup.
        /// </summary>
        public static string LOCALHELPKEY {
            get {
                return ResourceManager.GetString("LOCALHELPKEY", resourceCulture);
            }
        }
        
        public static string LOCALPRINTKEY {
            get {
                return ResourceManager.GetString("LOCALPRINTKEY", resourceCulture);
            }
        }
        
        public static string LOOKDIRECT {
            get {
                return ResourceManager.GetString("LOOKDIRECT", resourceCulture);
            }
        }
        
        public static string LOOKDIRECTCLIENTS {
            get {
                return ResourceManager.GetString("LOOKDIRECTCLIENTS", resourceCulture);
            }
        }
        
        public static string LOOKDIRECTEXP {
            get {
                return ResourceManager.GetString("LOOKDIRECTEXP", resourceCulture);
            }
        }
        
        public static string LOOKDIRECTKEY {
            get {
                return ResourceManager.GetString("LOOKDIRECTKEY", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three OBDERIO keys sit between the LOOKDIRECT and MACRO properties, outside the name
        /// order used elsewhere. Position in the class has no effect on lookup, so where they sit
        /// changes nothing at run time.
        /// </summary>
        public static string OBDERIODEVELOPER {
            get {
                return ResourceManager.GetString("OBDERIODEVELOPER", resourceCulture);
            }
        }
        
        public static string OBDERIOENTERPRISE {
            get {
                return ResourceManager.GetString("OBDERIOENTERPRISE", resourceCulture);
            }
        }
        
        public static string OBDERIOSTANDARD {
            get {
                return ResourceManager.GetString("OBDERIOSTANDARD", resourceCulture);
            }
        }
        
        public static string MACROLOCKED {
            get {
                return ResourceManager.GetString("MACROLOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        /// MACRONOTDEFINED and MACROLOCKED are independent entries. Reading one does not touch or
        /// change the other.
        /// </summary>
        public static string MACRONOTDEFINED {
            get {
                return ResourceManager.GetString("MACRONOTDEFINED", resourceCulture);
            }
        }
        
        public static string MAGENTA {
            get {
                return ResourceManager.GetString("MAGENTA", resourceCulture);
            }
        }
        
        public static string MANDATORYPARM {
            get {
                return ResourceManager.GetString("MANDATORYPARM", resourceCulture);
            }
        }
        
        /// <summary>
        /// MAX, MAXCMDCOMBOLINES, MAXIMIZED and MAXSESSIONS share only a prefix. Even where a key
        /// looks like a limit, this getter returns a string and parses nothing, so any numeric use
        /// of the text is up to the caller and follows the culture's wording.
        /// </summary>
        public static string MAX {
            get {
                return ResourceManager.GetString("MAX", resourceCulture);
            }
        }
        
        public static string MAXCMDCOMBOLINES {
            get {
                return ResourceManager.GetString("MAXCMDCOMBOLINES", resourceCulture);
            }
        }
        
        /// <summary>
        /// MAXIMIZED and MINIMIZED are separate entries. Changing the text of one has no effect on
        /// the other.
        /// </summary>
        public static string MAXIMIZED {
            get {
                return ResourceManager.GetString("MAXIMIZED", resourceCulture);
            }
        }
        
        public static string MAXSESSIONS {
            get {
                return ResourceManager.GetString("MAXSESSIONS", resourceCulture);
            }
        }
        
        /// <summary>
        /// MENUBAR through MENUTEXT are eight keys sharing the MENU prefix. MENUHDR and MENUITEM
        /// here are distinct from HTTPMENUHDR and HTTPMENUITEM above, even though the names
        /// overlap.
        /// </summary>
        public static string MENUBAR {
            get {
                return ResourceManager.GetString("MENUBAR", resourceCulture);
            }
        }
        
        public static string MENUDESC {
            get {
                return ResourceManager.GetString("MENUDESC", resourceCulture);
            }
        }
        
        public static string MENUENTRY {
            get {
                return ResourceManager.GetString("MENUENTRY", resourceCulture);
            }
        }
        
        public static string MENUHDR {
            get {
                return ResourceManager.GetString("MENUHDR", resourceCulture);
            }
        }
        
        public static string MENUITEM {
            get {
                return ResourceManager.GetString("MENUITEM", resourceCulture);
            }
        }
        
        /// <summary>
        /// MENUSAMPLE and MENUSAMPLENUM are separate keys. The NUM form is a stored entry of its
        /// own and is not made from MENUSAMPLE by these getters.
        /// </summary>
        public static string MENUSAMPLE {
            get {
                return ResourceManager.GetString("MENUSAMPLE", resourceCulture);
            }
        }
        
        public static string MENUSAMPLENUM {
            get {
                return ResourceManager.GetString("MENUSAMPLENUM", resourceCulture);
            }
        }
        
        public static string MENUTEXT {
            get {
                return ResourceManager.GetString("MENUTEXT", resourceCulture);
            }
        }
        
        public static string METHODINVALIDPARM {
            get {
                return ResourceManager.GetString("METHODINVALIDPARM", resourceCulture);
            }
        }
        
        /// <summary>
        /// METHODNOENOUGHPARMS is spelled as it stands in both name and literal. It must stay
        /// identical in both places to keep matching its entry.
        /// </summary>
        public static string METHODNOENOUGHPARMS {
            get {
                return ResourceManager.GetString("METHODNOENOUGHPARMS", resourceCulture);
            }
        }
        
        public static string METHODTOOMANYPARMS {
            get {
                return ResourceManager.GetString("METHODTOOMANYPARMS", resourceCulture);
            }
        }
        
        public static string MINIMIZED {
            get {
                return ResourceManager.GetString("MINIMIZED", resourceCulture);
            }
        }
        
        public static string MLE {
            get {
                return ResourceManager.GetString("MLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// MORE, MOREKEYS and MOREOPTIONS are three keys. Editing the bare MORE entry leaves the
        /// longer ones unchanged.
        /// </summary>
        public static string MORE {
            get {
                return ResourceManager.GetString("MORE", resourceCulture);
            }
        }
        
        public static string MOREKEYS {
            get {
                return ResourceManager.GetString("MOREKEYS", resourceCulture);
            }
        }
        
        public static string MOREOPTIONS {
            get {
                return ResourceManager.GetString("MOREOPTIONS", resourceCulture);
            }
        }
        
        /// <summary>
        /// MoreThanOneReleaseFound uses the mixed-case spelling, and by the case-insensitive
        /// ordering it follows MOREOPTIONS and comes before MOVETOBOTTOM.
        /// </summary>
        public static string MoreThanOneReleaseFound {
            get {
                return ResourceManager.GetString("MoreThanOneReleaseFound", resourceCulture);
            }
        }
        
        /// <summary>
        /// MOVETOBOTTOM and MOVETOTOP are a pair of separate entries, each fetched fresh on every
        /// read.
        /// </summary>
        public static string MOVETOBOTTOM {
            get {
                return ResourceManager.GetString("MOVETOBOTTOM", resourceCulture);
            }
        }
        
        public static string MOVETOTOP {
            get {
                return ResourceManager.GetString("MOVETOTOP", resourceCulture);
            }
        }
        
        public static string MSGHELP {
            get {
                return ResourceManager.GetString("MSGHELP", resourceCulture);
            }
        }
        
        public static string MULTIPLYKEY {
            get {
                return ResourceManager.GetString("MULTIPLYKEY", resourceCulture);
            }
        }
        
        /// <summary>
        /// The one-letter property N passes the one-letter literal "N". It is not linked to NAME,
        /// NEXT or any other key that starts with the same letter; each is its own entry.
        /// </summary>
        public static string N {
            get {
                return ResourceManager.GetString("N", resourceCulture);
            }
        }
        
        public static string NAME {
            get {
                return ResourceManager.GetString("NAME", resourceCulture);
            }
        }
        
        /// <summary>
        /// NamedFieldNotFoundForChange is mixed case and is ordered between NAME and NEWCONNECTION
        /// by the case-insensitive rule used for its neighbours.
        /// </summary>
        public static string NamedFieldNotFoundForChange {
            get {
                return ResourceManager.GetString("NamedFieldNotFoundForChange", resourceCulture);
            }
        }
        
        public static string NEWCONNECTION {
            get {
                return ResourceManager.GetString("NEWCONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// NEWCONNECTION, NEWKEYMAP, NEWLOOKFILE, NEWMACRO and NEWSCRIPT are independent entries,
        /// so a change to one does not show up in the others.
        /// </summary>
        public static string NEWKEYMAP {
            get {
                return ResourceManager.GetString("NEWKEYMAP", resourceCulture);
            }
        }
        
        public static string NEWLINEKEY {
            get {
                return ResourceManager.GetString("NEWLINEKEY", resourceCulture);
            }
        }
        
        public static string NEWLOOKFILE {
            get {
                return ResourceManager.GetString("NEWLOOKFILE", resourceCulture);
            }
        }
        
        public static string NEWMACRO {
            get {
                return ResourceManager.GetString("NEWMACRO", resourceCulture);
            }
        }
        
        public static string NEWPWDBLANK {
            get {
                return ResourceManager.GetString("NEWPWDBLANK", resourceCulture);
            }
        }
        
        public static string NEWPWDSDONTMATCH {
            get {
                return ResourceManager.GetString("NEWPWDSDONTMATCH", resourceCulture);
            }
        }
        
        public static string NEWSCRIPT {
            get {
                return ResourceManager.GetString("NEWSCRIPT", resourceCulture);
            }
        }
        
        /// <summary>
        /// NEWSCRIPTCODE is separate from NEWSCRIPT. Both are fetched by their full literals, so
        /// editing one entry leaves the other unchanged.
        /// </summary>
        public static string NEWSCRIPTCODE {
            get {
                return ResourceManager.GetString("NEWSCRIPTCODE", resourceCulture);
            }
        }
        
        /// <summary>
        /// NEXT, NEXTBUTTON, NEXTMSG and NEXTTOCONTINUE are four keys. The bare NEXT entry is not
        /// reused by the longer ones.
        /// </summary>
        public static string NEXT {
            get {
                return ResourceManager.GetString("NEXT", resourceCulture);
            }
        }
        
        public static string NEXTBUTTON {
            get {
                return ResourceManager.GetString("NEXTBUTTON", resourceCulture);
            }
        }
        
        public static string NEXTMSG {
            get {
                return ResourceManager.GetString("NEXTMSG", resourceCulture);
            }
        }
        
        public static string NEXTTOCONTINUE {
            get {
                return ResourceManager.GetString("NEXTTOCONTINUE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The seven NLDB keys from NLDBBADPARM to NLDBNOMEMORY close this block. Each is chosen by
        /// the caller through its property, and none takes an error code or puts one into the text.
        /// </summary>
        public static string NLDBBADPARM {
            get {
                return ResourceManager.GetString("NLDBBADPARM", resourceCulture);
            }
        }
        
        public static string NLDBBADSIGNATURE {
            get {
                return ResourceManager.GetString("NLDBBADSIGNATURE", resourceCulture);
            }
        }
        
        public static string NLDBBADVERSION {
            get {
                return ResourceManager.GetString("NLDBBADVERSION", resourceCulture);
            }
        }
        
        public static string NLDBCLOSEFAILED {
            get {
                return ResourceManager.GetString("NLDBCLOSEFAILED", resourceCulture);
            }
        }
        
        public static string NLDBCREATEFAILED {
            get {
                return ResourceManager.GetString("NLDBCREATEFAILED", resourceCulture);
            }
        }
        
        public static string NLDBIDXFAILED {
            get {
                return ResourceManager.GetString("NLDBIDXFAILED", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property here, this one does a fresh lookup on each read. A caller that needs
        /// this text on a low-memory path can read it ahead of time instead of at the point of
        /// failure.
        /// </summary>
        public static string NLDBNOMEMORY {
            get {
                return ResourceManager.GetString("NLDBNOMEMORY", resourceCulture);
            }
        }
    }
}
