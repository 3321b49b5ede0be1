using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Communications;
using System.ComponentModel.DataAnnotations;

namespace ixrinia.Fields
{
    /// <summary>
    /// A data-bound field. The On* script names are stored as strings and pair with the trigger
    /// methods declared below.
    /// </summary>
    public interface IDataField : IField, IObjectAccessor
    {
        /// <summary>
        /// BackColor.
        /// </summary>
        LookColor BackColor { get; set; }

        /// <summary>
        /// BOFAction.
        /// </summary>
        DataBOFAction BOFAction { get; set; }

        /// <summary>
        /// CommandType.
        /// </summary>
        DBCommandType CommandType { get; set; }

        /// <summary>
        /// ConnectionString.
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// CursorLocation.
        /// </summary>
        DBCursorLocation CursorLocation { get; set; }

        /// <summary>
        /// CursorType.
        /// </summary>
        DBCursorType CursorType { get; set; }

        /// <summary>
        /// EOFAction.
        /// </summary>
        DataEOFAction EOFAction { get; set; }

        /// <summary>
        /// ForeColor.
        /// </summary>
        LookColor ForeColor { get; set; }

        /// <summary>
        /// GroupStart.
        /// </summary>
        bool GroupStart { get; set; }

        /// <summary>
        /// LockType.
        /// </summary>
        DBLockType LockType { get; set; }

        /// <summary>
        /// OnBOF.
        /// </summary>
        string OnBOF { get; set; }

        /// <summary>
        /// OnChange.
        /// </summary>
        string OnChange { get; set; }

        /// <summary>
        /// OnClickFirst.
        /// </summary>
        string OnClickFirst { get; set; }

        /// <summary>
        /// OnClickLast.
        /// </summary>
        string OnClickLast { get; set; }

        /// <summary>
        /// OnClickNext.
        /// </summary>
        string OnClickNext { get; set; }

        /// <summary>
        /// OnClickPrevious.
        /// </summary>
        string OnClickPrevious { get; set; }

        /// <summary>
        /// OnEOF.
        /// </summary>
        string OnEOF { get; set; }

        /// <summary>
        /// OnGotFocus.
        /// </summary>
        string OnGotFocus { get; set; }

        /// <summary>
        /// OnLostFocus.
        /// </summary>
        string OnLostFocus { get; set; }

        /// <summary>
        /// Server.
        /// </summary>
        DBServerType Server { get; set; }

        /// <summary>
        /// Source.
        /// </summary>
        string Source { get; set; }

        /// <summary>
        /// TakeFocusOnClick.
        /// </summary>
        bool TakeFocusOnClick { get; set; }

        /// <summary>
        /// Pairs with OnBOF and BOFAction: it runs when the cursor moves before the first record.
        /// </summary>
        void BOF();

        /// <summary>
        /// Pairs with OnEOF and EOFAction.
        /// </summary>
        void EOF();

        /// <summary>
        /// Pairs with OnChange.
        /// </summary>
        void Change();

        /// <summary>
        /// Pairs with OnClickFirst.
        /// </summary>
        void ClickFirst();

        /// <summary>
        /// Pairs with OnClickLast.
        /// </summary>
        void ClickLast();

        /// <summary>
        /// Pairs with OnClickNext.
        /// </summary>
        void ClickNext();

        /// <summary>
        /// Pairs with OnClickPrevious.
        /// </summary>
        void ClickPrevious();
    }    
    
    /// <summary>
    /// ActiveXPropertyCodes.
    /// </summary>
    public enum ActiveXPropertyCodes : int
    {
        /// <summary>
        /// CLSID.
        /// </summary>
        CLSID = 700,

        /// <summary>
        /// CUSTOM.
        /// </summary>
        CUSTOM = 701,

        /// <summary>
        /// ABOUT.
        /// </summary>
        ABOUT = 702,

        /// <summary>
        /// LICENSE.
        /// </summary>
        LICENSE = 2002,

        // Names callers use for the codes above; each stands for the code it names.
        ClassId = CLSID,
        LicenseKey = LICENSE,
        ZZAboutBox = ABOUT,
        ZZPropertyPages = CUSTOM,
    }

    /// <summary>
    /// Alignment.  When used in methods, specifies a justification for text
    /// inside a control.
    /// </summary>
    public enum Alignment : short
    {
		/// <summary>
		/// The values run from 0 to 9. 0–2 cover the top row, 7–9 the bottom row, and 4–6 the left,
		/// centre and right positions.
		/// </summary>
		AlignTopLeft = 0,
        AlignTopCenter = 1,
        AlignTopRight = 2,
        /// <summary>
        /// AlignNumeric sits between the top row and the middle row, so the numbers do not follow a
        /// simple row-by-row grid.
        /// </summary>
        AlignNumeric = 3,
        /// <summary>
        /// 4, 5 and 6 equal DataGridAlignment.AlignLeft, AlignCenter and AlignRight, so casting
        /// either way between the two enums keeps these three meanings.
        /// </summary>
        AlignLeft = 4,
        AlignCenter = 5,
        AlignRight = 6,
		AlignBottomLeft = 7,
		AlignBottomCenter = 8,
		AlignBottomRight = 9,

		// Other names of these values, as ixrinia.WpfControls (038) reads them.
		[System.ComponentModel.Browsable(false)] TopLeft = AlignTopLeft,
		[System.ComponentModel.Browsable(false)] LeftTop = AlignTopLeft,
		[System.ComponentModel.Browsable(false)] TopCenter = AlignTopCenter,
		[System.ComponentModel.Browsable(false)] CenterTop = AlignTopCenter,
		[System.ComponentModel.Browsable(false)] TopRight = AlignTopRight,
		[System.ComponentModel.Browsable(false)] RightTop = AlignTopRight,
		[System.ComponentModel.Browsable(false)] TopExtremeRight = AlignNumeric,
		[System.ComponentModel.Browsable(false)] RightMiddle = AlignNumeric,
		[System.ComponentModel.Browsable(false)] Left = AlignLeft,
		[System.ComponentModel.Browsable(false)] Center = AlignCenter,
		[System.ComponentModel.Browsable(false)] CenterCenter = AlignCenter,
		[System.ComponentModel.Browsable(false)] CenterMiddle = AlignCenter,
		[System.ComponentModel.Browsable(false)] Right = AlignRight,
		[System.ComponentModel.Browsable(false)] CenterRight = AlignRight,
		[System.ComponentModel.Browsable(false)] BottomLeft = AlignBottomLeft,
		[System.ComponentModel.Browsable(false)] LeftBottom = AlignBottomLeft,
		[System.ComponentModel.Browsable(false)] BottomCenter = AlignBottomCenter,
		[System.ComponentModel.Browsable(false)] CenterBottom = AlignBottomCenter,
		[System.ComponentModel.Browsable(false)] BottomRight = AlignBottomRight,
		[System.ComponentModel.Browsable(false)] RightBottom = AlignBottomRight,

		// Names obderio (040) uses.
		[System.ComponentModel.Browsable(false)] CenteredTop = AlignTopCenter,
		[System.ComponentModel.Browsable(false)] CenteredLeft = AlignLeft,
		[System.ComponentModel.Browsable(false)] Centered = AlignCenter,
		[System.ComponentModel.Browsable(false)] CenteredRight = AlignRight,
		[System.ComponentModel.Browsable(false)] CenteredBottom = AlignBottomCenter,

        // Names ixrinia.ApplicationContext (019) uses. Label alignments without a counterpart above are new values.
        NotSpecified = 10,
        Auto = 11,
        Wide = 12,
        Justify = 13,
        [System.ComponentModel.Browsable(false)] Justified = Justify,
        AutoWide = 14,
        Column = 15,
        Distributed = 16,
        DecimalTabL = 17,
        DecimalTabR = 18
    }

    /// <summary>
    /// Arrange.
    /// </summary>
    public enum Arrange : int
    {
        /// <summary>
        /// ArrangeNone.
        /// </summary>
        ArrangeNone = 0,

        /// <summary>
        /// ArrangeAutoLeft.
        /// </summary>
        ArrangeAutoLeft = 1,

