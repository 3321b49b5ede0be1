namespace ixrinia.Resources {
    public partial class ResourceStrings {

        public static string STRFOLDER {
            get {
                return ResourceManager.GetString("STRFOLDER", resourceCulture);
            }
        }
        
        public static string STRFROM {
            get {
                return ResourceManager.GetString("STRFROM", resourceCulture);
            }
        }
        
        public static string STRIPPEDSID {
            get {
                return ResourceManager.GetString("STRIPPEDSID", resourceCulture);
            }
        }
        
        public static string STRITEM {
            get {
                return ResourceManager.GetString("STRITEM", resourceCulture);
            }
        }
        
        public static string STRLISTFORMAT {
            get {
                return ResourceManager.GetString("STRLISTFORMAT", resourceCulture);
            }
        }
        
        public static string STRPROGRESS {
            get {
                return ResourceManager.GetString("STRPROGRESS", resourceCulture);
            }
        }
        
        public static string STRSTATUS {
            get {
                return ResourceManager.GetString("STRSTATUS", resourceCulture);
            }
        }

        public static string STRTO {
            get {
                return ResourceManager.GetString("STRTO", resourceCulture);
            }
        }

        public static string STRTRANSFERTYPE {
            get {
                return ResourceManager.GetString("STRTRANSFERTYPE", resourceCulture);
            }
        }

        public static string STRTYPE {
            get {
                return ResourceManager.GetString("STRTYPE", resourceCulture);
            }
        }

        public static string SUBFILE {
            get {
                return ResourceManager.GetString("SUBFILE", resourceCulture);
            }
        }
        
        public static string SUBFILECELL {
            get {
                return ResourceManager.GetString("SUBFILECELL", resourceCulture);
            }
        }
        
        public static string SUBFILECELLALT {
            get {
                return ResourceManager.GetString("SUBFILECELLALT", resourceCulture);
            }
        }
        
        public static string SUBFILEDESC {
            get {
                return ResourceManager.GetString("SUBFILEDESC", resourceCulture);
            }
        }
        
        public static string SUBFILEHDR {
            get {
                return ResourceManager.GetString("SUBFILEHDR", resourceCulture);
            }
        }
        
        public static string SUBFILEINPUT {
            get {
                return ResourceManager.GetString("SUBFILEINPUT", resourceCulture);
            }
        }
        
        public static string SUBFILEMARK {
            get {
                return ResourceManager.GetString("SUBFILEMARK", resourceCulture);
            }
        }
        
        public static string SUBFILEOPT {
            get {
                return ResourceManager.GetString("SUBFILEOPT", resourceCulture);
            }
        }
        
        public static string SUBFILESLOCKED {
            get {
                return ResourceManager.GetString("SUBFILESLOCKED", resourceCulture);
            }
        }
        
        public static string SUBMARKER {
            get {
                return ResourceManager.GetString("SUBMARKER", resourceCulture);
            }
        }
        
        public static string SUBMARKERLOCKED {
            get {
                return ResourceManager.GetString("SUBMARKERLOCKED", resourceCulture);
            }
        }

        public static string SUBTRACTKEY {
            get {
                return ResourceManager.GetString("SUBTRACTKEY", resourceCulture);
            }
        }

        public static string SYSREQKEY {
            get {
                return ResourceManager.GetString("SYSREQKEY", resourceCulture);
            }
        }
        
        public static string SYSTEM {
            get {
                return ResourceManager.GetString("SYSTEM", resourceCulture);
            }
        }
        
        public static string SYSTEMNAME {
            get {
                return ResourceManager.GetString("SYSTEMNAME", resourceCulture);
            }
        }
        
        public static string TABKEY {
            get {
                return ResourceManager.GetString("TABKEY", resourceCulture);
            }
        }
        
        public static string TABPAGES {
            get {
                return ResourceManager.GetString("TABPAGES", resourceCulture);
            }
        }
        
        public static string TARGETBROWSETITLE {
            get {
                return ResourceManager.GetString("TARGETBROWSETITLE", resourceCulture);
            }
        }
        
        public static string TBHLP5250KEY {
            get {
                return ResourceManager.GetString("TBHLP5250KEY", resourceCulture);
            }
        }
        
        public static string TBHLPACTINS {
            get {
                return ResourceManager.GetString("TBHLPACTINS", resourceCulture);
            }
        }

        public static string TBHLPACTMACEDITWIN {
            get {
                return ResourceManager.GetString("TBHLPACTMACEDITWIN", resourceCulture);
            }
        }

        public static string TBHLPAPPINFO {
            get {
                return ResourceManager.GetString("TBHLPAPPINFO", resourceCulture);
            }
        }

        public static string TBHLPCHGCPCLIP {
            get {
                return ResourceManager.GetString("TBHLPCHGCPCLIP", resourceCulture);
            }
        }

        public static string TBHLPCHGRECRULE {
            get {
                return ResourceManager.GetString("TBHLPCHGRECRULE", resourceCulture);
            }
        }
        
        public static string TBHLPCHGRECSCRELEM {
            get {
                return ResourceManager.GetString("TBHLPCHGRECSCRELEM", resourceCulture);
            }
        }
        
        public static string TBHLPCHGSCR {
            get {
                return ResourceManager.GetString("TBHLPCHGSCR", resourceCulture);
            }
        }

        public static string TBHLPCHGSET {
            get {
                return ResourceManager.GetString("TBHLPCHGSET", resourceCulture);
            }
        }
        
        public static string TBHLPCLOSEALLWIN {
            get {
                return ResourceManager.GetString("TBHLPCLOSEALLWIN", resourceCulture);
            }
        }

        public static string TBHLPCLOSESCR {
            get {
                return ResourceManager.GetString("TBHLPCLOSESCR", resourceCulture);
            }
        }

        public static string TBHLPCLOSEWIN {
            get {
                return ResourceManager.GetString("TBHLPCLOSEWIN", resourceCulture);
            }
        }
        
        public static string TBHLPCOMCHGVIEW {
            get {
                return ResourceManager.GetString("TBHLPCOMCHGVIEW", resourceCulture);
            }
        }
        
        public static string TBHLPCOMDISSESSPROP {
            get {
                return ResourceManager.GetString("TBHLPCOMDISSESSPROP", resourceCulture);
            }
        }
        
        public static string TBHLPCOMEXECMAC {
            get {
                return ResourceManager.GetString("TBHLPCOMEXECMAC", resourceCulture);
            }
        }
        
        public static string TBHLPCONNFAQ {
            get {
                return ResourceManager.GetString("TBHLPCONNFAQ", resourceCulture);
            }
        }
        
        public static string TBHLPCONNHOMEPG {
            get {
                return ResourceManager.GetString("TBHLPCONNHOMEPG", resourceCulture);
            }
        }
        
        public static string TBHLPCONNSER {
            get {
                return ResourceManager.GetString("TBHLPCONNSER", resourceCulture);
            }
        }
        
        public static string TBHLPCONNWEBPG {
            get {
                return ResourceManager.GetString("TBHLPCONNWEBPG", resourceCulture);
            }
        }
        
        public static string TBHLPCPTOCLIP {
            get {
                return ResourceManager.GetString("TBHLPCPTOCLIP", resourceCulture);
            }
        }

        public static string TBHLPCUSTSCR {
            get {
                return ResourceManager.GetString("TBHLPCUSTSCR", resourceCulture);
            }
        }
        
        public static string TBHLPDEFSZWIN {
            get {
                return ResourceManager.GetString("TBHLPDEFSZWIN", resourceCulture);
            }
        }
        
        public static string TBHLPDEPLOYWIZ {
            get {
                return ResourceManager.GetString("TBHLPDEPLOYWIZ", resourceCulture);
            }
        }
        
        public static string TBHLPDISCONNSER {
            get {
                return ResourceManager.GetString("TBHLPDISCONNSER", resourceCulture);
            }
        }
        
        public static string TBHLPDISEMUVIEW {
            get {
                return ResourceManager.GetString("TBHLPDISEMUVIEW", resourceCulture);
            }
        }
        
        public static string TBHLPDISHLP {
            get {
                return ResourceManager.GetString("TBHLPDISHLP", resourceCulture);
            }
        }
        
        public static string TBHLPDISLISTOBJVAR {
            get {
                return ResourceManager.GetString("TBHLPDISLISTOBJVAR", resourceCulture);
            }
        }
        
        public static string TBHLPDISPRTSESSPROP {
            get {
                return ResourceManager.GetString("TBHLPDISPRTSESSPROP", resourceCulture);
            }
        }
        
        public static string TBHLPDISPSESSPROP {
            get {
                return ResourceManager.GetString("TBHLPDISPSESSPROP", resourceCulture);
            }
        }
        
        public static string TBHLPEDITCOM {
            get {
                return ResourceManager.GetString("TBHLPEDITCOM", resourceCulture);
            }
        }
        
        public static string TBHLPFNCKEY {
            get {
                return ResourceManager.GetString("TBHLPFNCKEY", resourceCulture);
            }
        }

        public static string TBHLPGUIDE {
            get {
                return ResourceManager.GetString("TBHLPGUIDE", resourceCulture);
            }
        }
        
        public static string TBHLPINCWINSZ {
            get {
                return ResourceManager.GetString("TBHLPINCWINSZ", resourceCulture);
            }
        }
        
        public static string TBHLPINSCPCUT {
            get {
                return ResourceManager.GetString("TBHLPINSCPCUT", resourceCulture);
            }
        }
        
        public static string TBHLPLICWIZARD {
            get {
                return ResourceManager.GetString("TBHLPLICWIZARD", resourceCulture);
            }
        }
        
        public static string TBHLPMACCUSTFNC {
            get {
                return ResourceManager.GetString("TBHLPMACCUSTFNC", resourceCulture);
            }
        }
        
        public static string TBHLPMANIWIN {
            get {
                return ResourceManager.GetString("TBHLPMANIWIN", resourceCulture);
            }
        }
        
        public static string TBHLPMERDTDRR {
            get {
                return ResourceManager.GetString("TBHLPMERDTDRR", resourceCulture);
            }
        }

        public static string TBHLPMKATTRIVIS {
            get {
                return ResourceManager.GetString("TBHLPMKATTRIVIS", resourceCulture);
            }
        }
        
        public static string TBHLPMKHIDFDVIS {
            get {
                return ResourceManager.GetString("TBHLPMKHIDFDVIS", resourceCulture);
            }
        }
        
        public static string TBHLPNEWWIN {
            get {
                return ResourceManager.GetString("TBHLPNEWWIN", resourceCulture);
            }
        }
        
        public static string TBHLPNULL {
            get {
                return ResourceManager.GetString("TBHLPNULL", resourceCulture);
            }
        }
        
        public static string TBHLPOPENHLP {
            get {
                return ResourceManager.GetString("TBHLPOPENHLP", resourceCulture);
            }
        }
        
        public static string TBHLPOPENSCR {
            get {
                return ResourceManager.GetString("TBHLPOPENSCR", resourceCulture);
            }
        }
        
        public static string TBHLPPROBGUIDE {
            get {
                return ResourceManager.GetString("TBHLPPROBGUIDE", resourceCulture);
            }
        }
        
        public static string TBHLPPRTCURSCR {
            get {
                return ResourceManager.GetString("TBHLPPRTCURSCR", resourceCulture);
            }
        }
        
        public static string TBHLPPRTOPT {
            get {
                return ResourceManager.GetString("TBHLPPRTOPT", resourceCulture);
            }
        }
        
        public static string TBHLPPSOPT {
            get {
                return ResourceManager.GetString("TBHLPPSOPT", resourceCulture);
            }
        }
        
        public static string TBHLPQDBDESC {
            get {
                return ResourceManager.GetString("TBHLPQDBDESC", resourceCulture);
            }
        }
        
        public static string TBHLPQWEBSERDESC {
            get {
                return ResourceManager.GetString("TBHLPQWEBSERDESC", resourceCulture);
            }
        }
        
        public static string TBHLPRELINFO {
            get {
                return ResourceManager.GetString("TBHLPRELINFO", resourceCulture);
            }
        }

        public static string TBHLPREMCPTOCLIP {
            get {
                return ResourceManager.GetString("TBHLPREMCPTOCLIP", resourceCulture);
            }
        }
        
        public static string TBHLPREMITEM {
            get {
                return ResourceManager.GetString("TBHLPREMITEM", resourceCulture);
            }
        }
        
        public static string TBHLPRESTSCR {
            get {
                return ResourceManager.GetString("TBHLPRESTSCR", resourceCulture);
            }
        }
        
        public static string TBHLPRUNMAC {
            get {
                return ResourceManager.GetString("TBHLPRUNMAC", resourceCulture);
            }
        }
        
        public static string TBHLPSAVECURSCR {
            get {
                return ResourceManager.GetString("TBHLPSAVECURSCR", resourceCulture);
            }
        }
        
        public static string TBHLPSDEMAILSUPP {
            get {
                return ResourceManager.GetString("TBHLPSDEMAILSUPP", resourceCulture);
            }
        }
        
        public static string TBHLPSECWINSZ {
            get {
                return ResourceManager.GetString("TBHLPSECWINSZ", resourceCulture);
            }
        }
        
        public static string TBHLPSELALL {
            get {
                return ResourceManager.GetString("TBHLPSELALL", resourceCulture);
            }
        }
        
        public static string TBHLPSELALLCURLOC {
            get {
                return ResourceManager.GetString("TBHLPSELALLCURLOC", resourceCulture);
            }
        }
        
        public static string TBHLPSTOPRECORDING {
            get {
                return ResourceManager.GetString("TBHLPSTOPRECORDING", resourceCulture);
            }
        }
        
        public static string TBHLPSUPPINFO {
            get {
                return ResourceManager.GetString("TBHLPSUPPINFO", resourceCulture);
            }
        }
        
        public static string TBHLPTFPCSER {
            get {
                return ResourceManager.GetString("TBHLPTFPCSER", resourceCulture);
            }
        }
        
        public static string TBHLPTRANSRECORDER {
            get {
                return ResourceManager.GetString("TBHLPTRANSRECORDER", resourceCulture);
            }
        }
        
        public static string TBHLPTURORIAL {
            get {
                return ResourceManager.GetString("TBHLPTURORIAL", resourceCulture);
            }
        }
        
        public static string TBHLPWORKOFFLINE {
            get {
                return ResourceManager.GetString("TBHLPWORKOFFLINE", resourceCulture);
            }
        }
        
        public static string TBHLPWRKFPRTSCR {
            get {
                return ResourceManager.GetString("TBHLPWRKFPRTSCR", resourceCulture);
            }
        }
        
        public static string TBHLPWRKSESS {
            get {
                return ResourceManager.GetString("TBHLPWRKSESS", resourceCulture);
            }
        }
        
        public static string TCPIP {
            get {
                return ResourceManager.GetString("TCPIP", resourceCulture);
            }
        }
        
        public static string TCPIPCAUSE3 {
            get {
                return ResourceManager.GetString("TCPIPCAUSE3", resourceCulture);
            }
        }
        
        public static string TCPIPCAUSE4 {
            get {
                return ResourceManager.GetString("TCPIPCAUSE4", resourceCulture);
            }
        }
        
        public static string TCPIPCAUSE5 {
            get {
                return ResourceManager.GetString("TCPIPCAUSE5", resourceCulture);
            }
        }
        
        public static string TCPIPERR2 {
            get {
                return ResourceManager.GetString("TCPIPERR2", resourceCulture);
            }
        }
        
        public static string TCPIPERR3 {
            get {
                return ResourceManager.GetString("TCPIPERR3", resourceCulture);
            }
        }
        
        public static string TCPIPERR4 {
            get {
                return ResourceManager.GetString("TCPIPERR4", resourceCulture);
            }
        }
        
        public static string TCPIPERR5 {
            get {
                return ResourceManager.GetString("TCPIPERR5", resourceCulture);
            }
        }
        
        public static string TELCLOSES {
            get {
                return ResourceManager.GetString("TELCLOSES", resourceCulture);
            }
        }
        
        public static string TELCONNS {
            get {
                return ResourceManager.GetString("TELCONNS", resourceCulture);
            }
        }
        
        public static string TELNET3270 {
            get {
                return ResourceManager.GetString("TELNET3270", resourceCulture);
            }
        }
        
        public static string TELNET5250 {
            get {
                return ResourceManager.GetString("TELNET5250", resourceCulture);
            }
        }

        public static string TELOPENS {
            get {
                return ResourceManager.GetString("TELOPENS", resourceCulture);
            }
        }

        public static string TESTREQKEY {
            get {
                return ResourceManager.GetString("TESTREQKEY", resourceCulture);
            }
        }
        
        public static string TEXTFILE {
            get {
                return ResourceManager.GetString("TEXTFILE", resourceCulture);
            }
        }

        public static string TEXTTOOLONG {
            get {
                return ResourceManager.GetString("TEXTTOOLONG", resourceCulture);
            }
        }

        public static string TimedOutNegotiatingTelnetOptions {
            get {
                return ResourceManager.GetString("TimedOutNegotiatingTelnetOptions", resourceCulture);
            }
        }

        public static string TIMEOUT {
            get {
                return ResourceManager.GetString("TIMEOUT", resourceCulture);
            }
        }
        
        public static string TITLE {
            get {
                return ResourceManager.GetString("TITLE", resourceCulture);
            }
        }

        public static string TOGGLEFULLWIDTHKEY {
            get {
                return ResourceManager.GetString("TOGGLEFULLWIDTHKEY", resourceCulture);
            }
        }

        public static string TOOCOMPLEX {
            get {
                return ResourceManager.GetString("TOOCOMPLEX", resourceCulture);
            }
        }
        
        public static string TOOFEWPRMS {
            get {
                return ResourceManager.GetString("TOOFEWPRMS", resourceCulture);
            }
        }
        
        public static string TOOLONG {
            get {
                return ResourceManager.GetString("TOOLONG", resourceCulture);
            }
        }
        
        public static string TOOLTIP {
            get {
                return ResourceManager.GetString("TOOLTIP", resourceCulture);
            }
        }
        
        public static string TOOLTIPTEXT {
            get {
                return ResourceManager.GetString("TOOLTIPTEXT", resourceCulture);
            }
        }

        public static string TOOMANYARGUMENTS {
            get {
                return ResourceManager.GetString("TOOMANYARGUMENTS", resourceCulture);
            }
        }
        
        public static string TOOMANYINARGUMENTS {
            get {
                return ResourceManager.GetString("TOOMANYINARGUMENTS", resourceCulture);
            }
        }

        public static string TOOMANYMACROLINESTOPRINT {
            get {
                return ResourceManager.GetString("TOOMANYMACROLINESTOPRINT", resourceCulture);
            }
        }
        
        public static string TOOMANYOUTARGUMENTS {
            get {
                return ResourceManager.GetString("TOOMANYOUTARGUMENTS", resourceCulture);
            }
        }
        
        public static string TOOMANYPRMS {
            get {
                return ResourceManager.GetString("TOOMANYPRMS", resourceCulture);
            }
        }
        
        public static string TOP {
            get {
                return ResourceManager.GetString("TOP", resourceCulture);
            }
        }
        
        public static string TOPROW {
            get {
                return ResourceManager.GetString("TOPROW", resourceCulture);
            }
        }
        
        public static string TRANSACTIONTITLE {
            get {
                return ResourceManager.GetString("TRANSACTIONTITLE", resourceCulture);
            }
        }

        public static string TRANSARGNOTNAMED {
            get {
                return ResourceManager.GetString("TRANSARGNOTNAMED", resourceCulture);
            }
        }

        public static string TRANSCOLUMNINPUT {
            get {
                return ResourceManager.GetString("TRANSCOLUMNINPUT", resourceCulture);
            }
        }
        
        public static string TRANSCOLUMNNAME {
            get {
                return ResourceManager.GetString("TRANSCOLUMNNAME", resourceCulture);
            }
        }
        
        public static string TRANSCOLUMNOUTPUT {
            get {
                return ResourceManager.GetString("TRANSCOLUMNOUTPUT", resourceCulture);
            }
        }
        
        public static string TRANSCOLUMNRECORDED {
            get {
                return ResourceManager.GetString("TRANSCOLUMNRECORDED", resourceCulture);
            }
        }
        
        public static string TRANSCOLUMNREPLAYED {
            get {
                return ResourceManager.GetString("TRANSCOLUMNREPLAYED", resourceCulture);
            }
        }
        
        public static string TRANSCOLUMNSTART {
            get {
                return ResourceManager.GetString("TRANSCOLUMNSTART", resourceCulture);
            }
        }
        
        public static string TRANSFAILED {
            get {
                return ResourceManager.GetString("TRANSFAILED", resourceCulture);
            }
        }
        
        public static string TRANSMACROABORTED {
            get {
                return ResourceManager.GetString("TRANSMACROABORTED", resourceCulture);
            }
        }

        public static string TRANSMISSINGARG {
            get {
                return ResourceManager.GetString("TRANSMISSINGARG", resourceCulture);
            }
        }
        
        public static string TRANSTIMEDOUT {
            get {
                return ResourceManager.GetString("TRANSTIMEDOUT", resourceCulture);
            }
        }
        
        public static string TRANSTOOMANYARGS {
            get {
                return ResourceManager.GetString("TRANSTOOMANYARGS", resourceCulture);
            }
        }

        public static string TRANSUNKNOWNARG {
            get {
                return ResourceManager.GetString("TRANSUNKNOWNARG", resourceCulture);
            }
        }
        
        public static string TRUE {
            get {
                return ResourceManager.GetString("TRUE", resourceCulture);
            }
        }
        
        public static string TYPEREDEFINED {
            get {
                return ResourceManager.GetString("TYPEREDEFINED", resourceCulture);
            }
        }
        
        public static string UNABLETOLOCATEMFRTYPMDL {
            get {
                return ResourceManager.GetString("UNABLETOLOCATEMFRTYPMDL", resourceCulture);
            }
        }
        
        public static string UNABLETOOPENFILE {
            get {
                return ResourceManager.GetString("UNABLETOOPENFILE", resourceCulture);
            }
        }
        
        public static string UNDEFINEDCONNECTION {
            get {
                return ResourceManager.GetString("UNDEFINEDCONNECTION", resourceCulture);
            }
        }
        
        public static string UNEXPECTEDDISCONNECTION {
            get {
                return ResourceManager.GetString("UNEXPECTEDDISCONNECTION", resourceCulture);
            }
        }
        
        public static string UNKNOWN {
            get {
                return ResourceManager.GetString("UNKNOWN", resourceCulture);
            }
        }
        
        public static string UNKNOWNFNC {
            get {
                return ResourceManager.GetString("UNKNOWNFNC", resourceCulture);
            }
        }
        
        public static string UNKNOWNINPUT {
            get {
                return ResourceManager.GetString("UNKNOWNINPUT", resourceCulture);
            }
        }
        
        public static string UNKNOWNNEXTSTEP {
            get {
                return ResourceManager.GetString("UNKNOWNNEXTSTEP", resourceCulture);
            }
        }
        
        public static string UNKNOWNOBJ {
            get {
                return ResourceManager.GetString("UNKNOWNOBJ", resourceCulture);
            }
        }

        public static string UNKNOWNPROTECTED {
            get {
                return ResourceManager.GetString("UNKNOWNPROTECTED", resourceCulture);
            }
        }
        
        public static string UNKNOWNPRP {
            get {
                return ResourceManager.GetString("UNKNOWNPRP", resourceCulture);
            }
        }
        
        public static string UNKNOWNTRANS {
            get {
                return ResourceManager.GetString("UNKNOWNTRANS", resourceCulture);
            }
        }
        
        public static string UNKNOWNTRANSERROR {
            get {
                return ResourceManager.GetString("UNKNOWNTRANSERROR", resourceCulture);
            }
        }
        
        public static string UNKNOWNTRANSSCREEN {
            get {
                return ResourceManager.GetString("UNKNOWNTRANSSCREEN", resourceCulture);
            }
        }

        public static string UNLOCKCODEBLANK {
            get {
                return ResourceManager.GetString("UNLOCKCODEBLANK", resourceCulture);
            }
        }
        
        public static string UNLOCKCODEINVALID {
            get {
                return ResourceManager.GetString("UNLOCKCODEINVALID", resourceCulture);
            }
        }
        
        public static string UnnamedFieldNotFoundForChange {
            get {
                return ResourceManager.GetString("UnnamedFieldNotFoundForChange", resourceCulture);
            }
        }
        
        public static string UNSUPPORTEDURL {
            get {
                return ResourceManager.GetString("UNSUPPORTEDURL", resourceCulture);
            }
        }
        
        public static string UNTITLED {
            get {
                return ResourceManager.GetString("UNTITLED", resourceCulture);
            }
        }

        public static string UPKEY {
            get {
                return ResourceManager.GetString("UPKEY", resourceCulture);
            }
        }
        
        public static string URL {
            get {
                return ResourceManager.GetString("URL", resourceCulture);
            }
        }
        
        public static string UsageLimitReached {
            get {
                return ResourceManager.GetString("UsageLimitReached", resourceCulture);
            }
        }
        
        public static string UserIDSuspended {
            get {
                return ResourceManager.GetString("UserIDSuspended", resourceCulture);
            }
        }
        
        public static string USERNAMEBLANK {
            get {
                return ResourceManager.GetString("USERNAMEBLANK", resourceCulture);
            }
        }
        
        public static string VALUE {
            get {
                return ResourceManager.GetString("VALUE", resourceCulture);
            }
        }
        
        public static string VARNOTINIT {
            get {
                return ResourceManager.GetString("VARNOTINIT", resourceCulture);
            }
        }

        public static string VERSION {
            get {
                return ResourceManager.GetString("VERSION", resourceCulture);
            }
        }
        
        public static string WAVEBROWSEFILTER {
            get {
                return ResourceManager.GetString("WAVEBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string WAVEBROWSETITLE {
            get {
                return ResourceManager.GetString("WAVEBROWSETITLE", resourceCulture);
            }
        }
        
        public static string WAVEFILE {
            get {
                return ResourceManager.GetString("WAVEFILE", resourceCulture);
            }
        }
        
        public static string WAVEFILEFILTER {
            get {
                return ResourceManager.GetString("WAVEFILEFILTER", resourceCulture);
            }
        }
        
        public static string WEBSERVICEDIALOGERROR {
            get {
                return ResourceManager.GetString("WEBSERVICEDIALOGERROR", resourceCulture);
            }
        }
        
        public static string WHITE {
            get {
                return ResourceManager.GetString("WHITE", resourceCulture);
            }
        }
        
        public static string WINDOWBACKGROUND {
            get {
                return ResourceManager.GetString("WINDOWBACKGROUND", resourceCulture);
            }
        }
        
        public static string WINDOWFRAME {
            get {
                return ResourceManager.GetString("WINDOWFRAME", resourceCulture);
            }
        }
        
        public static string WINDOWITEM {
            get {
                return ResourceManager.GetString("WINDOWITEM", resourceCulture);
            }
        }
        
        public static string WINDOWTEXT {
            get {
                return ResourceManager.GetString("WINDOWTEXT", resourceCulture);
            }
        }
        
        public static string WINSOCKDLLBLANK {
            get {
                return ResourceManager.GetString("WINSOCKDLLBLANK", resourceCulture);
            }
        }
        
        public static string WIZARDOFF {
            get {
                return ResourceManager.GetString("WIZARDOFF", resourceCulture);
            }
        }
        
        public static string WIZARDON {
            get {
                return ResourceManager.GetString("WIZARDON", resourceCulture);
            }
        }
        
        public static string WIZARDON2 {
            get {
                return ResourceManager.GetString("WIZARDON2", resourceCulture);
            }
        }
        
        public static string WRITEFILEFAILED {
            get {
                return ResourceManager.GetString("WRITEFILEFAILED", resourceCulture);
            }
        }
        
        public static string WRONGTRANSSCREEN {
            get {
                return ResourceManager.GetString("WRONGTRANSSCREEN", resourceCulture);
            }
        }
        
        public static string WSDLBROWADVANCED {
            get {
                return ResourceManager.GetString("WSDLBROWADVANCED", resourceCulture);
            }
        }
        
        public static string WSDLBROWNOTFOUND {
            get {
                return ResourceManager.GetString("WSDLBROWNOTFOUND", resourceCulture);
            }
        }
        
        public static string WSDLBROWOPERATIONS {
            get {
                return ResourceManager.GetString("WSDLBROWOPERATIONS", resourceCulture);
            }
        }
        
        public static string WSDLBROWSIMPLE {
            get {
                return ResourceManager.GetString("WSDLBROWSIMPLE", resourceCulture);
            }
        }
        
        public static string WSDLBROWTITLE {
            get {
                return ResourceManager.GetString("WSDLBROWTITLE", resourceCulture);
            }
        }
        
        public static string WSDLBROWUDT {
            get {
                return ResourceManager.GetString("WSDLBROWUDT", resourceCulture);
            }
        }
        
        public static string WSDLORURL {
            get {
                return ResourceManager.GetString("WSDLORURL", resourceCulture);
            }
        }
        
        public static string Y {
            get {
                return ResourceManager.GetString("Y", resourceCulture);
            }
        }
        
        public static string YELLOW {
            get {
                return ResourceManager.GetString("YELLOW", resourceCulture);
            }
        }
        
        public static string YESBUTTON {
            get {
                return ResourceManager.GetString("YESBUTTON", resourceCulture);
            }
        }
        
        public static string YESNO {
            get {
                return ResourceManager.GetString("YESNO", resourceCulture);
            }
        }
        
        public static string YESNOCANCEL {
            get {
                return ResourceManager.GetString("YESNOCANCEL", resourceCulture);
            }
        }
        
        public static string YESTOALL {
            get {
                return ResourceManager.GetString("YESTOALL", resourceCulture);
            }
        }
        
        public static string ZOOMKEY {
            get {
                return ResourceManager.GetString("ZOOMKEY", resourceCulture);
            }
        }
        
        public static string ZSERDIP {
            get {
                return ResourceManager.GetString("ZSERDIP", resourceCulture);
            }
        }
        
        public static string ZSERPRT {
            get {
                return ResourceManager.GetString("ZSERPRT", resourceCulture);
            }
        }
    }
}
