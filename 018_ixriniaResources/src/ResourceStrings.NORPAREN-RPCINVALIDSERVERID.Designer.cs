namespace ixrinia.Resources {
    public partial class ResourceStrings {
        
        public static string NORPAREN {
            get {
                return ResourceManager.GetString("NORPAREN", resourceCulture);
            }
        }
        
        public static string NORPCCONNECTION {
            get {
                return ResourceManager.GetString("NORPCCONNECTION", resourceCulture);
            }
        }
        
        public static string NORPCCONNECTSTRING {
            get {
                return ResourceManager.GetString("NORPCCONNECTSTRING", resourceCulture);
            }
        }
        
        public static string NORPCSERVER {
            get {
                return ResourceManager.GetString("NORPCSERVER", resourceCulture);
            }
        }
        
        public static string NOSCREEN {
            get {
                return ResourceManager.GetString("NOSCREEN", resourceCulture);
            }
        }
        
        public static string NOSESSIONS {
            get {
                return ResourceManager.GetString("NOSESSIONS", resourceCulture);
            }
        }
        
        public static string NOSOAPTOOLKIT {
            get {
                return ResourceManager.GetString("NOSOAPTOOLKIT", resourceCulture);
            }
        }
        
        public static string NOSOAPTOOLKITTITLE {
            get {
                return ResourceManager.GetString("NOSOAPTOOLKITTITLE", resourceCulture);
            }
        }
        
        public static string NOSTREXPR {
            get {
                return ResourceManager.GetString("NOSTREXPR", resourceCulture);
            }
        }
        
        public static string NOTARGET {
            get {
                return ResourceManager.GetString("NOTARGET", resourceCulture);
            }
        }
        
        public static string NOTCOMPOUND {
            get {
                return ResourceManager.GetString("NOTCOMPOUND", resourceCulture);
            }
        }
        
        public static string NOTENOUGHARGUMENTS {
            get {
                return ResourceManager.GetString("NOTENOUGHARGUMENTS", resourceCulture);
            }
        }
        
        public static string NOTENOUGHINARGUMENTS {
            get {
                return ResourceManager.GetString("NOTENOUGHINARGUMENTS", resourceCulture);
            }
        }
        
        public static string NOTENOUGHOUTARGUMENTS {
            get {
                return ResourceManager.GetString("NOTENOUGHOUTARGUMENTS", resourceCulture);
            }
        }
        
        public static string NotEnoughParameters {
            get {
                return ResourceManager.GetString("NotEnoughParameters", resourceCulture);
            }
        }
        
        public static string NOTIMELOCKDLL {
            get {
                return ResourceManager.GetString("NOTIMELOCKDLL", resourceCulture);
            }
        }
        
        public static string NOTINSTALLED {
            get {
                return ResourceManager.GetString("NOTINSTALLED", resourceCulture);
            }
        }
        
        public static string NOTPRPARRAY {
            get {
                return ResourceManager.GetString("NOTPRPARRAY", resourceCulture);
            }
        }
        
        public static string NOTRANSPATH {
            get {
                return ResourceManager.GetString("NOTRANSPATH", resourceCulture);
            }
        }
        
        public static string NOTRANSPATHKEY {
            get {
                return ResourceManager.GetString("NOTRANSPATHKEY", resourceCulture);
            }
        }
        
        public static string NOTYPEELEMENT {
            get {
                return ResourceManager.GetString("NOTYPEELEMENT", resourceCulture);
            }
        }
        
        public static string NOTYPENAME {
            get {
                return ResourceManager.GetString("NOTYPENAME", resourceCulture);
            }
        }
        
        public static string NOUNIQUEFILE {
            get {
                return ResourceManager.GetString("NOUNIQUEFILE", resourceCulture);
            }
        }
        
        public static string NOURL {
            get {
                return ResourceManager.GetString("NOURL", resourceCulture);
            }
        }
        
        public static string NOWAVEFILE {
            get {
                return ResourceManager.GetString("NOWAVEFILE", resourceCulture);
            }
        }
        
        public static string NUM0KEY {
            get {
                return ResourceManager.GetString("NUM0KEY", resourceCulture);
            }
        }
        
        public static string NUM1KEY {
            get {
                return ResourceManager.GetString("NUM1KEY", resourceCulture);
            }
        }
        
        public static string NUM2KEY {
            get {
                return ResourceManager.GetString("NUM2KEY", resourceCulture);
            }
        }
        
        public static string NUM3KEY {
            get {
                return ResourceManager.GetString("NUM3KEY", resourceCulture);
            }
        }
        
        public static string NUM4KEY {
            get {
                return ResourceManager.GetString("NUM4KEY", resourceCulture);
            }
        }
        
        public static string NUM5KEY {
            get {
                return ResourceManager.GetString("NUM5KEY", resourceCulture);
            }
        }
        
        public static string NUM6KEY {
            get {
                return ResourceManager.GetString("NUM6KEY", resourceCulture);
            }
        }
        
        public static string NUM7KEY {
            get {
                return ResourceManager.GetString("NUM7KEY", resourceCulture);
            }
        }
        
        public static string NUM8KEY {
            get {
                return ResourceManager.GetString("NUM8KEY", resourceCulture);
            }
        }
        
        public static string NUM9KEY {
            get {
                return ResourceManager.GetString("NUM9KEY", resourceCulture);
            }
        }
        
        public static string NUMENTERKEY {
            get {
                return ResourceManager.GetString("NUMENTERKEY", resourceCulture);
            }
        }
        
        public static string NUMERICCOMBO {
            get {
                return ResourceManager.GetString("NUMERICCOMBO", resourceCulture);
            }
        }
        
        public static string NUMLOCK {
            get {
                return ResourceManager.GetString("NUMLOCK", resourceCulture);
            }
        }
        
        public static string NUMLOCKKEY {
            get {
                return ResourceManager.GetString("NUMLOCKKEY", resourceCulture);
            }
        }
        
        public static string NUMRANGEFILT {
            get {
                return ResourceManager.GetString("NUMRANGEFILT", resourceCulture);
            }
        }
        
        public static string OEMCLEARKEY {
            get {
                return ResourceManager.GetString("OEMCLEARKEY", resourceCulture);
            }
        }
        
        public static string OEMCP437 {
            get {
                return ResourceManager.GetString("OEMCP437", resourceCulture);
            }
        }
        
        public static string OEMCP708 {
            get {
                return ResourceManager.GetString("OEMCP708", resourceCulture);
            }
        }
        
        public static string OEMCP709 {
            get {
                return ResourceManager.GetString("OEMCP709", resourceCulture);
            }
        }
        
        public static string OEMCP710 {
            get {
                return ResourceManager.GetString("OEMCP710", resourceCulture);
            }
        }
        
        public static string OEMCP720 {
            get {
                return ResourceManager.GetString("OEMCP720", resourceCulture);
            }
        }
        
        public static string OEMCP737 {
            get {
                return ResourceManager.GetString("OEMCP737", resourceCulture);
            }
        }
        
        public static string OEMCP775 {
            get {
                return ResourceManager.GetString("OEMCP775", resourceCulture);
            }
        }
        
        public static string OEMCP813 {
            get {
                return ResourceManager.GetString("OEMCP813", resourceCulture);
            }
        }
        
        public static string OEMCP819 {
            get {
                return ResourceManager.GetString("OEMCP819", resourceCulture);
            }
        }
        
        public static string OEMCP850 {
            get {
                return ResourceManager.GetString("OEMCP850", resourceCulture);
            }
        }
        
        public static string OEMCP851 {
            get {
                return ResourceManager.GetString("OEMCP851", resourceCulture);
            }
        }
        
        public static string OEMCP852 {
            get {
                return ResourceManager.GetString("OEMCP852", resourceCulture);
            }
        }
        
        public static string OEMCP855 {
            get {
                return ResourceManager.GetString("OEMCP855", resourceCulture);
            }
        }
        
        public static string OEMCP856 {
            get {
                return ResourceManager.GetString("OEMCP856", resourceCulture);
            }
        }
        
        public static string OEMCP857 {
            get {
                return ResourceManager.GetString("OEMCP857", resourceCulture);
            }
        }
        
        public static string OEMCP858 {
            get {
                return ResourceManager.GetString("OEMCP858", resourceCulture);
            }
        }
        
        public static string OEMCP860 {
            get {
                return ResourceManager.GetString("OEMCP860", resourceCulture);
            }
        }
        
        public static string OEMCP861 {
            get {
                return ResourceManager.GetString("OEMCP861", resourceCulture);
            }
        }
        
        public static string OEMCP862 {
            get {
                return ResourceManager.GetString("OEMCP862", resourceCulture);
            }
        }
        
        public static string OEMCP863 {
            get {
                return ResourceManager.GetString("OEMCP863", resourceCulture);
            }
        }
        
        public static string OEMCP864 {
            get {
                return ResourceManager.GetString("OEMCP864", resourceCulture);
            }
        }
        
        public static string OEMCP865 {
            get {
                return ResourceManager.GetString("OEMCP865", resourceCulture);
            }
        }
        
        public static string OEMCP866 {
            get {
                return ResourceManager.GetString("OEMCP866", resourceCulture);
            }
        }
        
        public static string OEMCP868 {
            get {
                return ResourceManager.GetString("OEMCP868", resourceCulture);
            }
        }
        
        public static string OEMCP869 {
            get {
                return ResourceManager.GetString("OEMCP869", resourceCulture);
            }
        }
        
        public static string OEMCP915 {
            get {
                return ResourceManager.GetString("OEMCP915", resourceCulture);
            }
        }
        
        public static string OEMCP916 {
            get {
                return ResourceManager.GetString("OEMCP916", resourceCulture);
            }
        }
        
        public static string OEMCP920 {
            get {
                return ResourceManager.GetString("OEMCP920", resourceCulture);
            }
        }
        
        public static string OEMCP923 {
            get {
                return ResourceManager.GetString("OEMCP923", resourceCulture);
            }
        }
        
        public static string OFF {
            get {
                return ResourceManager.GetString("OFF", resourceCulture);
            }
        }
        
        public static string OFFLINE {
            get {
                return ResourceManager.GetString("OFFLINE", resourceCulture);
            }
        }
        
        public static string OFFLINEREPLAY {
            get {
                return ResourceManager.GetString("OFFLINEREPLAY", resourceCulture);
            }
        }
        
        public static string OFFLINEREPLAYSTOP {
            get {
                return ResourceManager.GetString("OFFLINEREPLAYSTOP", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OKCANCEL {
            get {
                return ResourceManager.GetString("OKCANCEL", resourceCulture);
            }
        }
        
        public static string OLDPWDINCORRECT {
            get {
                return ResourceManager.GetString("OLDPWDINCORRECT", resourceCulture);
            }
        }
        
        public static string OLDSCREENIDS {
            get {
                return ResourceManager.GetString("OLDSCREENIDS", resourceCulture);
            }
        }
        
        public static string ON {
            get {
                return ResourceManager.GetString("ON", resourceCulture);
            }
        }
        
        public static string OPENACCESS {
            get {
                return ResourceManager.GetString("OPENACCESS", resourceCulture);
            }
        }
        
        public static string OPENACCESSEXP {
            get {
                return ResourceManager.GetString("OPENACCESSEXP", resourceCulture);
            }
        }
        
        public static string OPENACCESSKEY {
            get {
                return ResourceManager.GetString("OPENACCESSKEY", resourceCulture);
            }
        }
        
        public static string OPENFILEFAILED {
            get {
                return ResourceManager.GetString("OPENFILEFAILED", resourceCulture);
            }
        }
        
        public static string OPENFILTER {
            get {
                return ResourceManager.GetString("OPENFILTER", resourceCulture);
            }
        }
        
        public static string OPENTITLE {
            get {
                return ResourceManager.GetString("OPENTITLE", resourceCulture);
            }
        }
        
        public static string OPTION {
            get {
                return ResourceManager.GetString("OPTION", resourceCulture);
            }
        }
        
        public static string OR {
            get {
                return ResourceManager.GetString("OR", resourceCulture);
            }
        }
        
        public static string OUTOFMEMORY {
            get {
                return ResourceManager.GetString("OUTOFMEMORY", resourceCulture);
            }
        }
        
        public static string OUTPUT {
            get {
                return ResourceManager.GetString("OUTPUT", resourceCulture);
            }
        }
        
        public static string OUTSIDE {
            get {
                return ResourceManager.GetString("OUTSIDE", resourceCulture);
            }
        }
        
        public static string OVERTYPE {
            get {
                return ResourceManager.GetString("OVERTYPE", resourceCulture);
            }
        }
        
        public static string OVERTYPEMODE {
            get {
                return ResourceManager.GetString("OVERTYPEMODE", resourceCulture);
            }
        }
        
        public static string OVERWRITE {
            get {
                return ResourceManager.GetString("OVERWRITE", resourceCulture);
            }
        }
        
        public static string PA1KEY {
            get {
                return ResourceManager.GetString("PA1KEY", resourceCulture);
            }
        }
        
        public static string PA2KEY {
            get {
                return ResourceManager.GetString("PA2KEY", resourceCulture);
            }
        }
        
        public static string PA3KEY {
            get {
                return ResourceManager.GetString("PA3KEY", resourceCulture);
            }
        }
        
        public static string PAGEDOWNBUTTON {
            get {
                return ResourceManager.GetString("PAGEDOWNBUTTON", resourceCulture);
            }
        }
        
        public static string PAGEDOWNKEY {
            get {
                return ResourceManager.GetString("PAGEDOWNKEY", resourceCulture);
            }
        }
        
        public static string PAGESETUPTITLE {
            get {
                return ResourceManager.GetString("PAGESETUPTITLE", resourceCulture);
            }
        }
        
        public static string PAGEUPBUTTON {
            get {
                return ResourceManager.GetString("PAGEUPBUTTON", resourceCulture);
            }
        }
        
        public static string PAGEUPDOWNBUTTON {
            get {
                return ResourceManager.GetString("PAGEUPDOWNBUTTON", resourceCulture);
            }
        }
        
        public static string PAGEUPKEY {
            get {
                return ResourceManager.GetString("PAGEUPKEY", resourceCulture);
            }
        }
        
        public static string PAKEYS {
            get {
                return ResourceManager.GetString("PAKEYS", resourceCulture);
            }
        }
        
        public static string PALETTE {
            get {
                return ResourceManager.GetString("PALETTE", resourceCulture);
            }
        }
        
        public static string PASSWORDADJDIGITS {
            get {
                return ResourceManager.GetString("PASSWORDADJDIGITS", resourceCulture);
            }
        }
        
        public static string PASSWORDCHARREPEAT {
            get {
                return ResourceManager.GetString("PASSWORDCHARREPEAT", resourceCulture);
            }
        }
        
        public static string PASSWORDCHARREPEATCONSEC {
            get {
                return ResourceManager.GetString("PASSWORDCHARREPEATCONSEC", resourceCulture);
            }
        }
        
        public static string PASSWORDCHARSAMEASLAST {
            get {
                return ResourceManager.GetString("PASSWORDCHARSAMEASLAST", resourceCulture);
            }
        }
        
        public static string PasswordExpired {
            get {
                return ResourceManager.GetString("PasswordExpired", resourceCulture);
            }
        }
        
        public static string PASSWORDHASUSERID {
            get {
                return ResourceManager.GetString("PASSWORDHASUSERID", resourceCulture);
            }
        }
        
        public static string PASSWORDINVALIDCHAR {
            get {
                return ResourceManager.GetString("PASSWORDINVALIDCHAR", resourceCulture);
            }
        }
        
        public static string PASSWORDINVALIDWORD {
            get {
                return ResourceManager.GetString("PASSWORDINVALIDWORD", resourceCulture);
            }
        }
        
        public static string PASSWORDNEEDSONENUM {
            get {
                return ResourceManager.GetString("PASSWORDNEEDSONENUM", resourceCulture);
            }
        }
        
        public static string PASSWORDONEMORETRY {
            get {
                return ResourceManager.GetString("PASSWORDONEMORETRY", resourceCulture);
            }
        }
        
        public static string PASSWORDTOOLONG {
            get {
                return ResourceManager.GetString("PASSWORDTOOLONG", resourceCulture);
            }
        }
        
        public static string PASSWORDTOOSHORT {
            get {
                return ResourceManager.GetString("PASSWORDTOOSHORT", resourceCulture);
            }
        }
        
        public static string PASSWORDUSEDBEFORE {
            get {
                return ResourceManager.GetString("PASSWORDUSEDBEFORE", resourceCulture);
            }
        }
        
        public static string PASTE {
            get {
                return ResourceManager.GetString("PASTE", resourceCulture);
            }
        }
        
        public static string PAUSEKEY {
            get {
                return ResourceManager.GetString("PAUSEKEY", resourceCulture);
            }
        }
        
        public static string PDFFILE {
            get {
                return ResourceManager.GetString("PDFFILE", resourceCulture);
            }
        }
        
        public static string PLAYKEY {
            get {
                return ResourceManager.GetString("PLAYKEY", resourceCulture);
            }
        }
        
        public static string PLEASEWAITSNA {
            get {
                return ResourceManager.GetString("PLEASEWAITSNA", resourceCulture);
            }
        }
        
        public static string PLEASEWAITTCPIP {
            get {
                return ResourceManager.GetString("PLEASEWAITTCPIP", resourceCulture);
            }
        }
        
        public static string POLICIESLOCKED {
            get {
                return ResourceManager.GetString("POLICIESLOCKED", resourceCulture);
            }
        }
        
        public static string PREVIOUS {
            get {
                return ResourceManager.GetString("PREVIOUS", resourceCulture);
            }
        }
        
        public static string PREVMSG {
            get {
                return ResourceManager.GetString("PREVMSG", resourceCulture);
            }
        }
        
        public static string PRINTCONNECTION {
            get {
                return ResourceManager.GetString("PRINTCONNECTION", resourceCulture);
            }
        }
        
        public static string PRINTERALREADYCONNECTED {
            get {
                return ResourceManager.GetString("PRINTERALREADYCONNECTED", resourceCulture);
            }
        }
        
        public static string PRINTERNAMETOOLONG {
            get {
                return ResourceManager.GetString("PRINTERNAMETOOLONG", resourceCulture);
            }
        }
        
        public static string PRINTERNOTCONNECTED {
            get {
                return ResourceManager.GetString("PRINTERNOTCONNECTED", resourceCulture);
            }
        }
        
        public static string PRINTERNOTEXISTED {
            get {
                return ResourceManager.GetString("PRINTERNOTEXISTED", resourceCulture);
            }
        }
        
        public static string PRINTERPROPERTIES {
            get {
                return ResourceManager.GetString("PRINTERPROPERTIES", resourceCulture);
            }
        }
        
        public static string PRINTERROR {
            get {
                return ResourceManager.GetString("PRINTERROR", resourceCulture);
            }
        }
        
        public static string PRINTFILEBROWSETITLE {
            get {
                return ResourceManager.GetString("PRINTFILEBROWSETITLE", resourceCulture);
            }
        }
        
        public static string PRINTHELP {
            get {
                return ResourceManager.GetString("PRINTHELP", resourceCulture);
            }
        }
        
        public static string PRINTKEY {
            get {
                return ResourceManager.GetString("PRINTKEY", resourceCulture);
            }
        }
        
        public static string PRINTSCREENKEY {
            get {
                return ResourceManager.GetString("PRINTSCREENKEY", resourceCulture);
            }
        }
        
        public static string PROCDEFINED {
            get {
                return ResourceManager.GetString("PROCDEFINED", resourceCulture);
            }
        }
        
        public static string PROCESSOR {
            get {
                return ResourceManager.GetString("PROCESSOR", resourceCulture);
            }
        }
        
        public static string PROCESSORBLANK {
            get {
                return ResourceManager.GetString("PROCESSORBLANK", resourceCulture);
            }
        }
        
        public static string PROCUNDEFINED {
            get {
                return ResourceManager.GetString("PROCUNDEFINED", resourceCulture);
            }
        }
        
        public static string PROGRAMBROWSEFILTER {
            get {
                return ResourceManager.GetString("PROGRAMBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string PROMPT {
            get {
                return ResourceManager.GetString("PROMPT", resourceCulture);
            }
        }
        
        public static string PROMPTABLECOMBO {
            get {
                return ResourceManager.GetString("PROMPTABLECOMBO", resourceCulture);
            }
        }
        
        public static string PROMPTABLEEDIT {
            get {
                return ResourceManager.GetString("PROMPTABLEEDIT", resourceCulture);
            }
        }
        
        public static string PROMPTER {
            get {
                return ResourceManager.GetString("PROMPTER", resourceCulture);
            }
        }
        
        public static string PROMPTUSERID1 {
            get {
                return ResourceManager.GetString("PROMPTUSERID1", resourceCulture);
            }
        }
        
        public static string PROMPTUSERID2 {
            get {
                return ResourceManager.GetString("PROMPTUSERID2", resourceCulture);
            }
        }
        
        public static string PROMPTUSERID3 {
            get {
                return ResourceManager.GetString("PROMPTUSERID3", resourceCulture);
            }
        }
        
        public static string PROMPTUSERID4 {
            get {
                return ResourceManager.GetString("PROMPTUSERID4", resourceCulture);
            }
        }
        
        public static string PROPCLS {
            get {
                return ResourceManager.GetString("PROPCLS", resourceCulture);
            }
        }
        
        public static string PROPERTIES {
            get {
                return ResourceManager.GetString("PROPERTIES", resourceCulture);
            }
        }
        
        public static string PROPFAIL {
            get {
                return ResourceManager.GetString("PROPFAIL", resourceCulture);
            }
        }
        
        public static string PUSHBUTTON {
            get {
                return ResourceManager.GetString("PUSHBUTTON", resourceCulture);
            }
        }
        
        public static string PWDCHANGED {
            get {
                return ResourceManager.GetString("PWDCHANGED", resourceCulture);
            }
        }
        
        public static string PWDSDONTMATCH {
            get {
                return ResourceManager.GetString("PWDSDONTMATCH", resourceCulture);
            }
        }
        
        public static string QUESTION {
            get {
                return ResourceManager.GetString("QUESTION", resourceCulture);
            }
        }
        
        public static string R_CHECKS {
            get {
                return ResourceManager.GetString("R_CHECKS", resourceCulture);
            }
        }
        
        public static string R_COMBOS {
            get {
                return ResourceManager.GetString("R_COMBOS", resourceCulture);
            }
        }
        
        public static string R_COMMANDS {
            get {
                return ResourceManager.GetString("R_COMMANDS", resourceCulture);
            }
        }
        
        public static string R_DATEFLDS {
            get {
                return ResourceManager.GetString("R_DATEFLDS", resourceCulture);
            }
        }
        
        public static string R_EX_IGNOREUNWRITTEN {
            get {
                return ResourceManager.GetString("R_EX_IGNOREUNWRITTEN", resourceCulture);
            }
        }
        
        public static string R_EX_READONLYCONTROLS {
            get {
                return ResourceManager.GetString("R_EX_READONLYCONTROLS", resourceCulture);
            }
        }
        
        public static string R_HYPERLINKS {
            get {
                return ResourceManager.GetString("R_HYPERLINKS", resourceCulture);
            }
        }
        
        public static string R_LINES {
            get {
                return ResourceManager.GetString("R_LINES", resourceCulture);
            }
        }
        
        public static string R_MENUS {
            get {
                return ResourceManager.GetString("R_MENUS", resourceCulture);
            }
        }
        
        public static string R_MLES {
            get {
                return ResourceManager.GetString("R_MLES", resourceCulture);
            }
        }
        
        public static string R_PROMPTBTNS {
            get {
                return ResourceManager.GetString("R_PROMPTBTNS", resourceCulture);
            }
        }
        
        public static string R_RADIOS {
            get {
                return ResourceManager.GetString("R_RADIOS", resourceCulture);
            }
        }
        
        public static string R_SPINBTNS {
            get {
                return ResourceManager.GetString("R_SPINBTNS", resourceCulture);
            }
        }
        
        public static string R_SUBFILES {
            get {
                return ResourceManager.GetString("R_SUBFILES", resourceCulture);
            }
        }
        
        public static string R_URLS {
            get {
                return ResourceManager.GetString("R_URLS", resourceCulture);
            }
        }
        
        public static string RADIOBUTTON {
            get {
                return ResourceManager.GetString("RADIOBUTTON", resourceCulture);
            }
        }
        
        public static string RAISENOTINHANDLER {
            get {
                return ResourceManager.GetString("RAISENOTINHANDLER", resourceCulture);
            }
        }
        
        public static string READFILEFAILED {
            get {
                return ResourceManager.GetString("READFILEFAILED", resourceCulture);
            }
        }
        
        public static string READONLY {
            get {
                return ResourceManager.GetString("READONLY", resourceCulture);
            }
        }
        
        public static string REBUILDREPOSITORY {
            get {
                return ResourceManager.GetString("REBUILDREPOSITORY", resourceCulture);
            }
        }
        
        public static string RECORDING {
            get {
                return ResourceManager.GetString("RECORDING", resourceCulture);
            }
        }
        
        public static string RECORDINGMISMATCH {
            get {
                return ResourceManager.GetString("RECORDINGMISMATCH", resourceCulture);
            }
        }
        
        public static string RECORDMOREDATA {
            get {
                return ResourceManager.GetString("RECORDMOREDATA", resourceCulture);
            }
        }
        
        public static string RECURSIONTOODEEP {
            get {
                return ResourceManager.GetString("RECURSIONTOODEEP", resourceCulture);
            }
        }
        
        public static string RED {
            get {
                return ResourceManager.GetString("RED", resourceCulture);
            }
        }
        
        public static string REFRESH {
            get {
                return ResourceManager.GetString("REFRESH", resourceCulture);
            }
        }
        
        public static string REGISTERED {
            get {
                return ResourceManager.GetString("REGISTERED", resourceCulture);
            }
        }
        
        public static string RejectedByExitProgram {
            get {
                return ResourceManager.GetString("RejectedByExitProgram", resourceCulture);
            }
        }
        
        public static string RELEASE {
            get {
                return ResourceManager.GetString("RELEASE", resourceCulture);
            }
        }
        
        public static string ReleaseHandleDoesntMatch {
            get {
                return ResourceManager.GetString("ReleaseHandleDoesntMatch", resourceCulture);
            }
        }
        
        public static string ReleaseLicenseError {
            get {
                return ResourceManager.GetString("ReleaseLicenseError", resourceCulture);
            }
        }
        
        public static string RequestLicennseError {
            get {
                return ResourceManager.GetString("RequestLicennseError", resourceCulture);
            }
        }
        
        public static string RESETKEY {
            get {
                return ResourceManager.GetString("RESETKEY", resourceCulture);
            }
        }
        
        public static string RESUMENOTINHANDLER {
            get {
                return ResourceManager.GetString("RESUMENOTINHANDLER", resourceCulture);
            }
        }
        
        public static string RETRIEVE {
            get {
                return ResourceManager.GetString("RETRIEVE", resourceCulture);
            }
        }
        
        public static string RetrieveLicenseInfoError {
            get {
                return ResourceManager.GetString("RetrieveLicenseInfoError", resourceCulture);
            }
        }
        
        public static string RETRYBUTTON {
            get {
                return ResourceManager.GetString("RETRYBUTTON", resourceCulture);
            }
        }
        
        public static string RETRYCANCEL {
            get {
                return ResourceManager.GetString("RETRYCANCEL", resourceCulture);
            }
        }
        
        public static string RETURNNOTALLOWED {
            get {
                return ResourceManager.GetString("RETURNNOTALLOWED", resourceCulture);
            }
        }
        
        public static string RICHTEXTFILE {
            get {
                return ResourceManager.GetString("RICHTEXTFILE", resourceCulture);
            }
        }
        
        public static string RIGHT {
            get {
                return ResourceManager.GetString("RIGHT", resourceCulture);
            }
        }
        
        public static string RIGHTALTKEY {
            get {
                return ResourceManager.GetString("RIGHTALTKEY", resourceCulture);
            }
        }
        
        public static string RIGHTCOLUMN {
            get {
                return ResourceManager.GetString("RIGHTCOLUMN", resourceCulture);
            }
        }
        
        public static string RIGHTCTRLKEY {
            get {
                return ResourceManager.GetString("RIGHTCTRLKEY", resourceCulture);
            }
        }
        
        public static string RIGHTKEY {
            get {
                return ResourceManager.GetString("RIGHTKEY", resourceCulture);
            }
        }
        
        public static string RIGHTSHIFTKEY {
            get {
                return ResourceManager.GetString("RIGHTSHIFTKEY", resourceCulture);
            }
        }
        
        public static string RIGHTSRESERVED {
            get {
                return ResourceManager.GetString("RIGHTSRESERVED", resourceCulture);
            }
        }
        
        public static string RIGHTWINKEY {
            get {
                return ResourceManager.GetString("RIGHTWINKEY", resourceCulture);
            }
        }
        
        public static string RMUSER {
            get {
                return ResourceManager.GetString("RMUSER", resourceCulture);
            }
        }
        
        public static string ROW {
            get {
                return ResourceManager.GetString("ROW", resourceCulture);
            }
        }
        
        public static string RPCADDNLVLIBERR {
            get {
                return ResourceManager.GetString("RPCADDNLVLIBERR", resourceCulture);
            }
        }
        
        public static string RPCALREADYCONNECTED {
            get {
                return ResourceManager.GetString("RPCALREADYCONNECTED", resourceCulture);
            }
        }
        
        public static string RPCCALLCOMMANDFAIL {
            get {
                return ResourceManager.GetString("RPCCALLCOMMANDFAIL", resourceCulture);
            }
        }
        
        public static string RPCCALLPRGERR {
            get {
                return ResourceManager.GetString("RPCCALLPRGERR", resourceCulture);
            }
        }
        
        public static string RPCCALLPROCEDUREFAIL {
            get {
                return ResourceManager.GetString("RPCCALLPROCEDUREFAIL", resourceCulture);
            }
        }
        
        public static string RPCCALLUSEREXITERR {
            get {
                return ResourceManager.GetString("RPCCALLUSEREXITERR", resourceCulture);
            }
        }
        
        public static string RPCCMDFAIL {
            get {
                return ResourceManager.GetString("RPCCMDFAIL", resourceCulture);
            }
        }
        
        public static string RPCCONNECTFAIL {
            get {
                return ResourceManager.GetString("RPCCONNECTFAIL", resourceCulture);
            }
        }
        
        public static string RPCDISCONNECTFAIL {
            get {
                return ResourceManager.GetString("RPCDISCONNECTFAIL", resourceCulture);
            }
        }
        
        public static string RPCEXCEEDMAX {
            get {
                return ResourceManager.GetString("RPCEXCEEDMAX", resourceCulture);
            }
        }
        
        public static string RPCHOSTERR {
            get {
                return ResourceManager.GetString("RPCHOSTERR", resourceCulture);
            }
        }
        
        public static string RPCINCOMPLETEDATA {
            get {
                return ResourceManager.GetString("RPCINCOMPLETEDATA", resourceCulture);
            }
        }
        
        public static string RPCINCORRECTPASSWORD {
            get {
                return ResourceManager.GetString("RPCINCORRECTPASSWORD", resourceCulture);
            }
        }
        
        public static string RPCINVALIDCCSID {
            get {
                return ResourceManager.GetString("RPCINVALIDCCSID", resourceCulture);
            }
        }
        
        public static string RPCINVALIDDATASTREAMLEVEL {
            get {
                return ResourceManager.GetString("RPCINVALIDDATASTREAMLEVEL", resourceCulture);
            }
        }
        
        public static string RPCINVALIDEXCHANGEATTRIBUTEREQ {
            get {
                return ResourceManager.GetString("RPCINVALIDEXCHANGEATTRIBUTEREQ", resourceCulture);
            }
        }
        
        public static string RPCINVALIDLENGTH {
            get {
                return ResourceManager.GetString("RPCINVALIDLENGTH", resourceCulture);
            }
        }
        
        public static string RPCINVALIDNLV {
            get {
                return ResourceManager.GetString("RPCINVALIDNLV", resourceCulture);
            }
        }
        
        public static string RPCINVALIDPARM {
            get {
                return ResourceManager.GetString("RPCINVALIDPARM", resourceCulture);
            }
        }
        
        public static string RPCINVALIDPASSWORD {
            get {
                return ResourceManager.GetString("RPCINVALIDPASSWORD", resourceCulture);
            }
        }
        
        public static string RPCINVALIDREPLYINDICATOR {
            get {
                return ResourceManager.GetString("RPCINVALIDREPLYINDICATOR", resourceCulture);
            }
        }
        
        public static string RPCINVALIDREQUEST {
            get {
                return ResourceManager.GetString("RPCINVALIDREQUEST", resourceCulture);
            }
        }
        
        public static string RPCINVALIDREQUESTID {
            get {
                return ResourceManager.GetString("RPCINVALIDREQUESTID", resourceCulture);
            }
        }
        
        public static string RPCINVALIDSERVERID {
            get {
                return ResourceManager.GetString("RPCINVALIDSERVERID", resourceCulture);
            }
        }
    }
}
