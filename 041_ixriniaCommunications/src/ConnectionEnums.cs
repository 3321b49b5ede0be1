/*
 * Enums used across the communications layer for host screen content and input: colours, attribute
 * bits, key codes, field shift and edit codes, connection stages and FTP list formats. Many
 * members are aliases that share a value with another member, so other code can keep its own
 * names. Aliases compare equal to their target, and two of them cannot both be case labels in one
 * switch. Enum.ToString on such a value may return either name.
 */
using System;
using System.Runtime.CompilerServices;

namespace ixrinia.Communications
{
	#region enum HostColors
	/// <summary>
	/// The eight base colours are 0 to 7, backed by ushort. Every later member is an alias of one
	/// of them; for example GreenOnBlack and DarkGreen are both Green, which is 2.
	/// </summary>
	public enum HostColors : ushort
	{
		Black,
		Blue,
		Green,
		Cyan,
		Red,
		Magenta,
		Yellow,
		White,
		// Names the other parts use: the 5250 colour names and scheme defaults.
		Pink = Magenta,
		Turquoise = Cyan,
		WHITE = White,
		DarkGreen = Green,
		GreenOnBlack = Green,
		BlackOnGreen = Black,
		BlackHigh = Black,
		PlaceholderText = Blue
	}
	#endregion
	#region enum HostAttributes
	/// <summary>
	/// Each named flag is one bit, and all of them are at bit 20 or above, so none touches the low
	/// 20 bits. Combined values use |; for example Protected | Intense = 0x01400000.
	/// </summary>
	[Flags]
	public enum HostAttributes : uint
	{
		None =              0x00000000U,
		#region bit set
		Attribute =         0x00100000U,
		Display =           0x00200000U,
		Protected =         0x00400000U,
		ColumnSeparators =  0x00800000U,
		Intense =           0x01000000U,
		Reverse =           0x02000000U,
		Underline =         0x04000000U,
		Blinking =          0x08000000U,
		NullByte =          0x40000000U,
		NoData =            0x80000000U,
		#endregion
		/// <summary>
		/// Input fields show underlined.
		/// </summary>
		InputField =        Underline
	}
	#endregion
	#region enum HostKey
	/// <summary>
	/// Key codes backed by short. The aliases after the codes let callers use other names for the
	/// same key; Return, ENTER and SubmitKey are all 13.
	/// </summary>
	public enum HostKey : short
	{
		#region codes
		Unknown =                0,
		BackSpace =              8,
		Tab =                    9,
		Clear =                  12,
		Enter =                  13,
		Shift =                  16,
		Ctrl =                   17,
		Menu =                   18,
		Pause =                  19,
		Escape =                 27,
		Space =                  32,
		PageUp =                 33,
		PageDown =               34,
		End =                    35,
		Home =                   36,
		Left =                   37,
		Up =                     38,
		Right =                  39,
		Down =                   40,
		Select =                 41,
		Print =                  42,
		Insert =                 45,
		Delete =                 46,
		Help =                   47,
		NumMultiply =            106,
		NumAdd =                 107,
		NumSubtract =            109,
		NumDecimal =             110,
		NumDivide =              111,
		F1 =                     112,
		F2 =                     113,
		F3 =                     114,
		F4 =                     115,
		F5 =                     116,
		F6 =                     117,
		F7 =                     118,
		F8 =                     119,
		F9 =                     120,
		F10 =                    121,
		F11 =                    122,
		F12 =                    123,
		F13 =                    124,
		F14 =                    125,
		F15 =                    126,
		F16 =                    127,
		F17 =                    128,
		F18 =                    129,
		F19 =                    130,
		F20 =                    131,
		F21 =                    132,
		F22 =                    133,
		F23 =                    134,
		F24 =                    135,
		NumLock =                144,
		ScrollLock =             145,
		ShiftCtrl =              172,
		ShiftMenu =              173,
		CtrlMenu =               174,
		ShiftCtrlMenu =          175,
		SysReq =                 193,
		TestReq =                194,
		Reset =                  195,
		ErInput =                196,
		FldPlus =                197,
		FldMinus =               198,
		FldExit =                199,
		FldMark =                200,
		NewLine =                201,
		Dup =                    202,
		HomeField =              203,
		LocalHelp =              204,
		LocalPrint =             205,
		BackTab =                206,
		RecBackSpace =           207,
		PA2 =                    208,
		PA3 =                    209,
		NumEnter =               210,
		ShiftPlus =              211,
		AltPlus =                212,
		CtrlPlus =               213,
		AltGrPlus =              214,
		ToggleFullWidth =        215,
		Attn =                   246,
		PA1 =                    253,
		#endregion
		None =                   Unknown,
		NONE =                   Unknown,
		NoKey =                  Unknown,
		ENTER =                  Enter,
		Return =                 Enter,
		SubmitKey =              Enter,
		PageUpKey =              PageUp,
		PageDownKey =            PageDown,
		AID_F14 =                F14,
		AID_F15 =                F15
	}
	#endregion
	#region enum FieldShiftEditCodes
	/// <summary>
	/// Backed by byte. The eight codes 0 to 7 come first, and Numeric is an alias of NumericData
	/// (3).
	/// </summary>
	public enum FieldShiftEditCodes : byte
	{
		#region codes
		AllCharacters =          0,
		AlphabeticOnly =         1,
		NumericShift =           2,
		NumericData =            3,
		KatakanaShift =          4,
		DigitsOnly =             5,
		MagneticStripe =         6,
		SignedNumeric =          7,
		#endregion
		Numeric =                NumericData,
		// Names the other parts use: aliases of the codes above, and values above 7 for kinds
		// that have no field shift code (they never match a field format word).
		Normal =                 AllCharacters,
		AlphabeticShift =        AllCharacters,
		Alphabetic =             AlphabeticOnly,
		NumericOnly =            NumericData,
		PureNumeric =            DigitsOnly,
		UnsignedNumeric =        DigitsOnly,
		NUM_6 =                  MagneticStripe,
		Signed =                 SignedNumeric,
		NumericSignedAlignRight = SignedNumeric,
		/// <summary>
		/// From here on the values 8 to 21 are each used once, with no aliases.
		/// </summary>
		Extended =               8,
		Uppercase =              9,
		ExtraBlank =             10,
		DecimalAlignRight =      11,
		RightJustShift =         12,
		RightDecimalAlignRight = 13,
		NumericEntryAlignRight = 14,
		NumericAlignRight =      15,
		NumericRight =           16,
		LeftPadZero =            17,
		YB =                     18,
		YC =                     19,
		YD =                     20,
		YE =                     21
	}
	#endregion
	#region enum HostConnectionStage
	/// <summary>
	/// None is 0, so a field of this type that was never set reads as None.
	/// </summary>
	public enum HostConnectionStage
	{
		#region codes
		None,
		EstablishingLicense,
		Connecting,
		Connected,
		#endregion
		CONNECTED = Connected
	}
	#endregion
	#region enum FtpList
	/// <summary>
	/// There are only two distinct values: None equals OS400 and cannot be told apart from it, and
	/// USTokenElimination equals Unix.
	/// </summary>
	public enum FtpListType
	{
		OS400,
		Unix,
		None = OS400,
		USTokenElimination = Unix
	}
	public enum FtpFormatReturnType
	{
		OS400,
		/// <summary>
		/// Unix is also the value of Unknown, and Browsable(false) marks that alias as hidden from
		/// designer tools.
		/// </summary>
		Unix,
		// Name ixrinia.ApplicationContext (019) uses for a folder with no list format of its own:
		// it keeps the path naming (NAMEFMT 1) that is set after connecting.
		[System.ComponentModel.Browsable(false)] Unknown = Unix
	}
	#endregion
}