        /// <summary>
        /// ArrangeAutoTop.
        /// </summary>
        ArrangeAutoTop = 2,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] None = ArrangeNone
    }

	/// <summary>
	/// BackStyle.
	/// </summary>
	public enum BackStyle : short
	{
		/// <summary>
		/// Transparent.
		/// </summary>
		BackTransparent = 0,

		/// <summary>
		/// Opaque.
		/// </summary>
		BackOpaque = 1,

        /// <summary>
        /// Obsolete.
        /// </summary>
        [System.Obsolete( "Do not use this", true )]
        [NewlookObsolete( true )]
        [Browsable( false )]
        BackDefault = 2,

		// Other names of these values, as ixrinia.WpfControls (038) reads them.
		[System.ComponentModel.Browsable(false)] Transparent = BackTransparent,

	    // Names ixrinia.ApplicationContext (019) uses.
	    [System.ComponentModel.Browsable(false)] Opaque = BackOpaque,
	    [System.ComponentModel.Browsable(false)] NonTransparent = BackOpaque,
	    [System.ComponentModel.Browsable(false)] Fixed = BackOpaque,
	    [System.ComponentModel.Browsable(false)] Flat = BackOpaque,
	    UseDefault = 2
	}

	/// <summary>
	/// Border Style.
	/// </summary>
    public enum BorderStyle : short
    {
        /// <summary>
        /// None.
        /// </summary>
        None           = 0,

        /// <summary>
        /// Indent.
        /// </summary>
        [NewlookObsolete( true )]
        Indent         = 1,

        /// <summary>
        /// Raised.
        /// </summary>
        Raised         = 2,

        /// <summary>
        /// Simple.
        /// </summary>
        Simple         = 3,

        /// <summary>
        /// Raised Double.
        /// </summary>
        [NewlookObsolete( true )]
        RaisedDouble   = 4,

        /// <summary>
        /// Indent Double.
        /// </summary>
        [NewlookObsolete( true )]
        IndentDouble   = 5,

        /// <summary>
        /// Raised Gradient.
        /// </summary>
        [NewlookObsolete( true )]
        RaisedGradient = 6,

        /// <summary>
        /// Indent Gradient.
        /// </summary>
        [NewlookObsolete( true )]
        IndentGradient = 7,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] NotSet = None,
        [System.ComponentModel.Browsable(false)] Sunken = Indent,
        [System.ComponentModel.Browsable(false)] Solid = Simple,
        [System.ComponentModel.Browsable(false)] Bump = RaisedDouble,
        [System.ComponentModel.Browsable(false)] Etched = IndentDouble,
        [System.ComponentModel.Browsable(false)] Shadow = RaisedGradient,
        [System.ComponentModel.Browsable(false)] Dotted = IndentGradient,
        // Name ixrinia.ApplicationContext (019) uses (the sunken 3-D border).
        [System.ComponentModel.Browsable(false)] Fixed3d = Indent,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Single = Simple
    }

    /// <summary>
    /// ButtonPictureAlignment.
    /// </summary>
	public enum ButtonPictureAlignment : short
	{
        /// <summary>
        /// Top Left.
        /// </summary>
        [Browsable(false)]
        [NewlookDeprecated(true)]
        PicAlignTopLeft     = 0,

        /// <summary>
        /// Top Center.
        /// </summary>
        PicAlignTop        = 1,

        /// <summary>
        /// Top Right.
        /// </summary>
        [Browsable(false)]
        [NewlookDeprecated(true)]
        PicAlignTopRight    = 2,

        /// <summary>
        /// Center Left
        /// </summary>
        PicAlignLeft       = 3,

        /// <summary>
        /// Center
        /// </summary>
        PicAlignCenter     = 4,

        /// <summary>
        /// Center Right
        /// </summary>
        PicAlignRight      = 5,

        /// <summary>
        /// Bottom Left.
        /// </summary>
        [Browsable(false)]
        [NewlookDeprecated(true)]
        PicAlignBottomLeft  = 6,

        /// <summary>
        /// Bottom Center.
        /// </summary>
        PicAlignBottom     = 7,

        /// <summary>
        /// Bottom Center.
        /// </summary>
        [Browsable(false)]
        PicAlignBottomCenter   = 7,

        /// <summary>
        /// Bottom Right.
        /// </summary>
        [Browsable(false)]
        [NewlookDeprecated(true)]
        PicAlignBottomRight = 8,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] TopLeft = PicAlignTopLeft,
        [System.ComponentModel.Browsable(false)] TopCenter = PicAlignTop,
        [System.ComponentModel.Browsable(false)] TopRight = PicAlignTopRight,
        [System.ComponentModel.Browsable(false)] MiddleLeft = PicAlignLeft,
        [System.ComponentModel.Browsable(false)] MiddleRight = PicAlignRight,
        [System.ComponentModel.Browsable(false)] BottomLeft = PicAlignBottomLeft,
        [System.ComponentModel.Browsable(false)] BottomCenter = PicAlignBottomCenter,
        [System.ComponentModel.Browsable(false)] BottomRight = PicAlignBottomRight,

	    // Names ixrinia.ApplicationContext (019) uses.
	    [System.ComponentModel.Browsable(false)] Center = PicAlignCenter
	}

	/// <summary>
    /// Calendar IDs.
    ///
    /// Please note that the property grid does not support enumerations with the
    /// FlagsAttribute and will throw an exception when it parses the property.
	/// </summary>
    public enum CalendarID
    {
        /// <summary>
        /// Gregorian (localized)
        /// </summary>
        [Display(Name = "Gregorian (Localized)")]
        GregorianLocalized = 1,

        /// <summary>
        /// Gregorian (US English)
        /// </summary>
        [Display(Name = "Gregorian (US English)")]
        GregorianUsEnglish = 2,

        /// <summary>
        /// Japanese Wareki
        /// </summary>
        [Display(Name = "Japanese Wareki")]
        Japanese = 3,

        /// <summary>
        /// Taiwanese
        /// </summary>
        [Display(Name = "Taiwanese")]
        Taiwanese = 4,

        /// <summary>
        /// Korean Tangun
        /// </summary>
        [Display(Name = "Korean Tangun")]
        Korean = 5,

        /// <summary>
        /// Thai Buddhist
        /// </summary>
        [Display(Name = "Thai Buddhist")]
        Thai = 7,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] GregorianCalendar = GregorianLocalized,
        [System.ComponentModel.Browsable(false)] FrenchCalendar = GregorianUsEnglish,
        [System.ComponentModel.Browsable(false)] JapaneseCalendar = Japanese,
        [System.ComponentModel.Browsable(false)] TaiwanCalendar = Taiwanese,
        [System.ComponentModel.Browsable(false)] KoreanCalendar = Korean,
        [System.ComponentModel.Browsable(false)] BuddhistCalendar = Thai,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] GREGORIAN = GregorianLocalized,
        [System.ComponentModel.Browsable(false)] LTR_US = GregorianUsEnglish,

        // Name ixrinia.Designer (027) uses.
        [System.ComponentModel.Browsable(false)] Gregorian = GregorianLocalized
    }

    /// <summary>
    /// CollectionPropertyCodes.
    /// </summary>
    public enum CollectionPropertyCodes : int
    {
        /// <summary>
        /// User.
        /// </summary>
        User = 1000,

        /// <summary>
        /// Name.
        /// </summary>
        Name = 11000,

        /// <summary>
        /// Count.
        /// </summary>
        Count = 12000,

        /// <summary>
        /// Items.
        /// </summary>
        Items = 12001,
    }

    /// <summary>
    /// ComboStyle.
    /// </summary>
    public enum ComboStyle : short
    {
        /// <summary>
        /// ComboDropDown.
        /// </summary>
        ComboDropDown = 0,

        /// <summary>
        /// ComboDropDownList.
        /// </summary>
        ComboDropDownList = 1,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] DropDown = ComboDropDown,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] DropDownList = ComboDropDownList,

        // Name obderio (040) uses for the editable drop-down.
        [System.ComponentModel.Browsable(false)] DropDownCombo = ComboDropDown
    }

    /// <summary>
    /// Content scaling models.
    ///
    /// Please note that the property grid does not support enumerations with the
    /// FlagsAttribute and will throw an exception when it parses the property.
    /// </summary>
    public enum ContentScalingType
    {
        /// <summary>
        /// Stretch the content to the size of the control.
        /// </summary>
        Stretch = 0,

        /// <summary>
        /// Zoom-to-fit the content to fit within the control.
        /// </summary>
        Zoom,

        /// <summary>
        /// Fixed size of the content.
        /// </summary>
        Fixed
    }

    /// <summary>
    /// Data command types
    /// </summary>
    public enum DBCommandType : short
    {
        /// <summary>
        /// These are plain values, not flags. Combining them with | gives numbers that no member
        /// names, and the enum has no FlagsAttribute.
        /// </summary>
        DBCmdFile = 0x0100,

        DBCmdStoredProc = 0x0004,

        DBCmdTable = 0x0002,

        DBCmdTableDirect = 0x0200,

        DBCmdText = 0x0001,

        DBCmdUnknown = 0x0008,

        /// <summary>
        /// -1 means "not set". The underlying type is short, so values outside -32768..32767 cannot
        /// be stored.
        /// </summary>
        DbCmdUnspecified = -1,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Unknown = DBCmdUnknown,

        // Name ixrinia.Designer (027) uses.
        [System.ComponentModel.Browsable(false)] DBCmdSQL = DBCmdText
    }

    /// <summary>
    /// Cursor location constants.
    /// </summary>
    public enum DBCursorLocation : short
    {
        /// <summary>
        /// The two values are 3 and 2, so 0 is not a defined DBCursorLocation and
        /// default(DBCursorLocation) is undefined.
        /// </summary>
        DBUseClient = 3,

        DBUseServer = 2,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Client = DBUseClient
    }

    /// <summary>
    /// Cursor type values.
    /// </summary>
    public enum DBCursorType : short
    {
        /// <summary>
        /// DBOpenForwardOnly is 0, so default(DBCursorType) or an uninitialised field reads as
        /// forward-only, not as DBOpenUnspecified (-1).
        /// </summary>
        DBOpenDynamic = 2,

        DBOpenForwardOnly = 0,

        DBOpenKeyset = 1,

        DBOpenStatic = 3,

        /// <summary>
        /// -1 is the explicit "not set" value. It has to be assigned, because zero-initialisation
        /// yields DBOpenForwardOnly instead.
        /// </summary>
        DBOpenUnspecified = -1,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Static = DBOpenStatic,

        // Name ixrinia.Designer (027) uses.
        [System.ComponentModel.Browsable(false)] DBOpenFwdOnly = DBOpenForwardOnly
    }

    /// <summary>
    /// Lock mode values.
    /// </summary>
    public enum DBLockType : short
    {
        /// <summary>
        /// No member of DBLockType has the value 0, so a zero-initialised DBLockType holds an
        /// undefined value. Enum.IsDefined returns false for it, and ToString prints "0".
        /// </summary>
        DBLockOptimistic = 3,

        DBLockPessimistic = 2,

        DBLockReadOnly = 1,

        /// <summary>
        /// -1 marks "not set", and a fresh field only holds it if it is assigned.
        /// </summary>
        DBLockUnspecified = -1,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Optimistic = DBLockOptimistic,

        // Names ixrinia.Designer (027) uses.
        [System.ComponentModel.Browsable(false)] DBReadOnly = DBLockReadOnly,
        [System.ComponentModel.Browsable(false)] DBOptimistic = DBLockOptimistic,
        [System.ComponentModel.Browsable(false)] DBPessimistic = DBLockPessimistic
    }

    /// <summary>
    /// Data server types.
    /// </summary>
    public enum DBServerType : short
    {
        /// <summary>
        /// DBServerDDM is 0, so default(DBServerType) reads as DBServerDDM.
        /// </summary>
        DBServerDDM = 0,
        
        DBServerADO = 1,

        // Names callers use for the two servers (006, 019); UNKNOWN is a connection of no known server.
        DDM = DBServerDDM,
        SERVER = DBServerDDM,
        AS400DDM = DBServerDDM,
        DdmOciAccess = DBServerDDM,
        ADO = DBServerADO,
        FILESHARE = DBServerADO,
        SQL = DBServerADO,
        AdoDbConnection = DBServerADO,
        MicrosoftProviderForOledb = DBServerADO,
        UNKNOWN = -1,
        Unknown = UNKNOWN,

        // Names ixrinia.Designer (027) uses: DB2 is edited as a DDM (DRDA) connection string; Caché is reached through ADO.
        DB2 = DBServerDDM,
        Caché = DBServerADO
    }

    /// <summary>
    /// BOF.
    /// </summary>
    public enum DataBOFAction : short
    {
        /// <summary>
        /// The values start at 1, so a zero DataBOFAction is not a defined member.
        /// </summary>
        DataMoveFirst = 1,

        DataStayBOF = 2,

        // Names ixrinia.ApplicationContext (019) uses.
        StopAndWarn = 0
    }

    /// <summary>
    /// EOF.
    /// </summary>
    public enum DataEOFAction : short
    {
        /// <summary>
        /// The values run from 3 to 5 and do not overlap DataBOFAction's 1 and 2. A zero
        /// DataEOFAction is undefined.
        /// </summary>
        DataAddNew = 3,

        DataMoveLast = 4,

        DataStayEOF = 5,

        // Names ixrinia.ApplicationContext (019) uses.
        DoNothingAndWarn = 0
    }

    /// <summary>
    /// DataGridAlignment.
    /// </summary>
    public enum DataGridAlignment : int
    {
        /// <summary>
        /// AlignDefault.
        /// </summary>
        AlignDefault = -1,

        /// <summary>
        /// AlignLeft.
        /// </summary>
        AlignLeft = 4,

        /// <summary>
        /// AlignCenter.
        /// </summary>
        AlignCenter = 5,

        /// <summary>
        /// AlignRight.
        /// </summary>
        AlignRight = 6,

        // Names ixrinia.ApplicationContext (019) uses. The protected, sensitized and across forms are new values.
        [System.ComponentModel.Browsable(false)] Unknown = AlignDefault,
        [System.ComponentModel.Browsable(false)] Uninitialized = AlignDefault,
        [System.ComponentModel.Browsable(false)] Left = AlignLeft,
        [System.ComponentModel.Browsable(false)] Middle = AlignCenter,
        [System.ComponentModel.Browsable(false)] Right = AlignRight,
        [System.ComponentModel.Browsable(false)] eLeft = AlignLeft,
        [System.ComponentModel.Browsable(false)] eCenter = AlignCenter,
        [System.ComponentModel.Browsable(false)] eRight = AlignRight,
        eLeftProtected = 7,
        eLeftSensitized = 8,
        eRightProtected = 9,
        eRightSensitized = 10,
        eCenterAcross = 11,
        eCenterProtected = 12,
        eCenterSensitized = 13,

        // Name obderio (040) uses.
        [System.ComponentModel.Browsable(false)] Center = AlignCenter
    }

    /// <summary>
    /// DataGridCellType.
    /// </summary>
    public enum DataGridCellType : int
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Label.
        /// </summary>
        Label = 4,

        /// <summary>
        /// TextBox.
        /// </summary>
        TextBox = 10,

        /// <summary>
        /// ComboBox.
        /// </summary>
        ComboBox = 12,

        /// <summary>
        /// DateCombo.
        /// </summary>
        DateCombo = 21,

        /// <summary>
        /// CheckBox.
        /// </summary>
        CheckBox  =  8,

        /// <summary>
        /// Image.
        /// </summary>
        Image = 22,

        /// <summary>
        /// UpDown.
        /// </summary>
        UpDown = 20,

        /// <summary>
        /// HTMLFIeld.
        /// </summary>
        HTML = 41,

        /// <summary>
        /// ButtonField.
        /// </summary>
        Button       =  9,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] None = Unknown,
        [System.ComponentModel.Browsable(false)] DataGrid_EntryCell = TextBox,
        [System.ComponentModel.Browsable(false)] DataGrid_OutputCell = Label,
        Any = 1,
        Text = 2,
        DataEntrySelectableText = 3,
        DataEntryNumeric = 5,
        DataEntryHiddenLineObject = 6,
        DataEntryStatusLine = 7,

        // Name ixrinia.Designer (027) uses for the entry cell of a column made from a host input field.
        [System.ComponentModel.Browsable(false)] InputText = TextBox,

        // Name obderio (040) uses for a numeric entry cell.
        [System.ComponentModel.Browsable(false)] Numeric = DataEntryNumeric
    }

    /// <summary>
    /// DataGridColumnSortType.
    /// </summary>
    public enum DataGridColumnSortType : int
    {
        /// <summary>
        /// SortAlphabetic.
        /// </summary>
        SortAlphabetic = 0,

        /// <summary>
        /// SortNumeric.
        /// </summary>
        SortNumeric = 1,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] String = SortAlphabetic,
        [System.ComponentModel.Browsable(false)] Flat = SortAlphabetic,
        [System.ComponentModel.Browsable(false)] Numeric = SortNumeric,
        Auto = 2
    }

    /// <summary>
    /// DataGridPropertyCodes.
    /// </summary>
    public enum DataGridPropertyCodes : int
    {
        /// <summary>
        /// XMLDATA.
        /// </summary>
        XMLDATA = 1001,

        /// <summary>
        /// CAPTIONFORECLR.
        /// </summary>
        CAPTIONFORECLR = 1002,

        /// <summary>
        /// CAPTIONBACKCLR.
        /// </summary>
        CAPTIONBACKCLR = 1003,

        /// <summary>
        /// CAPTIONTEXT.
        /// </summary>
        CAPTIONTEXT = 1004,

        /// <summary>
        /// IMAGELIST.
        /// </summary>
        IMAGELIST = 1005,

        /// <summary>
        /// SHOWCAPTION.
        /// </summary>
        SHOWCAPTION = 1006,

        /// <summary>
        /// SHOWCOLUMNS.
        /// </summary>
        SHOWCOLUMNS = 1007,

        /// <summary>
        /// SHOWHEADERS.
        /// </summary>
        SHOWHEADERS = 1008,

        /// <summary>
        /// SHOWHORZSCROLL.
        /// </summary>
        SHOWHORZSCROLL = 1009,

        /// <summary>
        /// SHOWVERTSCROLL.
        /// </summary>
        SHOWVERTSCROLL = 1010,

        /// <summary>
        /// ONBEGINEDIT.
        /// </summary>
        ONBEGINEDIT = 1011,

        /// <summary>
        /// ONBOF.
        /// </summary>
        ONBOF = 1012,

        /// <summary>
        /// ONENDEDIT.
        /// </summary>
        ONENDEDIT = 1013,

        /// <summary>
        /// ONEOF.
        /// </summary>
        ONEOF = 1014,

        /// <summary>
        /// ONLOADRECORD.
        /// </summary>
        ONLOADRECORD = 1015,

        /// <summary>
        /// ONSCROLL.
        /// </summary>
        ONSCROLL = 1016,

        /// <summary>
        /// ONSORT.
        /// </summary>
        ONSORT = 1017,

        /// <summary>
        /// Columns.
        /// </summary>
        COLUMNS = 1018,

        /// <summary>
        /// FoldCount.
        /// </summary>
        FOLDCOUNT = 1019,

        /// <summary>
        /// USEHOSTCOLORS.
        /// </summary>
        USEHOSTCOLORS = 1020,

        /// <summary>
        /// OPTIONCOLUMN.
        /// </summary>
        OPTIONCOLUMN = 1021,

        /// <summary>
        /// OBJECT.
        /// </summary>
        OBJECT = 1022,

        /// <summary>
        /// LASTSCROLL.
        /// </summary>
        LASTSCROLL = 1023,

        /// <summary>
        /// Rows.
        /// </summary>
        ROWS = 1024,

        /// <summary>
        /// SHOWPROGRESS.
        /// </summary>
        SHOWPROGRESS = 1025,

        /// <summary>
        /// CELLS.
        /// </summary>
        CELLS = 1026,

        /// <summary>
        /// AUTOFITCOLUMNS.
        /// </summary>
        AUTOFITCOLUMNS = 1027,

        /// <summary>
        /// ONCOLRESIZE.
        /// </summary>
        ONCOLRESIZE = 1028,

        /// <summary>
        /// DROPPEDFILESCELL.
        /// </summary>
        DROPPEDFILESCELL = 1029,

        /// <summary>
        /// DATEFORMAT.
        /// </summary>
        DATEFORMAT = 1030,

        /// <summary>
        /// SUBFILEMODE.
        /// </summary>
        SUBFILEMODE = 1031,

        /// <summary>
        /// READONLY.
        /// </summary>
        READONLY = 1032,

        /// <summary>
        /// ROWCOLORREPEAT.
        /// </summary>
        ROWCOLORREPEAT = 1033,

        /// <summary>
        /// LOADALLRECORDS.
        /// </summary>
        LOADALLRECORDS = 1034,

        /// <summary>
        /// BLOCKSIZE.
        /// </summary>
        BLOCKSIZE = 1035,

        /// <summary>
        /// ONALLRECORDSLOADED.
        /// </summary>
        ONALLRECORDSLOADED = 1036,

        // Names callers use for the codes above; each stands for the code it names.
        AutoFitColumns = AUTOFITCOLUMNS,
        BlockSize = BLOCKSIZE,
        Caption = CAPTIONTEXT,
        CaptionBackColor = CAPTIONBACKCLR,
        CaptionForeColor = CAPTIONFORECLR,
        CaptionText = CAPTIONTEXT,
        Cells = CELLS,
        Columns = COLUMNS,
        DroppedFilesCell = DROPPEDFILESCELL,
        FoldCount = FOLDCOUNT,
        HorzScrollBarVisible = SHOWHORZSCROLL,
        ImageList = IMAGELIST,
        LastScroll = LASTSCROLL,
        LoadAllRecords = LOADALLRECORDS,
        OnAllRecordsLoaded = ONALLRECORDSLOADED,
        OnBOF = ONBOF,
        OnBeginEdit = ONBEGINEDIT,
        OnColumnResize = ONCOLRESIZE,
        OnEOF = ONEOF,
        OnEndEdit = ONENDEDIT,
        OnLoadRecord = ONLOADRECORD,
        OnScroll = ONSCROLL,
        OnSort = ONSORT,
        OptionColumn = OPTIONCOLUMN,
        PROP_FOLD = FOLDCOUNT,
        ProgressBarVisible = SHOWPROGRESS,
        ReadOnly = READONLY,
        RowColorRepeat = ROWCOLORREPEAT,
        Rows = ROWS,
        ShowCaption = SHOWCAPTION,
        ShowColumnHeaders = SHOWHEADERS,
        ShowColumns = SHOWCOLUMNS,
        UseHostColors = USEHOSTCOLORS,
        VertScrollBarVisible = SHOWVERTSCROLL,
        XmlData = XMLDATA,
    }

    /// <summary>
    /// FieldPropertyCodes.
    /// </summary>
    public enum FieldPropertyCodes : int
    {
        /// <summary>
        /// GROUP
        /// </summary>
        GROUP = 10,

        /// <summary>
        /// ALIGN
        /// </summary>
        ALIGN = 11,

        /// <summary>
        /// FFW
        /// </summary>
        FFW = 12,

        /// <summary>
        /// ZORDER
        /// </summary>
        ZORDER = 13,

        /// <summary>
        /// ID
        /// </summary>
        ID = 14,

        /// <summary>
        /// PARENTID
        /// </summary>
        PARENTID = 15,

        /// <summary>
        /// TEXT
        /// </summary>
        TEXT = 100,

        /// <summary>
        /// LEFT
        /// </summary>
        LEFT = 101,

        /// <summary>
        /// TOP
        /// </summary>
        TOP = 102,

        /// <summary>
        /// WIDTH
        /// </summary>
        WIDTH = 103,

        /// <summary>
        /// HEIGHT
        /// </summary>
        HEIGHT = 104,

        /// <summary>
        /// FORECLR
        /// </summary>
        FORECLR = 105,

        /// <summary>
        /// BACKCLR
        /// </summary>
        BACKCLR = 106,

        /// <summary>
        /// FONT NAME
        /// </summary>
        FONTNAME = 107,

        /// <summary>
        /// FONT SIZE
        /// </summary>
        FONTSIZE = 108,

        /// <summary>
        /// VISIBLE
        /// </summary>
        VISIBLE = 109,

        /// <summary>
        /// ENABLED
        /// </summary>
        ENABLED = 110,

        /// <summary>
        /// ALIGNMENT
        /// </summary>
        ALIGNMENT = 111,

        /// <summary>
        /// FONTBOLD
        /// </summary>
        FONTBOLD = 112,

        /// <summary>
        /// ITALIC
        /// </summary>
        FONTITALIC = 113,

        /// <summary>
        /// UNDERLINE
        /// </summary>
        FONTULINE = 114,

        /// <summary>
        /// NAME
        /// </summary>
        NAME = 115,

        /// <summary>
        /// ROW
        /// </summary>
        ROW = 116,

        /// <summary>
        /// COLUMN
        /// </summary>
        COLUMN = 117,

        /// <summary>
        /// TYPE
        /// </summary>
        TYPE = 118,

        /// <summary>
        /// VALUE
        /// </summary>
        VALUE = 119,

        /// <summary>
        /// CAPTION
        /// </summary>
        CAPTION = 120,

        /// <summary>
        /// BUDDYCTL
        /// </summary>
        BUDDYCTL = 121,

        /// <summary>
        /// BUDDYKEY
        /// </summary>
        BUDDYKEY = 122,

        /// <summary>
        /// BUDDYPROP
        /// </summary>
        BUDDYPROP = 123,

        /// <summary>
        /// BUDDYVALUE
        /// </summary>
        BUDDYVALUE = 124,

        /// <summary>
        /// TAG
        /// </summary>
        TAG = 127,

        /// <summary>
        /// TABINDEX
        /// </summary>
        TABINDEX = 128,

        /// <summary>
        /// TABCLR
        /// </summary>
        TABCLR = 129,

        /// <summary>
        /// SELECTCLR
        /// </summary>
        SELECTCLR = 130,

        /// <summary>
        /// LOCKED
        /// </summary>
        LOCKED = 131,

        /// <summary>
        /// ONCLICK
        /// </summary>
        ONCLICK = 150,

        /// <summary>
        /// VARIABLE
        /// </summary>
        VARIABLE = 151,

        /// <summary>
        /// ONDBLCLICK
        /// </summary>
        ONDBLCLICK = 152,

        /// <summary>
        /// ONGOTFOCUS
        /// </summary>
        ONGOTFOCUS = 155,

        /// <summary>
        /// ONLOSTFOCUS
        /// </summary>
        ONLOSTFOCUS = 156,

        /// <summary>
        /// ONCHANGE
        /// </summary>
        ONCHANGE = 157,

        /// <summary>
        /// ONSPINDOWN
        /// </summary>
        ONSPINDOWN = 158,

        /// <summary>
        /// ONSPINUP
        /// </summary>
        ONSPINUP = 159,

        /// <summary>
        /// ONDROPDOWN
        /// </summary>
        ONDROPDOWN = 160,

        /// <summary>
        /// ONOPTION
        /// </summary>
        ONOPTION = 161,

        /// <summary>
        /// ONMOUSEENTER
        /// </summary>
        ONMOUSEENTER = 162,

        /// <summary>
        /// ONMOUSEEXIT
        /// </summary>
        ONMOUSEEXIT = 163,

        /// <summary>
        /// ONBOF
        /// </summary>
        ONBOF = 164,

        /// <summary>
        /// ONEOF
        /// </summary>
        ONEOF = 165,

        /// <summary>
        /// ONCLICKNEXT
        /// </summary>
        ONCLICKNEXT = 166,

        /// <summary>
        /// ONCLICKPREVIOUS
        /// </summary>
        ONCLICKPREVIOUS = 167,

        /// <summary>
        /// ONSHOWOPTIONS
        /// </summary>
        ONSHOWOPTIONS = 168,

        /// <summary>
        /// ONDROP
        /// </summary>
        ONDROP = 169,

        /// <summary>
        /// ONCLICKFIRST
        /// </summary>
        ONCLICKFIRST = 170,

        /// <summary>
        /// ONCLICKLAST
        /// </summary>
        ONCLICKLAST = 171,

        /// <summary>
        /// PICTURE256
        /// </summary>
        PICTURE256 = 199,

        /// <summary>
        /// PICTURE16
        /// </summary>
        PICTURE16 = 200,

        /// <summary>
        /// BORDER
        /// </summary>
        BORDER = 201,

        /// <summary>
        /// TAKEFOCUS
        /// </summary>
        TAKEFOCUS = 202,

        /// <summary>
        /// MASKCLR
        /// </summary>
        MASKCLR = 203,

        /// <summary>
        /// AUTOSIZE
        /// </summary>
        AUTOSIZE = 204,

        /// <summary>
        /// MAXLENGTH
        /// </summary>
        MAXLENGTH = 205,

        /// <summary>
        /// GROUPSTART
        /// </summary>
        GROUPSTART = 206,

        /// <summary>
        /// TABSTOP
        /// </summary>
        TABSTOP = 207,

        /// <summary>
        /// MINRANGE
        /// </summary>
        MINRANGE = 208,

        /// <summary>
        /// MAXRANGE
        /// </summary>
        MAXRANGE = 209,

        /// <summary>
        /// RETVALUES
        /// </summary>
        RETVALUES = 210,

        /// <summary>
        /// DSPVALUES
        /// </summary>
        DSPVALUES = 211,

        /// <summary>
        /// OUTPUTROW
        /// </summary>
        OUTPUTROW = 212,

        /// <summary>
        /// OUTPUTCOL
        /// </summary>
        OUTPUTCOL = 213,

        /// <summary>
        /// OUTPUTKEY
        /// </summary>
        OUTPUTKEY = 214,

        /// <summary>
        /// PICALIGN
        /// </summary>
        PICALIGN = 215,

        /// <summary>
        /// PICSIZE
        /// </summary>
        PICSIZE = 216,

        /// <summary>
        /// FORMAT
        /// </summary>
        FORMAT = 217,

        /// <summary>
        /// OPTIONS
        /// </summary>
        OPTIONS = 218,

        /// <summary>
        /// OUTPUTPOS
        /// </summary>
        OUTPUTPOS = 219,

        /// <summary>
        /// PASSWORD
        /// </summary>
        PASSWORD = 220,

        /// <summary>
        /// SORTED
        /// </summary>
        SORTED = 221,

        /// <summary>
        /// DLIST
        /// </summary>
        DLIST = 222,

        /// <summary>
        /// INTHEIGHT
        /// </summary>
        INTHEIGHT = 223,

        /// <summary>
        /// LISTCOUNT
        /// </summary>
        LISTCOUNT = 224,

        /// <summary>
        /// LISTINDEX
        /// </summary>
        LISTINDEX = 225,

        /// <summary>
        /// STYLE
        /// </summary>
        STYLE = 226,

        /// <summary>
        /// ROWINDEX.
        /// </summary>
        ROWINDEX = 227,

        /// <summary>
        /// COLINDEX.
        /// </summary>
        COLINDEX = 228,

        /// <summary>
        /// CHOICES.
        /// </summary>
        CHOICES = 229,

        /// <summary>
        /// USEMASKCLR.
        /// </summary>
        USEMASKCLR = 230,

        /// <summary>
        /// MULTILINE.
        /// </summary>
        MULTILINE = 231,

        /// <summary>
        /// TRISTATE.
        /// </summary>
        TRISTATE = 232,

        /// <summary>
        /// PASSWORDCHAR.
        /// </summary>
        PASSWORDCHAR = 233,

        /// <summary>
        /// AUTOTAB.
        /// </summary>
        AUTOTAB = 234,

        /// <summary>
        /// UPPERCASE.
        /// </summary>
        UPPERCASE = 235,

        /// <summary>
        /// SCROLLBARS.
        /// </summary>
        SCROLLBARS = 236,

        /// <summary>
        /// DATEFORMAT.
        /// </summary>
        DATEFORMAT = 237,

        /// <summary>
        /// ROWCOUNT.
        /// </summary>
        ROWCOUNT = 240,

        /// <summary>
        /// COLCOUNT.
        /// </summary>
        COLCOUNT = 241,

        /// <summary>
        /// DATA ITEM DATA.
        /// </summary>
        DITEMDATA = 242,

        /// <summary>
        /// NEWINDEX.
        /// </summary>
        NEWINDEX = 243,

        /// <summary>
        /// TOPINDEX.
        /// </summary>
        TOPINDEX = 244,

        /// <summary>
        /// CELL.
        /// </summary>
        CELL = 245,

        /// <summary>
        /// ORIENT.
        /// </summary>
        ORIENT = 246,

        /// <summary>
        /// WRAP.
        /// </summary>
        WRAP = 247,

        /// <summary>
        /// HEADROWS.
        /// </summary>
        HEADROWS = 248,

        /// <summary>
        /// LIST.
        /// </summary>
        LIST = 249,

        /// <summary>
        /// ITEMDATA.
        /// </summary>
        ITEMDATA = 250,

        /// <summary>
        /// BLINK.
        /// </summary>
        BLINK = 251,

        /// <summary>
        /// LASTOPTION.
        /// </summary>
        LASTOPTION = 252,

        /// <summary>
        /// HOVERCLR.
        /// </summary>
        HOVERCLR = 253,

        /// <summary>
        /// USEHOVERCLR.
        /// </summary>
        USEHOVERCLR = 254,

        /// <summary>
        /// SENDKEY.
        /// </summary>
        SENDKEY = 255,

        /// <summary>
        /// BACKSTYLE.
        /// </summary>
        BACKSTYLE = 256,

        /// <summary>
        /// BORDERWIDTH.
        /// </summary>
        BORDERWIDTH = 257,

        /// <summary>
        /// BORDERCLR.
        /// </summary>
        BORDERCLR = 258,

        /// <summary>
        /// TEXTSTYLE.
        /// </summary>
        TEXTSTYLE = 259,

        /// <summary>
        /// USEMNEMONIC.
        /// </summary>
        USEMNEMONIC = 260,

        /// <summary>
        /// WORDWRAP.
        /// </summary>
        WORDWRAP = 261,

        /// <summary>
        /// PICTILE.
        /// </summary>
        PICTILE = 262,

        /// <summary>
        /// HOVERPIC.
        /// </summary>
        HOVERPIC = 263,

        /// <summary>
        /// DOWNPIC.
        /// </summary>
        DOWNPIC = 264,

        /// <summary>
        /// DISABLEDPIC.
        /// </summary>
        DISABLEDPIC = 265,

        /// <summary>
        /// PICTURE.
        /// </summary>
        PICTURE = 266,

        /// <summary>
        /// TOOLTIP.
        /// </summary>
        TOOLTIP = 267,

        /// <summary>
        /// PICCOLOR.
        /// </summary>
        PICCOLOR = 271,

        /// <summary>
        /// PICQUALITY.
        /// </summary>
        PICQUALITY = 272,

        /// <summary>
        /// PICOPACITY.
        /// </summary>
        PICOPACITY = 273,

        /// <summary>
        /// MARKER.
        /// </summary>
        MARKER = 274,

        /// <summary>
        /// CCSID.
        /// </summary>
        CCSID  = 275,

        /// <summary>
        /// DATASOURCE.
        /// </summary>
        DATASOURCE = 276,

        /// <summary>
        /// DATAFIELD.
        /// </summary>
        DATAFIELD = 277,

        /// <summary>
        /// BOFACTION.
        /// </summary>
        BOFACTION = 279,

        /// <summary>
        /// EOFACTION.
        /// </summary>
        EOFACTION = 280,

        /// <summary>
        /// CONNECTSTRING.
        /// </summary>
        CONNECTSTRING = 281,

        /// <summary>
        /// SERVER.
        /// </summary>
        SERVER = 282,

        /// <summary>
        /// SOURCE.
        /// </summary>
        SOURCE = 283,

        /// <summary>
        /// CURSORLOCATION.
        /// </summary>
        CURSORLOCATION = 284,

        /// <summary>
        /// CURSORTYPE.
        /// </summary>
        CURSORTYPE = 285,

        /// <summary>
        /// LOCKTYPE.
        /// </summary>
        LOCKTYPE = 286,

        /// <summary>
        /// COMMANDTYPE.
        /// </summary>
        COMMANDTYPE = 287,

        /// <summary>
        /// READONLY.
        /// </summary>
        READONLY = 288,

        /// <summary>
        /// DISPLAYFORMAT.
        /// </summary>
        DISPLAYFORMAT = 289,

        /// <summary>
        /// FORMATTEDTEXT.
        /// </summary>
        FORMATTEDTEXT = 290,

        /// <summary>
        /// PLACEHOLDER.
        /// </summary>
        PLACEHOLDER = 291,

        /// <summary>
        /// INPUTTYPE.
        /// </summary>
        INPUTTYPE = 292,

        /// <summary>
        /// CSSCLASS.
        /// </summary>
        CSSCLASS = 293,

        /// <summary>
        /// ALLOWHTML.
        /// </summary>
        ALLOWHTML = 294,

        /// <summary>
        /// SPELLCHECK.
        /// </summary>
        SPELLCHECK = 295,

        /// <summary>
        /// SUBTITLE FCLR.
        /// </summary>
        SUBTITLEFCLR = 300,

        /// <summary>
        /// SUBTITLE BCLR.
        /// </summary>
        SUBTITLEBCLR = 301,

        /// <summary>
        /// SUBFILE EDIT FCLR.
        /// </summary>
        SUBEDITFCLR = 302,

        /// <summary>
        /// SUBFILE EDIT BCLR.
        /// </summary>
        SUBEDITBCLR = 303,

        /// <summary>
        /// SUBFILE STATIC1 FCLR.
        /// </summary>
        SUBSTATIC1FCLR = 304,

        /// <summary>
        /// SUBFILE STATIC1 BCLR.
        /// </summary>
        SUBSTATIC1BCLR = 305,

        /// <summary>
        /// SUBFILE STATIC2 FCLR.
        /// </summary>
        SUBSTATIC2FCLR = 306,

        /// <summary>
        /// SUBFILE STATIC2 BCLR.
        /// </summary>
        SUBSTATIC2BCLR = 307,

        /// <summary>
        /// SUBFILE LINE FCLR.
        /// </summary>
        SUBLINEFCLR = 308,

        /// <summary>
        /// SUBFILE LINE BCLR.
        /// </summary>
        SUBLINEBCLR = 309,

        /// <summary>
        /// SUBUPARROW.
        /// </summary>
        SUBUPARROW = 310,

        /// <summary>
        /// SUBDNARROW.
        /// </summary>
        SUBDNARROW = 311,

        /// <summary>
        /// SUBFILE DESIGN CODE.
        /// </summary>
        SUBDEFAULT = 312,

        /// <summary>
        /// SUBFILE DESIGN CODE.
        /// </summary>
        SUBSTATICREPEAT = 313,

        /// <summary>
        /// CALTXT1CLR.
        /// </summary>
        CALTXT1CLR = 314,

        /// <summary>
        /// CALTXT2CLR.
        /// </summary>
        CALTXT2CLR = 315,

        /// <summary>
        /// CALTODAYCLR.
        /// </summary>
        CALTODAYCLR = 316,

        /// <summary>
        /// CALCELLCLR.
        /// </summary>
        CALCELLCLR = 317,

        /// <summary>
        /// CALCELLSELCLR.
        /// </summary>
        CALCELLSELCLR = 318,

        /// <summary>
        /// CALBACKCLR.
        /// </summary>
        CALBACKCLR = 319,

        /// <summary>
        /// CALENDAR.
        /// </summary>
        CALENDAR = 320,

        /// <summary>
        /// NUM BACK FCLR.
        /// </summary>
        NUMBACKCLR = 321,

        /// <summary>
        /// NUM BUT FCLR.
        /// </summary>
        NUMBUTFORECLR = 322,

        /// <summary>
        /// NUM HIGHLIGHT FCLR.
        /// </summary>
        NUMHIGFORECLR = 323,

        /// <summary>
        /// NUMERICFORMAT.
        /// </summary>
        NUMERICFORMAT = 324,

        /// <summary>
        /// CURRENCY.
        /// </summary>
        CURRENCY = 325,

        /// <summary>
        /// DECIMAL.
        /// </summary>
        DECIMAL = 326,

        /// <summary>
        /// THOUSAND.
        /// </summary>
        THOUSAND = 327,

        /// <summary>
        /// TICKFREQ.
        /// </summary>
        TICKFREQ = 329,

        /// <summary>
        /// TICKSTYLE.
        /// </summary>
        TICKSTYLE = 330,

        /// <summary>
        /// LARGECHANGE.
        /// </summary>
        LARGECHANGE = 331,

        /// <summary>
        /// SELECTRANGE.
        /// </summary>
        SELECTRANGE = 332,

        /// <summary>
        /// SELLENGTH.
        /// </summary>
        SELLENGTH = 333,

        /// <summary>
        /// SELSTART.
        /// </summary>
        SELSTART = 334,

        /// <summary>
        /// SMALLCHANGE.
        /// </summary>
        SMALLCHANGE = 335,

        /// <summary>
        /// CONTROLSCOLINDEX.
        /// </summary>
        CONTROLSCOLINDEX = 336,

        /// <summary>
        /// HYPERLINK.
        /// </summary>
        HYPERLINK = 337,

        /// <summary>
        /// ALLOWDROP.
        /// </summary>
        ALLOWDROP = 338,

        /// <summary>
        /// DROPPEDFILES.
        /// </summary>
        DROPPEDFILES = 339,

        /// <summary>
        /// HOSTLINEBREAK.
        /// </summary>
        HOSTLINEBREAK = 340,

        /// <summary>
        /// HIDDENTAG.
        /// </summary>
        HIDDENTAG = 341,

        /// <summary>
        /// SHOWLISTVALUES.
        /// </summary>
        SHOWLISTVALUES = 342,

        /// <summary>
        /// USEDROPDOWNLIST.
        /// </summary>
        USEDROPDOWNLIST = 343,

        /// <summary>
        /// PICTUREDATA.
        /// </summary>
        PICTUREDATA = 344,

        /// <summary>
        /// NAVGRPBUTBACKCLR.
        /// </summary>
        NAVGRPBUTBACKCLR = 345,

        /// <summary>
        /// TRANSPARENT.
        /// </summary>
        TRANSPARENT = 346,

        /// <summary>
        /// COLCOUNTS.
        /// </summary>
        COLCOUNTS = 347,

        /// <summary>
        /// ALIGNTOGRIDCOLUMN.
        /// </summary>
        ALIGNTOGRIDCOLUMN = 348,

        /// <summary>
        /// USESWITCHBUTTON.
        /// </summary>
        USESWITCHBUTTON = 349,

        /// <summary>
        /// USESECONDARYCOLOR
        /// </summary>
        USESECONDARYCOLOR = 350,

        /// <summary>
        /// SCALELEFTCOL.
        /// </summary>
        SCALELEFTCOL = 500,

        /// <summary>
        /// SCALERIGHTCOL.
        /// </summary>
        SCALERIGHTCOL = 501,

        /// <summary>
        /// SCALETOPROW.
        /// </summary>
        SCALETOPROW = 502,

        /// <summary>
        /// SCALEBOTTOMROW.
        /// </summary>
        SCALEBOTTOMROW = 503,

        /// <summary>
        /// SCALELEFTOFF.
        /// </summary>
        SCALELEFTOFF = 504,

        /// <summary>
        /// SCALERIGHTOFF.
        /// </summary>
        SCALERIGHTOFF = 505,

        /// <summary>
        /// SCALETOPOFF.
        /// </summary>
        SCALETOPOFF = 506,

        /// <summary>
        /// SCALEBOTTOMOFF.
        /// </summary>
        SCALEBOTTOMOFF = 507,

        /// <summary>
        /// SCALELEFTMIN.
        /// </summary>
        SCALELEFTMIN = 508,

        /// <summary>
        /// SCALERIGHTMIN.
        /// </summary>
        SCALERIGHTMIN = 509,

        /// <summary>
        /// SCALETOPMIN.
        /// </summary>
        SCALETOPMIN = 510,

        /// <summary>
        /// SCALEBOTTOMMIN.
        /// </summary>
        SCALEBOTTOMMIN = 511,

        /// <summary>
        /// INITSIZE.
        /// </summary>
        INITSIZE = 600,

        /// <summary>
        /// CXINIT.
        /// </summary>
        CXINIT = 601,

        /// <summary>
        /// CYINIT.
        /// </summary>
        CYINIT = 602,

        /// <summary>
        /// INITLENGTH.
        /// </summary>
        INITLENGTH = 603,

        /// <summary>
        /// CATEGORY.
        /// </summary>
        CATEGORY = 604,

        /// <summary>
        /// USER
        /// </summary>
        USER = 1000,

        /// <summary>
        /// OA_FIRST
        /// </summary>
        OA_FIRST = 30000,

        /// <summary>
        /// OA_NAME
        /// </summary>
        OA_NAME = 30001,

        /// <summary>
        /// OA_RECORDFORMAT
        /// </summary>
        OA_RECORDFORMAT = 30002,

        /// <summary>
        /// OA_USAGE
        /// </summary>
        OA_USAGE = 30003,

        /// <summary>
        /// OA_DATATYPE
        /// </summary>
        OA_DATATYPE = 30004,

        /// <summary>
        /// OA_ERASED
        /// </summary>
        OA_ERASED = 30005,

        /// <summary>
        /// OA_CCSID
        /// </summary>
        OA_CCSID = 30006,

        /// <summary>
        /// OA_REFFLD
        /// </summary>
        OA_REFFLD = 30007,

        /// <summary>
        /// OA_SUBFILEROW.
        /// </summary>
        OA_SUBFILEROW = 30010,

        /// <summary>
        /// OA_SUBFILEXML.
        /// </summary>
        OA_SUBFILEXML = 30011,

        /// <summary>
        /// OA_FOLDCOUNT.
        /// </summary>
        OA_FOLDCOUNT = 30012,

        /// <summary>
        /// Subfile end row. 
        /// </summary>
        OA_SUBFILEENDROW = 30013,

        /// <summary>
        /// OA_RANGE
        /// </summary>
        OA_RANGE = 30020,

        /// <summary>
        /// OA_VALUES
        /// </summary>
        OA_VALUES = 30021,

        /// <summary>
        /// OA_DATFMT.
        /// </summary>
        OA_DATFMT = 30100,

        /// <summary>
        /// OA_DATEFORMAT.
        /// </summary>
        OA_DATEFORMAT = 30101,

        /// <summary>
        /// OA_DATESEPARATOR.
        /// </summary>
        OA_DATESEPARATOR = 30102,

        /// <summary>
        /// OA_TIMFMT.
        /// </summary>
        OA_TIMFMT = 30110,

        /// <summary>
        /// OA_TIMEFORMAT.
        /// </summary>
        OA_TIMEFORMAT = 30111,

        /// <summary>
        /// OA_TIMESEPARATOR.
        /// </summary>
        OA_TIMESEPARATOR = 30112,

        /// <summary>
        /// OA_FIELDDATAID
        /// </summary>
        OA_FIELDDATAID = 31000,

        /// <summary>
        /// OA_LAST
        /// </summary>
        OA_LAST = 32000,

        // Names callers use for the codes above; each stands for the code it names.
        ALIGN_TO_GRID_COLUMN = ALIGNTOGRIDCOLUMN,
        ALLOW_DROP = ALLOWDROP,
        AP_LBOXPROPERTY_ALLOW_DROP = ALLOWDROP,
        AP_LBOXPROPERTY_BACKCOLOR = BACKCLR,
        AP_LBOXPROPERTY_CCSID = CCSID,
        AP_LBOXPROPERTY_DESIGN_ITER_ITEM_DATA = DITEMDATA,
        AP_LBOXPROPERTY_DESIGN_ITER_LIST = DLIST,
        AP_LBOXPROPERTY_DROPPED_FILES = DROPPEDFILES,
        AP_LBOXPROPERTY_FONTBOLD = FONTBOLD,
        AP_LBOXPROPERTY_FONTITALIC = FONTITALIC,
        AP_LBOXPROPERTY_FONTNAME = FONTNAME,
        AP_LBOXPROPERTY_FONTSIZE = FONTSIZE,
        AP_LBOXPROPERTY_FONTUNDERLINE = FONTULINE,
        AP_LBOXPROPERTY_FORECOLOR = FORECLR,
        AP_LBOXPROPERTY_GROUP_START = GROUPSTART,
        AP_LBOXPROPERTY_INTEGRAL_HEIGHT = INTHEIGHT,
        AP_LBOXPROPERTY_ITEM_DATA = ITEMDATA,
        AP_LBOXPROPERTY_LIST = LIST,
        AP_LBOXPROPERTY_LIST_COUNT = LISTCOUNT,
        AP_LBOXPROPERTY_LIST_INDEX = LISTINDEX,
        AP_LBOXPROPERTY_NEW_INDEX = NEWINDEX,
        AP_LBOXPROPERTY_ONCHANGE = ONCHANGE,
        AP_LBOXPROPERTY_ONDBLCLICK = ONDBLCLICK,
        AP_LBOXPROPERTY_ONDROP = ONDROP,
        AP_LBOXPROPERTY_ONGOTFOCUS = ONGOTFOCUS,
        AP_LBOXPROPERTY_ONLOSTFOCUS = ONLOSTFOCUS,
        AP_LBOXPROPERTY_SORTED = SORTED,
        AP_LBOXPROPERTY_TABSTOP = TABSTOP,
        AP_LBOXPROPERTY_TEXT = TEXT,
        AP_LBOXPROPERTY_TOOLTIP_TEXT = TOOLTIP,
        AP_LBOXPROPERTY_TOP_INDEX = TOPINDEX,
        AP_LBOXPROPERTY_TYPE = TYPE,
        AP_LBOXPROPERTY_VARIABLE = VARIABLE,
        AlignToGridColumn = ALIGNTOGRIDCOLUMN,
        Alignment = ALIGNMENT,
        AllowDrop = ALLOWDROP,
        AllowHtml = ALLOWHTML,
        BACKCOLOR = BACKCLR,
        BACK_COLOR = BACKCLR,
        BACK_STYLE = BACKSTYLE,
        BOFAction = BOFACTION,
        BORDER_COLOR = BORDERCLR,
        BORDER_STYLE = BORDER,
        BORDER_WIDTH = BORDERWIDTH,
        BUDDY_CONTROL = BUDDYCTL,
        BUDDY_PROPERTY = BUDDYPROP,
        BackColor = BACKCLR,
        BackColorRepeat = SUBSTATICREPEAT,
        BackStyle = BACKSTYLE,
        Background = BACKCLR,
        Blink = BLINK,
        Bold = FONTBOLD,
        BorderColor = BORDERCLR,
        BorderStyle = BORDER,
        BorderWidth = BORDERWIDTH,
        BuddyControl = BUDDYCTL,
        BuddyKey = BUDDYKEY,
        BuddyProperty = BUDDYPROP,
        BuddyValue = BUDDYVALUE,
        CALENDAR_ID = CALENDAR,
        CSS_CLASS = CSSCLASS,
        CalculatorBackColor = NUMBACKCLR,
        CalculatorButtonForeColor = NUMBUTFORECLR,
        CalculatorHighlightForeColor = NUMHIGFORECLR,
        CalendarBackColor = CALBACKCLR,
        CalendarCellBackColor = CALCELLCLR,
        CalendarCellForeColor = CALTXT1CLR,
        CalendarID = CALENDAR,
        CalendarSelectedBackColor = CALCELLSELCLR,
        CalendarTodayColor = CALTODAYCLR,
        CalendarTrailingForeColor = CALTXT2CLR,
        Caption = CAPTION,
        Ccsid = CCSID,
        Cell = CELL,
        Choices = CHOICES,
        Click = ONCLICK,
        ColCount = COLCOUNT,
        ColCounts = COLCOUNTS,
        CommandType = COMMANDTYPE,
        ConnectionString = CONNECTSTRING,
        CursorLocation = CURSORLOCATION,
        CursorType = CURSORTYPE,
        DATE_FORMAT = DATEFORMAT,
        DECIMAL_SYMBOL = DECIMAL,
        DIGIT_GROUPING_SYMBOL = THOUSAND,
        DROPPED_FILES = DROPPEDFILES,
        DataAltBackColor = SUBSTATIC2BCLR,
        DataAltForeColor = SUBSTATIC2FCLR,
        DataBackColor = SUBSTATIC1BCLR,
        DataField = DATAFIELD,
        DataForeColor = SUBSTATIC1FCLR,
        DataSource = DATASOURCE,
        DateFormat = DATEFORMAT,
        DblClick = ONDBLCLICK,
        DecimalSymbol = DECIMAL,
        DefaultOption = SUBDEFAULT,
        DesignerItemData = DITEMDATA,
        DesignerList = DLIST,
        DigitGroupingSymbol = THOUSAND,
        DisabledPicture = DISABLEDPIC,
        DisplayFormat = DISPLAYFORMAT,
        DisplayHostLineBreak = HOSTLINEBREAK,
        DisplayValues = DSPVALUES,
        DownPicture = DOWNPIC,
        Drop = ONDROP,
        DroppedFiles = DROPPEDFILES,
        EOFAction = EOFACTION,
        Enabled = ENABLED,
        EntryBackColor = SUBEDITBCLR,
        EntryForeColor = SUBEDITFCLR,
        FLD_ALIGN_TO_COLUMN = ALIGNTOGRIDCOLUMN,
        FONTUNDERLINE = FONTULINE,
        FONT_BOLD = FONTBOLD,
        FONT_ITALIC = FONTITALIC,
        FONT_NAME = FONTNAME,
        FONT_SIZE = FONTSIZE,
        FONT_UNDERLINE = FONTULINE,
        FORECOLOR = FORECLR,
        FORM_CONTROLS_COLLECTION_INDEX = CONTROLSCOLINDEX,
        FaceName = FONTNAME,
        FieldCCSID = CCSID,
        FieldID = ID,
        FontBold = FONTBOLD,
        FontFamilyName = FONTNAME,
        FontItalic = FONTITALIC,
        FontName = FONTNAME,
        FontSize = FONTSIZE,
        FontUnderline = FONTULINE,
        ForeColor = FORECLR,
        Foreground = FORECLR,
        ForegroundColor = FORECLR,
        Format = FORMAT,
        FormattedText = FORMATTEDTEXT,
        GroupStart = GROUPSTART,
        HOVERCOLOR = HOVERCLR,
        HeadRows = HEADROWS,
        HeadingBackColor = SUBTITLEBCLR,
        HeadingForeColor = SUBTITLEFCLR,
        Height = HEIGHT,
        HoverColor = HOVERCLR,
        HoverPicture = HOVERPIC,
        Hyperlink = HYPERLINK,
        HyperlinkUrl = HYPERLINK,
        INITIAL_SIZE = INITSIZE,
        Identifier1 = OA_FIRST,
        InputType = INPUTTYPE,
        Instance2 = OA_LAST,
        IntegralHeight = INTHEIGHT,
        Italic = FONTITALIC,
        ItemData = ITEMDATA,
        LargeChange = LARGECHANGE,
        LastOption = LASTOPTION,
        Left = LEFT,
        List = LIST,
        ListCount = LISTCOUNT,
        ListIndex = LISTINDEX,
        LockType = LOCKTYPE,
        MASKCOLOR = MASKCLR,
        Marker = MARKER,
        MaskColor = MASKCLR,
        Max = MAXRANGE,
        MaxLength = MAXLENGTH,
        Min = MINRANGE,
        MouseEnter = ONMOUSEENTER,
        MouseExit = ONMOUSEEXIT,
        MultiLine = MULTILINE,
        NUMERIC_FORMAT = NUMERICFORMAT,
        Name = NAME,
        NewIndex = NEWINDEX,
        NumericFormat = NUMERICFORMAT,
        ON_CLICK = ONCLICK,
        ON_DBLCLICK = ONDBLCLICK,
        ON_DROP = ONDROP,
        ON_MOUSE_ENTER = ONMOUSEENTER,
        ON_MOUSE_EXIT = ONMOUSEEXIT,
        OnBOF = ONBOF,
        OnChange = ONCHANGE,
        OnClick = ONCLICK,
        OnClickFirst = ONCLICKFIRST,
        OnClickLast = ONCLICKLAST,
        OnClickNext = ONCLICKNEXT,
        OnClickPrevious = ONCLICKPREVIOUS,
        OnDblClick = ONDBLCLICK,
        OnDownClick = ONSPINDOWN,
        OnDrop = ONDROP,
        OnDropDown = ONDROPDOWN,
        OnEOF = ONEOF,
        OnGotFocus = ONGOTFOCUS,
        OnLostFocus = ONLOSTFOCUS,
        OnMouseEnter = ONMOUSEENTER,
        OnMouseExit = ONMOUSEEXIT,
        OnOption = ONOPTION,
        OnShowOptions = ONSHOWOPTIONS,
        OnUpClick = ONSPINUP,
        Orientation = ORIENT,
        Owner = PARENTID,
        PARENT_ID = PARENTID,
        PICTUREEX = PICTUREDATA,
        PICTURE_ALIGNMENT = PICALIGN,
        PICTURE_COLOR = PICCOLOR,
        PICTURE_NAME = PICTURE,
        PICTURE_OPACITY = PICOPACITY,
        PICTURE_QUALITY = PICQUALITY,
        PICTURE_SIZE = PICSIZE,
        PICTURE_TILE = PICTILE,
        PROP_FLD_INTERNAL_BUNDLE_ID = GROUP,
        PROP_FLD_INTERNAL_FFW = FFW,
        PROP_FLD_INTERNAL_ID = ID,
        PROP_FLD_INTERNAL_PARENT = PARENTID,
        PasswordChar = PASSWORDCHAR,
        Picture = PICTURE,
        PictureAlignment = PICALIGN,
        PictureOpacity = PICOPACITY,
        PictureQuality = PICQUALITY,
        PictureSize = PICSIZE,
        PictureTile = PICTILE,
        Placeholder = PLACEHOLDER,
        PointSize = FONTSIZE,
        RP_ALLOW_DROP = ALLOWDROP,
        RP_AUTOSIZE = AUTOSIZE,
        RP_AUTOTAB = AUTOTAB,
        RP_BACKCOLOR = BACKCLR,
        RP_BACKSTYLE = BACKSTYLE,
        RP_BLINK = BLINK,
        RP_BORDERCOLOR = BORDERCLR,
        RP_BORDERSTYLE = BORDER,
        RP_BORDERWIDTH = BORDERWIDTH,
        RP_BUDDYCONTROL = BUDDYCTL,
        RP_BUDDYKEY = BUDDYKEY,
        RP_BUDDYPROPERTY = BUDDYPROP,
        RP_BUDDYVALUE = BUDDYVALUE,
        RP_CAPTION = CAPTION,
        RP_CCSID = CCSID,
        RP_DATAFIELD = DATAFIELD,
        RP_DATASOURCE = DATASOURCE,
        RP_DISPLAYFORMAT = DISPLAYFORMAT,
        RP_DROP_FILES = DROPPEDFILES,
        RP_ENABLED = ENABLED,
        RP_FONTBOLD = FONTBOLD,
        RP_FONTITALIC = FONTITALIC,
        RP_FONTNAME = FONTNAME,
        RP_FONTSIZE = FONTSIZE,
        RP_FONTUNDERLINE = FONTULINE,
        RP_FORECOLOR = FORECLR,
        RP_FORMAT = FORMAT,
        RP_FORMATTEDTEXT = FORMATTEDTEXT,
        RP_FORM_CONTROLS_COLLECTION_INDEX = CONTROLSCOLINDEX,
        RP_GROUPSTART = GROUPSTART,
        RP_HIDDEN_TAG = HIDDENTAG,
        RP_HOVERCOLOR = HOVERCLR,
        RP_HYPERLINK = HYPERLINK,
        RP_MASKCOLOR = MASKCLR,
        RP_ONCHANGE = ONCHANGE,
        RP_ONCLICK = ONCLICK,
        RP_ONDBLCLICK = ONDBLCLICK,
        RP_ONDROP = ONDROP,
        RP_ONGOTFOCUS = ONGOTFOCUS,
        RP_ONLOSTFOCUS = ONLOSTFOCUS,
        RP_ONMOUSEENTER = ONMOUSEENTER,
        RP_ONMOUSEEXIT = ONMOUSEEXIT,
        RP_PICTURE = PICTURE,
        RP_PICTURE16 = PICTURE16,
        RP_PICTURE256 = PICTURE256,
        RP_PICTUREALIGNMENT = PICALIGN,
        RP_PICTURECOLOR = PICCOLOR,
        RP_PICTUREOPACITY = PICOPACITY,
        RP_PICTUREQUALITY = PICQUALITY,
        RP_PICTURESIZE = PICSIZE,
        RP_PICTURETILE = PICTILE,
        RP_TABINDEX = TABINDEX,
        RP_TABSTOP = TABSTOP,
        RP_TAB_COLOR = TABCLR,
        RP_TAKEFOCUSONCLICK = TAKEFOCUS,
        RP_TEXT = TEXT,
        RP_TEXTSTYLE = TEXTSTYLE,
        RP_TOOLTIPTEXT = TOOLTIP,
        RP_UPPERCASE = UPPERCASE,
        RP_USEHOVERCOLOR = USEHOVERCLR,
        RP_USEMASKCOLOR = USEMASKCLR,
        RP_USEMNEMONIC = USEMNEMONIC,
        RP_VALUE = VALUE,
        RP_WORDWRAP = WORDWRAP,
        ReadOnly = READONLY,
        ReturnValues = RETVALUES,
        RowCount = ROWCOUNT,
        RowIndex = ROWINDEX,
        SELECTED_FORECOLOR = SELECTCLR,
        Scrolling = SCROLLBARS,
        SelLength = SELLENGTH,
        SelStart = SELSTART,
        SelectRange = SELECTRANGE,
        Server = SERVER,
        ShowDropDownListValues = SHOWLISTVALUES,
        SmallChange = SMALLCHANGE,
        Sorted = SORTED,
        Source = SOURCE,
        SpellCheck = SPELLCHECK,
        Style = STYLE,
        TAB_COLOR = TABCLR,
        TAB_INDEX = TABINDEX,
        TOOLTIPTEXT = TOOLTIP,
        TOOL_TIP_TEXT = TOOLTIP,
        TabStop = TABSTOP,
        TakeFocusOnClick = TAKEFOCUS,
        Text = TEXT,
        TextStyle = TEXTSTYLE,
        TickFrequency = TICKFREQ,
        TickStyle = TICKSTYLE,
        ToolTip = TOOLTIP,
        ToolTipText = TOOLTIP,
        Top = TOP,
        Transparent = TRANSPARENT,
        TriState = TRISTATE,
        Type = TYPE,
        TypeInt = TYPE,
        USE_MASKCOLOR = USEMASKCLR,
        USE_SECONDARY_COLOR = USESECONDARYCOLOR,
        Underline = FONTULINE,
        UpdownBuddyControl = BUDDYCTL,
        UpdownBuddyProperty = BUDDYPROP,
        UpdownOrientation = ORIENT,
        Uppercase = UPPERCASE,
        UseDropDownList = USEDROPDOWNLIST,
        UseHoverColor = USEHOVERCLR,
        UseMaskColor = USEMASKCLR,
        UseMnemonic = USEMNEMONIC,
        UseSwitchButton = USESWITCHBUTTON,
        Value = VALUE,
        Variable = VARIABLE,
        Visible = VISIBLE,
        Width = WIDTH,
        WordWrap = WORDWRAP,
        Wrap = WRAP,
        Z_ORDER = ZORDER,

        // Codes callers use that have no name above.
        AIOutput = 800,
        AllowDragDrop = 801,
        AttributeUnderline = 802,
        BackTransparent = 803,
        BarCode = 804,
        BuddyColumn = 805,
        BuddyRow = 806,
        ButtonBackColor = 807,
        ButtonForeColor = 808,
        ButtonSelectedColor = 809,
        CHECKED = 810,
        CaptionAlignment = 811,
        CaptionText = 812,
        CheckBoxMark = 813,
        CheckBoxUnmark = 814,
        Choice = 815,
        CodeItems = 816,
        CommandList = 817,
        ComposedOfHandle = 818,
        ComposedOfParent = 819,
        ControlType = 820,
        DataContext = 821,
        DataSourceName = 822,
        DialogValue = 823,
        DontMove = 824,
        ErrorHandling = 825,
        FieldType = 826,
        FixedBottomRow = 827,
        FixedLeftCol = 828,
        FixedRightCol = 829,
        FixedTopRow = 830,
        FlashReverse = 831,
        FlatHostValue = 832,
        FldPrpText = 833,
        FloodColor = 834,
        FormatCheck = 835,
        GridChoices = 836,
        GridOptions = 837,
        GroupField = 838,
        Handle = 839,
        HorizontalAlignment = 840,
        HostCodePage = 841,
        INITIAL_COLUMN_POSITION = 842,
        INITIAL_POSITION = 843,
        INITIAL_ROW_POSITION = 844,
        IS_MONOCASE = 845,
        IS_REVERSE = 846,
        InNegativeList = 847,
        InPositiveList = 848,
        KeyEquivalency = 849,
        LINKED_COLUMN = 850,
        LINKED_ROW = 851,
        Link = 852,
        LinkEndKey = 853,
        LinkName = 854,
        LinkProperty = 855,
        LinkValue = 856,
        MINWIDTH = 857,
        MenuEntryColumn = 858,
        MenuEntryRow = 859,
        MnemonicText = 860,
        MultipleChoicePropVal = 861,
        OldLastModifierSerial = 862,
        OnSelChanged = 863,
        OutputLength = 864,
        PROPERTIES = 865,
        PopupChoicePropVal = 866,
        RCol = 867,
        REFERENCE_FIELD = 868,
        RIGHT_ADJUST_FILL = 869,
        RT5RECNUM = 870,
        RadioedControlCaptions = 871,
        RelativeBottomRow = 872,
        RelativeRightCol = 873,
        RuntimeItemData = 874,
        RuntimeList = 875,
        SELECTED = 876,
        TEXTEX = 877,
        TREEVIEWALLOWDROP = 878,
        Taboff = 879,
        TextAlignment = 880,
        UNMODPICTUREEX = 881,
        UVValue = 882,
        UpPicture = 883,
        UserKeyDown = 884,
        UserKeyNextField = 885,
        UserKeyNextNewField = 886,
        UserKeyPreview = 887,
        UserKeyPrevious = 888,
        UserKeyPreviousField = 889,
        UserKeyTreeSelChanged = 890,
        UserKeyUp = 891,
        ValueGroup = 892,
        ValueMenu = 893,
        VariableName = 894,
        VisibleHandle = 895,
        WindowsAlignment = 896,
        XmlNamespace = 897,
        XmlNode = 898,
        XmlSetNamespace = 899,
        XmlSetPrefix = 900,
        XmlText = 901,
        hfpViewOnly = 902,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] PictureColor = PICCOLOR,
        [System.ComponentModel.Browsable(false)] SendKey = SENDKEY,
        [System.ComponentModel.Browsable(false)] OutputKey = OUTPUTKEY
    }

    /// <summary>
    /// Field Format Options.
    /// </summary>
    public enum Format : short
    {
        /// <summary>
        /// FormatAlphaShift
        /// </summary>
        FormatAlphaShift = 0,

        /// <summary>
        /// FormatAlphaOnly
        /// </summary>
        FormatAlphaOnly = 1,

        /// <summary>
        /// FormatNumShift
        /// </summary>
        FormatNumShift = 2,

        /// <summary>
        /// FormatNumOnly
        /// </summary>
        FormatNumOnly = 3,

        /// <summary>
        /// FormatKatakanaShift
        /// </summary>
        FormatKatakanaShift = 4,

        /// <summary>
        /// FormatDigitsOnly
        /// </summary>
        FormatDigitsOnly = 5,

        /// <summary>
        /// FormatMagStripe
        /// </summary>
        FormatMagStripe = 6,

        /// <summary>
        /// FormatSignedNum
        /// </summary>
        FormatSignedNum = 7,

        /// <summary>
        /// FormatDbcsOnly
        /// </summary>
        FormatDbcsOnly = 8,

        /// <summary>
        /// FormatDbcsOpen
        /// </summary>
        FormatDbcsOpen = 9,

        /// <summary>
        /// FormatDbcsEither
        /// </summary>
        FormatDbcsEither = 10,

        /// <summary>
        /// FormatDbcsGraphic
        /// </summary>
        FormatDbcsGraphic = 11,

        /// <summary>
        /// FormatDate
        /// </summary>
        FormatDate = 12,

        /// <summary>
        /// FormatTime
        /// </summary>
        FormatTime = 13,

        // Names ixrinia.ApplicationContext (019) uses. The names that match a format above are aliases; the rest are new values.
        None = -1,
        [System.ComponentModel.Browsable(false)] General = FormatAlphaShift,
        [System.ComponentModel.Browsable(false)] Alpha = FormatAlphaOnly,
        [System.ComponentModel.Browsable(false)] Alphanumeric = FormatNumShift,
        [System.ComponentModel.Browsable(false)] Numeric = FormatNumOnly,
        [System.ComponentModel.Browsable(false)] MustFill = FormatDigitsOnly,
        [System.ComponentModel.Browsable(false)] SignedNumeric = FormatSignedNum,
        [System.ComponentModel.Browsable(false)] Date = FormatDate,
        [System.ComponentModel.Browsable(false)] Time = FormatTime,
        Mask = 20,
        Timestamp = 21,
        Capitalized = 22,
        Uppercase = 23,
        AllNumeric = 24,
        DayNumber = 25,
        Period = 26,
        YearMonthMonth = 27,

        // Names ixrinia.Designer (027) uses for the DDS data types (A X N Y W D ? S J O E G L T map to 0-13 in order).
        [System.ComponentModel.Browsable(false)] AlphabeticOnly = FormatAlphaOnly,
        [System.ComponentModel.Browsable(false)] NumericShift = FormatNumShift,
        [System.ComponentModel.Browsable(false)] NumericOnly = FormatNumOnly,
        [System.ComponentModel.Browsable(false)] Katakana = FormatKatakanaShift,
        [System.ComponentModel.Browsable(false)] DigitsOnly = FormatDigitsOnly,
        [System.ComponentModel.Browsable(false)] MagneticStripe = FormatMagStripe,
        [System.ComponentModel.Browsable(false)] DbcsOnly = FormatDbcsOnly,
        [System.ComponentModel.Browsable(false)] DbcsOpen = FormatDbcsOpen,
        [System.ComponentModel.Browsable(false)] DbcsEither = FormatDbcsEither,
        [System.ComponentModel.Browsable(false)] DbcsGraphic = FormatDbcsGraphic,

        // Names ixrinia.IDE (042) uses when it sizes a DDS mapping for a property: text is alphanumeric (A), a number signed numeric (S).
        [System.ComponentModel.Browsable(false)] DisplayText = FormatAlphaShift,
        [System.ComponentModel.Browsable(false)] NumericField = FormatSignedNum
    }

    /// <summary>
    /// FrameStyle.
    /// </summary>
    public enum FrameStyle : short
    {
        /// <summary>
        /// FrameGroupBox.
        /// </summary>
        FrameGroupBox = 0,

        /// <summary>
        /// FramePanel.
        /// </summary>
        FramePanel = 1,

        // Names ixrinia.ApplicationContext (019) uses.
        Flat = 2,

        // Names obderio (040) uses: the group box is the frame with its caption, the panel the frame alone.
        [System.ComponentModel.Browsable(false)] FrameAndLabel = FrameGroupBox,
        [System.ComponentModel.Browsable(false)] FrameOnly = FramePanel
    }

    /// <summary>
    /// Chart animation types.
    ///
    /// Please note that the property grid does not support enumerations with the
    /// FlagsAttribute and will throw an exception when it parses the property.
    /// </summary>
    public enum GoogleChartAnimation
    {
        /// <summary>
        /// Applies a linear transformation to the visualization from the old view to
        /// the new view.
        /// </summary>
        Linear = 0,

        /// <summary>
        /// Fade in from transparent to opaque for new or updated data values.
        /// </summary>
        In                     = 1,

        /// <summary>
        /// Fade out entities that are being removed.
        /// </summary>
        Out                    = 2,

        /// <summary>
        /// Combine both IN and OUT animations.
        /// </summary>
        InAndOut               = 3,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] None = -1, // no animation: a value of its own, as the chart writes the name into its script
    }

    /// <summary>
    /// Map types.
    ///
    /// Please note that the property grid does not support enumerations with the
    /// FlagsAttribute and will throw an exception when it parses the property.
    /// </summary>
    public enum GoogleMapType
    {
        /// <summary>
        /// Road.
        /// </summary>
        MapRoad                = 0,

        /// <summary>
        /// Satellite.
        /// </summary>
        MapSatellite           = 1,

        /// <summary>
        /// Hybrid.
        /// </summary>
        MapHybrid              = 2,

        /// <summary>
        /// Terrain.
        /// </summary>
        MapTerrain             = 3,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Roadmap = MapRoad,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Normal = MapRoad
    }

    /// <summary>
    /// ActiveX field.
    /// </summary>
	public interface IActiveXField : IField, IObjectAccessor, INotifyEventTriggered
    {
        /// <summary>
        /// AboutBox and PropertyPages are read-only through this interface, while CLSID, License
        /// and Error can be set by callers.
        /// </summary>
        string AboutBox               { get; }
        string CLSID                  { get; set; }
        /// <summary>
        /// This is typed as object, so callers must cast or use late binding to reach members of
        /// the underlying component.
        /// </summary>
        object ComObject              { get; set; }
        /// <summary>
        /// The custom meta-info is get-only: callers read it but cannot replace it through this
        /// interface.
        /// </summary>
        ObjectMetaInfo CustomMetaInfo { get; }
        string Error                  { get; set; }
        string License                { get; set; }
        string PropertyPages          { get; }
    }

    /// <summary>
    /// BackColor and BackStyle are separate settings. The style's obsolete BackDefault member
    /// cannot be used from code, because its Obsolete attribute is marked as an error.
    /// </summary>
    public interface IBackColorFacet
    {
        LookColor BackColor { get; set; }

        BackStyle BackStyle { get; set; }
    }

    /// <summary>
    /// Links this control to another control by name. SetBuddyValue pushes a value across that
    /// link.
    /// </summary>
    public interface IBuddyFacet
    {
        string BuddyControl { get; set; }

        string BuddyProperty { get; set; }

        void SetBuddyValue();
    }

    public interface ICaptionFacet
    {
        string Caption { get; set; }
    }

    /// <summary>
    /// HasChanged is settable, so callers can clear it after handling a change.
    /// </summary>
    public interface IChangeFacet
    {
        bool HasChanged { get; set; }

        void Change();
    }

    /// <summary>
    /// Check box contract. Several members here, such as GroupStart and OnChange, repeat names
    /// found on other field interfaces, and each interface declares its own copy.
    /// </summary>
    public interface ICheckBoxField : IField, IFontFacet, IExtendedBuddyFacet, IColorsFacet, ICaptionFacet, IVariableFacet, IMnemonicFacet
    {
        bool Blink { get; set; }

        LookColor BorderColor { get; set; }

        BorderStyle BorderStyle { get; set; }

        int BorderWidth { get; set; }

        string Choices { get; set; }

        bool GroupStart { get; set; }

        string OnChange { get; set; }

        string OnClick { get; set; }

        string OnGotFocus { get; set; }

        string OnLostFocus { get; set; }

        bool TakeFocusOnClick { get; set; }

        TextStyle TextStyle { get; set; }

        string ToolTipText { get; set; }

        bool TriState { get; set; }

        bool UseSwitchButton { get; set; }

        string Value { get; set; }

        void Change();

        /// <summary>
        /// Unlike Change, GotFocus and LostFocus, this returns a TriggerResult that callers can
        /// inspect.
        /// </summary>
        TriggerResult Click();

        void GotFocus();

        void LostFocus();

        /// <summary>
        /// bool? allows a third state, null, alongside true and false, which the TriState setting
        /// relates to.
        /// </summary>
        bool? IsChecked { get; set; }
    }

    /// <summary>
    /// Enumerates child fields. SwapZOrder exchanges two entries by index.
    /// </summary>
    public interface IChildControlCollection : IEnumerable<IField>, IEnumerable
    {
        void SwapZOrder(int oldIndex, int newIndex);
    }

    /// <summary>
    /// Adds ForeColor on top of the back-colour facet, so implementers must supply both.
    /// </summary>
    public interface IColorsFacet : IBackColorFacet
    {
        LookColor ForeColor { get; set; }
    }

    /// <summary>
    /// Combo box contract. FormattedText, IsAutoSendEnter, IsTwoColumnMode and both list-display
    /// flags are read-only, so they are derived from other settings.
    /// </summary>
    public interface IComboBoxField : IListBasedField, IField, IFontFacet, IColorsFacet, ITextFacet, IVariableFacet, IChangeFacet
    {
        SimpleAlignment Alignment { get; set; }

        string DataField { get; set; }

        string DataSource { get; set; }

        string DisplayFormat { get; set; }

        Format Format { get; set; }

        /// <summary>
        /// Read-only: it reflects Text under DisplayFormat and cannot be set directly.
        /// </summary>
        string FormattedText { get; }

        bool GroupStart { get; set; }

        InputType InputType { get; set; }

        bool IntegralHeight { get; set; }

        bool IsAutoSendEnter { get; }

        bool IsTwoColumnMode { get; }

        string Text {get; set;}

        string OnChange { get; set; }

        string OnClick { get; set; }

        string OnDblClick { get; set; }

        string OnDropDown { get; set; }

        string OnGotFocus { get; set; }

        string OnLostFocus { get; set; }

        string Placeholder { get; set; }

        bool ReadOnly { get; set; }

        bool ShowDropDownListValues { get; }

        bool ShowOnlyDescriptions { get; }

        /// <summary>
        /// ComboDropDown is 0, so an unset Style means the editable drop-down.
        /// </summary>
        ComboStyle Style { get; set; }

        string ToolTipText { get; set; }

        bool Uppercase { get; set; }

        TriggerResult Click();
    }

    /// <summary>
    /// Command button contract. BackColorDefault, IsHyperlink and IsPrompt are read-only.
    /// </summary>
    public interface ICommandButtonField : IField, IFontFacet, IExtendedBuddyFacet, IColorsFacet, ICaptionFacet, IMnemonicFacet
    {
        Alignment Alignment { get; set; }

        LookColor BackColorDefault { get; }

        bool Blink { get; set; }

        LookColor BorderColor { get; set; }

        BorderStyle BorderStyle { get; set; }

        int BorderWidth { get; set; }

        string DisabledPicture { get; set; }

        string DownPicture { get; set; }

        bool GroupStart { get; set; }

        LookColor HoverColor { get; set; }

        string HoverPicture { get; set; }

        bool IsHyperlink {get; }

        bool IsPrompt { get; }

        LookColor MaskColor { get; set; }

        string OnClick { get; set; }

        string OnGotFocus { get; set; }

        string OnLostFocus { get; set; }

        string OnMouseEnter { get; set; }

        string OnMouseExit { get; set; }

        string Picture { get; set; }

        /// <summary>
        /// Two names in ButtonPictureAlignment share the value 7, PicAlignBottom and
        /// PicAlignBottomCenter. Parsing either name gives 7, and which name ToString returns for 7
        /// is not fixed.
        /// </summary>
        ButtonPictureAlignment PictureAlignment { get; set; }

        PictureColor PictureColor { get; set; }

        /// <summary>
        /// Opacity is a plain int, and nothing in this interface limits its range.
        /// </summary>
        int PictureOpacity { get; set; }

        PictureQuality PictureQuality { get; set; }

        PictureSize PictureSize { get; set; }

        PictureTile PictureTile { get; set; }

        bool TakeFocusOnClick { get; set; }

        TextStyle TextStyle { get; set; }

        string ToolTipText { get; set; }

        bool UseHoverColor { get; set; }

        bool UseMaskColor { get; set; }

        bool UseSecondaryColor { get; set; }

        bool WordWrap { get; set; }

        TriggerResult Click();

        void GotFocus();

        void LostFocus();

        void MouseEnter();

        void MouseExit();
    }

    /// <summary>
    /// Both members are read-only, so this field only reports its colour and transparency.
    /// </summary>
    public interface IContentPlaceholderField : IField
    {
        LookColor BackColor { get; }

        bool Transparent { get; }
    }

    /// <summary>
    /// Control Container Field.
    /// </summary>
	public interface IControlContainerField
    {
        /// <summary>
        /// The left, top, width and height arguments match the x, y, cx and cy of
        /// IControlCollection.Add.
        /// </summary>
        IField AddChild( string name, ControlType type, string text, int left, int top, int width, int height );
    }

    /// <summary>
    /// IControlCanvas.
    /// </summary>
    public interface IControlCanvas
    {
        /// <summary>
        /// Children.
        /// </summary>
        IChildControlCollection Children { get; }
    }

    /// <summary>
    /// ControlCollection.
    /// </summary>
	public interface IControlCollection : IEnumerable<IField>
    {
        /// <summary>
        /// Add.
        /// </summary>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="text">Text.</param>
		/// <param name="x">Left.</param>
		/// <param name="y">Top.</param>
		/// <param name="cx">Width.</param>
		/// <param name="cy">Height.</param>
		/// <param name="parent">Parent.</param>
        IField Add( string name, ControlType type, string text, int x, int y, int cx, int cy, IField parent );

        /// <summary>
        /// Add.
        /// </summary>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="text">Text.</param>
		/// <param name="x">Left.</param>
		/// <param name="y">Top.</param>
		/// <param name="cx">Width.</param>
		/// <param name="cy">Height.</param>
        IField Add( string name, ControlType type, string text, int x, int y, int cx, int cy );

        /// <summary>
        /// Add.
        /// </summary>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="text">Text.</param>
		/// <param name="x">Left.</param>
		/// <param name="y">Top.</param>
        IField Add( string name, ControlType type, string text, int x, int y );

        /// <summary>
        /// Add.
        /// </summary>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="text">Text.</param>
        IField Add( string name, ControlType type, string text );

        /// <summary>
        /// Count.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// GetNext.
        /// </summary>
		/// <param name="type">Type.</param>
		/// <param name="index">Index.</param>
        int GetNext( ControlType type, int index );

        /// <summary>
        /// Remove.
        /// </summary>
        /// <param name="field">Field.</param>
        void Remove( IField field );
    }

    /// <summary>
    /// Data grid.
    /// </summary>
    public interface IDataGrid
    {
        /// <summary>
        /// Cells.
        /// </summary>
        IDataGridCells Cells { get; }
        
        /// <summary>
        /// Columns.
        /// </summary>
        IDataGridColumns Columns { get; }
        
        /// <summary>
        /// Rows.
        /// </summary>
        IDataGridRows Rows { get; }
    }

    /// <summary>
    /// This is a value type, so every assignment or argument pass copies all three values. Its
    /// members are get-only, so a copy can be replaced but never edited in place.
    /// </summary>
    public struct DataGridInitialRow
    {
        /// <summary>
        /// Initial row to use when displaying this record set.
        /// </summary>
        public int RowIndex { get; }

        /// <summary>
        /// Automatically move the cursor to this row after load.
        /// </summary>
        public bool SetCursor { get; }

        /// <summary>
        /// Force this row to be positioned at the top.
        /// </summary>
        public bool PositionAtTop { get; }

        /// <summary>
        /// Each getter-only auto-property can be set only here, so a DataGridInitialRow cannot
        /// change after it is built. A copy made with default(DataGridInitialRow) skips this
        /// constructor, which leaves RowIndex at 0 and both flags false.
        /// </summary>
        public DataGridInitialRow( int rowIndex, bool setCursor, bool positionAtTop )
        {
            RowIndex = rowIndex;
            SetCursor = setCursor;
            PositionAtTop = positionAtTop;
        }
    }

    /// <summary>
    /// Submit event.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay( "SubmitEventArgs(Event: {Event}, AIDKey: {AIDKey})" )]
    public class SubmitEventArgs : EventArgs
    {
        /// <summary>
        /// AutoEnter is left null by this overload.
        /// </summary>
        public SubmitEventArgs( IField activeControl, HostKey hostKey )
        {
            ActiveControl = activeControl;
            AIDKey = hostKey;
        }

        /// <summary>
        /// Only AIDKey is set here, so ActiveControl and AutoEnter stay null. Handlers must not
        /// assume either one is present.
        /// </summary>
        public SubmitEventArgs( HostKey hostKey )
        {
            AIDKey = hostKey;
        }

        /// <summary>
        /// The host key comes first here but second in the (IField, HostKey) constructor. Both
        /// overloads take one IField and one HostKey, so the compiler picks one by argument types:
        /// a field passed first is stored as ActiveControl, and a field passed after the key is
        /// stored as AutoEnter. Swapping the arguments moves the field from one property to the
        /// other.
        /// </summary>
        public SubmitEventArgs( HostKey key, IField autoEnter )
        {
            AutoEnter = autoEnter;
            AIDKey = key;
        }

        /// <summary>
        /// The properties stay settable after construction, so a handler can change what later
        /// handlers see.
        /// </summary>
        public IField AutoEnter { get; set; }

        public IField ActiveControl { get; set; }

        public HostKey AIDKey { get; set; }
    }

    /// <summary>
    /// Type is fixed at construction.
    /// </summary>
    public class LoadedEventArgs : EventArgs
    {
        public LoadEventType Type { get; }

        public LoadedEventArgs( LoadEventType type )
        {
            Type = type;
        }
    }

    /// <summary>
    /// Carries no data: the event itself is the signal.
    /// </summary>
    public class ReloadedEventArgs : EventArgs
    {
        public ReloadedEventArgs() { }
    }

    /// <summary>
    /// Carries no data. Handlers must re-read the node collection.
    /// </summary>
    public class TreeViewNodeCollectionChangedArgs : EventArgs
    {
        public TreeViewNodeCollectionChangedArgs() { }
    }

    /// <summary>
    /// Node has a private setter, so only this constructor assigns it.
    /// </summary>
    public class TreeViewNodePropertyChangedArgs : PropertyChangedEventArgs
    {
        public ITreeViewNode Node { get; private set; }

        /// <summary>
        /// propertyName goes to PropertyChangedEventArgs, so it is exposed through the inherited
        /// PropertyName.
        /// </summary>
        public TreeViewNodePropertyChangedArgs( ITreeViewNode node, string propertyName )
            : base( propertyName )
        {
            Node = node;
        }
    }
}
