/*
 * Integer codes that identify screen properties, laid out in numeric bands: recognition and grid
 * codes below 100, appearance, recognition and display options from 100, On* event codes 200 to
 * 215, expert flags from 300, scalable layout codes from 500, USER at 1000, and OpenAccess codes
 * from 30000 to 32000. A second block adds readable aliases that reuse those numbers, and a last
 * block gives codes 600 to 651 that have no other name. Since many numbers carry several names,
 * turning a value back into text may yield any one of them.
 */
namespace ixrinia.Fields
{
    /// <summary>
    /// Values have gaps, for example 105, 107 and 109 to 111 are not members, so a number inside a
    /// band is not always a defined code.
    /// </summary>
    public enum ScreenPropertyCodes
    {

        RECOG = 10,

        #region  NewlookGrid

        /// <summary>
        /// GRIDCX and GRIDCY are aliased below as GridWidth, 20, and GridHeight, 21.
        /// </summary>
        GRIDCX = 20,

        GRIDCY = 21,

        #endregion

        /// <summary>
        /// Appearance codes 100 to 114 cover caption, position, size, colour and font; each has a
        /// readable alias, such as Left for 101, except FONTSIZE, FONTBOLD, FONTITALIC and
        /// FONTULINE.
        /// </summary>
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

        /// <summary>
        /// The R_ codes 116 to 122 that follow RECOGFLAGS each get a Use* alias below, for example
        /// UseGrids is R_SUBFILES, 116.
        /// </summary>
        RECOGFLAGS = 115,

        R_SUBFILES = 116,

        R_MENUS = 117,

        R_MLES = 118,

        R_COMBOS = 119,

        R_DATEFLDS = 120,

        R_RADIOS = 121,

        R_CHECKS = 122,

        /// <summary>
        /// The S_ codes 124 to 128 after SHOWFLAGS are aliased as ShowFieldChoices,
        /// ShowFieldMarkers, ShowGridOptions, ShowScreenInfo and ShowOutputBorders, in that order.
        /// </summary>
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

        /// <summary>
        /// Recognition codes resume here after the format codes 132 to 135: 136 and 138 to 142 are
        /// R_ codes, with S_TITLE, 137, between them.
        /// </summary>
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
        /// The F_ codes 171 to 173 each have two aliases, for example F_DATEFMT is both
        /// FilterDateFormats and PROP_SCR_FILTER_DATEFMT.
        /// </summary>
        FILTERFLAGS = 170,

        F_SMARTCHOICES = 171,

        F_DATEFMT = 172,

        F_NUMRANGE = 173,
        
        /// <summary>
        /// Picture codes run from 174 to 186 with 182 and 183 missing; PICTURE256 and PICTURE16
        /// have no alias below.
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

        /// <summary>
        /// LocaleID2 aliases this code, 192, while LocaleID aliases LOCALEID, 198; the two are
        /// separate codes.
        /// </summary>
        DESIGNERLOCALEID = 192,

        CALENDAR = 193,

        NUMERICFORMAT = 194,

        NEGATIVE = 195,

        /// <summary>
        /// Named twice below, as NextFieldID and PROP_SCR_INTERNAL_UNIQUE_FIELD_ID.
        /// </summary>
        NEXTFIELDID = 196,

        CSSCLASS = 197,

        LOCALEID = 198,

        /// <summary>
        /// Event codes 200 to 215 have no gaps; all but ONREACTIVATE, 208, and ONCHANGED, 215, get
        /// a matching On* alias.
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
        /// Expert recognition codes run 300 to 305; PROP_SCR_EXPERT_FLAGS aliases this head code,
        /// and EX_SHOWFLAGS, 320, is PROP_SCR_EXPERT_FLAGS2.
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
        /// Both layout arrays have two aliases: COLLAYOUT is COLUMN_ARRAY and WindowColumnArray,
        /// ROWLAYOUT is ROW_ARRAY and WindowRowArray.
        /// </summary>
        COLLAYOUT = 501,

        POPUPLEFT = 502,

        POPUPWIDTH = 503,

