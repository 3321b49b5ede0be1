namespace ixrinia.Fields
{
    /// <summary>
    /// Numeric codes name screen properties; they are persisted, so values must never change or be
    /// reused.
    /// </summary>
    public enum ScreenPropertyCodes
    {

        /// <summary>
        /// Codes from 115 to 122 and 124 to 128 look like single flags that sit under RECOGFLAGS
        /// and SHOWFLAGS.
        /// </summary>
        RECOG = 10,

        #region  NewlookGrid

        /// <summary>
        /// Grid cell size codes, kept apart from the main 100 block.
        /// </summary>
        GRIDCX = 20,

        GRIDCY = 21,

        #endregion

        CAPTION = 100,

        LEFT = 101,

        TOP = 102,

        WIDTH = 103,

        HEIGHT = 104,

        BACKCLR = 106,

        FONTSIZE = 108,

        FONTBOLD = 112,

        FONTITALIC = 113,

        FONTULINE = 114,

        RECOGFLAGS = 115,

        R_SUBFILES = 116,

        R_MENUS = 117,

        R_MLES = 118,

        R_COMBOS = 119,

        R_DATEFLDS = 120,

        R_RADIOS = 121,

        R_CHECKS = 122,

        SHOWFLAGS = 123,

        S_CHOICES = 124,

        S_MARKERS = 125,

        S_SUBOPTS = 126,

        S_SCRINFO = 127,

        S_OUTBDRS = 128,

        DATEFORMAT = 132,

        CURRENCY = 133,

        DECIMAL = 134,

        THOUSAND = 135,

        R_URLS = 136,

        S_TITLE = 137,

        R_COMMANDS = 138,

        R_SPINBTNS = 139,

        R_PROMPTBTNS = 140,

        R_HYPERLINKS = 141,

        R_LINES = 142,

        CLOSE = 143,

        TIMERCOUNT = 144,

        TIMERINT = 145,

        NAME = 146,

        MESSAGE = 147,

        TAG = 148,

        ACTIVE = 149,

        TRIGGER = 150,

        CONTROLS = 151,

        MESSAGECLR = 152,

        MASTERFORM = 157,

        POPUP = 158,

        MATCHMULTIPLE = 159,

        APPLYANDCONTINUE = 160,

        USEWINDOWAREA = 161,

        ANYPOSITION = 162,

        ALLOWDROP = 163,

        DROPPEDFILES = 164,

        /// <summary>
        /// Filter options F_ sit directly after FILTERFLAGS in the same way.
        /// </summary>
        FILTERFLAGS = 170,

        F_SMARTCHOICES = 171,

        F_DATEFMT = 172,

        F_NUMRANGE = 173,
        
        /// <summary>
        /// Picture codes 174 to 186 carry the Picture enums above as their values.
        /// </summary>
        PICTURE = 174,

        PICTURE256 = 175,

        PICTURE16 = 176,

        PICALIGN = 177,

        PICSIZE = 178,

        PICTILE = 179,

        MASKCLR = 180,

        USEMASKCLR = 181,

        PICCOLOR = 184,

        PICQUALITY = 185,

        PICOPACITY = 186,

        VISIBLE = 187,

        WINDOWSTATE = 188,

        COMMAND = 189,   

        SENDCSRPOS = 190,

        CCSID = 191,

        DESIGNERLOCALEID = 192,

        CALENDAR = 193,

        NUMERICFORMAT = 194,

        NEGATIVE = 195,

        NEXTFIELDID = 196,

        CSSCLASS = 197,

        LOCALEID = 198,

        /// <summary>
        /// Event hook codes run on from 200 to 215; a new event takes the next free number.
        /// </summary>
        ONRECEIVE = 200,

        ONOPEN = 201,

        ONREFRESH = 202,

        ONSEND = 203,

        ONACTIVATE = 204,

        ONDEACTIVATE = 205,

        ONTIMER = 206,

        ONCLOSE = 207,

        ONREACTIVATE = 208,

        ONCLICK = 209,

        ONDBLCLICK = 210,

        ONGOTFOCUS = 211,

        ONLOSTFOCUS = 212,

        ONRESIZE = 213,

        ONDROP = 214,

        ONCHANGED = 215,

        /// <summary>
        /// Extended flag groups, each header followed by its own member codes.
        /// </summary>
        EX_RECOGFLAGS = 300,

        R_EX_IGNOREUNWRITTEN = 301,

        R_EX_FIELDPROMPTS = 302,

        R_EX_FIELDCHOICES = 303,

        R_EX_READONLYCONTROLS = 304,

        R_EX_AUTODETECTDATEFORMATS = 305,
        
        EX_SHOWFLAGS = 320,

        S_EX_XPTHEMES = 321,

        S_EX_IGNOREUNDERLINE = 322,

        S_EX_COMBOLISTVALUES = 323,

        //Scalable Screen Layout
        ROWLAYOUT = 500,

        /// <summary>
        /// Scalable layout codes live in the 500 range.
        /// </summary>
        COLLAYOUT = 501,

        POPUPLEFT = 502,

        POPUPWIDTH = 503,

        POPUPTOP = 504,

        POPUPHEIGHT = 505,

        LEFTOFFSET = 506,

        TOPOFFSET = 507,

        ZORDER = 510,

        KEYORDER = 511,

        TITLE = 512,

        FUNCTIONKEYS = 513,

        HIDDENTAG = 515,

        ERRORLINE = 516,

        VERSION = 518,

        RESIZABLE = 519,

        LAYOUT = 520,

        ALIGNCONTROLSTOGRIDCOLUMNS = 521,


        //USER (maintain all custom properties below this entry. Update as required)
        USER = 1000,

        //OpenAccess properties
        OA_FIRST = 30000,

        OA_WINDOW = 30001,

        OA_INPUT_ATTRS = 30020,

        OA_INPUT_FFW = 30021,

        OA_SUBFILE_FOLDED = 30101,

        OA_GENERATED = 30200,

        OA_SOURCELIBRARY = 30201,

        OA_SOURCEFILE = 30202,

        OA_OBJECTLIBRARY = 30203,

        OA_OBJECTFILE = 30204,

        OA_RECORDFORMAT = 30205,

        OA_PROGLANGUAGE = 30206,

        OA_FIELDMAPPINGS_XML = 30300,

        /// <summary>
        /// OpenAccess codes must stay between OA_FIRST and OA_LAST so range checks still work.
        /// </summary>
        OA_LAST = 32000,
    }

}
