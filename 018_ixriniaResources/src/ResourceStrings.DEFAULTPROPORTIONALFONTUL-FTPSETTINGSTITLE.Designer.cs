namespace ixrinia.Resources {
    public partial class ResourceStrings {
        
        public static string DEFAULTPROPORTIONALFONTUL {
            get {
                return ResourceManager.GetString("DEFAULTPROPORTIONALFONTUL", resourceCulture);
            }
        }
        
        public static string DEFCAUSE1 {
            get {
                return ResourceManager.GetString("DEFCAUSE1", resourceCulture);
            }
        }
        
        public static string DEFCAUSE2 {
            get {
                return ResourceManager.GetString("DEFCAUSE2", resourceCulture);
            }
        }
        
        public static string DEFCAUSE3 {
            get {
                return ResourceManager.GetString("DEFCAUSE3", resourceCulture);
            }
        }
        
        public static string DEFCAUSE4 {
            get {
                return ResourceManager.GetString("DEFCAUSE4", resourceCulture);
            }
        }
        
        public static string DEFCAUSE5 {
            get {
                return ResourceManager.GetString("DEFCAUSE5", resourceCulture);
            }
        }
        
        public static string DEFERR2 {
            get {
                return ResourceManager.GetString("DEFERR2", resourceCulture);
            }
        }
        
        public static string DEFERR3 {
            get {
                return ResourceManager.GetString("DEFERR3", resourceCulture);
            }
        }
        
        public static string DEFERR4 {
            get {
                return ResourceManager.GetString("DEFERR4", resourceCulture);
            }
        }
        
        public static string DEFERR5 {
            get {
                return ResourceManager.GetString("DEFERR5", resourceCulture);
            }
        }
        
        public static string DEFPRINTFONT {
            get {
                return ResourceManager.GetString("DEFPRINTFONT", resourceCulture);
            }
        }
        
        public static string DEFPROPPRINTFONT {
            get {
                return ResourceManager.GetString("DEFPROPPRINTFONT", resourceCulture);
            }
        }
        
        public static string DEFSETTINGSPROPERTIES {
            get {
                return ResourceManager.GetString("DEFSETTINGSPROPERTIES", resourceCulture);
            }
        }
        
        public static string DEFVARFONT {
            get {
                return ResourceManager.GetString("DEFVARFONT", resourceCulture);
            }
        }
        
        public static string DELETECONLOCAL {
            get {
                return ResourceManager.GetString("DELETECONLOCAL", resourceCulture);
            }
        }
        
        public static string DELETECONSHARED {
            get {
                return ResourceManager.GetString("DELETECONSHARED", resourceCulture);
            }
        }
        
        public static string DELKEY {
            get {
                return ResourceManager.GetString("DELKEY", resourceCulture);
            }
        }
        
        public static string DEMOEXPIRED {
            get {
                return ResourceManager.GetString("DEMOEXPIRED", resourceCulture);
            }
        }
        
        public static string DEMONSTRATION {
            get {
                return ResourceManager.GetString("DEMONSTRATION", resourceCulture);
            }
        }
        
        public static string DESCRIPTIONFILEBLANK {
            get {
                return ResourceManager.GetString("DESCRIPTIONFILEBLANK", resourceCulture);
            }
        }
        
        public static string DESIGNER {
            get {
                return ResourceManager.GetString("DESIGNER", resourceCulture);
            }
        }
        
        public static string DESKTOP {
            get {
                return ResourceManager.GetString("DESKTOP", resourceCulture);
            }
        }
        
        public static string DEVICENAME {
            get {
                return ResourceManager.GetString("DEVICENAME", resourceCulture);
            }
        }
        
        public static string DISABLEDTEXT {
            get {
                return ResourceManager.GetString("DISABLEDTEXT", resourceCulture);
            }
        }
        
        public static string DISCONNECTED {
            get {
                return ResourceManager.GetString("DISCONNECTED", resourceCulture);
            }
        }
        
        public static string DISCONNECTTITLE {
            get {
                return ResourceManager.GetString("DISCONNECTTITLE", resourceCulture);
            }
        }
        
        public static string DISPLAYALREADYCONNECTED {
            get {
                return ResourceManager.GetString("DISPLAYALREADYCONNECTED", resourceCulture);
            }
        }
        
        public static string DISPLAYPROPERTIES {
            get {
                return ResourceManager.GetString("DISPLAYPROPERTIES", resourceCulture);
            }
        }
        
        public static string DISTRIBUTOR {
            get {
                return ResourceManager.GetString("DISTRIBUTOR", resourceCulture);
            }
        }
        
        public static string DIVIDEKEY {
            get {
                return ResourceManager.GetString("DIVIDEKEY", resourceCulture);
            }
        }
        
        public static string DLLBROWSEFILTER {
            get {
                return ResourceManager.GetString("DLLBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string DLLBROWSETITLE {
            get {
                return ResourceManager.GetString("DLLBROWSETITLE", resourceCulture);
            }
        }
        
        public static string DOWNKEY {
            get {
                return ResourceManager.GetString("DOWNKEY", resourceCulture);
            }
        }
        
        public static string DUPKEY {
            get {
                return ResourceManager.GetString("DUPKEY", resourceCulture);
            }
        }
        
        public static string DUPLICATEWEBSERVICE {
            get {
                return ResourceManager.GetString("DUPLICATEWEBSERVICE", resourceCulture);
            }
        }
        
        public static string DUPLICATEWEBSERVICEMESSAGE {
            get {
                return ResourceManager.GetString("DUPLICATEWEBSERVICEMESSAGE", resourceCulture);
            }
        }
        
        public static string DUPLICATEWEBSERVICEPARAMET {
            get {
                return ResourceManager.GetString("DUPLICATEWEBSERVICEPARAMET", resourceCulture);
            }
        }
        
        public static string DWCLOSEDESIGNER {
            get {
                return ResourceManager.GetString("DWCLOSEDESIGNER", resourceCulture);
            }
        }
        
        public static string EBCDICTRANSCODERFILECORRUP {
            get {
                return ResourceManager.GetString("EBCDICTRANSCODERFILECORRUP", resourceCulture);
            }
        }
        
        public static string EBCDICTRANSCODERFILENOTFOU {
            get {
                return ResourceManager.GetString("EBCDICTRANSCODERFILENOTFOU", resourceCulture);
            }
        }
        
        public static string ECP037 {
            get {
                return ResourceManager.GetString("ECP037", resourceCulture);
            }
        }
        
        public static string ECP1025 {
            get {
                return ResourceManager.GetString("ECP1025", resourceCulture);
            }
        }
        
        public static string ECP1026 {
            get {
                return ResourceManager.GetString("ECP1026", resourceCulture);
            }
        }
        
        public static string ECP1047 {
            get {
                return ResourceManager.GetString("ECP1047", resourceCulture);
            }
        }
        
        public static string ECP1097 {
            get {
                return ResourceManager.GetString("ECP1097", resourceCulture);
            }
        }
        
        public static string ECP1112 {
            get {
                return ResourceManager.GetString("ECP1112", resourceCulture);
            }
        }
        
        public static string ECP1122 {
            get {
                return ResourceManager.GetString("ECP1122", resourceCulture);
            }
        }
        
        public static string ECP1124 {
            get {
                return ResourceManager.GetString("ECP1124", resourceCulture);
            }
        }
        
        public static string ECP1130 {
            get {
                return ResourceManager.GetString("ECP1130", resourceCulture);
            }
        }
        
        public static string ECP1140 {
            get {
                return ResourceManager.GetString("ECP1140", resourceCulture);
            }
        }
        
        public static string ECP1141 {
            get {
                return ResourceManager.GetString("ECP1141", resourceCulture);
            }
        }
        
        public static string ECP1142 {
            get {
                return ResourceManager.GetString("ECP1142", resourceCulture);
            }
        }
        
        public static string ECP1143 {
            get {
                return ResourceManager.GetString("ECP1143", resourceCulture);
            }
        }
        
        public static string ECP1144 {
            get {
                return ResourceManager.GetString("ECP1144", resourceCulture);
            }
        }
        
        public static string ECP1145 {
            get {
                return ResourceManager.GetString("ECP1145", resourceCulture);
            }
        }
        
        public static string ECP1146 {
            get {
                return ResourceManager.GetString("ECP1146", resourceCulture);
            }
        }
        
        public static string ECP1147 {
            get {
                return ResourceManager.GetString("ECP1147", resourceCulture);
            }
        }
        
        public static string ECP1148 {
            get {
                return ResourceManager.GetString("ECP1148", resourceCulture);
            }
        }
        
        public static string ECP1149 {
            get {
                return ResourceManager.GetString("ECP1149", resourceCulture);
            }
        }
        
        public static string ECP1153 {
            get {
                return ResourceManager.GetString("ECP1153", resourceCulture);
            }
        }
        
        public static string ECP1154 {
            get {
                return ResourceManager.GetString("ECP1154", resourceCulture);
            }
        }
        
        public static string ECP1155 {
            get {
                return ResourceManager.GetString("ECP1155", resourceCulture);
            }
        }
        
        public static string ECP1160 {
            get {
                return ResourceManager.GetString("ECP1160", resourceCulture);
            }
        }
        
        public static string ECP12712 {
            get {
                return ResourceManager.GetString("ECP12712", resourceCulture);
            }
        }
        
        public static string ECP13488 {
            get {
                return ResourceManager.GetString("ECP13488", resourceCulture);
            }
        }
        
        public static string ECP1364 {
            get {
                return ResourceManager.GetString("ECP1364", resourceCulture);
            }
        }
        
        public static string ECP1371 {
            get {
                return ResourceManager.GetString("ECP1371", resourceCulture);
            }
        }
        
        public static string ECP1388 {
            get {
                return ResourceManager.GetString("ECP1388", resourceCulture);
            }
        }
        
        public static string ECP1390 {
            get {
                return ResourceManager.GetString("ECP1390", resourceCulture);
            }
        }
        
        public static string ECP1399 {
            get {
                return ResourceManager.GetString("ECP1399", resourceCulture);
            }
        }
        
        public static string ECP16804 {
            get {
                return ResourceManager.GetString("ECP16804", resourceCulture);
            }
        }
        
        public static string ECP256 {
            get {
                return ResourceManager.GetString("ECP256", resourceCulture);
            }
        }
        
        public static string ECP273 {
            get {
                return ResourceManager.GetString("ECP273", resourceCulture);
            }
        }
        
        public static string ECP277 {
            get {
                return ResourceManager.GetString("ECP277", resourceCulture);
            }
        }
        
        public static string ECP278 {
            get {
                return ResourceManager.GetString("ECP278", resourceCulture);
            }
        }
        
        public static string ECP280 {
            get {
                return ResourceManager.GetString("ECP280", resourceCulture);
            }
        }
        
        public static string ECP284 {
            get {
                return ResourceManager.GetString("ECP284", resourceCulture);
            }
        }
        
        public static string ECP285 {
            get {
                return ResourceManager.GetString("ECP285", resourceCulture);
            }
        }
        
        public static string ECP297 {
            get {
                return ResourceManager.GetString("ECP297", resourceCulture);
            }
        }
        
        public static string ECP420 {
            get {
                return ResourceManager.GetString("ECP420", resourceCulture);
            }
        }
        
        public static string ECP423 {
            get {
                return ResourceManager.GetString("ECP423", resourceCulture);
            }
        }
        
        public static string ECP424 {
            get {
                return ResourceManager.GetString("ECP424", resourceCulture);
            }
        }
        
        public static string ECP425 {
            get {
                return ResourceManager.GetString("ECP425", resourceCulture);
            }
        }
        
        public static string ECP4971 {
            get {
                return ResourceManager.GetString("ECP4971", resourceCulture);
            }
        }
        
        public static string ECP500 {
            get {
                return ResourceManager.GetString("ECP500", resourceCulture);
            }
        }
        
        public static string ECP838 {
            get {
                return ResourceManager.GetString("ECP838", resourceCulture);
            }
        }
        
        public static string ECP870 {
            get {
                return ResourceManager.GetString("ECP870", resourceCulture);
            }
        }
        
        public static string ECP871 {
            get {
                return ResourceManager.GetString("ECP871", resourceCulture);
            }
        }
        
        public static string ECP875 {
            get {
                return ResourceManager.GetString("ECP875", resourceCulture);
            }
        }
        
        public static string ECP880 {
            get {
                return ResourceManager.GetString("ECP880", resourceCulture);
            }
        }
        
        public static string ECP905 {
            get {
                return ResourceManager.GetString("ECP905", resourceCulture);
            }
        }
        
        public static string ECP924 {
            get {
                return ResourceManager.GetString("ECP924", resourceCulture);
            }
        }
        
        public static string ECP930 {
            get {
                return ResourceManager.GetString("ECP930", resourceCulture);
            }
        }
        
        public static string ECP933 {
            get {
                return ResourceManager.GetString("ECP933", resourceCulture);
            }
        }
        
        public static string ECP935 {
            get {
                return ResourceManager.GetString("ECP935", resourceCulture);
            }
        }
        
        public static string ECP937 {
            get {
                return ResourceManager.GetString("ECP937", resourceCulture);
            }
        }
        
        public static string ECP939 {
            get {
                return ResourceManager.GetString("ECP939", resourceCulture);
            }
        }
        
        public static string EDITFIELD {
            get {
                return ResourceManager.GetString("EDITFIELD", resourceCulture);
            }
        }
        
        public static string EDITMACROINDEBUGGER {
            get {
                return ResourceManager.GetString("EDITMACROINDEBUGGER", resourceCulture);
            }
        }
        
        public static string EDITOPTIONSTITLE {
            get {
                return ResourceManager.GetString("EDITOPTIONSTITLE", resourceCulture);
            }
        }
        
        public static string EHNAPPCDLLBLANK {
            get {
                return ResourceManager.GetString("EHNAPPCDLLBLANK", resourceCulture);
            }
        }
        
        public static string EMBEDDED {
            get {
                return ResourceManager.GetString("EMBEDDED", resourceCulture);
            }
        }
        
        public static string EMPTYMENU {
            get {
                return ResourceManager.GetString("EMPTYMENU", resourceCulture);
            }
        }
        
        public static string ENDKEY {
            get {
                return ResourceManager.GetString("ENDKEY", resourceCulture);
            }
        }
        
        public static string ENTER {
            get {
                return ResourceManager.GetString("ENTER", resourceCulture);
            }
        }
        
        public static string ENTERKEY {
            get {
                return ResourceManager.GetString("ENTERKEY", resourceCulture);
            }
        }
        
        public static string ERASEEOFKEY {
            get {
                return ResourceManager.GetString("ERASEEOFKEY", resourceCulture);
            }
        }
        
        public static string ERASEINPUTKEY {
            get {
                return ResourceManager.GetString("ERASEINPUTKEY", resourceCulture);
            }
        }
        
        public static string ERC21 {
            get {
                return ResourceManager.GetString("ERC21", resourceCulture);
            }
        }
        
        public static string ERC22 {
            get {
                return ResourceManager.GetString("ERC22", resourceCulture);
            }
        }
        
        public static string ERC23 {
            get {
                return ResourceManager.GetString("ERC23", resourceCulture);
            }
        }
        
        public static string ERCDATAERROR {
            get {
                return ResourceManager.GetString("ERCDATAERROR", resourceCulture);
            }
        }
        
        public static string ERCINVALIDFNC {
            get {
                return ResourceManager.GetString("ERCINVALIDFNC", resourceCulture);
            }
        }
        
        public static string ERCINVALIDPARM {
            get {
                return ResourceManager.GetString("ERCINVALIDPARM", resourceCulture);
            }
        }
        
        public static string ERCINVALIDPOS {
            get {
                return ResourceManager.GetString("ERCINVALIDPOS", resourceCulture);
            }
        }
        
        public static string ERCINVALIDPS {
            get {
                return ResourceManager.GetString("ERCINVALIDPS", resourceCulture);
            }
        }
        
        public static string ERCNOFUNCTION {
            get {
                return ResourceManager.GetString("ERCNOFUNCTION", resourceCulture);
            }
        }
        
        public static string ERCNORESOURCE {
            get {
                return ResourceManager.GetString("ERCNORESOURCE", resourceCulture);
            }
        }
        
        public static string ERCNOSESSION {
            get {
                return ResourceManager.GetString("ERCNOSESSION", resourceCulture);
            }
        }
        
        public static string ERCNOSTARTNOTIFY {
            get {
                return ResourceManager.GetString("ERCNOSTARTNOTIFY", resourceCulture);
            }
        }
        
        public static string ERCOK {
            get {
                return ResourceManager.GetString("ERCOK", resourceCulture);
            }
        }
        
        public static string ERCPSBUSY {
            get {
                return ResourceManager.GetString("ERCPSBUSY", resourceCulture);
            }
        }
        
        public static string ERCPSOTHER {
            get {
                return ResourceManager.GetString("ERCPSOTHER", resourceCulture);
            }
        }
        
        public static string ERCSYSTEMERROR {
            get {
                return ResourceManager.GetString("ERCSYSTEMERROR", resourceCulture);
            }
        }
        
        public static string ERRCODES {
            get {
                return ResourceManager.GetString("ERRCODES", resourceCulture);
            }
        }
        
        public static string ERRMARKER {
            get {
                return ResourceManager.GetString("ERRMARKER", resourceCulture);
            }
        }
        
        public static string ErrorCallingExitProgram {
            get {
                return ResourceManager.GetString("ErrorCallingExitProgram", resourceCulture);
            }
        }
        
        public static string ERRORMSG {
            get {
                return ResourceManager.GetString("ERRORMSG", resourceCulture);
            }
        }
        
        public static string ESCKEY {
            get {
                return ResourceManager.GetString("ESCKEY", resourceCulture);
            }
        }
        
        public static string EVALUATION {
            get {
                return ResourceManager.GetString("EVALUATION", resourceCulture);
            }
        }
        
        public static string EVALUATIONEDITION {
            get {
                return ResourceManager.GetString("EVALUATIONEDITION", resourceCulture);
            }
        }
        
        public static string EventTookTooLong {
            get {
                return ResourceManager.GetString("EventTookTooLong", resourceCulture);
            }
        }
        
        public static string EXCLAMATION {
            get {
                return ResourceManager.GetString("EXCLAMATION", resourceCulture);
            }
        }
        
        public static string EXECFAIL {
            get {
                return ResourceManager.GetString("EXECFAIL", resourceCulture);
            }
        }
        
        public static string EXECUTEKEY {
            get {
                return ResourceManager.GetString("EXECUTEKEY", resourceCulture);
            }
        }
        
        public static string EXEMACS {
            get {
                return ResourceManager.GetString("EXEMACS", resourceCulture);
            }
        }
        
        public static string EXERROR0 {
            get {
                return ResourceManager.GetString("EXERROR0", resourceCulture);
            }
        }
        
        public static string EXERROR10 {
            get {
                return ResourceManager.GetString("EXERROR10", resourceCulture);
            }
        }
        
        public static string EXERROR11 {
            get {
                return ResourceManager.GetString("EXERROR11", resourceCulture);
            }
        }
        
        public static string EXERROR12 {
            get {
                return ResourceManager.GetString("EXERROR12", resourceCulture);
            }
        }
        
        public static string EXERROR13 {
            get {
                return ResourceManager.GetString("EXERROR13", resourceCulture);
            }
        }
        
        public static string EXERROR14 {
            get {
                return ResourceManager.GetString("EXERROR14", resourceCulture);
            }
        }
        
        public static string EXERROR15 {
            get {
                return ResourceManager.GetString("EXERROR15", resourceCulture);
            }
        }
        
        public static string EXERROR16 {
            get {
                return ResourceManager.GetString("EXERROR16", resourceCulture);
            }
        }
        
        public static string EXERROR19 {
            get {
                return ResourceManager.GetString("EXERROR19", resourceCulture);
            }
        }
        
        public static string EXERROR2 {
            get {
                return ResourceManager.GetString("EXERROR2", resourceCulture);
            }
        }
        
        public static string EXERROR20 {
            get {
                return ResourceManager.GetString("EXERROR20", resourceCulture);
            }
        }
        
        public static string EXERROR21 {
            get {
                return ResourceManager.GetString("EXERROR21", resourceCulture);
            }
        }
        
        public static string EXERROR26 {
            get {
                return ResourceManager.GetString("EXERROR26", resourceCulture);
            }
        }
        
        public static string EXERROR27 {
            get {
                return ResourceManager.GetString("EXERROR27", resourceCulture);
            }
        }
        
        public static string EXERROR28 {
            get {
                return ResourceManager.GetString("EXERROR28", resourceCulture);
            }
        }
        
        public static string EXERROR29 {
            get {
                return ResourceManager.GetString("EXERROR29", resourceCulture);
            }
        }
        
        public static string EXERROR3 {
            get {
                return ResourceManager.GetString("EXERROR3", resourceCulture);
            }
        }
        
        public static string EXERROR30 {
            get {
                return ResourceManager.GetString("EXERROR30", resourceCulture);
            }
        }
        
        public static string EXERROR31 {
            get {
                return ResourceManager.GetString("EXERROR31", resourceCulture);
            }
        }
        
        public static string EXERROR32 {
            get {
                return ResourceManager.GetString("EXERROR32", resourceCulture);
            }
        }
        
        public static string EXERROR5 {
            get {
                return ResourceManager.GetString("EXERROR5", resourceCulture);
            }
        }
        
        public static string EXERROR6 {
            get {
                return ResourceManager.GetString("EXERROR6", resourceCulture);
            }
        }
        
        public static string EXERROR8 {
            get {
                return ResourceManager.GetString("EXERROR8", resourceCulture);
            }
        }
        
        public static string EXERRORN {
            get {
                return ResourceManager.GetString("EXERRORN", resourceCulture);
            }
        }
        
        public static string EXIT {
            get {
                return ResourceManager.GetString("EXIT", resourceCulture);
            }
        }
        
        public static string EXITALLTITLE {
            get {
                return ResourceManager.GetString("EXITALLTITLE", resourceCulture);
            }
        }
        
        public static string EXITHELP {
            get {
                return ResourceManager.GetString("EXITHELP", resourceCulture);
            }
        }
        
        public static string EXITTITLE {
            get {
                return ResourceManager.GetString("EXITTITLE", resourceCulture);
            }
        }
        
        public static string ExpirationDateReached {
            get {
                return ResourceManager.GetString("ExpirationDateReached", resourceCulture);
            }
        }
        
        public static string EXPIREPERIOD {
            get {
                return ResourceManager.GetString("EXPIREPERIOD", resourceCulture);
            }
        }
        
        public static string EXSELKEY {
            get {
                return ResourceManager.GetString("EXSELKEY", resourceCulture);
            }
        }
        
        public static string EXTENDEDHELP {
            get {
                return ResourceManager.GetString("EXTENDEDHELP", resourceCulture);
            }
        }
        
        public static string F10KEY {
            get {
                return ResourceManager.GetString("F10KEY", resourceCulture);
            }
        }
        
        public static string F11KEY {
            get {
                return ResourceManager.GetString("F11KEY", resourceCulture);
            }
        }
        
        public static string F12KEY {
            get {
                return ResourceManager.GetString("F12KEY", resourceCulture);
            }
        }
        
        public static string F13KEY {
            get {
                return ResourceManager.GetString("F13KEY", resourceCulture);
            }
        }
        
        public static string F14KEY {
            get {
                return ResourceManager.GetString("F14KEY", resourceCulture);
            }
        }
        
        public static string F15KEY {
            get {
                return ResourceManager.GetString("F15KEY", resourceCulture);
            }
        }
        
        public static string F16KEY {
            get {
                return ResourceManager.GetString("F16KEY", resourceCulture);
            }
        }
        
        public static string F17KEY {
            get {
                return ResourceManager.GetString("F17KEY", resourceCulture);
            }
        }
        
        public static string F18KEY {
            get {
                return ResourceManager.GetString("F18KEY", resourceCulture);
            }
        }
        
        public static string F19KEY {
            get {
                return ResourceManager.GetString("F19KEY", resourceCulture);
            }
        }
        
        public static string F1KEY {
            get {
                return ResourceManager.GetString("F1KEY", resourceCulture);
            }
        }
        
        public static string F20KEY {
            get {
                return ResourceManager.GetString("F20KEY", resourceCulture);
            }
        }
        
        public static string F21KEY {
            get {
                return ResourceManager.GetString("F21KEY", resourceCulture);
            }
        }
        
        public static string F22KEY {
            get {
                return ResourceManager.GetString("F22KEY", resourceCulture);
            }
        }
        
        public static string F23KEY {
            get {
                return ResourceManager.GetString("F23KEY", resourceCulture);
            }
        }
        
        public static string F24KEY {
            get {
                return ResourceManager.GetString("F24KEY", resourceCulture);
            }
        }
        
        public static string F2KEY {
            get {
                return ResourceManager.GetString("F2KEY", resourceCulture);
            }
        }
        
        public static string F3KEY {
            get {
                return ResourceManager.GetString("F3KEY", resourceCulture);
            }
        }
        
        public static string F4KEY {
            get {
                return ResourceManager.GetString("F4KEY", resourceCulture);
            }
        }
        
        public static string F5KEY {
            get {
                return ResourceManager.GetString("F5KEY", resourceCulture);
            }
        }
        
        public static string F6KEY {
            get {
                return ResourceManager.GetString("F6KEY", resourceCulture);
            }
        }
        
        public static string F7KEY {
            get {
                return ResourceManager.GetString("F7KEY", resourceCulture);
            }
        }
        
        public static string F8KEY {
            get {
                return ResourceManager.GetString("F8KEY", resourceCulture);
            }
        }
        
        public static string F9KEY {
            get {
                return ResourceManager.GetString("F9KEY", resourceCulture);
            }
        }
        
        public static string FALSE {
            get {
                return ResourceManager.GetString("FALSE", resourceCulture);
            }
        }
        
        public static string FIELDEXITKEY {
            get {
                return ResourceManager.GetString("FIELDEXITKEY", resourceCulture);
            }
        }
        
        public static string FIELDMARKKEY {
            get {
                return ResourceManager.GetString("FIELDMARKKEY", resourceCulture);
            }
        }
        
        public static string FIELDMINUSKEY {
            get {
                return ResourceManager.GetString("FIELDMINUSKEY", resourceCulture);
            }
        }
        
        public static string FIELDPLUSKEY {
            get {
                return ResourceManager.GetString("FIELDPLUSKEY", resourceCulture);
            }
        }
        
        public static string FILEERROR100 {
            get {
                return ResourceManager.GetString("FILEERROR100", resourceCulture);
            }
        }
        
        public static string FILEERROR101 {
            get {
                return ResourceManager.GetString("FILEERROR101", resourceCulture);
            }
        }
        
        public static string FILEERROR102 {
            get {
                return ResourceManager.GetString("FILEERROR102", resourceCulture);
            }
        }
        
        public static string FILEERROR103 {
            get {
                return ResourceManager.GetString("FILEERROR103", resourceCulture);
            }
        }
        
        public static string FILEERROR104 {
            get {
                return ResourceManager.GetString("FILEERROR104", resourceCulture);
            }
        }
        
        public static string FILEERROR105 {
            get {
                return ResourceManager.GetString("FILEERROR105", resourceCulture);
            }
        }
        
        public static string FILEERROR106 {
            get {
                return ResourceManager.GetString("FILEERROR106", resourceCulture);
            }
        }
        
        public static string FILEERROR107 {
            get {
                return ResourceManager.GetString("FILEERROR107", resourceCulture);
            }
        }
        
        public static string FILEERROR108 {
            get {
                return ResourceManager.GetString("FILEERROR108", resourceCulture);
            }
        }
        
        public static string FILEERROR109 {
            get {
                return ResourceManager.GetString("FILEERROR109", resourceCulture);
            }
        }
        
        public static string FILEERROR110 {
            get {
                return ResourceManager.GetString("FILEERROR110", resourceCulture);
            }
        }
        
        public static string FILEERRORN {
            get {
                return ResourceManager.GetString("FILEERRORN", resourceCulture);
            }
        }
        
        public static string FILETRANSFEREDITION {
            get {
                return ResourceManager.GetString("FILETRANSFEREDITION", resourceCulture);
            }
        }
        
        public static string FILETYPEBLANK {
            get {
                return ResourceManager.GetString("FILETYPEBLANK", resourceCulture);
            }
        }
        
        public static string FILTER {
            get {
                return ResourceManager.GetString("FILTER", resourceCulture);
            }
        }
        
        public static string FILTERLOCKED {
            get {
                return ResourceManager.GetString("FILTERLOCKED", resourceCulture);
            }
        }
        
        public static string FINISHBUTTON {
            get {
                return ResourceManager.GetString("FINISHBUTTON", resourceCulture);
            }
        }
        
        public static string FIXED {
            get {
                return ResourceManager.GetString("FIXED", resourceCulture);
            }
        }
        
        public static string FIXEDINPUT {
            get {
                return ResourceManager.GetString("FIXEDINPUT", resourceCulture);
            }
        }
        
        public static string FIXEDPROTECTED {
            get {
                return ResourceManager.GetString("FIXEDPROTECTED", resourceCulture);
            }
        }
        
        public static string FLDCHOICE {
            get {
                return ResourceManager.GetString("FLDCHOICE", resourceCulture);
            }
        }
        
        public static string FLDMARKER {
            get {
                return ResourceManager.GetString("FLDMARKER", resourceCulture);
            }
        }
        
        public static string FLDPROMPT {
            get {
                return ResourceManager.GetString("FLDPROMPT", resourceCulture);
            }
        }
        
        public static string FNCKEY {
            get {
                return ResourceManager.GetString("FNCKEY", resourceCulture);
            }
        }
        
        public static string FOLDERBLANK {
            get {
                return ResourceManager.GetString("FOLDERBLANK", resourceCulture);
            }
        }
        
        public static string FontSizeTooBig {
            get {
                return ResourceManager.GetString("FontSizeTooBig", resourceCulture);
            }
        }
        
        public static string FORFUNCTION {
            get {
                return ResourceManager.GetString("FORFUNCTION", resourceCulture);
            }
        }
        
        public static string FORM {
            get {
                return ResourceManager.GetString("FORM", resourceCulture);
            }
        }
        
        public static string FTP {
            get {
                return ResourceManager.GetString("FTP", resourceCulture);
            }
        }
        
        public static string FTPABANDONCHANGES {
            get {
                return ResourceManager.GetString("FTPABANDONCHANGES", resourceCulture);
            }
        }
        
        public static string FTPALREADYCONNECTED {
            get {
                return ResourceManager.GetString("FTPALREADYCONNECTED", resourceCulture);
            }
        }
        
        public static string FTPCHANGEFOLDERFAIL {
            get {
                return ResourceManager.GetString("FTPCHANGEFOLDERFAIL", resourceCulture);
            }
        }
        
        public static string FTPCONNECTFAIL {
            get {
                return ResourceManager.GetString("FTPCONNECTFAIL", resourceCulture);
            }
        }
        
        public static string FTPCREATEFOLDERFAIL {
            get {
                return ResourceManager.GetString("FTPCREATEFOLDERFAIL", resourceCulture);
            }
        }
        
        public static string FTPCREATELIBRARYFAIL {
            get {
                return ResourceManager.GetString("FTPCREATELIBRARYFAIL", resourceCulture);
            }
        }
        
        public static string FTPDELETEFAIL {
            get {
                return ResourceManager.GetString("FTPDELETEFAIL", resourceCulture);
            }
        }
        
        public static string FTPDOWNLOADFAIL {
            get {
                return ResourceManager.GetString("FTPDOWNLOADFAIL", resourceCulture);
            }
        }
        
        public static string FTPGETFAIL {
            get {
                return ResourceManager.GetString("FTPGETFAIL", resourceCulture);
            }
        }
        
        public static string FTPNEWFILEFAIL {
            get {
                return ResourceManager.GetString("FTPNEWFILEFAIL", resourceCulture);
            }
        }
        
        public static string FTPNEWFOLDERFAIL {
            get {
                return ResourceManager.GetString("FTPNEWFOLDERFAIL", resourceCulture);
            }
        }
        
        public static string FTPNEWLIBRARYFAIL {
            get {
                return ResourceManager.GetString("FTPNEWLIBRARYFAIL", resourceCulture);
            }
        }
        
        public static string FTPNEWMEMBERFAIL {
            get {
                return ResourceManager.GetString("FTPNEWMEMBERFAIL", resourceCulture);
            }
        }
        
        public static string FTPPUTFAIL {
            get {
                return ResourceManager.GetString("FTPPUTFAIL", resourceCulture);
            }
        }
        
        public static string FTPQUOTEERROR {
            get {
                return ResourceManager.GetString("FTPQUOTEERROR", resourceCulture);
            }
        }
        
        public static string FTPQUOTEFAIL {
            get {
                return ResourceManager.GetString("FTPQUOTEFAIL", resourceCulture);
            }
        }
        
        public static string FTPRENAMEFAIL {
            get {
                return ResourceManager.GetString("FTPRENAMEFAIL", resourceCulture);
            }
        }
        
        public static string FTPSERVERERROR {
            get {
                return ResourceManager.GetString("FTPSERVERERROR", resourceCulture);
            }
        }
        
        public static string FTPSETTINGSTITLE {
            get {
                return ResourceManager.GetString("FTPSETTINGSTITLE", resourceCulture);
            }
        }
    }
}
