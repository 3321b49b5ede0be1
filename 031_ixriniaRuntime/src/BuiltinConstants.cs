/*
 * Holds the runtime's built-in named constants in one static table and resolves a name to its
 * entry. Each ConstantDefinition carries a name, a numeric type code, flag bits, a double value
 * and a string value. The table is built once by the static initializer, and nothing shown here
 * writes to it afterwards. FindConstantDefinition walks the table from the start, skips the
 * section-marker entries whose names begin with '@', and returns the first entry whose name equals
 * the requested one ignoring case. The integer constants at the bottom supply the flag bits and
 * many numeric values the table refers to by name, so editing one of them changes every entry that
 * uses it.
 */
using System;
using System.Linq;

using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Static holder with no instance state, so the table and the lookup need no setup before use.
	/// The array initializer names CF_HIDDEN, MB_OK, DBTYPE_UNKNOWN and other fields declared below
	/// it. That works because those are compile-time const values, not fields filled in at run
	/// time. Several names share one value: CtrlImage and CtrlPictureBox are both 0x16,
	/// LicenseDeveloper and LicenseSoarchitect are both 0x07, and PicAlignTop and PicAlignTopCenter
	/// are both 1. Because of this, a value cannot be mapped back to a single name.
	/// </summary>
	public static class BuiltinConstants
	{
		public static readonly ConstantDefinition[] Constants = new ConstantDefinition[]
		{
			new ConstantDefinition("@AID Keys", 0, 0, 0, null),
			new ConstantDefinition("KeyAttn", 3, 0xF6, 0, null),
			new ConstantDefinition("KeyClear", 3, 0x0C, 0, null),
			new ConstantDefinition("KeyEnter", 3, 0x0D, 0, null),
			new ConstantDefinition("KeyHelp", 3, 0x2F, 0, null),
			new ConstantDefinition("KeyHomeField", 3, 0xCB, 0, null),
			new ConstantDefinition("KeyPageDown", 3, 0x22, 0, null),
			new ConstantDefinition("KeyPageUp", 3, 0x21, 0, null),
			new ConstantDefinition("KeyPrint", 3, 0x2A, 0, null),
			new ConstantDefinition("KeyReset", 3, 0xC3, 0, null),
			new ConstantDefinition("KeySysReq", 3, 0xC1, 0, null),
			new ConstantDefinition("KeyF1", 3, 0x70, 0, null),
			new ConstantDefinition("KeyF2", 3, 0x71, 0, null),
			new ConstantDefinition("KeyF3", 3, 0x72, 0, null),
			new ConstantDefinition("KeyF4", 3, 0x73, 0, null),
			new ConstantDefinition("KeyF5", 3, 0x74, 0, null),
			new ConstantDefinition("KeyF6", 3, 0x75, 0, null),
			new ConstantDefinition("KeyF7", 3, 0x76, 0, null),
			new ConstantDefinition("KeyF8", 3, 0x77, 0, null),
			new ConstantDefinition("KeyF9", 3, 0x78, 0, null),
			new ConstantDefinition("KeyF10", 3, 0x79, 0, null),
			new ConstantDefinition("KeyF11", 3, 0x7A, 0, null),
			new ConstantDefinition("KeyF12", 3, 0x7B, 0, null),
			new ConstantDefinition("KeyF13", 3, 0x7C, 0, null),
			new ConstantDefinition("KeyF14", 3, 0x7D, 0, null),
			new ConstantDefinition("KeyF15", 3, 0x7E, 0, null),
			new ConstantDefinition("KeyF16", 3, 0x7F, 0, null),
			new ConstantDefinition("KeyF17", 3, 0x80, 0, null),
			new ConstantDefinition("KeyF18", 3, 0x81, 0, null),
			new ConstantDefinition("KeyF19", 3, 0x82, 0, null),
			new ConstantDefinition("KeyF20", 3, 0x83, 0, null),
			new ConstantDefinition("KeyF21", 3, 0x84, 0, null),
			new ConstantDefinition("KeyF22", 3, 0x85, 0, null),
			new ConstantDefinition("KeyF23", 3, 0x86, 0, null),
			new ConstantDefinition("KeyF24", 3, 0x87, 0, null),
			new ConstantDefinition("KeyPA1", 3, 0xFD, 0, null),
			new ConstantDefinition("KeyPA2", 3, 0xD0, 0, null),
			new ConstantDefinition("KeyPA3", 3, 0xD1, 0, null),

			new ConstantDefinition("@Alignment", 0, 0, 0, null),
			new ConstantDefinition("AlignLeftJustify", 3, 0x00, CF_HIDDEN, null),
			new ConstantDefinition("AlignRightJustify", 3, 0x02, CF_HIDDEN, null),
			new ConstantDefinition("AlignTopLeft", 3, 0x00, 0, null),
			new ConstantDefinition("AlignTopCenter", 3, 0x01, 0, null),
			new ConstantDefinition("AlignTopRight", 3, 0x02, 0, null),
			new ConstantDefinition("AlignLeft", 3, 0x04, 0, null),
			new ConstantDefinition("AlignCenter", 3, 0x05, 0, null),
			new ConstantDefinition("AlignRight", 3, 0x06, 0, null),
			new ConstantDefinition("AlignBottomLeft", 3, 0x07, 0, null),
			new ConstantDefinition("AlignBottomCenter", 3, 0x08, 0, null),
			new ConstantDefinition("AlignBottomRight", 3, 0x09, 0, null),
			new ConstantDefinition("AlignNumeric", 3, 0x03, 0, null),

			new ConstantDefinition("@Background Style", 0, 0, 0, null),
			new ConstantDefinition("BackOpaque", 3, 0x01, 0, null),
			new ConstantDefinition("BackTransparent", 3, 0x00, 0, null),

			new ConstantDefinition("@Border Style", 0, 0, 0, null),
			new ConstantDefinition("BorderNone", 3, 0, 0, null),
			new ConstantDefinition("BorderSimple", 3, 3, 0, null),
			new ConstantDefinition("BorderIndent", 3, 1, 0, null),
			new ConstantDefinition("BorderDblIndent", 3, 5, CF_HIDDEN, null),
			new ConstantDefinition("BorderIndentDouble", 3, 5, 0, null),
			new ConstantDefinition("BorderIndentGradient", 3, 7, 0, null),
			new ConstantDefinition("BorderRaised", 3, 2, 0, null),
			new ConstantDefinition("BorderDblRaised", 3, 4, CF_HIDDEN, null),
			new ConstantDefinition("BorderRaisedDouble", 3, 4, 0, null),
			new ConstantDefinition("BorderRaisedGradient", 3, 6, 0, null),

			new ConstantDefinition("@Calendar ID", 0, 0, 0, null),
			new ConstantDefinition("GregorianLocalized", 3, 0x01, 0, null),
			new ConstantDefinition("GregorianUsEnglish", 3, 0x02, 0, null),
			new ConstantDefinition("JapaneseWareki", 3, 0x03, 0, null),
			new ConstantDefinition("Taiwanese", 3, 0x04, 0, null),
			new ConstantDefinition("Korean", 3, 0x05, 0, null),
			new ConstantDefinition("ThaiBuddist", 3, 0x07, 0, null),

			new ConstantDefinition("@Client Types", 0, 0, 0, null),
			new ConstantDefinition("ClientActiveX", 3, 0x00, 0, null),
			new ConstantDefinition("ClientSmart", 3, 0x01, 0, null),
			new ConstantDefinition("ClientThin", 3, 0x02, 0, null),
			new ConstantDefinition("ClientMobile", 3, 0x03, 0, null),
			new ConstantDefinition("ClientRia", 3, 0x04, 0, null),

			new ConstantDefinition("@Colors", 0, 0, 0, null),
			new ConstantDefinition("ClrBlack", 3, LookColor.RGB_BLACK, 0, null),
			new ConstantDefinition("ClrDarkBlue", 3, LookColor.RGB_DKBLUE, 0, null),
			new ConstantDefinition("ClrDarkGreen", 3, LookColor.RGB_DKGREEN, 0, null),
			new ConstantDefinition("ClrDarkCyan", 3, LookColor.RGB_DKCYAN, 0, null),
			new ConstantDefinition("ClrDarkRed", 3, LookColor.RGB_DKRED, 0, null),
			new ConstantDefinition("ClrDarkMagenta", 3, LookColor.RGB_DKPINK, 0, null),
			new ConstantDefinition("ClrDarkYellow", 3, LookColor.RGB_DKYELLOW, 0, null),
			new ConstantDefinition("ClrDarkGray", 3, LookColor.RGB_DKGRAY, 0, null),
			new ConstantDefinition("ClrGray", 3, LookColor.RGB_GRAY, 0, null),
			new ConstantDefinition("ClrBlue", 3, LookColor.RGB_BLUE, 0, null),
			new ConstantDefinition("ClrGreen", 3, LookColor.RGB_GREEN, 0, null),
			new ConstantDefinition("ClrCyan", 3, LookColor.RGB_CYAN, 0, null),
			new ConstantDefinition("ClrRed", 3, LookColor.RGB_RED, 0, null),
			new ConstantDefinition("ClrMagenta", 3, LookColor.RGB_PINK, 0, null),
			new ConstantDefinition("ClrYellow", 3, LookColor.RGB_YELLOW, 0, null),
			new ConstantDefinition("ClrWhite", 3, LookColor.RGB_WHITE, 0, null),

			new ConstantDefinition("@ComboBox Styles", 0, 0, 0, null),
			new ConstantDefinition("ComboDropDown", 3, 0, 0, null),
			new ConstantDefinition("ComboDropDownList", 3, 1, 0, null),

			new ConstantDefinition("@Connect", 0, 0, 0, null),
			new ConstantDefinition("ConnNewWindow", 3, 0, 0, null),
			new ConstantDefinition("ConnTerminate", 3, 1, 0, null),
			new ConstantDefinition("ConnPrompt", 3, 2, 0, null),

			new ConstantDefinition("@Connection Types", 0, 0, 0, null),
			new ConstantDefinition("ConnTypeDB", 3, 0x00, 0, null),
			new ConstantDefinition("ConnTypeFTP", 3, 0x01, 0, null),
			new ConstantDefinition("ConnTypeRPC", 3, 0x02, 0, null),

			new ConstantDefinition("@Control Types", 0, 0, 0, null),
			new ConstantDefinition("CtrlActiveX", 3, 0x1D, 0, null),
			new ConstantDefinition("CtrlCheckBox", 3, 0x08, 0, null),
			new ConstantDefinition("CtrlComboBox", 3, 0x0C, 0, null),
			new ConstantDefinition("CtrlCommandButton", 3, 0x09, 0, null),
			new ConstantDefinition("CtrlData", 3, 0x19, 0, null),
			new ConstantDefinition("CtrlDateCombo", 3, 0x15, 0, null),
			new ConstantDefinition("CtrlFrame", 3, 0x06, 0, null),
			new ConstantDefinition("CtrlGoogleMap", 3, 0x2A, 0, null),
			new ConstantDefinition("CtrlGooglePieChart", 3, 0x2C, 0, null),
			new ConstantDefinition("CtrlGoogleBarChart", 3, 0x2D, 0, null),
			new ConstantDefinition("CtrlGrid", 3, 0x0E, 0, null),
			new ConstantDefinition("CtrlHTML", 3, 0x29, 0, null),
			new ConstantDefinition("CtrlIFrame", 3, 0x2B, 0, null),
			new ConstantDefinition("CtrlImage", 3, 0x16, 0, null),
			new ConstantDefinition("CtrlPictureBox", 3, 0x16, 0, null),
			new ConstantDefinition("CtrlImageList", 3, 0x1C, 0, null),
			new ConstantDefinition("CtrlLabel", 3, 0x04, 0, null),
			new ConstantDefinition("CtrlListBox", 3, 0x17, 0, null),
			new ConstantDefinition("CtrlListView", 3, 0x1B, 0, null),
			new ConstantDefinition("CtrlMenuButton", 3, 0x03, 0, null),
			new ConstantDefinition("CtrlNumericCombo", 3, 0x1A, 0, null),
			new ConstantDefinition("CtrlOptionButton", 3, 0x07, 0, null),
			new ConstantDefinition("CtrlPanel", 3, 0x24, 0, null),
			new ConstantDefinition("CtrlPlaceholder", 3, 0x28, 0, null),
			new ConstantDefinition("CtrlProgressBar", 3, 0x1F, 0, null),
			new ConstantDefinition("CtrlScrollBar", 3, 0x20, 0, null),
			new ConstantDefinition("CtrlSmartNav", 3, 0x26, 0, null),
			new ConstantDefinition("CtrlTabControl", 3, 0x22, 0, null),
			new ConstantDefinition("CtrlTextBox", 3, 0x0A, 0, null),
			new ConstantDefinition("CtrlTrackBar", 3, 0x21, 0, null),
			new ConstantDefinition("CtrlTreeView", 3, 0x1E, 0, null),
			new ConstantDefinition("CtrlUpDown", 3, 0x14, 0, null),

			new ConstantDefinition("@Data Control BOFAction", 0, 0, 0, null),
			new ConstantDefinition("DataMoveFirst", 3, 0x01, 0, null),
			new ConstantDefinition("DataStayBOF", 3, 0x02, 0, null),

			new ConstantDefinition("@Data Control EOFAction", 0, 0, 0, null),
			new ConstantDefinition("DataAddNew", 3, 0x03, 0, null),
			new ConstantDefinition("DataMoveLast", 3, 0x04, 0, null),
			new ConstantDefinition("DataStayEOF", 3, 0x05, 0, null),

			new ConstantDefinition("@Database Command Types", 0, 0, 0, null),
			new ConstantDefinition("DBCmdFile", 3, 0x100, 0, null),
			new ConstantDefinition("DBCmdStoredProc", 3, 0x04, 0, null),
			new ConstantDefinition("DBCmdTable", 3, 0x02, 0, null),
			new ConstantDefinition("DBCmdTableDirect", 3, 0x200, 0, null),
			new ConstantDefinition("DBCmdText", 3, 0x01, 0, null),
			new ConstantDefinition("DBCmdUnknown", 3, 0x08, 0, null),
			new ConstantDefinition("DBCmdUnspecified", 3, DBTYPE_UNKNOWN, 0, null),

			new ConstantDefinition("@Database Cursor Locations", 0, 0, 0, null),
			new ConstantDefinition("DBUseClient", 3, 0x03, 0, null),
			new ConstantDefinition("DBUseServer", 3, 0x02, 0, null),

			new ConstantDefinition("@Database Cursor Types", 0, 0, 0, null),
			new ConstantDefinition("DBOpenDynamic", 3, 0x02, 0, null),
			new ConstantDefinition("DBOpenForwardOnly", 3, 0x00, 0, null),
			new ConstantDefinition("DBOpenKeyset", 3, 0x01, 0, null),
			new ConstantDefinition("DBOpenStatic", 3, 0x03, 0, null),
			new ConstantDefinition("DBOpenUnspecified", 3, DBTYPE_UNKNOWN, 0, null),

			new ConstantDefinition("@Database Field Types", 0, 0, 0, null),
			new ConstantDefinition("DBTypeBigInt", 3, 20, 0, null),
			new ConstantDefinition("DBTypeBinary", 3, 128, 0, null),
			new ConstantDefinition("DBTypeBoolean", 3, 11, 0, null),
			new ConstantDefinition("DBTypeChar", 3, 129, 0, null),
			new ConstantDefinition("DBTypeCurrency", 3, 6, 0, null),
			new ConstantDefinition("DBTypeDate", 3, 7, 0, null),
			new ConstantDefinition("DBTypeDBDate", 3, 133, 0, null),
			new ConstantDefinition("DBTypeDBTime", 3, 134, 0, null),
			new ConstantDefinition("DBTypeDBTimeStamp", 3, 135, 0, null),
			new ConstantDefinition("DBTypeDecimal", 3, 14, 0, null),
			new ConstantDefinition("DBTypeDouble", 3, 5, 0, null),
			new ConstantDefinition("DBTypeError", 3, 10, 0, null),
			new ConstantDefinition("DBTypeFileTime", 3, 64, 0, null),
			new ConstantDefinition("DBTypeGUID", 3, 72, 0, null),
			new ConstantDefinition("DBTypeHChapter", 3, 136, 0, null),
			new ConstantDefinition("DBTypeIDispatch", 3, 9, 0, null),
			new ConstantDefinition("DBTypeIUnknown", 3, 13, 0, null),
			new ConstantDefinition("DBTypeInteger", 3, 3, 0, null),
			new ConstantDefinition("DBTypeNumeric", 3, 131, 0, null),
			new ConstantDefinition("DBTypeSingle", 3, 4, 0, null),
			new ConstantDefinition("DBTypeSmallInt", 3, 2, 0, null),
			new ConstantDefinition("DBTypeTinyInt", 3, 16, 0, null),
			new ConstantDefinition("DBTypeUnknown", 3, DBTYPE_UNKNOWN, 0, null),
			new ConstantDefinition("DBTypeUnsignedBigInt", 3, 21, 0, null),
			new ConstantDefinition("DBTypeUnsignedInt", 3, 19, 0, null),
			new ConstantDefinition("DBTypeUnsignedSmallInt", 3, 18, 0, null),
			new ConstantDefinition("DBTypeUnsignedTinyInt", 3, 17, 0, null),
			new ConstantDefinition("DBTypeUserDefined", 3, 132, 0, null),
			new ConstantDefinition("DBTypeVarBinary", 3, 204, 0, null),
			new ConstantDefinition("DBTypeVarChar", 3, 200, 0, null),
			new ConstantDefinition("DBTypeVariant", 3, 12, 0, null),
			new ConstantDefinition("DBTypeVarNumeric", 3, 139, 0, null),
			new ConstantDefinition("DBTypeVarWChar", 3, 202, 0, null),
			new ConstantDefinition("DBTypeWChar", 3, 130, 0, null),

			new ConstantDefinition("@Database Isolation Levels", 0, 0, 0, null),
			new ConstantDefinition("DBXactUnspecified", 3, -1, 0, null),
			new ConstantDefinition("DBXactChaos", 3, 0x00010, 0, null),
			new ConstantDefinition("DBXactReadUncommitted", 3, 0x00100, 0, null),
			new ConstantDefinition("DBXactReadCommitted", 3, 0x01000, 0, null),
			new ConstantDefinition("DBXactRepeatableRead", 3, 0x10000, 0, null),
			new ConstantDefinition("DBXactSerializable", 3, 0x100000, 0, null),
			
			new ConstantDefinition("@Database Lock Types", 0, 0, 0, null),
			new ConstantDefinition("DBLockOptimistic", 3, 0x03, 0, null),
			new ConstantDefinition("DBLockPessimistic", 3, 0x02, 0, null),
			new ConstantDefinition("DBLockReadOnly", 3, 0x01, 0, null),
			new ConstantDefinition("DBLockUnspecified", 3, DBTYPE_UNKNOWN, 0, null),
			
			new ConstantDefinition("@Database Modes", 0, 0, 0, null),
			new ConstantDefinition("DBModeUnknown", 3, 0x00, 0, null),
			new ConstantDefinition("DBModeRead", 3, 0x01, 0, null),
			new ConstantDefinition("DBModeWrite", 3, 0x02, 0, null),
			new ConstantDefinition("DBModeReadWrite", 3, 0x03, 0, null),
			new ConstantDefinition("DBModeShareDenyRead", 3, 0x04, 0, null),
			new ConstantDefinition("DBModeRead|DBModeShareDenyRead", 3, 0x05, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareDenyRead", 3, 0x06, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareDenyRead", 3, 0x07, CF_HIDDEN, null),
			new ConstantDefinition("DBModeShareDenyWrite", 3, 0x08, 0, null),
			new ConstantDefinition("DBModeRead|DBModeShareDenyWrite", 3, 0x09, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareDenyWrite", 3, 0x0A, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareDenyWrite", 3, 0x0B, CF_HIDDEN, null),
			new ConstantDefinition("DBModeShareExclusive", 3, 0x0C, 0, null),
			new ConstantDefinition("DBModeRead|DBModeShareExclusive", 3, 0x0D, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareExclusive", 3, 0x0E, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareExclusive", 3, 0x0F, CF_HIDDEN, null),
			new ConstantDefinition("DBModeShareDenyNone", 3, 0x10, 0, null),
			new ConstantDefinition("DBModeRead|DBModeShareDenyNone", 3, 0x11, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareDenyNone", 3, 0x12, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareDenyNone", 3, 0x13, CF_HIDDEN, null),
			new ConstantDefinition("DBModeShareDenyRead|DBModeShareDenyNone", 3, 0x14, CF_HIDDEN, null),
			new ConstantDefinition("DBModeRead|DBModeShareDenyRead|DBModeShareDenyNone", 3, 0x15, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareDenyRead|DBModeShareDenyNone", 3, 0x16, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareDenyRead|DBModeShareDenyNone", 3, 0x17, CF_HIDDEN, null),
			new ConstantDefinition("DBModeShareDenyWrite|DBModeShareDenyNone", 3, 0x18, CF_HIDDEN, null),
			new ConstantDefinition("DBModeRead|DBModeShareDenyWrite|DBModeShareDenyNone", 3, 0x19, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareDenyWrite|DBModeShareDenyNone", 3, 0x1A, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareDenyWrite|DBModeShareDenyNone", 3, 0x1B, CF_HIDDEN, null),
			new ConstantDefinition("DBModeShareExclusive|DBModeShareDenyNone", 3, 0x1C, CF_HIDDEN, null),
			new ConstantDefinition("DBModeRead|DBModeShareExclusive|DBModeShareDenyNone", 3, 0x1D, CF_HIDDEN, null),
			new ConstantDefinition("DBModeWrite|DBModeShareExclusive|DBModeShareDenyNone", 3, 0x1E, CF_HIDDEN, null),
			new ConstantDefinition("DBModeReadWrite|DBModeShareExclusive|DBModeShareDenyNone", 3, 0x1F, CF_HIDDEN, null),

			new ConstantDefinition("@Database Servers", 0, 0, 0, null),
			new ConstantDefinition("DBServerDDM", 3, 0, 0, null),
			new ConstantDefinition("DBServerADO", 3, 1, 0, null),

			new ConstantDefinition("@Date & Time", 0, 0, 0, null),
			new ConstantDefinition("DaySunday", 3, 1, 0, null),
			new ConstantDefinition("DayMonday", 3, 2, 0, null),
			new ConstantDefinition("DayTuesday", 3, 3, 0, null),
			new ConstantDefinition("DayWednesday", 3, 4, 0, null),
			new ConstantDefinition("DayThursday", 3, 5, 0, null),
			new ConstantDefinition("DayFriday", 3, 6, 0, null),
			new ConstantDefinition("DaySaturday", 3, 7, 0, null),

			new ConstantDefinition("FormatConnection", 3, 0, 0, null),
			new ConstantDefinition("FormatSystem", 3, 1, 0, null),
			new ConstantDefinition("FormatUser", 3, 2, 0, null),

			new ConstantDefinition("IntYears", 3, 0, 0, null),
			new ConstantDefinition("IntQuarters", 3, 1, 0, null),
			new ConstantDefinition("IntMonths", 3, 2, 0, null),
			new ConstantDefinition("IntWeeks", 3, 3, 0, null),
			new ConstantDefinition("IntDays", 3, 4, 0, null),
			new ConstantDefinition("IntHours", 3, 5, 0, null),
			new ConstantDefinition("IntMinutes", 3, 6, 0, null),
			new ConstantDefinition("IntSeconds", 3, 7, 0, null),

			new ConstantDefinition("@DBFind Options", 0, 0, 0, null),
			new ConstantDefinition("DBFindBackward", 3, -1, 0, null),
			new ConstantDefinition("DBFindForward", 3, 1, 0, null),

			new ConstantDefinition("@DBMove Options", 0, 0, 0, null),
			new ConstantDefinition("DBMoveFirst", 3, 1, 0, null),
			new ConstantDefinition("DBMoveLast", 3, 2, 0, null),
			new ConstantDefinition("DBMoveNext", 3, 3, 0, null),
			new ConstantDefinition("DBMovePrevious", 3, 4, 0, null),

			new ConstantDefinition("@DBSeek Options", 0, 0, 0, null),
			new ConstantDefinition("DBSeekAfter", 3, 0x08, 0, null),
			new ConstantDefinition("DBSeekAfterOrEqual", 3, 0x04, 0, null),
			new ConstantDefinition("DBSeekBefore", 3, 0x20, 0, null),
			new ConstantDefinition("DBSeekBeforeOrEqual", 3, 0x10, 0, null),
			new ConstantDefinition("DBSeekFirstEqual", 3, 0x01, 0, null),
			new ConstantDefinition("DBSeekLastEqual", 3, 0x02, 0, null),

			new ConstantDefinition("@Disconnect", 0, 0, 0, null),
			new ConstantDefinition("DiscDisplay", 3, 0x00, 0, null),
			new ConstantDefinition("DiscPrinter", 3, 0x01, 0, null),
			new ConstantDefinition("DiscBoth", 3, 0x02, 0, null),

			new ConstantDefinition("@Format", 0, 0, 0, null),
			new ConstantDefinition("FormatAlphaShift", 3, 0, 0, null),
			new ConstantDefinition("FormatAlphaOnly", 3, 1, 0, null),
			new ConstantDefinition("FormatNumShift", 3, 2, 0, null),
			new ConstantDefinition("FormatNumOnly", 3, 3, 0, null),
			new ConstantDefinition("FormatKatakanaShift", 3, 4, 0, null),
			new ConstantDefinition("FormatDigitsOnly", 3, 5, 0, null),
			new ConstantDefinition("FormatMagStripe", 3, 6, 0, null),
			new ConstantDefinition("FormatSignedNum", 3, 7, 0, null),
			new ConstantDefinition("FormatDbcsOnly", 3, 8, 0, null),
			new ConstantDefinition("FormatDbcsOpen", 3, 9, 0, null),
			new ConstantDefinition("FormatDbcsEither", 3, 10, 0, null),
			new ConstantDefinition("FormatDbcsGraphic", 3, 11, 0, null),
			new ConstantDefinition("FormatDate", 3, 12, 0, null),
			new ConstantDefinition("FormatTime", 3, 13, 0, null),

			new ConstantDefinition("@Frame Styles", 0, 0, 0, null),
			new ConstantDefinition("FrameGroupBox", 3, 0, 0, null),
			new ConstantDefinition("FramePanel", 3, 1, 0, null),

			new ConstantDefinition("@FTP Servers", 0, 0, 0, null),
			new ConstantDefinition("FTPServerOS400", 3, 10, 0, null),
			new ConstantDefinition("FTPServerUnix", 3, 11, 0, null),
			new ConstantDefinition("FTPServerWindowsNT", 3, 12, 0, null),
			new ConstantDefinition("FTPServerUnknown", 3, 19, 0, null),

			new ConstantDefinition("@FTP Download Wait", 0, 0, 0, null),
			new ConstantDefinition("FTPDownloadWait", 3, 3, 0, null),
			new ConstantDefinition("FTPDownloadDontWait", 3, 2, 0, null),

			new ConstantDefinition("@FTP Download File Exists", 0, 0, 0, null),
			new ConstantDefinition("FTPDownloadAbort", 3, 3, 0, null),
			new ConstantDefinition("FTPDownloadOverwrite", 3, 2, 0, null),
			new ConstantDefinition("FTPDownloadResume", 3, 4, 0, null),

			new ConstantDefinition("@FTP Upload Wait", 0, 0, 0, null),
			new ConstantDefinition("FTPUploadWait", 3, 3, 0, null),
			new ConstantDefinition("FTPUploadDontWait", 3, 2, 0, null),

			new ConstantDefinition("@FTP Upload File Exists", 0, 0, 0, null),
			new ConstantDefinition("FTPUploadAbort", 3, 3, 0, null),
			new ConstantDefinition("FTPUploadOverwrite", 3, 2, 0, null),

			new ConstantDefinition("@FTP New Library Type", 0, 0, 0, null),
			new ConstantDefinition("FTPLibTypeProd", 3, 0, 0, null),
			new ConstantDefinition("FTPLibTypeTest", 3, 1, 0, null),

			new ConstantDefinition("@FTP New Library Desc", 0, 0, 0, null),
			new ConstantDefinition("FTPLibDescBlank", 3, 1, 0, null),

			new ConstantDefinition("@FTP New Physical File Type", 0, 0, 0, null),
			new ConstantDefinition("FTPFileTypeData", 3, 0, 0, null),
			new ConstantDefinition("FTPFileTypeSrc", 3, 1, 0, null),

			new ConstantDefinition("@FTP New Physical File Source Library", 0, 0, 0, null),
			new ConstantDefinition("FTPFileSrcLibLibl", 3, 0, 0, null),
			new ConstantDefinition("FTPFileSrcLibCurLib", 3, 1, 0, null),

			new ConstantDefinition("@FTP New Physical File Source Member", 0, 0, 0, null),
			new ConstantDefinition("FTPFileSrcMbrFile", 3, 0, 0, null),

			new ConstantDefinition("@FTP New Physical File Member", 0, 0, 0, null),
			new ConstantDefinition("FTPFileMbrFile", 3, 0, 0, null),
			new ConstantDefinition("FTPFileMbrNone", 3, 1, 0, null),

			new ConstantDefinition("@FTP New Physical File Desc", 0, 0, 0, null),
			new ConstantDefinition("FTPFileDescBlank", 3, 0, 0, null),
			new ConstantDefinition("FTPFileDescTxt", 3, 1, 0, null),

			new ConstantDefinition("@General", 0, 0, 0, null),
			new ConstantDefinition("True", 2, MACRO_TRUE, 0, null),
			new ConstantDefinition("False", 2, MACRO_FALSE, 0, null),
			new ConstantDefinition("Yes", 3, -1, 0, null),
			new ConstantDefinition("No", 3, 0, 0, null),

			new ConstantDefinition("Null", 0, 0, 0, null),
			new ConstantDefinition("Error", 1, -1, 0, null),

			new ConstantDefinition("Pi", 5, Math.PI, 0, null),
			
			new ConstantDefinition("@Google Chart Animation", 0, 0, 0, null),
			new ConstantDefinition("Linear", 3, 0, 0, null),
			new ConstantDefinition("In", 3, 1, 0, null),
			new ConstantDefinition("Out", 3, 2, 0, null),
			new ConstantDefinition("InAndOut", 3, 3, 0, null),

			new ConstantDefinition("@Google Map Type", 0, 0, 0, null),
			new ConstantDefinition("MapRoad", 3, 0, 0, null),
			new ConstantDefinition("MapSatellite", 3, 1, 0, null),
			new ConstantDefinition("MapHybrid", 3, 2, 0, null),
			new ConstantDefinition("MapTerrain", 3, 3, 0, null),

			new ConstantDefinition("@Help Commands", 0, 0, 0, null),
			new ConstantDefinition("HelpCommand", 3, HELP_COMMAND, 0, null),
			new ConstantDefinition("HelpContext", 3, HELP_CONTEXT, 0, null),
			new ConstantDefinition("HelpContextPopup", 3, HELP_CONTEXTPOPUP, 0, null),
			new ConstantDefinition("HelpContents", 3, HELP_CONTENTS, 0, null),
			new ConstantDefinition("HelpForceFile", 3, HELP_FORCEFILE, 0, null),
			new ConstantDefinition("HelpKey", 3, HELP_KEY, 0, null),
			new ConstantDefinition("HelpOnHelp", 3, HELP_HELPONHELP, 0, null),
			new ConstantDefinition("HelpPartialKey", 3, HELP_PARTIALKEY, 0, null),
			new ConstantDefinition("HelpQuit", 3, HELP_QUIT, 0, null),
			new ConstantDefinition("HelpSetContents", 3, HELP_SETCONTENTS, 0, null),

			new ConstantDefinition("@License", 0, 0, 0, null),
			new ConstantDefinition("LicenseEvaluation", 3, 0x00, 0, null),
			new ConstantDefinition("LicenseRegistered", 3, 0x01, 0, null),
			new ConstantDefinition("LicenseSmartclient", 3, 0x02, 0, null),
			new ConstantDefinition("LicenseDeveloper", 3, 0x07, 0, null),
			new ConstantDefinition("LicenseSoarchitect", 3, 0x07, 0, null),
			new ConstantDefinition("LicenseLiteclient", 3, 0x08, 0, null),

			new ConstantDefinition("@Message Box Buttons", 0, 0, 0, null),
			new ConstantDefinition("MsgOkOnly", 3, MB_OK, 0, null),
			new ConstantDefinition("MsgOkCancel", 3, MB_OKCANCEL, 0, null),
			new ConstantDefinition("MsgYesNo", 3, MB_YESNO, 0, null),
			new ConstantDefinition("MsgYesNoCancel", 3, MB_YESNOCANCEL, 0, null),
			new ConstantDefinition("MsgAbortRetryIgnore", 3, MB_ABORTRETRYIGNORE, CF_DEPRECATED, null),
			new ConstantDefinition("MsgRetryCancel", 3, MB_RETRYCANCEL, CF_DEPRECATED, null),

			new ConstantDefinition("@Message Box Icons", 0, 0, 0, null),
			new ConstantDefinition("MsgNoIcon", 3, 0x00, 0, null),
			new ConstantDefinition("MsgInformation", 3, MB_ICONINFORMATION, 0, null),
			new ConstantDefinition("MsgExclamation", 3, MB_ICONEXCLAMATION, 0, null),
			new ConstantDefinition("MsgCritical", 3, MB_ICONSTOP, 0, null),
			new ConstantDefinition("MsgQuestion", 3, MB_ICONQUESTION, 0, null),

			new ConstantDefinition("@Message Box Results", 0, 0, 0, null),
			new ConstantDefinition("MsgOk", 3, IDOK, 0, null),
			new ConstantDefinition("MsgCancel", 3, IDCANCEL, 0, null),
			new ConstantDefinition("MsgAbort", 3, IDABORT, CF_DEPRECATED, null),
			new ConstantDefinition("MsgRetry", 3, IDRETRY, CF_DEPRECATED, null),
			new ConstantDefinition("MsgIgnore", 3, IDIGNORE, CF_DEPRECATED, null),
			new ConstantDefinition("MsgYes", 3, IDYES, 0, null),
			new ConstantDefinition("MsgNo", 3, IDNO, 0, null),
			
			new ConstantDefinition("@Orientation", 0, 0, 0, null),
			new ConstantDefinition("OrientHorizontal", 3, 0x00, 0, null),
			new ConstantDefinition("OrientVertical", 3, 0x01, 0, null),

			new ConstantDefinition("@Picture Alignment", 0, 0, 0, null),
			new ConstantDefinition("PicAlignTopLeft", 3, 0x00, 0, null),
			new ConstantDefinition("PicAlignTop", 3, 0x01, 0, null),
			new ConstantDefinition("PicAlignTopCenter", 3, 0x01, 0, null),
			new ConstantDefinition("PicAlignTopRight", 3, 0x02, 0, null),
			new ConstantDefinition("PicAlignLeft", 3, 0x03, 0, null),
			new ConstantDefinition("PicAlignCenter", 3, 0x04, 0, null),
			new ConstantDefinition("PicAlignRight", 3, 0x05, 0, null),
			new ConstantDefinition("PicAlignBottomLeft", 3, 0x06, 0, null),
			new ConstantDefinition("PicAlignBottom", 3, 0x07, 0, null),
			new ConstantDefinition("PicAlignBottomCenter", 3, 0x07, 0, null),
			new ConstantDefinition("PicAlignBottomRight", 3, 0x08, 0, null),

			new ConstantDefinition("@Picture Color", 0, 0, 0, null),
			new ConstantDefinition("PicColorAutomatic", 3, 0, 0, null),
			new ConstantDefinition("PicColorGrayscale", 3, 1, 0, null),
			new ConstantDefinition("PicColorWatermark", 3, 2, 0, null),
			new ConstantDefinition("PicColorBlackAndWhite", 3, 3, 0, null),

			new ConstantDefinition("@Picture Quality", 0, 0, 0, null),
			new ConstantDefinition("PicQualityAutomatic", 3, 0, 0, null),
			new ConstantDefinition("PicQualityHigh", 3, 1, 0, null),
			new ConstantDefinition("PicQualityFast", 3, 2, 0, null),

			new ConstantDefinition("@Picture Size", 0, 0, 0, null),
			new ConstantDefinition("PicSizeClip", 3, 0, 0, null),
			new ConstantDefinition("PicSizeStretch", 3, 1, 0, null),
			new ConstantDefinition("PicSizeZoom", 3, 2, 0, null),
			new ConstantDefinition("PicSizeTile", 3, 3, 0, null),

			new ConstantDefinition("@Picture Tile", 0, 0, 0, null),
			new ConstantDefinition("PicTileTexture", 3, 0, 0, null),
			new ConstantDefinition("PicTileLeft", 3, 1, 0, null),
			new ConstantDefinition("PicTileRight", 3, 2, 0, null),
			new ConstantDefinition("PicTileTop", 3, 3, 0, null),
			new ConstantDefinition("PicTileBottom", 3, 4, 0, null),
			new ConstantDefinition("PicTileLeftAndRight", 3, 5, 0, null),
			new ConstantDefinition("PicTileTopAndBottom", 3, 6, 0, null),
			new ConstantDefinition("PicTileLeftAndTop", 3, 7, 0, null),
			new ConstantDefinition("PicTileLeftAndBottom", 3, 8, 0, null),
			new ConstantDefinition("PicTileRightAndTop", 3, 9, 0, null),
			new ConstantDefinition("PicTileRightAndBottom", 3, 10, 0, null),

			new ConstantDefinition("@QB Colors", 0, 0, 0, null),
			new ConstantDefinition("QBBlack", 3, 0, 0, null),
			new ConstantDefinition("QBDarkBlue", 3, 1, 0, null),
			new ConstantDefinition("QBDarkGreen", 3, 2, 0, null),
			new ConstantDefinition("QBDarkCyan", 3, 3, 0, null),
			new ConstantDefinition("QBDarkRed", 3, 4, 0, null),
			new ConstantDefinition("QBDarkMagenta", 3, 5, 0, null),
			new ConstantDefinition("QBDarkYellow", 3, 6, 0, null),
			new ConstantDefinition("QBDarkGray", 3, 8, 0, null),
			new ConstantDefinition("QBGray", 3, 7, 0, null),
			new ConstantDefinition("QBBlue", 3, 9, 0, null),
			new ConstantDefinition("QBGreen", 3, 10, 0, null),
			new ConstantDefinition("QBCyan", 3, 11, 0, null),
			new ConstantDefinition("QBRed", 3, 12, 0, null),
			new ConstantDefinition("QBMagenta", 3, 13, 0, null),
			new ConstantDefinition("QBYellow", 3, 14, 0, null),
			new ConstantDefinition("QBWhite", 3, 15, 0, null),

			new ConstantDefinition("@Recordset Edit Modes", 0, 0, 0, null),
			new ConstantDefinition("EditNone", 3, 0, 0, null),
			new ConstantDefinition("EditInProgress", 3, 1, 0, null),
			new ConstantDefinition("EditAdd", 3, 2, 0, null),

			new ConstantDefinition("@RPC Servers", 0, 0, 0, null),
			new ConstantDefinition("RPCServerOS400", 3, 20, 0, null),

			new ConstantDefinition("@Show Scroll Bar", 0, 0, 0, null),
			new ConstantDefinition("ShowScrollAuto", 3, 0, 0, null),
			new ConstantDefinition("ShowScrollAlways", 3, 1, 0, null),
			new ConstantDefinition("ShowScrollNever", 3, 2, 0, null),

			new ConstantDefinition("@Sort", 0, 0, 0, null),
			new ConstantDefinition("SortAscending", 3, 0, 0, null),
			new ConstantDefinition("SortDescending", 3, 1, 0, null),
			
			new ConstantDefinition("@SortType", 0, 0, 0, null),
			new ConstantDefinition("SortAlphabetic", 3, 0, 0, null),
			new ConstantDefinition("SortNumeric", 3, 1, 0, null),

			new ConstantDefinition("@Sounds", 0, 0, 0, null),
			new ConstantDefinition("SndDefault", 3, 0, 0, null),
			new ConstantDefinition("SndInformation", 3, MB_ICONINFORMATION, 0, null),
			new ConstantDefinition("SndExclamation", 3, MB_ICONEXCLAMATION, 0, null),
			new ConstantDefinition("SndCritical", 3, MB_ICONSTOP, 0, null),
			new ConstantDefinition("SndQuestion", 3, MB_ICONQUESTION, 0, null),
			new ConstantDefinition("SndBeep", 3, -1, 0, null),
			new ConstantDefinition("SndWaveFile", 3, -2, 0, null),

			new ConstantDefinition("@Status", 0, 0, 0, null),
			new ConstantDefinition("StatusDisconnected", 3, 0x00, 0, null),
			new ConstantDefinition("StatusConnected", 3, 0x01, 0, null),
			new ConstantDefinition("StatusBusy", 3, 0x02, 0, null),
			new ConstantDefinition("StatusError", 3, 0x03, 0, null),

			new ConstantDefinition("@System", 0, 0, 0, null),
			new ConstantDefinition("CPU286", 3, 0x00, 0, null),
			new ConstantDefinition("CPU386", 3, 0x01, 0, null),
			new ConstantDefinition("CPU486", 3, 0x02, 0, null),
			new ConstantDefinition("CPUPentium", 3, 0x05, 0, null),
			new ConstantDefinition("CPUPentiumII", 3, 0x06, 0, null),
			new ConstantDefinition("CPUUnknown", 3, 0x07, 0, null),
			new ConstantDefinition("CPUPentiumIII", 3, 0x08, 0, null),
			new ConstantDefinition("CPUPentium4", 3, 0x09, 0, null),
			new ConstantDefinition("CPUPentiumM", 3, 0x0A, 0, null),
			new ConstantDefinition("CPUItanium", 3, 0x0B, 0, null),

			new ConstantDefinition("OSWin31", 3, 0x00, 0, null),
			new ConstantDefinition("OSWin95", 3, 0x01, 0, null),
			new ConstantDefinition("OSWinNT", 3, 0x02, 0, null),
			new ConstantDefinition("OSUnknown", 3, 0x03, 0, null),
			new ConstantDefinition("OSWin98", 3, 0x04, 0, null),
			new ConstantDefinition("OSWinMe", 3, 0x05, 0, null),
			new ConstantDefinition("OSWin2000", 3, 0x06, 0, null),
			new ConstantDefinition("OSWinXP", 3, 0x07, 0, null),
			new ConstantDefinition("OSWin2003", 3, 0x08, 0, null),
			
			new ConstantDefinition("@System Colors", 0, 0, 0, null),
			new ConstantDefinition("ClrScrollBars", 3, LookColor.INDEXTORGB(0), 0, null),
			new ConstantDefinition("ClrDesktop", 3, LookColor.INDEXTORGB(1), 0, null),
			new ConstantDefinition("ClrActiveTitleBar", 3, LookColor.INDEXTORGB(2), 0, null),
			new ConstantDefinition("ClrInactiveTitleBar", 3, LookColor.INDEXTORGB(3), 0, null),
			new ConstantDefinition("ClrMenuBar", 3, LookColor.INDEXTORGB(4), 0, null),
			new ConstantDefinition("ClrWindowBackground", 3, LookColor.INDEXTORGB(5), 0, null),
			new ConstantDefinition("ClrWindowFrame", 3, LookColor.INDEXTORGB(6), 0, null),
			new ConstantDefinition("ClrMenuText", 3, LookColor.INDEXTORGB(7), 0, null),
			new ConstantDefinition("ClrWindowText", 3, LookColor.INDEXTORGB(8), 0, null),
			new ConstantDefinition("ClrActiveTitleBarText", 3, LookColor.INDEXTORGB(9), 0, null),
			new ConstantDefinition("ClrInactiveTitleBarText", 3, LookColor.INDEXTORGB(19), 0, null),
			new ConstantDefinition("ClrActiveBorder", 3, LookColor.INDEXTORGB(10), 0, null),
			new ConstantDefinition("ClrInactiveBorder", 3, LookColor.INDEXTORGB(11), 0, null),
			new ConstantDefinition("ClrApplicationWorkspace", 3, LookColor.INDEXTORGB(12), 0, null),
			new ConstantDefinition("ClrHighlight", 3, LookColor.INDEXTORGB(13), 0, null),
			new ConstantDefinition("ClrHighlightText", 3, LookColor.INDEXTORGB(14), 0, null),
			new ConstantDefinition("ClrButtonFace", 3, LookColor.INDEXTORGB(15), 0, null),
			new ConstantDefinition("ClrButtonShadow", 3, LookColor.INDEXTORGB(16), 0, null),
			new ConstantDefinition("ClrDisabledText", 3, LookColor.INDEXTORGB(17), 0, null),
			new ConstantDefinition("ClrButtonText", 3, LookColor.INDEXTORGB(18), 0, null),
			new ConstantDefinition("ClrButtonDarkShadow", 3, LookColor.INDEXTORGB(21), 0, null),
			new ConstantDefinition("ClrButtonLightShadow", 3, LookColor.INDEXTORGB(20), 0, null),
			new ConstantDefinition("ClrToolTipText", 3, LookColor.INDEXTORGB(23), 0, null),
			new ConstantDefinition("ClrToolTip", 3, LookColor.INDEXTORGB(24), 0, null),

			new ConstantDefinition("@Text Style", 0, 0, 0, null),
			new ConstantDefinition("TextNormal", 3, 0x00, 0, null),
			new ConstantDefinition("TextEngrave", 3, 0x01, 0, null),
			new ConstantDefinition("TextEmboss", 3, 0x02, 0, null),
			new ConstantDefinition("TextShadow", 3, 0x03, 0, null),

			new ConstantDefinition("@View", 0, 0, 0, null),
			new ConstantDefinition("ViewDefault", 3, -1, 0, null),
			new ConstantDefinition("ViewEmulator", 3, 0x00, 0, null),
			new ConstantDefinition("ViewEmulatorOnly", 3, 0x04, 0, null),
			new ConstantDefinition("ViewGraphical", 3, 0x03, 0, null),
			new ConstantDefinition("ViewGraphicalOnly", 3, 0x05, 0, null),
			
			new ConstantDefinition("@Window", 0, 0, 0, null),
			new ConstantDefinition("WinNormal", 3, 0x01, 0, null),
			new ConstantDefinition("WinHidden", 3, 0x00, 0, null),
			new ConstantDefinition("WinMaximized", 3, 0x03, 0, null),
			new ConstantDefinition("WinMinimized", 3, 0x07, 0, null),
			new ConstantDefinition("WinNormalNA", 3, 0x04, 0, null)
		};

		/// <summary>
		/// Case-insensitive linear lookup by name. On a match it returns true with the entry in
		/// outDefinition. On a miss it returns false with outDefinition holding a null Name and
		/// all-zero numbers. Because the scan follows array order, if two entries ever share a name
		/// ignoring case, the earlier one always wins. Every call scans from the start, since
		/// nothing is indexed or cached. A null name never matches, because string.Compare orders
		/// null before any non-null string instead of throwing, so the result is false.
		/// </summary>
		public static bool FindConstantDefinition(string name, out ConstantDefinition outDefinition)
		{
			// The out parameter must be assigned on every path, and this empty placeholder is what
			// callers get on a miss. Callers should therefore test the return value rather than
			// inspect the contents.
			outDefinition = new ConstantDefinition(null, 0, 0, 0, null);
			// Iterating the array in declared order is what makes the first-match rule hold. Each
			// cd is a copy of the struct element.
			foreach (BuiltinConstants.ConstantDefinition cd in BuiltinConstants.Constants)
			{
				// Skip section markers. The ordinal check is a plain character test that ignores
				// culture, so asking for "@Colors" returns false rather than the marker.
				if (!cd.Name.StartsWith("@", StringComparison.Ordinal))
				{
					// Compared by character codes with case folded, so "keyenter", "KEYENTER" and
					// "KeyEnter" all hit the KeyEnter entry. The composite DBMode names contain
					// '|', so they match only when that whole text is passed, for example
					// "dbmoderead|dbmodesharedenywrite".
					if (0 == string.Compare(name, cd.Name, StringComparison.OrdinalIgnoreCase))
					{
						// ConstantDefinition is a struct, so the caller receives a copy. Changing
						// that copy cannot alter the table.
						outDefinition = cd;
						return true;
					}
				}
			}
			// Reached for an empty, unmatched or null name, and for any name that starts with '@'.
			return false;
		}

		/// <summary>
		/// Immutable value record for one table entry; every field is readonly and set only in the
		/// constructor. The debugger display shows just the name, which keeps the long array
		/// readable when inspected.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("Constant(Name: {Name})")]
		public struct ConstantDefinition
		{
			/// <summary>
			/// Key for lookup. A leading '@' turns the entry into a section marker that
			/// FindConstantDefinition skips.
			/// </summary>
			public readonly string Name;
			/// <summary>
			/// Type code of the value. In the table the only codes used are 0 (markers and Null), 1
			/// (Error), 2 (True, False), 3 (ordinary numbers) and 5 (Pi).
			/// </summary>
			public readonly int Type;
			/// <summary>
			/// Bit set built from CF_HIDDEN and CF_DEPRECATED. It is stored as ushort; the int
			/// constants passed in convert implicitly only because they are compile-time values
			/// inside the ushort range.
			/// </summary>
			public readonly ushort Flags;
			/// <summary>
			/// Numeric value of the constant. Int literals such as 0x10 or -1 widen to double
			/// exactly, so converting back to int gives the same number. For example,
			/// DBXactSerializable 0x100000 comes back as 1048576.
			/// </summary>
			public readonly double DoubleValue;
			/// <summary>
			/// Null in every entry of the table.
			/// </summary>
			public readonly string StringValue;

			/// <summary>
			/// The parameter order (name, type, value, flags, string) differs from the field order,
			/// where Flags precedes DoubleValue. When adding entries, the third argument is the
			/// value and the fourth is the flags. Swapping them still compiles for small literals,
			/// because an in-range int constant converts to ushort, so the mistake would pass
			/// silently.
			/// </summary>
			public ConstantDefinition(string name, int type, double doubleValue, ushort flags, string stringValue)
			{
				this.Name = name;
				this.Type = type;
				this.Flags = flags;
				this.DoubleValue = doubleValue;
				this.StringValue = stringValue;
			}
		}

		/// <summary>
		/// Flag bit in Flags. It marks alternate spellings that repeat a visible entry's value,
		/// such as AlignLeftJustify (0, like AlignTopLeft) and BorderDblIndent (5, like
		/// BorderIndentDouble). It also marks the composite DBMode names, whose value is the OR of
		/// their parts: DBModeRead|DBModeShareDenyWrite is 0x01 | 0x08 = 0x09.
		/// FindConstantDefinition does not test this bit, so hidden entries are still returned by
		/// name.
		/// </summary>
		public const int CF_HIDDEN = 1;
		/// <summary>
		/// Second flag bit, set on MsgAbortRetryIgnore, MsgRetryCancel, MsgAbort, MsgRetry and
		/// MsgIgnore. The two flags are distinct bits (1 and 2), so an entry could carry both as 3.
		/// Lookup ignores this bit as well.
		/// </summary>
		public const int CF_DEPRECATED = 2;

		/// <summary>
		/// Value of the True entry, while False takes MACRO_FALSE. The table also has Yes = -1 and
		/// No = 0 with the same numbers but type code 3 instead of 2. Code that compares type codes
		/// can tell the pairs apart; a plain numeric comparison cannot.
		/// </summary>
		public const int MACRO_TRUE = -1;
		public const int MACRO_FALSE = 0;

		/// <summary>
		/// File-exists choice codes. The table's FTPDownloadOverwrite (2), FTPDownloadAbort (3),
		/// FTPDownloadResume (4), FTPUploadOverwrite (2) and FTPUploadAbort (3) are written as
		/// literals equal to these values rather than naming them. The two therefore have to be
		/// kept equal by hand.
		/// </summary>
		public const int XFEROVERRIDE_YES = 2;
		public const int XFEROVERRIDE_ABORT = 3;
		public const int XFEROVERRIDE_RESUME = 4;

		/// <summary>
		/// Wait-mode codes. FTPDownloadWait and FTPUploadWait are literal 3, and the DontWait
		/// entries are literal 2, matching these numbers without referring to them.
		/// </summary>
		public const int XFERWAIT_NO = 2;
		public const int XFERWAIT_YES = 3;

		/// <summary>
		/// Values behind the HelpCommand through HelpSetContents entries, which name these
		/// constants directly, so editing one here changes the table. The small codes run 1 to 9
		/// with gaps, while HELP_KEY, HELP_COMMAND and HELP_PARTIALKEY sit above 0x100 (257, 258
		/// and 261).
		/// </summary>
		public const int HELP_CONTEXT = 1;
		public const int HELP_QUIT = 2;
		public const int HELP_CONTENTS = 3;
		public const int HELP_HELPONHELP = 4;
		public const int HELP_SETCONTENTS = 5;
		public const int HELP_CONTEXTPOPUP = 8;
		public const int HELP_FORCEFILE = 9;
		public const int HELP_KEY = 0x0101;
		public const int HELP_COMMAND = 0x0102;
		public const int HELP_PARTIALKEY = 0x0105;

		/// <summary>
		/// Button-set codes for the Msg button entries; they use the same names and numbers as the
		/// Win32 MessageBox button styles, 0x00 through 0x05.
		/// </summary>
		public const int MB_OK = 0x00000000;
		public const int MB_OKCANCEL = 0x00000001;
		public const int MB_ABORTRETRYIGNORE = 0x00000002;
		public const int MB_YESNOCANCEL = 0x00000003;
		public const int MB_YESNO = 0x00000004;
		public const int MB_RETRYCANCEL = 0x00000005;
		/// <summary>
		/// Icon codes start at 0x10, above the button codes, so an icon and a button set can be
		/// combined by OR without bits colliding. For example, MsgYesNo | MsgQuestion is 0x04 |
		/// 0x20 = 0x24. The Snd entries reuse these icon values, so SndQuestion equals MsgQuestion.
		/// </summary>
		public const int MB_ICONHAND = 0x00000010;
		public const int MB_ICONQUESTION = 0x00000020;
		public const int MB_ICONEXCLAMATION = 0x00000030;
		public const int MB_ICONASTERISK = 0x00000040;
		/// <summary>
		/// MB_ICONERROR and MB_ICONSTOP are aliases of MB_ICONHAND. MsgCritical and SndCritical are
		/// built from MB_ICONSTOP, so both equal 0x10.
		/// </summary>
		public const int MB_ICONERROR = MB_ICONHAND;
		/// <summary>
		/// Alias of MB_ICONASTERISK, which gives MsgInformation and SndInformation the value 0x40.
		/// </summary>
		public const int MB_ICONINFORMATION = MB_ICONASTERISK;
		public const int MB_ICONSTOP = MB_ICONHAND;

		/// <summary>
		/// Result codes behind the Msg result entries, running 1 to 7 without gaps. IDABORT,
		/// IDRETRY and IDIGNORE back the three results flagged CF_DEPRECATED.
		/// </summary>
		public const int IDOK = 1;
		public const int IDCANCEL = 2;
		public const int IDABORT = 3;
		public const int IDRETRY = 4;
		public const int IDIGNORE = 5;
		public const int IDYES = 6;
		public const int IDNO = 7;

		public const int SW_HIDE = 0;
		public const int SW_SHOWNORMAL = 1;
		public const int SW_SHOWMAXIMIZED = 3;
		public const int SW_SHOWNOACTIVATE = 4;
		public const int SW_SHOWMINNOACTIVE = 7;

		// These are the actual Windows values from OLEDB.idl.
		public const int DBTYPE_UNKNOWN = -1;
		public const int DBTYPE_I2 = 2;
		public const int DBTYPE_I4 = 3;
		public const int DBTYPE_R4 = 4;
		public const int DBTYPE_R8 = 5;
		public const int DBTYPE_CY = 6;
		public const int DBTYPE_DATE = 7;
		public const int DBTYPE_IDISPATCH = 9;
		public const int DBTYPE_ERROR = 10;
		public const int DBTYPE_BOOL = 11;
		public const int DBTYPE_VARIANT = 12;
		public const int DBTYPE_IUNKNOWN = 13;
		public const int DBTYPE_DECIMAL = 14;
		/// <summary>
		/// UI1 (17) is declared before I1 (16), and FILETIME (64) appears after much larger values.
		/// Declaration order here is not sorted and carries no meaning; only the values matter.
		/// </summary>
		public const int DBTYPE_UI1 = 17;
		public const int DBTYPE_I1 = 16;
		public const int DBTYPE_UI2 = 18;
		public const int DBTYPE_UI4 = 19;
		public const int DBTYPE_I8 = 20;
		public const int DBTYPE_UI8 = 21;
		public const int DBTYPE_GUID = 72;
		public const int DBTYPE_BYTES = 128;
		public const int DBTYPE_STR = 129;
		public const int DBTYPE_WSTR = 130;
		public const int DBTYPE_NUMERIC = 131;
		public const int DBTYPE_UDT = 132;
		public const int DBTYPE_DBDATE = 133;
		public const int DBTYPE_DBTIME = 134;
		public const int DBTYPE_DBTIMESTAMP = 135;
		public const int DBTYPE_HCHAPTER = 136;
		public const int DBTYPE_FILETIME = 64;
		public const int DBTYPE_VARNUMERIC = 139;
		public const int DBTYPE_VARSTR = 200;
		public const int DBTYPE_VARWSTR = 202;
		public const int DBTYPE_VARBYTES = 204;
	}
}
