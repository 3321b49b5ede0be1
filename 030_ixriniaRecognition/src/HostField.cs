/*
 * Models one field of a host screen: where it sits and how large it is, what recognition decided
 * about it (class, type, flag bits), its host attribute and format word, and a property bag
 * reached through GetLong, SetLong and PropertyBag. extractText reads the screen's presentation
 * space, overlaid by the screen's recognition map, into Text. The Is* predicates combine flags,
 * class and attribute to tell padding, hidden, zapped and changed fields apart. shouldBeSaved
 * chooses whether a field is written and under which class; writeField then emits its properties
 * and clears the Unsaved bit. readProperties loads properties and keeps FieldID values unique
 * against the screen's NextFieldID counter.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Recognition
{
	/// <summary>
	/// Shows class and start position in the debugger, so fields can be told apart while stepping.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("HostField(Class: {Class}, Row: {Row}, Col: {Column})")]
	public class HostField : HostObject
	{
		private FieldClass m_Class;
		private FieldType m_Type;
		public FieldClass Class
		{
			get { return this.m_Class; }
			set { this.m_Class = value; }
		}
		public FieldType Type
		{
			get { return this.m_Type; }
			set { this.m_Type = value; }
		}
		/// <summary>
		/// Exposed by reference through HostAttribute, so callers can change it in place;
		/// IsProtected, IsVisible, IsIntense and IsReverse all read it.
		/// </summary>
		internal HostAttribute m_HostAttribute;
		/// <summary>
		/// Also exposed by reference; its FieldShiftEdit code drives IsNumeric and
		/// IsValidCharacter, and its modified-data tag drives IsChanged.
		/// </summary>
		internal FieldFormatWord m_Ffw;
		/// <summary>
		/// Owning screen, made non-null by the constructor. TextRtl, IsPadding, extractText and
		/// shouldBeSaved dereference it without a check, so it must stay set whenever they run.
		/// </summary>
		internal HostScreen m_pScr;
		/// <summary>
		/// Start row in the presentation space. shouldBeSaved turns it into a linear offset as Row
		/// * PSColumns + Column, so row 2, column 5 on an 80-column screen is cell 165.
		/// </summary>
		int m_iRow;
		public int Row
		{
			get { return this.m_iRow; }
			set { this.m_iRow = value; }
		}
		int m_iCol;
		public int Column
		{
			get { return this.m_iCol; }
			set { this.m_iCol = value; }
		}
		internal int m_iLen;
		public int Length
		{
			get { return this.m_iLen; }
			set { this.m_iLen = value; }
		}
		internal int m_iOrigLen;
		public int OriginalLength
		{
			get { return this.m_iOrigLen; }
			set { this.m_iOrigLen = value; }
		}
		internal int m_iHeight;
		public int Height
		{
			get { return this.m_iHeight; }
			set { this.m_iHeight = value; }
		}
		internal int m_iWidth;
		public int Width
		{
			get { return this.m_iWidth; }
			set { this.m_iWidth = value; }
		}
		/// <summary>
		/// extractText reads from OutRow and OutColumn, not from Row and Column, and reads at most
		/// OutLength cells.
		/// </summary>
		internal int m_iOutRow;
		public int OutRow
		{
			get { return this.m_iOutRow; }
			set { this.m_iOutRow = value; }
		}
		internal int m_iOutCol;
		public int OutColumn
		{
			get { return this.m_iOutCol; }
			set { this.m_iOutCol = value; }
		}
		internal int m_iOutLen;
		public int OutLength
		{
			get { return this.m_iOutLen; }
			set { this.m_iOutLen = value; }
		}
		internal int m_iOutCnt;
		public int OutCount
		{
			get { return this.m_iOutCnt; }
			set { this.m_iOutCnt = value; }
		}
		/// <summary>
		/// The alignment values and OutCount are set through their properties and carried across by
		/// Copy; no other code in this class reads them.
		/// </summary>
		internal int m_iAlignRow;
		public int AlignRow
		{
			get { return this.m_iAlignRow; }
			set { this.m_iAlignRow = value; }
		}
		internal int m_iAlignCol;
		public int AlignColumn
		{
			get { return this.m_iAlignCol; }
			set { this.m_iAlignCol = value; }
		}
		internal int m_iAlignLen;
		public int AlignLength
		{
			get { return this.m_iAlignLen; }
			set { this.m_iAlignLen = value; }
		}
		internal int m_iAlignHeight;
		public int AlignHeight
		{
			get { return this.m_iAlignHeight; }
			set { this.m_iAlignHeight = value; }
		}
		internal int m_iAlignWidth;
		public int AlignWidth
		{
			get { return this.m_iAlignWidth; }
			set { this.m_iAlignWidth = value; }
		}
		internal int m_xAlign;
		public int AlignOffset
		{
			get { return this.m_xAlign; }
			set { this.m_xAlign = value; }
		}
		internal int m_iKey;
		public int Key
		{
			get { return this.m_iKey; }
			set { this.m_iKey = value; }
		}
		internal char m_cMnemonic;
		public char Mnemonic
		{
			get { return this.m_cMnemonic; }
			set { this.m_cMnemonic = value; }
		}
		/// <summary>
		/// Read by FormatDBCSText and extractText to decide whether shift-out and shift-in
		/// characters are inserted and how NUL cells are read.
		/// </summary>
		internal DbcsType m_DbcsType;
		/// <summary>
		/// When set, extractText reverses the text it builds and converts it to common form.
		/// </summary>
		internal Boolean m_IsRightToLeft;
		/// <summary>
		/// Parent starts a chain that isAncestor walks upward. Link and Next are only stored and
		/// exposed, and Copy leaves all three links unchanged.
		/// </summary>
		internal HostField m_pParent;
		internal HostField m_pLink;
		internal HostField m_pNext;
		/// <summary>
		/// Set through setIndex or Index; Copy does not overwrite it.
		/// </summary>
		internal int m_iIndex;
		public int Index
		{
			get { return this.m_iIndex; }
			set { this.m_iIndex = value; }
		}
		/// <summary>
		/// Kept in step with the FieldID property by readProperties, which gives it a new value
		/// when another field already uses the same ID.
		/// </summary>
		internal uint m_dwID;
		public uint ID
		{
			get { return this.m_dwID; }
			set { this.m_dwID = value; }
		}
		public DbcsType DBCSType
		{
			get { return this.m_DbcsType; }
			set { this.m_DbcsType = value; }
		}

		#region Enumerations
		public enum FlagValues : uint
		{
			Done = 0x04,
			Added = 0x08
		}
		#endregion Enumerations

		#region Public Constructors
		/// <summary>
		/// Runs inside the constructor so that no field can be built without a screen; a null
		/// screen raises ArgumentException before any state depends on it.
		/// </summary>
		private HostScreen ValidateScreen(HostScreen pScr)
		{
			if (pScr == null)
				throw new ArgumentException("pScr");
			return pScr;
		}
		/// <summary>
		/// Starts every field as an unknown, unrecognised, unlinked field with empty texts, zero
		/// sizes and no flag bits set, and builds its open-access info around itself.
		/// </summary>
		public HostField(HostScreen pScr) : base()
		{
			Class = FieldClass.Unknown;
			Type = FieldType.Unknown;
			m_dwFlags = 0;
			m_iIndex = 0;
			// Texts start empty rather than null: FormatDBCSText reads OutputText.Length,
			// IsChanged compares OutputText with InitialText, and AddChoice appends to the choice
			// strings.
			m_Text = string.Empty;
			m_InitialText = string.Empty;
			m_OutputText = string.Empty;
			m_ChoiceValues = string.Empty;
			m_ChoiceDescriptions = string.Empty;
            m_Ffw = default(FieldFormatWord);
		    m_pScr = ValidateScreen(pScr);
			m_dwID = 0;
			// Positions start at 99 and all lengths and sizes at 0 until recognition or reading
			// fills them in.
			m_iRow = 99;
			m_iCol = 99;
			m_iLen = 0;
			m_iOrigLen = 0;
			m_iWidth = 0;
			m_iHeight = 0;
			m_iOutRow = 99;
			m_iOutCol = 99;
			m_iOutLen = 0;
			m_iOutCnt = 0;
			m_iAlignRow = 99;
			m_iAlignCol = 99;
			m_iAlignLen = 0;
			m_iAlignWidth = 0;
			m_iAlignHeight = 0;
			m_xAlign = 0;
			m_iKey = 0;
			m_cMnemonic = '\0';
			m_pParent = null;
			m_pLink = null;
			m_pNext = null;
			m_DbcsType = (DbcsType)0xFF;
			// setAttrs later replaces this attribute as a whole.
			m_HostAttribute = new HostAttribute(0x720000);
			m_OpenAccessFieldInfo = new OpenAccessFieldInfo(this);
		}
		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// The internal setter does not go through ValidateScreen, so code in this assembly that
		/// assigns it must keep it non-null.
		/// </summary>
		public HostScreen Screen
		{
			get { return this.m_pScr; }
			internal set { m_pScr = value; }
		}
		public HostField Link
		{
			get { return this.m_pLink; }
			set { this.m_pLink = value; }
		}
		public HostField Next
		{
			get { return this.m_pNext; }
			set { this.m_pNext = value; }
		}
		public HostField Parent
		{
			get { return this.m_pParent; }
			set
			{
				if (value != this.m_pParent)
				{
					this.m_pParent = value;
				}
			}
		}
		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Tries each source in turn and moves on while the result is 0: the field's CCSID
		/// property, the field's HostCodePage property, the screen's CCSID property, the host code
		/// page of the screen's region, and finally 37. For example, if the first three give 0 and
		/// the region reports 273, the result is 273.
		/// </summary>
		public int CCSID
		{
			get
			{
				int iCCSID = 0;
				iCCSID = GetLong(FieldPropertyCodes.CCSID);
				if (iCCSID == 0)
				{
					iCCSID = GetLong(FieldPropertyCodes.HostCodePage);
				}
				if (iCCSID == 0 && Screen != null)
				{
					iCCSID = Screen.GetLong(ScreenPropertyCodes.CCSID);
				}
				if (iCCSID == 0 && Screen != null)
				{
					iCCSID = Screen.ScreenData.RegionInfo.HostCodePage;
				}
				if (iCCSID == 0)
				{
					iCCSID = 37;
				}
				return iCCSID;
			}
		}

		/// <summary>
		/// A '|'-separated list built by AddChoice. m_ChoiceDescriptions runs in parallel, so the
		/// nth description belongs to the nth value.
		/// </summary>
		internal string m_ChoiceValues;
		public string ChoiceValues
		{
			get { return this.m_ChoiceValues; }
			set { this.m_ChoiceValues = value; }
		}
		internal string m_ChoiceDescriptions;
		public string ChoiceDescriptions
		{
			get { return this.m_ChoiceDescriptions; }
			set { this.m_ChoiceDescriptions = value; }
		}
		/// <summary>
		/// Kept as a short property, so a value outside the short range wraps when it is set. A
		/// non-zero value makes IsBundled true for any class but Applet.
		/// </summary>
		public int GroupField
		{
			get { return GetShort(FieldPropertyCodes.GroupField); }
			set { SetShort(FieldPropertyCodes.GroupField, (short)value); }
		}

        /// <summary>
        /// Returns a reference to the stored field, so assignments made through it change this
        /// field's own format word.
        /// </summary>
        public ref FieldFormatWord FieldFormatWord => ref m_Ffw;

        public ref HostAttribute HostAttribute => ref m_HostAttribute;

        internal string m_InitialText;
		public string InitialText
		{
			get { return m_InitialText; }
			set { m_InitialText = value; }
		}

		public bool HasText
		{
			get
			{
				// Ignore what's in zapped fields
				if (IsZapped)
					return false;
				
				// Check for invisible field fo late PC elements
				if (!IsVisible)
					return false;
				
				// Lookup order: UVValue wins over Value, and Value wins over the
				// presentation-space text m_Text, because each call gets the earlier result as its
				// fallback.
				string sText = "";
				// If we have an explicit Value set for this field, use that;
				// otherwise, whatever is in the presentation space has it
				sText = GetText(FieldPropertyCodes.Value, m_Text);
				sText = GetText(FieldPropertyCodes.UVValue, sText);
				
				// TrimStart given an empty array trims white space, so a text of only spaces, such
				// as "   ", counts as no text.
				if (String.IsNullOrEmpty(sText.TrimStart(new Char[0])))
					return false;
				return true;
			}
		}

		/// <summary>
		/// This and the other flag properties follow one pattern: the getter tests one bit of
		/// m_dwFlags and the setter sets or clears that bit through Flags, leaving the other bits
		/// alone.
		/// </summary>
		public bool IsAdded
		{
			get
			{
				if ((m_dwFlags & (uint)FieldFlagValues.Added) != 0)
					return true;
				return false;
			}
			set
			{
				if (value)
					Flags |= (uint)FieldFlagValues.Added;
				else
					Flags &= ~(uint)FieldFlagValues.Added;
			}
		}

		public bool IsAddedInternally
		{
			get
			{
				if ((m_dwFlags & (uint)FieldFlagValues.AddedInternally) != 0)
					return true;
				return false;
			}
			set
			{
				if (value)
					Flags |= (uint)FieldFlagValues.AddedInternally;
				else
					Flags &= ~(uint)FieldFlagValues.AddedInternally;
			}
		}

		public bool IsBundled
		{
			get
			{
				// Applets never count as bundled, whatever their GroupField.
				if (Class == FieldClass.Applet)
					return false;

				return GetShort(FieldPropertyCodes.GroupField) != 0;
			}
		}

		public bool IsFiltered
		{
			get
			{
				// The Filtered bit counts only together with the Known bit.
				if (!IsKnown)
					return false;
				if ((m_dwFlags & (uint)FieldFlagValues.Filtered) != 0)
					return true;
				return false;
			}
		}

		public bool IsGroupStart
        {
            get
            {
                if ((m_dwFlags & (uint)FieldFlagValues.GroupStart) != 0)
                    return true;
                return false;
            }
            set
            {
                if (value)
                    Flags |= (uint)FieldFlagValues.GroupStart;
                else
                    Flags &= ~(uint)FieldFlagValues.GroupStart;
            }
        }

		/// <summary>
		/// True only for a field that is not zapped, not displayed and unprotected; IsHiddenOutput
		/// asks for the same but protected, so the two are never true together.
		/// </summary>
		public bool IsHiddenEntry
		{
			get
			{
				if (IsZapped)
					return false;
				if (IsVisible)
					return false;
				if (IsProtected)
					return false;
				return true;
			}
		}
		public bool IsHiddenOutput
		{
			get
			{
				if (IsZapped)
					return false;
				if (IsVisible)
					return false;
				if (!IsProtected)
					return false;
				return true;
			}
		}
		/// <summary>
		/// Any field that was not added counts as host-based; an added field counts only when it is
		/// an open-access field.
		/// </summary>
		public virtual bool IsHostBasedField
		{
			get
			{
				if (!IsAdded)
					return true;
				return IsOpenAccessField;
			}
		}
		public bool IsIdentified
		{
			get
			{
				if ((m_dwFlags & (uint)FieldFlagValues.Recognised) != 0)
					return true;
				return false;
			}
			set
			{
				if (value)
					Flags |= (uint)FieldFlagValues.Recognised;
				else
					Flags &= ~(uint)FieldFlagValues.Recognised;
			}
		}
		public bool IsIntense
		{
			get { return HostAttribute.IsHighIntensity; }
		}
		public bool IsKnown
        {
            get
            {
                if ((m_dwFlags & (uint)FieldFlagValues.Known) != 0)
                    return true;
                return false;
            }
            set
            {
                if (value)
                    Flags |= (uint)FieldFlagValues.Known;
                else
                    Flags &= ~(uint)FieldFlagValues.Known;
            }
        }

		public bool IsOriginal
        {
            get
            {
                if ((m_dwFlags & (uint)FieldFlagValues.Original) != 0)
                    return true;
                return false;
            }
            set
            {
                if (value)
                    Flags |= (uint)FieldFlagValues.Original;
                else
                    Flags &= ~(uint)FieldFlagValues.Original;
            }
        }
		public bool IsOpenAccessField
		{
			get
			{
				// A field is open-access only on an open-access screen and only when its record
				// format is non-empty.
				if (m_pScr == null || !m_pScr.IsOpenAccessScreen)
					return false;
				if (String.IsNullOrEmpty(OA.RecordFormat))
					return false;
				return true;
			}
		}
		public bool IsNumeric
		{
			// Signed and Extended count as numeric here as well as the two plain numeric codes.
			get { return ((FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.Numeric) ||
						  (FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.UnsignedNumeric) ||
						  (FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.Signed) ||
						  (FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.Extended));
			}
		}
		public bool IsProtected
		{
			get { return HostAttribute.IsProtected; }
		}
		public bool IsRecognised
		{
			get
			{
				// Identified alone is enough; Filtered also counts, but only when Known is set
				// (see IsFiltered).
				return (IsIdentified || IsFiltered);
			}
		}
		public bool IsReverse
		{
			get { return HostAttribute.IsReverseImage; }
		}

        public bool IsRightToLeft
        {
            get { return m_IsRightToLeft; }
            // Setting true also marks the whole screen right-to-left; setting false never clears
            // the screen's flag, and needs a non-null screen only when the value is true.
            set
            {
                m_IsRightToLeft = value;
                if(value)
                {
                    m_pScr.IsRightToLeft = true;
                }
            }
        }

		public bool IsUnsaved
		{
			get
			{
				if ((m_dwFlags & (uint)FieldFlagValues.Unsaved) != 0)
					return true;
				return false;

			}
			set
			{
				if (value)
					Flags |= (uint)FieldFlagValues.Unsaved;
				else
					Flags &= ~(uint)FieldFlagValues.Unsaved;
			}
		}
		public bool IsVisible
		{
			get
			{
				// Protected or unprotected, a field is visible only when its attribute allows
				// display.
				return HostAttribute.IsDisplay;
			}
		}
		public bool IsZapped
		{
			get
			{
				// Option and TextArea classes always count as zapped whatever the flag says, so
				// UnZap does not make them unzapped.
				if (Class == FieldClass.Option || Class == FieldClass.TextArea)
					return true;
				if ((m_dwFlags & (uint)FieldFlagValues.Zapped) != 0)
					return true;
				return false;
			}
		}
		internal string m_OutputText;
		public string OutputText
		{
			get { return this.m_OutputText; }
			set { this.m_OutputText = value; }
		}
		internal string m_Text;
		public string Text
		{
			get { return this.m_Text; }
			set { this.m_Text = value; }
		}
		/// <summary>
		/// Follows the screen's direction, not this field's own flag: on a right-to-left screen
		/// both get and set pass the text through ReverseText, so m_Text stays in stored order.
		/// </summary>
		public string TextRtl
		{
			get
			{
				if (Screen.IsRightToLeft)
				{
                    return RightToLeftHelper.ReverseText(m_Text);
                }

				return m_Text;
			}
			set
			{
                m_Text = Screen.IsRightToLeft ? RightToLeftHelper.ReverseText(value) : value;
                }
		}

		public bool IsPadding()
		{
			return IsPadding(FieldClass.Unknown, true);
		}
		public bool IsPadding(FieldClass allow)
		{
			return IsPadding(allow, true);
		}
		/// <summary>
		/// Class rule: Unknown passes; Garbage passes only while not Known; any other class must
		/// equal allow (Option and TextArea never get here, since IsZapped returns first). The
		/// field must then be not added, protected and blank, must not carry an open-access name on
		/// an open-access screen, and, when bCheckAttrs is set, must be neither reverse nor
		/// underlined. A protected blank Unknown field with an underline is padding only when
		/// bCheckAttrs is false.
		/// </summary>
		public bool IsPadding(FieldClass allow, Boolean bCheckAttrs)
		{
			if (IsZapped)
				return false;
			if (Class != FieldClass.Unknown && Class != FieldClass.Option && Class != FieldClass.TextArea)
			{
				if (Class == FieldClass.Garbage)
				{
					if (IsKnown)
						return false;
				}
				else
				{
					if (Class != allow)
						return false;
				}
			}
			if (IsAdded)
				return false;
			if (!IsProtected)
				return false;
			if (HasText)
				return false;
			if (Screen.IsOpenAccessScreen && OA.Name != null)
				return false;
			if (bCheckAttrs)
			{
				if (HostAttribute.IsReverseImage)
					return false;
				if (HostAttribute.IsUnderlined)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The exact negation of IsPadding with the same defaults: allow Unknown and attributes
		/// checked.
		/// </summary>
		public bool IsNotPadding()
		{
			return IsNotPadding(FieldClass.Unknown, true);
		}
		public bool IsNotPadding(FieldClass allow)
		{
			return IsNotPadding(allow, true);
		}
		public bool IsNotPadding(FieldClass allow, Boolean bCheckAttrs)
		{
			if (IsPadding(allow, bCheckAttrs))
				return false;
			return true;
		}
		/// <summary>
		/// Takes over the other field's class, type, attributes, positions, sizes, texts and flags,
		/// then its properties (the open-access ones when includeOpenAccess). The screen, the index
		/// and the links to other fields (parent, link, next) stay this field's own.
		/// </summary>
		public void Copy(HostField source, bool includeOpenAccess)
		{
			// When Equals reports the source as this field, nothing is done; a null source gets
			// past this line and fails on the first field read.
			if (Equals(source)) return;

			m_Class = source.m_Class;
			m_Type = source.m_Type;
			m_HostAttribute = source.m_HostAttribute;
			m_Ffw = source.m_Ffw;
			m_iRow = source.m_iRow;
			m_iCol = source.m_iCol;
			m_iLen = source.m_iLen;
			m_iOrigLen = source.m_iOrigLen;
			m_iHeight = source.m_iHeight;
			m_iWidth = source.m_iWidth;
			m_iOutRow = source.m_iOutRow;
			m_iOutCol = source.m_iOutCol;
			m_iOutLen = source.m_iOutLen;
			m_iOutCnt = source.m_iOutCnt;
			m_iAlignRow = source.m_iAlignRow;
			m_iAlignCol = source.m_iAlignCol;
			m_iAlignLen = source.m_iAlignLen;
			m_iAlignHeight = source.m_iAlignHeight;
			m_iAlignWidth = source.m_iAlignWidth;
			m_xAlign = source.m_xAlign;
			m_iKey = source.m_iKey;
			m_cMnemonic = source.m_cMnemonic;
			m_DbcsType = source.m_DbcsType;
			m_IsRightToLeft = source.m_IsRightToLeft;
			m_dwID = source.m_dwID;
			m_ChoiceValues = source.m_ChoiceValues;
			m_ChoiceDescriptions = source.m_ChoiceDescriptions;
			m_InitialText = source.m_InitialText;
			m_OutputText = source.m_OutputText;
			m_Text = source.m_Text;
			// Flags are taken whole, so the Zapped, Unsaved, Added and Identified bits all follow
			// the source.
			m_dwFlags = source.m_dwFlags;
			// The property bag comes last, through the base class, with includeOpenAccess deciding
			// whether open-access properties come across.
			CopyPropertiesFrom(source, includeOpenAccess);
		}
		/// <summary>
		/// Checks in order: Applet is always null; any unprotected field is not; a protected
		/// TextArea is; other non-Option classes are not. A protected Option counts as zapped, so
		/// HasText is false for it and only the reverse and underline attributes decide.
		/// </summary>
		public bool isNull()
		{
			if (Class == FieldClass.Applet)
				return true;

			if (!IsProtected)
				return false;

			if (Class == FieldClass.TextArea)
				return true;

			if (Class != FieldClass.Option)
				return false;

			if (HasText)
				return false;
			if (HostAttribute.IsReverseImage || HostAttribute.IsUnderlined)
				return false;

			return true;
		}
		/// <summary>
		/// Walks upward from the given field's parent, so a field is its own ancestor only if a
		/// parent chain leads back to it; a null argument throws.
		/// </summary>
		public bool isAncestor(HostField pRecognitionField)
		{
			HostField ancestor;
			for (ancestor = pRecognitionField.Parent; ancestor != null; ancestor = ancestor.Parent)
			{
				if (ancestor == this)
					return true;
			}
			return false;
		}
		public bool IsChanged
		{
			// True when the format word's modified-data tag is set or the output text differs from
			// the initial text by ordinal comparison.
			get { return FieldFormatWord.IsModifiedDataTag || m_OutputText != m_InitialText; }
		}

		/// <summary>
		/// On a Unicode code page the input comes back unchanged. Otherwise the loop puts the
		/// shift-out and shift-in markers in order up to the first NUL: a repeated shift-out is
		/// dropped, as is a shift-in with no open run. A double-byte character outside a run gets a
		/// shift-out before it, and a single-byte character inside a run gets a shift-in. Example:
		/// a, D1, D2, b becomes a, SO, D1, D2, SI, b. With SO_SI_Unsupported nothing is inserted,
		/// but stray markers are still removed.
		/// </summary>
		public string FormatDBCSText(string _string)
		{
			if (CodePage.IsUnicodeCodePage(CCSID))
				return _string;

			// This branch ignores the argument and builds a Length-character filler: 0xFFFF, then
			// spaces up to Length-1, then 0xFFFE at the end; Length 4 gives 0xFFFF, space, space,
			// 0xFFFE. It needs Length of at least 2 to return exactly Length characters, and
			// Length 0 makes PadRight throw.
			if (DBCSType == DbcsType.Unknown && OutputText.Length == 0)
			{
				//only add FFFF priority to FFFE if something doesn't discover that it is DBCS
				//this makes clearing DBCS first try with all FFFF's which seem to work best.
				//of all options
				string ffffs = new string((char)0xFFFF, 1);
				return ffffs.
					PadRight(Length - 1).
					Insert(Length - 1, new string((char)0xFFFE, 1));
			}

			var coimg = new System.Text.StringBuilder(_string);

			Boolean fShiftOut = false;

			int i;
			var codePage = this.CCSID;
			for (i = 0; i < coimg.Length; i++)
			{
				char ch = coimg[i];
				if (ch == '\0')
				{
					break;
				}

				if (ch == DBCS.ShiftOutCharacter)
				{
					if (fShiftOut)
					{
						coimg.Remove(i, 1);
						// Stepping back after a removal makes the next pass look at the character
						// that moved into this slot.
						i -= 1;
					}
					fShiftOut = true;
				}
				else if (ch == DBCS.ShiftInCharacter)
				{
					if (!fShiftOut)
					{
						coimg.Remove(i, 1);
						i -= 1;
					}
					fShiftOut = false;
				}
				else if (DBCS.IsDBCSCharacter(codePage, ch))
				{
					if (!fShiftOut && DBCSType != DbcsType.SO_SI_Unsupported)
					{
						// After an insertion, index i holds the marker and the loop goes on to the
						// character that caused it, which now passes without a second insertion.
						coimg.Insert(i, DBCS.ShiftOutCharacter);
						fShiftOut = true;
					}
				}
				else
				{
					if (fShiftOut && DBCSType != DbcsType.SO_SI_Unsupported)
					{
						coimg.Insert(i, DBCS.ShiftInCharacter);
						fShiftOut = false;
					}
				}
			}

			// A run still open at the end, or at a NUL, is closed by a shift-in placed at the stop
			// position, ahead of any NUL.
			if (fShiftOut && DBCSType != DbcsType.SO_SI_Unsupported)
				coimg.Insert(i, DBCS.ShiftInCharacter);

			return coimg.ToString();
		}

		public string VisibleText
		{
			get
			{
				// A field whose attribute hides its content yields an empty string, even when
				// m_Text holds characters.
				if (IsVisible)
					return m_Text;
				return "";
			}
		}

		/// <summary>
		/// Built in the constructor for this field; OA returns a reference, so callers can replace
		/// the object as well as change it.
		/// </summary>
		internal OpenAccessFieldInfo m_OpenAccessFieldInfo;

		public ref OpenAccessFieldInfo OA
		{
			get { return ref m_OpenAccessFieldInfo; }
		}

		/// <summary>
		/// Returns the column of the first non-space character: Column 10 with text "  AB" gives
		/// 12. An empty or all-space text gives Column + Text.Length.
		/// </summary>
		public int textCol()
		{
			int i;
			for (i = 0; i < m_Text.Length; i++)
			{
				if (m_Text[i] != ' ')
					break;
			}
			return (Column + i);
		}
		/// <summary>
		/// Builds the parallel ChoiceValues and ChoiceDescriptions lists. Values wrapped in
		/// matching quotes lose them ("'Y'" becomes "Y"). A null choice throws in String.Copy.
		/// Example: ("'Y'","Yes") then ("N","No") gives "Y|N" and "Yes|No"; ("A",null) then
		/// ("B","Bee") gives "A|B" and "|Bee", so the slots stay lined up.
		/// </summary>
		public void AddChoice(string choice, string description)
		{
			choice = String.Copy(choice);
			if (choice.Length > 1)
			{
				if ((choice.StartsWith("\"") && choice.EndsWith("\"")) ||
					(choice.StartsWith("'") && choice.EndsWith("'")))
				{
					choice = choice.Substring(1, choice.Length - 2);
				}
			}
			// Sometimes PC elements think a blank field is " ", but we want it to be too
			//  or it is "Space" in a bracketed language which we also want to be.
    		string space = StringResource.Load(ixrinia.Resources.Strings.Ms5200);
			string eosp = StringResource.Load(ixrinia.Resources.Strings.Ms5201);
			// Both resource strings are compared without regard to case, and a match is stored as
			// a single space.
			if (String.Compare(choice, space, true) == 0 || String.Compare(choice, eosp, true) == 0)
				choice = " ";
			// There really should not be duplicates, but it sometimes happens, so let's not
			//  do it.
			if (!String.IsNullOrEmpty(ChoiceValues))
			{
				string[] choices = ChoiceValues.Split(new char[] { '|' });
				foreach (string elem in choices)
				{
					// A duplicate value returns before anything is appended, so its description is
					// dropped as well.
					if (elem == choice)
					{
						return;
					}
				}
				ChoiceValues += "|";
				m_ChoiceDescriptions += "|";
			}
			// Add the description pairs only if we are ready for them (on the second time)
			else if (!String.IsNullOrEmpty(m_ChoiceDescriptions))
			{
				if (String.IsNullOrEmpty(choice))
					return;
				ChoiceValues += "|";
				m_ChoiceDescriptions += "|";
			}
			if (!String.IsNullOrEmpty(choice))
				ChoiceValues += choice;
			if (!String.IsNullOrEmpty(description))
				m_ChoiceDescriptions += description;
		}
		/// <summary>
		/// Rebuilds Text from the cells starting at OutRow * PSColumns + OutColumn; on an 80-column
		/// screen OutRow 3, OutColumn 0 starts at cell 240. _count walks cells and offset counts
		/// output columns, and both stop at OutLength. New text from the screen map wins over the
		/// presentation space, and attribute cells read as spaces.
		/// </summary>
		public void extractText()
		{
			HostScreen screen = Screen;

			int CCSID = this.CCSID;

			int iOffset = (OutRow * screen.PSColumns) + OutColumn;
			int _count;
			int offset = 0;

			// At column 0 the last cell of the previous row is checked: a full-width or Unicode
			// DBCS graphic character there spills into this cell, so reading starts one cell
			// later.
			if (OutColumn == 0 && OutRow > 0)
			{
				PresentationSpace.ReadOnlyCell cell_2;

				cell_2 = screen.PS.Cell(iOffset - 1);

				if (!cell_2.IsAttribute)
				{
					if ((cell_2.IsUnicodeData && cell_2.IsDbcsGraphic) || DBCS.IsFullWidthCharacter(CCSID, cell_2.Character))
					{
						offset++;
					}
				}
			}

			var builder = new System.Text.StringBuilder("", OutLength);
			// The header resets offset to 0 after seeding _count from it, so the skip affects only
			// the cell index, not the output count.
			for (_count = offset, offset = 0; _count < this.OutLength && offset < OutLength; ++_count, ++offset)
			{
				PresentationSpace.ReadOnlyCell cell = screen.PS.Cell(iOffset + _count);
				IdentifyMapData mapData = screen.Map[iOffset + _count];

				if (mapData.IsNewText)
				{
					char ch = mapData.Character;
					builder.Append(ch);
					// A double-byte character uses one more output column, and a full-width one
					// also skips the cell it covers.
					if (DBCS.IsDBCSCharacter(CCSID, ch))
					{
						offset++;
						if (DBCS.IsFullWidthCharacter(CCSID, ch))
						{
							_count++;
						}
					}
				}
				else if (cell.IsAttribute || mapData.IsNewAttribute)
				{
					builder.Append(" ");
				}
				else
				{
					char ch = cell.Character;

					// On a non-Unicode code page with an unknown or SO/SI-unsupported DBCS type, a
					// NUL is read as a DBCS space that covers two cells and two output columns;
					// with the loop's own increments both counters move by 2.
					if (ch == '\0' && CodePage.IsUnicodeCodePage(CCSID) == false &&
						(this.m_DbcsType == DbcsType.Unknown ||
						this.m_DbcsType == DbcsType.SO_SI_Unsupported))
					{
						builder.Append(DBCS.SpaceCharacter);
						_count++;
						offset++;
						continue;
					}

					switch (ch)
					{
						case '\0':
							builder.Append(" ");
							// A continue inside the switch goes on to the next loop iteration, so
							// the increments in the for header still run.
							continue;

						case DBCS.ShiftOut:
						case DBCS.ShiftIn:
							// Shift markers become a space only in protected fields outside
							// emulator recognition; otherwise they are dropped and take no output.
							if (!HostScreen.IsEmulatorRecognition(screen) && IsProtected)
							{
								builder.Append(" ");
							}
							continue;
						default:
							{
								builder.Append(ch);
								if (DBCS.IsDBCSCharacter(CCSID, ch))
								{
									// Unicode cells hold double-byte characters without an extra
									// output column; full-width cells still skip the cell after
									// them.
									if (!cell.IsUnicodeData)
									{
										offset++;
									}
									if (cell.IsFullWidth(CCSID))
										_count++;
								}
							}
							break;
					}
				}
			}
			var p_Text = builder.ToString();
			if (IsRightToLeft)
			{
                p_Text = RightToLeftHelper.ReverseText(p_Text);
                p_Text = RightToLeftHelper.ToCommonForm(p_Text);
			}
			Text = p_Text;
		}
		/// <summary>
		/// Both flags start true; each listed class clears at most one of them, and none clears
		/// both. Classes sent to default keep both true, so callers get both answers through the
		/// ref parameters.
		/// </summary>
		internal void allowedAttrs(ref bool bProt, ref bool bEdit)
		{
			bProt = true;
			bEdit = true;
			switch (Class)
			{
				case FieldClass.Checkbox:
					bEdit = false;
					break;
				case FieldClass.ComboBox:
					bEdit = false;
					break;
				case FieldClass.DateControl:
					bEdit = false;
					break;
				case FieldClass.Daytime:
					bEdit = false;
					break;
				case FieldClass.GroupBox:
					bEdit = false;
					break;
				case FieldClass.Label:
					bEdit = false;
					break;
				case FieldClass.ListBox:
					bEdit = false;
					break;
				case FieldClass.MenuList:
					bEdit = false;
					break;
				case FieldClass.MoneyControl:
					bEdit = false;
					break;

				case FieldClass.NumericControl:
					bProt = false;
					break;

				case FieldClass.Output:
					bEdit = false;
					break;
				case FieldClass.PictureBox:
					bEdit = false;
					break;
				case FieldClass.ProgressBar:
					bEdit = false;
					break;
				case FieldClass.RadioButton:
					bProt = false;
					break;
				case FieldClass.Panel:
					bProt = false;
					break;
				case FieldClass.Rivet:
					bProt = false;
					break;
				case FieldClass.Username:
					bProt = false;
					break;
				case FieldClass.Window:
					goto default;

				case FieldClass.TextControl:
					goto default;
				case FieldClass.Miscellaneous:
					bEdit = false;
					break;
				case FieldClass.Column:
					bEdit = false;
					break;
				case FieldClass.Line:
					bEdit = false;
					break;
				case FieldClass.Rectangle:
					bEdit = false;
					break;
				case FieldClass.Box:
					bEdit = false;
					break;
				case FieldClass.RectOut:
					bEdit = false;
					break;
				case FieldClass.BoxOut:
					bEdit = false;
					break;
				case FieldClass.TabPage:
					bProt = false;
					break;
				case FieldClass.Window2:
					bEdit = false;
					break;
				case FieldClass.ScrollBar:
					bEdit = false;
					break;
				case FieldClass.Clock:
					bEdit = false;
					break;
				case FieldClass.Form:
					bEdit = false;
					break;
				case FieldClass.Page:
					bProt = false;
					break;
				case FieldClass.ActionButton:
					bProt = false;
					break;
				case FieldClass.TabControl:
					bProt = false;
					break;

				case FieldClass.WebControl:
					goto default;
                case FieldClass.KernelControl:
                    bProt = false;
        
					break;
				case FieldClass.Grid:
					bEdit = false;
					break;
				case FieldClass.List:
					bEdit = false;
					break;

				case FieldClass.Identifier:
					bEdit = false;
					break;
				case FieldClass.Unknown:
					goto default;
				case FieldClass.Option:
					goto default;
				case FieldClass.Box2:
					goto default;
				case FieldClass.Garbage:
					bEdit = false;
					break;
				case FieldClass.SideBox:
					goto default;
				case FieldClass.TextArea:
					goto default;
				case FieldClass.Box3:
					goto default;
				case FieldClass.Text:
					goto default;
				case FieldClass.Space:
					goto default;
				case FieldClass.Parent:
					goto default;
				case FieldClass.Line2:
					goto default;
				case FieldClass.InsideBox:
					goto default;
				case FieldClass.Workstation:
					goto default;
				case FieldClass.LabelGroup:
					goto default;
				case FieldClass.Border:
					goto default;
				case FieldClass.SiBorder:
					goto default;
                case FieldClass.ImageButton:
                    goto default;
                default:
					break;
			}
		}
		internal void setIndex(int iIndex)
		{
			this.m_iIndex = iIndex;
		}
		/// <summary>
		/// Writes nothing unless shouldBeSaved agrees, and then uses the class it picked rather
		/// than Class. Row, column, length and class are cast to short, so values outside that
		/// range wrap. Properties are buffered in memory, ordinary ones first and open-access ones
		/// after.
		/// </summary>
		internal void writeField(IScreenWriter screenWriter)
		{
			FieldClass ucClass = 0;
			if (!shouldBeSaved(ref ucClass))
				return;
			PropertyWriter propertyWriter = new PropertyWriter(new BufferWriter(new System.IO.MemoryStream()));
			this.writeProperties(propertyWriter);
			this.writeOpenAccessProperties(propertyWriter);
			screenWriter.WriteField((short)Row, (short)Column, (short)Length, (short)ucClass, 0, "", propertyWriter);

			// this field has been saved, so it should not be Unsaved any longer
			Flags &= ~((uint)FieldFlagValues.Unsaved);
		}
		internal void writeProperties(PropertyWriter propertyWriter)
		{
			// Properties are written in the order the bag enumerates them.
			foreach (var pair in this.PropertyBag.Properties)
			{
				var property = this.PropertyBag[pair.Key];
				var v = property.Value;

				// Open Access codes are left to writeOpenAccessProperties, so each is written once.
				if (property.PropertyCode > 30000 && property.PropertyCode < 32000)
					continue;

				if (property.PropertyTypeCode == PropertyTypeCode.Unknown)
				{
					// This property was set manually, but no type was specified so we cannot safely transfer it out.
					DebugSingleton.Trace("Property has no property type specified and cannot be saved.");
					continue;
				}

				this.writeProperty(propertyWriter, (ushort)property.PropertyCode,
					(byte)property.PropertyTypeCode, Value.Converter.ToValue(v));
			}
		}

		/// <summary>
		/// Writes only codes 30001 to 31999 and, unlike writeProperties, does not skip properties
		/// of Unknown type.
		/// </summary>
		internal void writeOpenAccessProperties(PropertyWriter propertyWriter)
		{
			foreach (var pair in this.PropertyBag.Properties)
			{
				var property = this.PropertyBag[pair.Key];

				// Write only OA values
				int prop = property.PropertyCode;
				if (!(prop > 30000 && prop < 32000))
					continue;

				var v = property.Value;
				this.writeProperty(propertyWriter, (ushort)property.PropertyCode, 
					(byte)property.PropertyTypeCode, Value.Converter.ToValue(v));
			}
		}
		internal void writeProperty(PropertyWriter propertyWriter, ushort wCode, byte ucType, Value value)
		{
			// Window, WebControl and TextControl fields write no properties, whichever of the two
			// callers asks.
			if (Class == FieldClass.Window ||
				Class == FieldClass.WebControl ||
				Class == FieldClass.TextControl)
				return;

			// Do not write null values
			if (value.IsNull)
				return;

			// The code goes out as a short, so codes above 32767 appear negative in the output.
			propertyWriter.WriteOldFormatValue((short)wCode, ucType, value);
		}
		internal void readProperty(ScreenReader.Field field, CodeTypeValueTuple tuple)
		{
			// A tuple whose code equals the Owner code with bit 0x4000 cleared is ignored rather
			// than stored.
			if (tuple.prop == (int)(ScreenReader.FieldProperty.Owner & (ScreenReader.FieldProperty)(0xFFFF & ~0x4000)))
				return;
			if (Class == FieldClass.Window ||
				Class == FieldClass.WebControl ||
				Class == FieldClass.TextControl)
				return;
			// A property the bag refuses ends the read with NewlookRuntimeException.
			if (!AddProperty((int)tuple.prop, (PropertyTypeCode)tuple.type, Value.Converter.ToObject(tuple.Value)))
				throw new NewlookRuntimeException();
		}
		internal void readProperties(ScreenReader.Field field)
		{
			HostScreen screen = Screen;
			// Taken from the screen's NextFieldID property, or 1 when the screen has none.
			uint nextID = (uint)screen.GetLong(ScreenPropertyCodes.NextFieldID, 1);

			foreach (CodeTypeValueTuple tuple in field.Properties.Values)
			{
				readProperty(field, tuple);
				// The check runs right after each tuple is stored, so m_dwID follows the FieldID
				// just read.
				if (tuple.prop == (int)FieldPropertyCodes.FieldID)
				{
					m_dwID = (uint)GetLong(FieldPropertyCodes.FieldID);
					if (m_dwID != 0)
					{
						// Another field already using this ID gets a new unique one
						for (int i = 0; i < screen.Fields.Count; i++)
						{
							HostField other = screen.Fields[i];
							if (other != this && other.ID == m_dwID)
							{
								other.ID = screen.GetUniqueFieldID();
								other.SetLong(FieldPropertyCodes.FieldID, (int)other.ID);
								break;
							}
						}
						// Keeps the screen counter ahead of every ID read: with NextFieldID 5,
						// reading ID 7 sets it to 8, while reading ID 3 leaves it at 5.
						if (m_dwID >= nextID)
						{
							nextID = m_dwID + 1;
							screen.SetLong(ScreenPropertyCodes.NextFieldID, (int)nextID);
						}
					}
				}
			}
		}
		public bool shouldBeSaved()
		{
			var saveClass = FieldClass.Unknown;
			return shouldBeSaved(ref saveClass);
		}
		/// <summary>
		/// Identified fields are saved. Otherwise a size of 0 or less means no save, and added
		/// fields are saved. Any other field is saved unless it is zapped, has no user-set
		/// properties, and its cells do not all share one identified map class. Unidentified
		/// Window, WebControl and TextControl fields are never saved.
		/// </summary>
		public bool shouldBeSaved(ref FieldClass saveClass)
		{
			bool shouldBeSaved = false;
			bool isSameClass = false;

			HostScreen screen = Screen;
			int iOffset = (this.Row * screen.PSColumns) + this.Column;
			if (IsIdentified)
			{
				shouldBeSaved = true;
			}
			else
			{
				if (GetSize() <= 0) return false;

				if (IsAdded)
				{
					shouldBeSaved = true;
				}
			}
			if (!shouldBeSaved)
			{
				shouldBeSaved = true;
				if (Class != FieldClass.Applet && screen.Map != null)
				{
					int _count;
					for (_count = 0; _count < Length; _count++)
					{
						// The bounds test stops the scan at the end of the map, which leaves
						// _count short of Length and isSameClass false.
						if ((_count + iOffset >= screen.Map.Length) || (iOffset >= screen.Map.Length))
						{
							break;
						}
						if (!screen.Map[_count + iOffset].IsIdentified)
							break;
						// Every cell must match the class of the field's first cell: Length 3 at
						// offset 100 with cells 100 to 102 identified as the same class gives
						// isSameClass, and saves under map[100].Class.
						if (screen.Map[_count + iOffset].Class != screen.Map[iOffset].Class)
							break;
					}
					if (_count == Length && Length > 0) isSameClass = true;
				}
				if (!isSameClass && IsZapped)
				{
					if (!hasPropertiesSetByUser())
						shouldBeSaved = false;
				}
			}
			if (Class == FieldClass.Window || Class == FieldClass.WebControl || Class == FieldClass.TextControl)
			{
				if (!IsIdentified)
				{
					shouldBeSaved = false;
				}
			}

			if (shouldBeSaved)
			{
				// Identified, added and zero-length fields keep their own class; otherwise the
				// common map class is used, or Unknown when there is none.
				if (IsIdentified || IsAdded || Length == 0)
					saveClass = Class;
				else if (isSameClass)
					saveClass = screen.Map[iOffset].Class;
				else
					saveClass = FieldClass.Unknown;

				// Here's a crazy one. See if we think the class might be an expand/collapse option
				//  button, and it used to save correctly as one. The problem is they are DBCS and
				//  we recognize a DBCS field as an option button with transparent text - unless the
				//  user explicitly told us that it was just constructed stupid. Part of being DBCS
				//  is that they are really constructed of several fields. If we identified this
				//  field, then we read it from a spec file, so it doesn't matter. If it is something
				//  we added, it would also be reconstructed, so OK. The last case we want to know
				//  about is the case where we will save it as an option based on it look. In this
				//  case we want to use a class that will NOT cause it to save, because it will
				//  cause a codepage error later on if the file is reconstructed as an option button.
				if (Type == FieldType.OptionButton && !IsIdentified && !IsAdded &&
					GetSize() > 0)
				{
					saveClass = FieldClass.Applet;
				}
			}
			return shouldBeSaved;
		}
		/// <summary>
		/// Any property other than FieldID, Owner or the codes from Identifier1 through Instance2
		/// counts as set by the user; an empty bag gives false.
		/// </summary>
		internal bool hasPropertiesSetByUser()
		{
			foreach (var pair in this.PropertyBag.Properties)
			{
				var code = PropertyBag[pair.Key].PropertyCode;	// to int code
				if (code != (int)FieldPropertyCodes.FieldID &&
					code != (int)FieldPropertyCodes.Owner &&
					!(code >= (int)FieldPropertyCodes.Identifier1 && code <= (int)FieldPropertyCodes.Instance2))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Sets the Zapped bit and always reports true.
		/// </summary>
		public bool zap()
        {
            m_dwFlags |= (uint)FieldFlagValues.Zapped;
            return true;
        }
		public void UnZap()
        {
            m_dwFlags &= ~(uint)FieldFlagValues.Zapped;
        }
		public bool Is(FieldClass _class)
		{
			return _class == Class ? true : false;
		}
		internal bool IsNot(FieldClass _class)
		{
			return !Is(_class);
		}
		/// <summary>
		/// True only when the class matches and the Known bit is set.
		/// </summary>
		internal bool IsForSure(FieldClass _class)
		{
			if (_class != Class)
				return false;
			return IsKnown;
		}
		/// <summary>
		/// Unknown or matching classes could always be the asked class; any other class could be
		/// unless it is Known. CantBe gives the exact opposite: a Known Label cannot be a Checkbox,
		/// while a Label without Known could be one.
		/// </summary>
		internal bool CouldBe(FieldClass _class)
		{
			if (Class == FieldClass.Unknown || _class == Class)
				return true;
			if (IsKnown)
				return false;
			return true;
		}
		internal bool CantBe(FieldClass _class)
		{
			if (Class == FieldClass.Unknown || _class == Class)
				return false;
			return IsKnown;
		}

		/// <summary>
		/// The flag bits read and written by every Is* flag property; Copy takes the whole word.
		/// </summary>
		internal uint m_dwFlags;
		public uint Flags
		{
			get { return this.m_dwFlags; }
			set { this.m_dwFlags = value; }
		}

		/// <summary>
		/// Replaces the attribute from a packed value, which changes what IsProtected, IsVisible,
		/// IsIntense and IsReverse report.
		/// </summary>
		public void setAttrs(uint dwAttrs)
		{
			this.m_HostAttribute = new HostAttribute(dwAttrs);
		}

		/// <summary>
		/// Normal, Numeric and Uppercase accept every character. Alphabetic accepts letters plus
		/// space, comma, period and hyphen. Signed and Extended accept digits plus " .,+-/".
		/// UnsignedNumeric accepts digits only, and any other code rejects everything. So '5'
		/// passes Signed and 'A' does not, while Numeric accepts 'A'. Char.IsDigit and
		/// Char.IsLetter accept Unicode digits and letters too.
		/// </summary>
		internal bool IsValidCharacter(char ch)
		{
			switch (this.FieldFormatWord.FieldShiftEdit)
			{
				case FieldShiftEditCodes.Normal:
				case FieldShiftEditCodes.Numeric:
				case FieldShiftEditCodes.Uppercase:
					return true;

				case FieldShiftEditCodes.Alphabetic:
					if (Char.IsLetter(ch))
						return true;

					if (" ,.-".IndexOf(ch) >= 0)
						return true;

					break;

				case FieldShiftEditCodes.Signed:
					if (Char.IsDigit(ch))
						return true;

					if (" .,+-/".IndexOf(ch) >= 0)
						return true;

					break;

				case FieldShiftEditCodes.UnsignedNumeric:
					if (Char.IsDigit(ch))
						return true;
					break;


				case FieldShiftEditCodes.Extended:
					if (Char.IsDigit(ch))
						return true;

					if (" .,+-/".IndexOf(ch) >= 0)
						return true;
					break;
			}

			return false;			
		}

		/// <summary>
		/// Used in the process of converting an HF to XML format in preparation for displaying
		/// the field in the Field Explorer.
		/// </summary>
		public XElement SerializeToXml()
		{
			XElement xElement = new XElement("Field");
			// Added fields have no row, column or length attributes; the class is always written,
			// using the enum member's name.
			if (!this.IsAdded)
			{
				xElement.Add(
					new XAttribute("row", this.Row),
					new XAttribute("column", this.Column),
					new XAttribute("length", this.Length)
				);
			}
			xElement.Add(
				new XAttribute("class", this.Class)
			);
			XElement propsElement = new XElement("Properties");
			foreach (var pair in this.PropertyBag.Properties)
			{
				var prop = this.PropertyBag[pair.Key];
				var value = Value.Converter.ToValue(prop.Value);
				// Pointer values are written as base64 of their bytes and marked with an encoding
				// attribute; all other values use their ToString form.
				string valueString = value.IsPointer ? Convert.ToBase64String((byte[])value) : value.ToString();
				XElement propertyElement = new XElement(
					"Property",
					new XAttribute("code", prop.PropertyCode),
					new XAttribute("type", prop.PropertyTypeCode),
					new XAttribute("value", valueString));
				if (value.IsPointer)
				{
					propertyElement.Add(new XAttribute("encoding", "base64"));
				}
				propsElement.Add(propertyElement);
			}
			xElement.Add(propsElement);
			return xElement;
		}
		#endregion Public Methods
	}
}
