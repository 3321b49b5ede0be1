namespace ixrinia.Resources {
    public partial class ResourceStrings {
        
        public static string RPCINVALIDSTARTREQUESTID {
            get {
                return ResourceManager.GetString("RPCINVALIDSTARTREQUESTID", resourceCulture);
            }
        }
        
        public static string RPCINVALIDSTARTSERVERREQ {
            get {
                return ResourceManager.GetString("RPCINVALIDSTARTSERVERREQ", resourceCulture);
            }
        }
        
        public static string RPCINVALIDUSERID {
            get {
                return ResourceManager.GetString("RPCINVALIDUSERID", resourceCulture);
            }
        }
        
        public static string RPCINVALIDVERSION {
            get {
                return ResourceManager.GetString("RPCINVALIDVERSION", resourceCulture);
            }
        }
        
        public static string RPCLIMITEDUSER {
            get {
                return ResourceManager.GetString("RPCLIMITEDUSER", resourceCulture);
            }
        }
        
        public static string RPCNLVNOINSTALL {
            get {
                return ResourceManager.GetString("RPCNLVNOINSTALL", resourceCulture);
            }
        }
        
        public static string RPCPASSWORDEXPIRED {
            get {
                return ResourceManager.GetString("RPCPASSWORDEXPIRED", resourceCulture);
            }
        }
        
        public static string RPCPROCESSEXITERR {
            get {
                return ResourceManager.GetString("RPCPROCESSEXITERR", resourceCulture);
            }
        }
        
        public static string RPCPROFILEREVOKED {
            get {
                return ResourceManager.GetString("RPCPROFILEREVOKED", resourceCulture);
            }
        }
        
        public static string RPCREDEFINITION {
            get {
                return ResourceManager.GetString("RPCREDEFINITION", resourceCulture);
            }
        }
        
        public static string RPCREQDENIED {
            get {
                return ResourceManager.GetString("RPCREQDENIED", resourceCulture);
            }
        }
        
        public static string RPCRETRIEVEPRODCUTERR {
            get {
                return ResourceManager.GetString("RPCRETRIEVEPRODCUTERR", resourceCulture);
            }
        }
        
        public static string RPCUNABLETOPROCESSREQ {
            get {
                return ResourceManager.GetString("RPCUNABLETOPROCESSREQ", resourceCulture);
            }
        }
        
        public static string RPCUNABLETORESOLVE {
            get {
                return ResourceManager.GetString("RPCUNABLETORESOLVE", resourceCulture);
            }
        }
        
        public static string RPCUNKNOWNSERVERRESPONSE {
            get {
                return ResourceManager.GetString("RPCUNKNOWNSERVERRESPONSE", resourceCulture);
            }
        }
        
        public static string RPCUNKNOWNSTARTJOBRESPONSE {
            get {
                return ResourceManager.GetString("RPCUNKNOWNSTARTJOBRESPONSE", resourceCulture);
            }
        }
        
        public static string RPCUSERIDREVOKED {
            get {
                return ResourceManager.GetString("RPCUSERIDREVOKED", resourceCulture);
            }
        }
        
        public static string RPCUSERIDUNKNOWN {
            get {
                return ResourceManager.GetString("RPCUSERIDUNKNOWN", resourceCulture);
            }
        }
        
        public static string RULESDESC {
            get {
                return ResourceManager.GetString("RULESDESC", resourceCulture);
            }
        }
        
        public static string RUNCHKSID {
            get {
                return ResourceManager.GetString("RUNCHKSID", resourceCulture);
            }
        }
        
        public static string RUNMACRO {
            get {
                return ResourceManager.GetString("RUNMACRO", resourceCulture);
            }
        }
        
        public static string S_CHOICES {
            get {
                return ResourceManager.GetString("S_CHOICES", resourceCulture);
            }
        }
        
        public static string S_EX_IGNOREUNDERLINE {
            get {
                return ResourceManager.GetString("S_EX_IGNOREUNDERLINE", resourceCulture);
            }
        }
        
        public static string S_MARKERS {
            get {
                return ResourceManager.GetString("S_MARKERS", resourceCulture);
            }
        }
        
        public static string S_OUTBDRS {
            get {
                return ResourceManager.GetString("S_OUTBDRS", resourceCulture);
            }
        }
        
        public static string S_SCRINFO {
            get {
                return ResourceManager.GetString("S_SCRINFO", resourceCulture);
            }
        }
        
        public static string S_SUBOPTS {
            get {
                return ResourceManager.GetString("S_SUBOPTS", resourceCulture);
            }
        }
        
        public static string S_TITLE {
            get {
                return ResourceManager.GetString("S_TITLE", resourceCulture);
            }
        }
        
        public static string SAVEAS {
            get {
                return ResourceManager.GetString("SAVEAS", resourceCulture);
            }
        }
        
        public static string SAVEASMENUITEM {
            get {
                return ResourceManager.GetString("SAVEASMENUITEM", resourceCulture);
            }
        }
        
        public static string SAVEDEFSCR {
            get {
                return ResourceManager.GetString("SAVEDEFSCR", resourceCulture);
            }
        }
        
        public static string SAVEDESC {
            get {
                return ResourceManager.GetString("SAVEDESC", resourceCulture);
            }
        }
        
        public static string SAVEFILTER {
            get {
                return ResourceManager.GetString("SAVEFILTER", resourceCulture);
            }
        }
        
        public static string SAVESCRNL {
            get {
                return ResourceManager.GetString("SAVESCRNL", resourceCulture);
            }
        }
        
        public static string SAVETITLE {
            get {
                return ResourceManager.GetString("SAVETITLE", resourceCulture);
            }
        }
        
        public static string SCREEN {
            get {
                return ResourceManager.GetString("SCREEN", resourceCulture);
            }
        }
        
        public static string SCREENINFO {
            get {
                return ResourceManager.GetString("SCREENINFO", resourceCulture);
            }
        }
        
        public static string SCREENSAVED {
            get {
                return ResourceManager.GetString("SCREENSAVED", resourceCulture);
            }
        }
        
        public static string SCRIPTABORTED {
            get {
                return ResourceManager.GetString("SCRIPTABORTED", resourceCulture);
            }
        }
        
        public static string SCRIPTERROR {
            get {
                return ResourceManager.GetString("SCRIPTERROR", resourceCulture);
            }
        }
        
        public static string SCRIPTERRORABORT {
            get {
                return ResourceManager.GetString("SCRIPTERRORABORT", resourceCulture);
            }
        }
        
        public static string SCRIPTERRORCONTINUE {
            get {
                return ResourceManager.GetString("SCRIPTERRORCONTINUE", resourceCulture);
            }
        }
        
        public static string SCRIPTERRORFIX {
            get {
                return ResourceManager.GetString("SCRIPTERRORFIX", resourceCulture);
            }
        }
        
        public static string SCRIPTERRORTITLE {
            get {
                return ResourceManager.GetString("SCRIPTERRORTITLE", resourceCulture);
            }
        }
        
        public static string SCRIPTLABEL {
            get {
                return ResourceManager.GetString("SCRIPTLABEL", resourceCulture);
            }
        }
        
        public static string SCRIPTNOTALLOWED {
            get {
                return ResourceManager.GetString("SCRIPTNOTALLOWED", resourceCulture);
            }
        }
        
        public static string SCRIPTUNKNOWNNAME {
            get {
                return ResourceManager.GetString("SCRIPTUNKNOWNNAME", resourceCulture);
            }
        }
        
        public static string SCRLOCKED {
            get {
                return ResourceManager.GetString("SCRLOCKED", resourceCulture);
            }
        }
        
        public static string SCROLLBACK {
            get {
                return ResourceManager.GetString("SCROLLBACK", resourceCulture);
            }
        }
        
        public static string SCROLLBARS {
            get {
                return ResourceManager.GetString("SCROLLBARS", resourceCulture);
            }
        }
        
        public static string SCROLLFORWARD {
            get {
                return ResourceManager.GetString("SCROLLFORWARD", resourceCulture);
            }
        }
        
        public static string SCROLLKEY {
            get {
                return ResourceManager.GetString("SCROLLKEY", resourceCulture);
            }
        }
        
        public static string SCSPRINTFILEBLANK {
            get {
                return ResourceManager.GetString("SCSPRINTFILEBLANK", resourceCulture);
            }
        }
        
        public static string SCSPRINTINVALIDMARGIN {
            get {
                return ResourceManager.GetString("SCSPRINTINVALIDMARGIN", resourceCulture);
            }
        }
        
        public static string SCSPRINTINVALIDMEASUREMENT {
            get {
                return ResourceManager.GetString("SCSPRINTINVALIDMEASUREMENT", resourceCulture);
            }
        }
        
        public static string SCSPRINTINVALIDNUMBER {
            get {
                return ResourceManager.GetString("SCSPRINTINVALIDNUMBER", resourceCulture);
            }
        }
        
        public static string SCSPRINTMEASUREMENTERR {
            get {
                return ResourceManager.GetString("SCSPRINTMEASUREMENTERR", resourceCulture);
            }
        }
        
        public static string SELECT {
            get {
                return ResourceManager.GetString("SELECT", resourceCulture);
            }
        }
        
        public static string SELECTKEY {
            get {
                return ResourceManager.GetString("SELECTKEY", resourceCulture);
            }
        }
        
        public static string SendStringTooLong {
            get {
                return ResourceManager.GetString("SendStringTooLong", resourceCulture);
            }
        }
        
        public static string SERIALNO {
            get {
                return ResourceManager.GetString("SERIALNO", resourceCulture);
            }
        }
        
        public static string SERIALNOBLANK {
            get {
                return ResourceManager.GetString("SERIALNOBLANK", resourceCulture);
            }
        }
        
        public static string SHIFTALTKEY {
            get {
                return ResourceManager.GetString("SHIFTALTKEY", resourceCulture);
            }
        }
        
        public static string SHIFTCTRLALTKEY {
            get {
                return ResourceManager.GetString("SHIFTCTRLALTKEY", resourceCulture);
            }
        }
        
        public static string SHIFTCTRLKEY {
            get {
                return ResourceManager.GetString("SHIFTCTRLKEY", resourceCulture);
            }
        }
        
        public static string SHIFTKEY {
            get {
                return ResourceManager.GetString("SHIFTKEY", resourceCulture);
            }
        }
        
        public static string SHIFTPLUS {
            get {
                return ResourceManager.GetString("SHIFTPLUS", resourceCulture);
            }
        }
        
        public static string SID0LENSCRID {
            get {
                return ResourceManager.GetString("SID0LENSCRID", resourceCulture);
            }
        }
        
        public static string SIDADDPSREC {
            get {
                return ResourceManager.GetString("SIDADDPSREC", resourceCulture);
            }
        }
        
        public static string SIDADDSCRINFO {
            get {
                return ResourceManager.GetString("SIDADDSCRINFO", resourceCulture);
            }
        }
        
        public static string SIDBACKEDUP {
            get {
                return ResourceManager.GetString("SIDBACKEDUP", resourceCulture);
            }
        }
        
        public static string SIDBROWSEFILTER {
            get {
                return ResourceManager.GetString("SIDBROWSEFILTER", resourceCulture);
            }
        }
        
        public static string SIDBROWSETITLE {
            get {
                return ResourceManager.GetString("SIDBROWSETITLE", resourceCulture);
            }
        }
        
        public static string SIDCLOSER {
            get {
                return ResourceManager.GetString("SIDCLOSER", resourceCulture);
            }
        }
        
        public static string SIDCLOSESR {
            get {
                return ResourceManager.GetString("SIDCLOSESR", resourceCulture);
            }
        }
        
        public static string SIDCLOSEUR {
            get {
                return ResourceManager.GetString("SIDCLOSEUR", resourceCulture);
            }
        }
        
        public static string SIDCONNRECLEN {
            get {
                return ResourceManager.GetString("SIDCONNRECLEN", resourceCulture);
            }
        }
        
        public static string SIDCONVERSIONERROR {
            get {
                return ResourceManager.GetString("SIDCONVERSIONERROR", resourceCulture);
            }
        }
        
        public static string SIDCRENEWUR {
            get {
                return ResourceManager.GetString("SIDCRENEWUR", resourceCulture);
            }
        }
        
        public static string SIDDBERR {
            get {
                return ResourceManager.GetString("SIDDBERR", resourceCulture);
            }
        }
        
        public static string SIDDELBORDER {
            get {
                return ResourceManager.GetString("SIDDELBORDER", resourceCulture);
            }
        }
        
        public static string SIDDELCATREC {
            get {
                return ResourceManager.GetString("SIDDELCATREC", resourceCulture);
            }
        }
        
        public static string SIDDELCHK {
            get {
                return ResourceManager.GetString("SIDDELCHK", resourceCulture);
            }
        }
        
        public static string SIDDELCHKFDREC {
            get {
                return ResourceManager.GetString("SIDDELCHKFDREC", resourceCulture);
            }
        }
        
        public static string SIDDELCONN {
            get {
                return ResourceManager.GetString("SIDDELCONN", resourceCulture);
            }
        }
        
        public static string SIDDELFILTER {
            get {
                return ResourceManager.GetString("SIDDELFILTER", resourceCulture);
            }
        }
        
        public static string SIDDELGENREC {
            get {
                return ResourceManager.GetString("SIDDELGENREC", resourceCulture);
            }
        }
        
        public static string SIDDELKEYREC {
            get {
                return ResourceManager.GetString("SIDDELKEYREC", resourceCulture);
            }
        }
        
        public static string SIDDELOLDACT {
            get {
                return ResourceManager.GetString("SIDDELOLDACT", resourceCulture);
            }
        }
        
        public static string SIDDELOLDMAC {
            get {
                return ResourceManager.GetString("SIDDELOLDMAC", resourceCulture);
            }
        }
        
        public static string SIDDELPOLREC {
            get {
                return ResourceManager.GetString("SIDDELPOLREC", resourceCulture);
            }
        }
        
        public static string SIDDELSCRRECDRR {
            get {
                return ResourceManager.GetString("SIDDELSCRRECDRR", resourceCulture);
            }
        }
        
        public static string SIDDELSUBMK {
            get {
                return ResourceManager.GetString("SIDDELSUBMK", resourceCulture);
            }
        }
        
        public static string SIDDELSUBREC {
            get {
                return ResourceManager.GetString("SIDDELSUBREC", resourceCulture);
            }
        }
        
        public static string SIDDRRNOTEXIST {
            get {
                return ResourceManager.GetString("SIDDRRNOTEXIST", resourceCulture);
            }
        }
        
        public static string SIDDRROUTSYNC {
            get {
                return ResourceManager.GetString("SIDDRROUTSYNC", resourceCulture);
            }
        }
        
        public static string SIDERROR {
            get {
                return ResourceManager.GetString("SIDERROR", resourceCulture);
            }
        }
        
        public static string SIDFINDCATREC {
            get {
                return ResourceManager.GetString("SIDFINDCATREC", resourceCulture);
            }
        }
        
        public static string SIDFINDCHKFDREC {
            get {
                return ResourceManager.GetString("SIDFINDCHKFDREC", resourceCulture);
            }
        }
        
        public static string SIDFINDCOMREC {
            get {
                return ResourceManager.GetString("SIDFINDCOMREC", resourceCulture);
            }
        }
        
        public static string SIDFINDEXIMAC {
            get {
                return ResourceManager.GetString("SIDFINDEXIMAC", resourceCulture);
            }
        }
        
        public static string SIDFINDGENREC {
            get {
                return ResourceManager.GetString("SIDFINDGENREC", resourceCulture);
            }
        }
        
        public static string SIDFINDID {
            get {
                return ResourceManager.GetString("SIDFINDID", resourceCulture);
            }
        }
        
        public static string SIDFINDMAC {
            get {
                return ResourceManager.GetString("SIDFINDMAC", resourceCulture);
            }
        }
        
        public static string SIDFINDPROPREC {
            get {
                return ResourceManager.GetString("SIDFINDPROPREC", resourceCulture);
            }
        }
        
        public static string SIDFINDPSREC {
            get {
                return ResourceManager.GetString("SIDFINDPSREC", resourceCulture);
            }
        }
        
        public static string SIDFINDSCRPROP {
            get {
                return ResourceManager.GetString("SIDFINDSCRPROP", resourceCulture);
            }
        }
        
        public static string SIDFINDSSYNCREC {
            get {
                return ResourceManager.GetString("SIDFINDSSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDFINDSUBREC {
            get {
                return ResourceManager.GetString("SIDFINDSUBREC", resourceCulture);
            }
        }
        
        public static string SIDFINDUSYNCREC {
            get {
                return ResourceManager.GetString("SIDFINDUSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDGWTMACLEN {
            get {
                return ResourceManager.GetString("SIDGWTMACLEN", resourceCulture);
            }
        }
        
        public static string SIDHOSTSCREENHASNOSCRNID {
            get {
                return ResourceManager.GetString("SIDHOSTSCREENHASNOSCRNID", resourceCulture);
            }
        }
        
        public static string SIDINSIDREC {
            get {
                return ResourceManager.GetString("SIDINSIDREC", resourceCulture);
            }
        }
        
        public static string SIDINSMACREC {
            get {
                return ResourceManager.GetString("SIDINSMACREC", resourceCulture);
            }
        }
        
        public static string SIDINSPSREC {
            get {
                return ResourceManager.GetString("SIDINSPSREC", resourceCulture);
            }
        }
        
        public static string SIDINSSCRPROPREC {
            get {
                return ResourceManager.GetString("SIDINSSCRPROPREC", resourceCulture);
            }
        }
        
        public static string SIDINSSSYNCREC {
            get {
                return ResourceManager.GetString("SIDINSSSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDINSUSYNCREC {
            get {
                return ResourceManager.GetString("SIDINSUSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDLOADCATREC {
            get {
                return ResourceManager.GetString("SIDLOADCATREC", resourceCulture);
            }
        }
        
        public static string SIDLOADCHKFDREC {
            get {
                return ResourceManager.GetString("SIDLOADCHKFDREC", resourceCulture);
            }
        }
        
        public static string SIDLOADCOMREC {
            get {
                return ResourceManager.GetString("SIDLOADCOMREC", resourceCulture);
            }
        }
        
        public static string SIDLOADGENREC {
            get {
                return ResourceManager.GetString("SIDLOADGENREC", resourceCulture);
            }
        }
        
        public static string SIDLOADPOLREC {
            get {
                return ResourceManager.GetString("SIDLOADPOLREC", resourceCulture);
            }
        }
        
        public static string SIDLOADSCRREC {
            get {
                return ResourceManager.GetString("SIDLOADSCRREC", resourceCulture);
            }
        }
        
        public static string SIDLOADSUBREC {
            get {
                return ResourceManager.GetString("SIDLOADSUBREC", resourceCulture);
            }
        }
        
        public static string SIDOPENR {
            get {
                return ResourceManager.GetString("SIDOPENR", resourceCulture);
            }
        }
        
        public static string SIDOPENUR {
            get {
                return ResourceManager.GetString("SIDOPENUR", resourceCulture);
            }
        }
        
        public static string SIDREADBORDER {
            get {
                return ResourceManager.GetString("SIDREADBORDER", resourceCulture);
            }
        }
        
        public static string SIDREADCATREC {
            get {
                return ResourceManager.GetString("SIDREADCATREC", resourceCulture);
            }
        }
        
        public static string SIDREADCHK {
            get {
                return ResourceManager.GetString("SIDREADCHK", resourceCulture);
            }
        }
        
        public static string SIDREADCHKDFREC {
            get {
                return ResourceManager.GetString("SIDREADCHKDFREC", resourceCulture);
            }
        }
        
        public static string SIDREADCHKFDREC {
            get {
                return ResourceManager.GetString("SIDREADCHKFDREC", resourceCulture);
            }
        }
        
        public static string SIDREADCOMREC {
            get {
                return ResourceManager.GetString("SIDREADCOMREC", resourceCulture);
            }
        }
        
        public static string SIDREADCONN {
            get {
                return ResourceManager.GetString("SIDREADCONN", resourceCulture);
            }
        }
        
        public static string SIDREADFILTER {
            get {
                return ResourceManager.GetString("SIDREADFILTER", resourceCulture);
            }
        }
        
        public static string SIDREADGENREC {
            get {
                return ResourceManager.GetString("SIDREADGENREC", resourceCulture);
            }
        }
        
        public static string SIDREADID {
            get {
                return ResourceManager.GetString("SIDREADID", resourceCulture);
            }
        }
        
        public static string SIDREADMAC {
            get {
                return ResourceManager.GetString("SIDREADMAC", resourceCulture);
            }
        }
        
        public static string SIDREADMACREC {
            get {
                return ResourceManager.GetString("SIDREADMACREC", resourceCulture);
            }
        }
        
        public static string SIDREADONLY_CONNECTION {
            get {
                return ResourceManager.GetString("SIDREADONLY_CONNECTION", resourceCulture);
            }
        }
        
        public static string SIDREADPBTNREC {
            get {
                return ResourceManager.GetString("SIDREADPBTNREC", resourceCulture);
            }
        }
        
        public static string SIDREADPOL {
            get {
                return ResourceManager.GetString("SIDREADPOL", resourceCulture);
            }
        }
        
        public static string SIDREADPSREC {
            get {
                return ResourceManager.GetString("SIDREADPSREC", resourceCulture);
            }
        }
        
        public static string SIDREADSCRFDREC {
            get {
                return ResourceManager.GetString("SIDREADSCRFDREC", resourceCulture);
            }
        }
        
        public static string SIDREADSCRID {
            get {
                return ResourceManager.GetString("SIDREADSCRID", resourceCulture);
            }
        }
        
        public static string SIDREADSCRPROP {
            get {
                return ResourceManager.GetString("SIDREADSCRPROP", resourceCulture);
            }
        }
        
        public static string SIDREADSCRPROPREC {
            get {
                return ResourceManager.GetString("SIDREADSCRPROPREC", resourceCulture);
            }
        }
        
        public static string SIDREADSSYNCREC {
            get {
                return ResourceManager.GetString("SIDREADSSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDREADSUBMK {
            get {
                return ResourceManager.GetString("SIDREADSUBMK", resourceCulture);
            }
        }
        
        public static string SIDREADSUBREC {
            get {
                return ResourceManager.GetString("SIDREADSUBREC", resourceCulture);
            }
        }
        
        public static string SIDREADTRANSACTION {
            get {
                return ResourceManager.GetString("SIDREADTRANSACTION", resourceCulture);
            }
        }
        
        public static string SIDREADUSYNCREC {
            get {
                return ResourceManager.GetString("SIDREADUSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDREADWEBSERVICE {
            get {
                return ResourceManager.GetString("SIDREADWEBSERVICE", resourceCulture);
            }
        }
        
        public static string SIDREMOLDMAC {
            get {
                return ResourceManager.GetString("SIDREMOLDMAC", resourceCulture);
            }
        }
        
        public static string SIDREMORICONN {
            get {
                return ResourceManager.GetString("SIDREMORICONN", resourceCulture);
            }
        }
        
        public static string SIDRNOTVALID {
            get {
                return ResourceManager.GetString("SIDRNOTVALID", resourceCulture);
            }
        }
        
        public static string SIDSAVECATREC {
            get {
                return ResourceManager.GetString("SIDSAVECATREC", resourceCulture);
            }
        }
        
        public static string SIDSAVECHKREC {
            get {
                return ResourceManager.GetString("SIDSAVECHKREC", resourceCulture);
            }
        }
        
        public static string SIDSAVECOMREC {
            get {
                return ResourceManager.GetString("SIDSAVECOMREC", resourceCulture);
            }
        }
        
        public static string SIDSAVEDEFSCRID {
            get {
                return ResourceManager.GetString("SIDSAVEDEFSCRID", resourceCulture);
            }
        }
        
        public static string SIDSAVEGENREC {
            get {
                return ResourceManager.GetString("SIDSAVEGENREC", resourceCulture);
            }
        }
        
        public static string SIDSAVEKEYINFO {
            get {
                return ResourceManager.GetString("SIDSAVEKEYINFO", resourceCulture);
            }
        }
        
        public static string SIDSAVEPBTNREC {
            get {
                return ResourceManager.GetString("SIDSAVEPBTNREC", resourceCulture);
            }
        }
        
        public static string SIDSAVEPOLREC {
            get {
                return ResourceManager.GetString("SIDSAVEPOLREC", resourceCulture);
            }
        }
        
        public static string SIDSAVESUBREC {
            get {
                return ResourceManager.GetString("SIDSAVESUBREC", resourceCulture);
            }
        }
        
        public static string SIDSRRISLATERVER {
            get {
                return ResourceManager.GetString("SIDSRRISLATERVER", resourceCulture);
            }
        }
        
        public static string SIDUNLOCKSCR {
            get {
                return ResourceManager.GetString("SIDUNLOCKSCR", resourceCulture);
            }
        }
        
        public static string SIDUPDATEID {
            get {
                return ResourceManager.GetString("SIDUPDATEID", resourceCulture);
            }
        }
        
        public static string SIDUPDATEUSYNCREC {
            get {
                return ResourceManager.GetString("SIDUPDATEUSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDUPDDATESSYNCREC {
            get {
                return ResourceManager.GetString("SIDUPDDATESSYNCREC", resourceCulture);
            }
        }
        
        public static string SIDURRISLATERVER {
            get {
                return ResourceManager.GetString("SIDURRISLATERVER", resourceCulture);
            }
        }
        
        public static string SIDWRIACCSR {
            get {
                return ResourceManager.GetString("SIDWRIACCSR", resourceCulture);
            }
        }
        
        public static string SIDWRIACCUR {
            get {
                return ResourceManager.GetString("SIDWRIACCUR", resourceCulture);
            }
        }
        
        public static string SIDWRIBORDER {
            get {
                return ResourceManager.GetString("SIDWRIBORDER", resourceCulture);
            }
        }
        
        public static string SIDWRICHK {
            get {
                return ResourceManager.GetString("SIDWRICHK", resourceCulture);
            }
        }
        
        public static string SIDWRICONN {
            get {
                return ResourceManager.GetString("SIDWRICONN", resourceCulture);
            }
        }
        
        public static string SIDWRICONNREC {
            get {
                return ResourceManager.GetString("SIDWRICONNREC", resourceCulture);
            }
        }
        
        public static string SIDWRIFILTER {
            get {
                return ResourceManager.GetString("SIDWRIFILTER", resourceCulture);
            }
        }
        
        public static string SIDWRIMAC {
            get {
                return ResourceManager.GetString("SIDWRIMAC", resourceCulture);
            }
        }
        
        public static string SIDWRISUBMK {
            get {
                return ResourceManager.GetString("SIDWRISUBMK", resourceCulture);
            }
        }
        
        public static string SKIPMACRO {
            get {
                return ResourceManager.GetString("SKIPMACRO", resourceCulture);
            }
        }
        
        public static string SMARTCHOICEFILT {
            get {
                return ResourceManager.GetString("SMARTCHOICEFILT", resourceCulture);
            }
        }
        
        public static string SMARTCLIENT {
            get {
                return ResourceManager.GetString("SMARTCLIENT", resourceCulture);
            }
        }
        
        public static string SMARTCLIENTCLIENTS {
            get {
                return ResourceManager.GetString("SMARTCLIENTCLIENTS", resourceCulture);
            }
        }
        
        public static string SMARTCLIENTEDITION {
            get {
                return ResourceManager.GetString("SMARTCLIENTEDITION", resourceCulture);
            }
        }
        
        public static string SMARTCLIENTEXP {
            get {
                return ResourceManager.GetString("SMARTCLIENTEXP", resourceCulture);
            }
        }
        
        public static string SMARTCLIENTKEY {
            get {
                return ResourceManager.GetString("SMARTCLIENTKEY", resourceCulture);
            }
        }
        
        public static string SNA {
            get {
                return ResourceManager.GetString("SNA", resourceCulture);
            }
        }
        
        public static string SNACAUSE3 {
            get {
                return ResourceManager.GetString("SNACAUSE3", resourceCulture);
            }
        }
        
        public static string SNACAUSE4 {
            get {
                return ResourceManager.GetString("SNACAUSE4", resourceCulture);
            }
        }
        
        public static string SNACAUSE5 {
            get {
                return ResourceManager.GetString("SNACAUSE5", resourceCulture);
            }
        }
        
        public static string SNAERR2 {
            get {
                return ResourceManager.GetString("SNAERR2", resourceCulture);
            }
        }
        
        public static string SNAERR3 {
            get {
                return ResourceManager.GetString("SNAERR3", resourceCulture);
            }
        }
        
        public static string SNAERR4 {
            get {
                return ResourceManager.GetString("SNAERR4", resourceCulture);
            }
        }
        
        public static string SNAERR5 {
            get {
                return ResourceManager.GetString("SNAERR5", resourceCulture);
            }
        }
        
        public static string SOACLIENTS {
            get {
                return ResourceManager.GetString("SOACLIENTS", resourceCulture);
            }
        }
        
        public static string SOAEXP {
            get {
                return ResourceManager.GetString("SOAEXP", resourceCulture);
            }
        }
        
        public static string SOAKEY {
            get {
                return ResourceManager.GetString("SOAKEY", resourceCulture);
            }
        }
        
        public static string SOAPERROR_HIGH {
            get {
                return ResourceManager.GetString("SOAPERROR_HIGH", resourceCulture);
            }
        }
        
        public static string SOAPERROR_LOW {
            get {
                return ResourceManager.GetString("SOAPERROR_LOW", resourceCulture);
            }
        }
        
        public static string SOAPERRORTITLE {
            get {
                return ResourceManager.GetString("SOAPERRORTITLE", resourceCulture);
            }
        }
        
        public static string SOARCHITECT {
            get {
                return ResourceManager.GetString("SOARCHITECT", resourceCulture);
            }
        }
        
        public static string SPECIALKEYSITEM {
            get {
                return ResourceManager.GetString("SPECIALKEYSITEM", resourceCulture);
            }
        }
        
        public static string STANDARDCLIENTS {
            get {
                return ResourceManager.GetString("STANDARDCLIENTS", resourceCulture);
            }
        }
        
        public static string STANDARDEDITION {
            get {
                return ResourceManager.GetString("STANDARDEDITION", resourceCulture);
            }
        }
        
        public static string STANDARDEXP {
            get {
                return ResourceManager.GetString("STANDARDEXP", resourceCulture);
            }
        }
        
        public static string STANDARDKEY {
            get {
                return ResourceManager.GetString("STANDARDKEY", resourceCulture);
            }
        }
        
        public static string STARBLANK {
            get {
                return ResourceManager.GetString("STARBLANK", resourceCulture);
            }
        }
        
        public static string STARNO {
            get {
                return ResourceManager.GetString("STARNO", resourceCulture);
            }
        }
        
        public static string START3270DISPLAYSESSION {
            get {
                return ResourceManager.GetString("START3270DISPLAYSESSION", resourceCulture);
            }
        }
        
        public static string START3270PRINTERSESSION {
            get {
                return ResourceManager.GetString("START3270PRINTERSESSION", resourceCulture);
            }
        }
        
        public static string START5250DISPLAYSESSION {
            get {
                return ResourceManager.GetString("START5250DISPLAYSESSION", resourceCulture);
            }
        }
        
        public static string START5250PRINTERSESSION {
            get {
                return ResourceManager.GetString("START5250PRINTERSESSION", resourceCulture);
            }
        }
        
        public static string STARTASK {
            get {
                return ResourceManager.GetString("STARTASK", resourceCulture);
            }
        }
        
        public static string STARTFTPSESSION {
            get {
                return ResourceManager.GetString("STARTFTPSESSION", resourceCulture);
            }
        }
        
        public static string STARTING {
            get {
                return ResourceManager.GetString("STARTING", resourceCulture);
            }
        }
        
        public static string STARYES {
            get {
                return ResourceManager.GetString("STARYES", resourceCulture);
            }
        }
        
        public static string STATE {
            get {
                return ResourceManager.GetString("STATE", resourceCulture);
            }
        }
        
        public static string STRCONNECTION {
            get {
                return ResourceManager.GetString("STRCONNECTION", resourceCulture);
            }
        }
        
        public static string STRDATALINKPROP {
            get {
                return ResourceManager.GetString("STRDATALINKPROP", resourceCulture);
            }
        }
        
        public static string STRDEFDOWNLOADFOLD {
            get {
                return ResourceManager.GetString("STRDEFDOWNLOADFOLD", resourceCulture);
            }
        }
        
        public static string STRDESCRIPTION {
            get {
                return ResourceManager.GetString("STRDESCRIPTION", resourceCulture);
            }
        }
        
        public static string STREXTENSION {
            get {
                return ResourceManager.GetString("STREXTENSION", resourceCulture);
            }
        }
    }
}