        POPUPTOP = 504,

        POPUPHEIGHT = 505,

        LEFTOFFSET = 506,

        TOPOFFSET = 507,

        /// <summary>
        /// 508 and 509 are not members, nor are 514 and 517.
        /// </summary>
        ZORDER = 510,

        KEYORDER = 511,

        /// <summary>
        /// TITLE, 512, differs from S_TITLE, 137; the alias Title names 512 and ShowScreenTitle
        /// names 137.
        /// </summary>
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

        /// <summary>
        /// Every OA_ code lies between OA_FIRST, 30000, and OA_LAST, 32000, in sub-bands starting
        /// at 30001, 30020, 30101, 30200 and 30300.
        /// </summary>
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

        OA_LAST = 32000,

        // Names callers use for the codes above; each stands for the code it names.
        ActiveControl = ACTIVE,
        /// <summary>
        /// Aliases add no values: Caption and CAPTION are both 100, so one switch cannot hold case
        /// labels for both.
        /// </summary>
        AlignControlsToGridColumns = ALIGNCONTROLSTOGRIDCOLUMNS,
        AllowDrop = ALLOWDROP,
        AutoDetectDateFormats = R_EX_AUTODETECTDATEFORMATS,
        BackColor = BACKCLR,
        COLUMN_ARRAY = COLLAYOUT,
        CalendarID = CALENDAR,
        Caption = CAPTION,
        CloseKey = CLOSE,
        CommandControl = COMMAND,
        Controls = CONTROLS,
        CreateReadOnlyControls = R_EX_READONLYCONTROLS,
        CssClass = CSSCLASS,
        CurrencySymbol = CURRENCY,
        DateFormat = DATEFORMAT,
        DecimalSymbol = DECIMAL,
        DigitGroupingSymbol = THOUSAND,
        DroppedFiles = DROPPEDFILES,
        FilterDateFormats = F_DATEFMT,
        FilterNumRanges = F_NUMRANGE,
        FilterSmartChoices = F_SMARTCHOICES,
        FunctionKeyOrder = KEYORDER,
        FunctionKeys = FUNCTIONKEYS,
        GridHeight = GRIDCY,
        GridWidth = GRIDCX,
        Height = HEIGHT,
        HiddenTag = HIDDENTAG,
        HostPageCode = CCSID,
        IgnoreUnderlineOnStatics = S_EX_IGNOREUNDERLINE,
        IgnoreUnwrittenHostScreenAreas = R_EX_IGNOREUNWRITTEN,
        LayoutEngine = LAYOUT,
        Left = LEFT,
        LocaleID = LOCALEID,
        LocaleID2 = DESIGNERLOCALEID,
        MaskColor = MASKCLR,
        MasterForm = MASTERFORM,
        Message = MESSAGE,
        MessageColor = MESSAGECLR,
        Name = NAME,
        NextFieldID = NEXTFIELDID,
        NumericFormat = NUMERICFORMAT,
        OnActivate = ONACTIVATE,
        OnClick = ONCLICK,
        OnClose = ONCLOSE,
        OnDblClick = ONDBLCLICK,
        OnDeactivate = ONDEACTIVATE,
        OnDrop = ONDROP,
        OnGotFocus = ONGOTFOCUS,
        OnLostFocus = ONLOSTFOCUS,
        OnOpen = ONOPEN,
        OnReceive = ONRECEIVE,
        OnRefresh = ONREFRESH,
        OnResize = ONRESIZE,
        OnSend = ONSEND,
        OnTimer = ONTIMER,
        /// <summary>
        /// PROP_SCR_* names are a second scheme over the same codes; some codes carry three names,
        /// such as R_CHECKS, PROP_SCR_RECOG_CHECK_BOXES and UseCheckBoxes, all 122.
        /// </summary>
        PROP_SCR_DISPLAY_SHOW_FLGS = SHOWFLAGS,
        PROP_SCR_DSPLY_DECIMAL = DECIMAL,
        PROP_SCR_DSPLY_SHOW_FLD_CHOICES = S_CHOICES,
        PROP_SCR_DSPLY_SHOW_FLD_MARKERS = S_MARKERS,
        PROP_SCR_DSPLY_SHOW_FORM_INFO = S_SCRINFO,
        PROP_SCR_DSPLY_SHOW_OUT_BORDERS = S_OUTBDRS,
        PROP_SCR_DSPLY_SHOW_SFL_ENTRIES = S_SUBOPTS,
        PROP_SCR_DSPLY_SHOW_TITLE = S_TITLE,
        PROP_SCR_DSPLY_THOUSAND = THOUSAND,
        PROP_SCR_EXPERT_FLAGS = EX_RECOGFLAGS,
        PROP_SCR_EXPERT_FLAGS2 = EX_SHOWFLAGS,
        PROP_SCR_EXPERT_IGNORE_UNWRITTEN = R_EX_IGNOREUNWRITTEN,
        PROP_SCR_EXPERT_READONLY_CONTROLS = R_EX_READONLYCONTROLS,
        PROP_SCR_EXPERT_RECOGNIZE_PROMPTS = R_EX_FIELDPROMPTS,
        PROP_SCR_EXPERT_SHOW_LIST_VALUES = S_EX_COMBOLISTVALUES,
        PROP_SCR_FILTER_DATEFMT = F_DATEFMT,
        PROP_SCR_FILTER_FLAGS = FILTERFLAGS,
        PROP_SCR_FILTER_NUMRANGE = F_NUMRANGE,
        PROP_SCR_FILTER_SMART = F_SMARTCHOICES,
        PROP_SCR_INTERNAL_UNIQUE_FIELD_ID = NEXTFIELDID,
        PROP_SCR_MATCHING_IS_POPUP = POPUP,
        PROP_SCR_RECOG_CHECK_BOXES = R_CHECKS,
        PROP_SCR_RECOG_CHOICES = R_EX_FIELDCHOICES,
        PROP_SCR_RECOG_COMMAND_ENTRY_FIELD = R_COMMANDS,
        PROP_SCR_RECOG_DATE_FIELDS = R_DATEFLDS,
        PROP_SCR_RECOG_HYPERLINKS = R_HYPERLINKS,
        PROP_SCR_RECOG_LEVEL = RECOG,
        PROP_SCR_RECOG_MLE_BOXES = R_MLES,
        PROP_SCR_RECOG_PROMPT_BUTTONS = R_PROMPTBTNS,
        PROP_SCR_RECOG_RADIO_BUTTONS = R_RADIOS,
        PROP_SCR_RECOG_SCREENIDFLAGS = RECOGFLAGS,
        PROP_SCR_RECOG_SPIN_FIELDS = R_SPINBTNS,
        PROP_SCR_RECOG_SUBFILES = R_SUBFILES,
        PROP_SCR_RECOG_URLS = R_URLS,
        Picture = PICTURE,
        /// <summary>
        /// Inside this enum, PictureAlignment, PictureSize, LayoutEngine and View mean these
        /// members, not the enum types of the same name.
        /// </summary>
        PictureAlignment = PICALIGN,
        PictureColor = PICCOLOR,
        PictureOpacity = PICOPACITY,
        PictureQuality = PICQUALITY,
        PictureSize = PICSIZE,
        PictureTile = PICTILE,
        Popup = POPUP,
        PopupHeight = POPUPHEIGHT,
        PopupLeft = POPUPLEFT,
        PopupTop = POPUPTOP,
        PopupWidth = POPUPWIDTH,
        ROW_ARRAY = ROWLAYOUT,
        RecogLevel = RECOG,
        RecogniseFieldChoices = R_EX_FIELDCHOICES,
        RecogniseFieldPrompts = R_EX_FIELDPROMPTS,
        Resizable = RESIZABLE,
        SendCursor = SENDCSRPOS,
        ShowDropDownListValues = S_EX_COMBOLISTVALUES,
        ShowFieldChoices = S_CHOICES,
        ShowFieldMarkers = S_MARKERS,
        ShowGridOptions = S_SUBOPTS,
        ShowOutputBorders = S_OUTBDRS,
        ShowScreenInfo = S_SCRINFO,
        ShowScreenTitle = S_TITLE,
        Tag = TAG,
        Themes = S_EX_XPTHEMES,
        TimerCount = TIMERCOUNT,
        TimerInterval = TIMERINT,
        Title = TITLE,
        Top = TOP,
        UseCheckBoxes = R_CHECKS,
        UseComboBoxes = R_COMBOS,
        UseCommandCombos = R_COMMANDS,
        UseDateCombos = R_DATEFLDS,
        UseGrids = R_SUBFILES,
        UseHyperlinks = R_HYPERLINKS,
        UseLines = R_LINES,
        UseMaskColor = USEMASKCLR,
        UseMenus = R_MENUS,
        UseMultiLineTextBoxes = R_MLES,
        UseOptionButtons = R_RADIOS,
        UsePromptButtons = R_PROMPTBTNS,
        UseURLs = R_URLS,
        UseUpDowns = R_SPINBTNS,
        Version = VERSION,
        Visible = VISIBLE,
        Width = WIDTH,
        WindowColumnArray = COLLAYOUT,
        WindowLeftOpts = LEFTOFFSET,
        WindowRowArray = ROWLAYOUT,
        WindowState = WINDOWSTATE,
        WindowTopOpts = TOPOFFSET,
        ZOrder = ZORDER,

        // Codes callers use that have no name above.
        AssociateFieldTips = 600,
        /// <summary>
        /// The added codes run 600 to 651 in listed order, between the layout codes and USER; a new
        /// member given a number already in use silently becomes an alias of that code.
        /// </summary>
        AssociateFunctionKeyText = 601,
        AssociationThreshold = 602,
        CharacterHeightMultiple = 603,
        CharacterHeightOffset = 604,
        CharacterWidthMultiple = 605,
        CharacterWidthOffset = 606,
        CommandEntryRows = 607,
        ExactScreenLines = 608,
        FormHeight = 609,
        FormWidth = 610,
        GUIOnlyFlag = 611,
        IgnoreWhiteSpace = 612,
        InitialisePsWindow = 613,
        LayoutChars = 614,
        LayoutRows = 615,
        LocaleCode = 616,
        MaximumCharacterHeightMultiple = 617,
        MaximumCharacterWidthMultiple = 618,
        MinimumCharacterHeightMultiple = 619,
        MinimumCharacterWidthMultiple = 620,
        NilScrollBars = 621,
        /// <summary>
        /// These four paging event codes, 622 to 625, sit outside the 200 to 215 event band.
        /// </summary>
        OnOpenAccessFirstPaging = 622,
        OnOpenAccessLastPaging = 623,
        OnOpenAccessNextPaging = 624,
        OnOpenAccessPreviousPaging = 625,
        /// <summary>
        /// Unlike the PROP_SCR_* aliases above, these PROP_SCR_* names, 626 to 631, have codes of
        /// their own.
        /// </summary>
        PROP_SCR_CANT_APPLY_TABLE = 626,
        PROP_SCR_EXPERT_EX_FLD_RECOGNITION = 627,
        PROP_SCR_EXPERT_SHOW_IGNORES = 628,
        PROP_SCR_INCLUDE_TABLE = 629,
        PROP_SCR_LINES = 630,
        PROP_SCR_RECOG_POPUPS = 631,
        PictureLocation = 632,
        PictureTag = 633,
        PositionLabelsAfterControl = 634,
        PreExistingPointerField = 635,
        PromptFieldTriggering = 636,
        RecogniseMultipleRows = 637,
        RowOverlayPercentage = 638,
        RowOverlayPercentageOld = 639,
        ScreenInfoColumn = 640,
        ScreenInfoColumns = 641,
        ScreenInfoRow = 642,
        ScreenInfoRows = 643,
        ScreenLines = 644,
        ScreenWindowOffset = 645,
        ScreenWindowTolerance = 646,
        ShadowAttribute = 647,
        Version2Extensions = 648,
        View = 649,
        WindowHeightOpts = 650,
        WindowWidthOpts = 651,
    }

}
