/*
 * Represents one field of a record format and maps it onto a host screen field. A field is read
 * from a fld XML element and written back by ToXml, or it is assembled through the nested Builder.
 * ToXml writes the original row, column and width rather than the values changed at run time.
 * Keyword handling runs in three phases: PreApplyKeyword sets formatting state such as edit codes,
 * edit words, date and time formats and CCSID lengths; ApplyKeyword puts attributes, defaults and
 * choices onto a HostField; QueryKeyword validates entered data and records error text.
 * ApplyTextValue and RetrieveTextValue move values between program and screen, using the
 * formatting state the pre-apply phase left on this instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using DateTime = ixrinia.Utilities.DateTime;

namespace ixrinia.OpenAccess
{
    [DebuggerDisplay("RecordFormatField({Name}, Column={Column})")]
    public class RecordFormatField
    {
        /// <summary>
        /// Owning record format; set once by either constructor and never replaced.
        /// </summary>
        public RecordFormat RecordFormat { get; private set; }
		
		public string Name { get; private set; }
		
		public string DataType { get; private set; }
		
		public Usage Usage { get; private set; }
		
		public string Condition { get; private set; }
		
		/// <summary>
		/// Zero-based screen row. The constructor subtracts one from the one-based Y attribute and
		/// clamps at zero, so Y=1 and a missing Y both give row 0.
		/// </summary>
		public int Row { get; internal set; }
		
		/// <summary>
		/// Zero-based screen column, derived from the X attribute the same way as Row.
		/// </summary>
		public int Column { get; internal set; }
		
        /// <summary>
        /// Current width in characters. It starts as the width attribute, doubled for data type G.
        /// ApplyTextValue replaces it with the length of the formatted text whenever a format is
        /// applied, so it can differ from OriginalLength.
        /// </summary>
        public int Length { get; private set; }
		
        /// <summary>
        /// Optional maskWidth from the XML; this class only reads it and writes it back in ToXml.
        /// </summary>
        public int? MaskLength { get; set; }

        /// <summary>
        /// Row, column and length as first parsed, kept apart from the mutable Row, Column and
        /// Length so that ToXml writes the declared layout rather than run-time changes.
        /// </summary>
        private int OriginalRow { get; set; }

        private int OriginalColumn { get; set; }

        /// <summary>
        /// DATFMT overwrites this with the digit count of the chosen date layout, which changes
        /// both edit formatting and the width that ToXml writes.
        /// </summary>
        private int OriginalLength { get; set; }

        /// <summary>
        /// Decimal positions from the dec attribute; null when absent, and every caller here treats
        /// null as zero.
        /// </summary>
        public int? DecimalPlaces { get; private set; }

        /// <summary>
        /// Set only by the CCSID keyword from its first parameter; otherwise it stays 0.
        /// </summary>
        public int CCSID { get; private set; }
		
		/// <summary>
		/// True when the hex attribute is a nonzero integer; ToXml writes it back as 1, and only
		/// when true.
		/// </summary>
		public bool IsHexEncoded { get; private set; }
		
		/// <summary>
		/// From the keyIndex attribute, or 0 when that attribute is absent.
		/// </summary>
		public int KeyIndex { get; private set; }
		
		/// <summary>
		/// Field keywords; the XML constructor sorts them by GetKeywordPriority, while the Builder
		/// leaves them in the order given.
		/// </summary>
		public List<Keyword> Keywords { get; private set; }
		
		/// <summary>
		/// Single edit-code character stored by EDTCDE; when it is non-null it takes precedence
		/// over EditWord in ApplyTextValue.
		/// </summary>
		public string EditCode { get; set; }
		
		/// <summary>
		/// Edit pattern from EDTWRD, or set by DATFMT, TIMFMT and TIME; ApplyTextValue uses it only
		/// when EditCode is null.
		/// </summary>
		public string EditWord { get; set; }

        /// <summary>
        /// Records that an underline was asked for explicitly (DSPATR UL, a hex DSPATR with bit 4,
        /// or CHGINPDFT UL), so that CHGINPDFT does not clear it. It lives on this instance, so it
        /// carries across every later call on the same object.
        /// </summary>
        private bool IsUnderlineModified { get; set; }

        /// <summary>
        /// Date layouts chosen by DATFMT. They are written with '/' and the slash is swapped for
        /// the active separator afterwards, so EuroFormat with '.' becomes dd.mm.yyyy.
        /// </summary>
        public const string DmyDateFormat = "dd/mm/yy";
        public const string MdyDateFormat = "mm/dd/yy";
        public const string YmdDateFormat = "yy/mm/dd";
        public const string JulianFormat = "yy/jjj";
        public const string IsoFormat = "yyyy/mm/dd";
        public const string EuroFormat = "dd/mm/yyyy";
        public const string UsaFormat = "mm/dd/yyyy";

        /// <summary>
        /// Used only by the Builder. Every other property stays at its default, and the keyword
        /// list starts empty and unsorted.
        /// </summary>
        private RecordFormatField(RecordFormat recordFormat)
        {
            RecordFormat = recordFormat;
            Keywords = new List<Keyword>();
        }

        /// <summary>
        /// Reads a fld element. Absent attributes leave their properties at the defaults. Numeric
        /// attributes go through the explicit XAttribute int conversion, which throws
        /// FormatException on non-integer text.
        /// </summary>
        public RecordFormatField(RecordFormat recordFormat, XElement element)
        {
            RecordFormat = recordFormat;

            Name = (string)element.Attribute("name");

            if (element.Attribute("type") != null)
            {
                DataType = (string) element.Attribute("type");
            }

            if (element.Attribute("use") != null)
            {
                // Maps single-letter use codes to Usage. An unknown code leaves Usage at its
                // default value. ToXml uses the same letter table in reverse.
                switch ((string)element.Attribute("use"))
                {
                    case "H":
                        Usage = Usage.Hidden;
                        break;
                    case "I":
                        Usage = Usage.Input;
                        break;
                    case "O":
                        Usage = Usage.Output;
                        break;
                    case "B":
                        Usage = Usage.Both;
                        break;
                    case "P":
                        Usage = Usage.Program;
                        break;
                    case "M":
                        Usage = Usage.Message;
                        break;
                }
            }

            if (element.Attribute("cond") != null)
            {
                Condition = (string)element.Attribute("cond");
            }

            if (element.Attribute("Y") != null)
            {
                // Converts the one-based Y to zero-based, clamping so that Y=0 or a negative Y
                // becomes row 0 rather than -1.
                Row = Math.Max(0, (int)element.Attribute("Y") - 1);
            }
            
            if (element.Attribute("X") != null)
            {
                Column = Math.Max(0, (int)element.Attribute("X") - 1);
            }
            
            if (element.Attribute("width") != null)
            {
                Length = (int)element.Attribute("width");
            }

            if (element.Attribute("maskWidth") != null)
            {
                MaskLength = (int)element.Attribute("maskWidth");
            }

            // Data type G fields take two character positions per declared unit, so width 5
            // becomes Length 10; ToXml halves it again.
            if (DataType == "G")
            {
                Length *= 2;
            }

            // The snapshot is taken after the G doubling and before any keyword can change Row,
            // Column or Length.
            OriginalRow = Row;
            OriginalColumn = Column;
            OriginalLength = Length;

            if (element.Attribute("dec") != null)
            {
                DecimalPlaces = (int)element.Attribute("dec");
            }

            // Any nonzero integer counts as hex encoded, for example hex="2" as well as hex="1".
            IsHexEncoded = false;           
            if (element.Attribute("hex") != null)
            {
                IsHexEncoded = (int)element.Attribute("hex") != 0;
            }

            KeyIndex = 0;
            if (element.Attribute("keyIndex") != null)
            {
                KeyIndex = (int)element.Attribute("keyIndex");
            }

            // Keywords are gathered from every fldKwd descendant of fldKwds, not only from its
            // direct children.
            XElement keywordsElement = element.Element("fldKwds");

            if (keywordsElement == null)
            {
                Keywords = new List<Keyword>();
            }
            else
            {
                Keywords = keywordsElement.Descendants("fldKwd").Select(elemKeyword => new Keyword(elemKeyword)).ToList();
                foreach (Keyword keyword in Keywords)
                {
                    // A field carrying SFLMSGKEY or SFLPGMQ is forced to Hidden whatever its use
                    // attribute said, which also keeps ToXml from writing its X and Y.
                    if (keyword.Name == "SFLMSGKEY" || keyword.Name == "SFLPGMQ")
                    {
                        Usage = Usage.Hidden;
                        break;
                    }
                }
            }

            // Orders keywords by priority: 0 for most, 1 for COLOR, DATFMT and TIMFMT, and 2 for
            // CNTFLD. When the keywords are applied in list order, this has three effects.
            // DSPATR's implied color is set before COLOR can override it. DATSEP and TIMSEP store
            // the separator before DATFMT and TIMFMT read it. CNTFLD splits the field last, so the
            // pieces copy the final attributes. List.Sort is not stable, so keywords of equal
            // priority may change relative order.
            Keywords.Sort((Keyword k1, Keyword k2) => {  int p1 = GetKeywordPriority(k1); int p2 = GetKeywordPriority(k2);  return p1 < p2 ? -1 : p1 > p2 ? 1 : 0; });
        }
		
		/// <summary>
		/// Serialises the field back to a fld element. It uses the original row, column and length
		/// rather than the current values, so run-time reformatting does not leak into the saved
		/// layout.
		/// </summary>
		public XElement ToXml()
		{
			XElement element = new XElement("fld");

            element.SetAttributeValue("name", Name);

            if (!String.IsNullOrWhiteSpace(DataType))
            {
                element.SetAttributeValue("type", DataType);
            }

            switch (Usage)
            {
                case Usage.Hidden:
                    element.SetAttributeValue("use", "H");
                    break;
                case Usage.Input:
                    element.SetAttributeValue("use", "I");
                    break;
                case Usage.Output:
                    element.SetAttributeValue("use", "O");
                    break;
                case Usage.Both:
                    element.SetAttributeValue("use", "B");
                    break;
                case Usage.Program:
                    element.SetAttributeValue("use", "P");
                    break;
                case Usage.Message:
                    element.SetAttributeValue("use", "M");
                    break;
            }

            if (!String.IsNullOrWhiteSpace(Condition))
            {
                element.SetAttributeValue("cond", Condition);
            }

            // Hidden fields have no screen position, so X and Y are left out for them; positions
            // are turned back into one-based values.
            if (Usage != Usage.Hidden)
            {
                if (OriginalColumn >= 0)
                {
                    element.SetAttributeValue("X", (OriginalColumn + 1));
                }

                if (OriginalRow >= 0)
                {
                    element.SetAttributeValue("Y", (OriginalRow + 1));
                }
            }

            if (OriginalLength >= 0)
            {
                // Halves G widths to undo the constructor's doubling; for example, OriginalLength
                // 10 is written as width 5.
                element.SetAttributeValue("width", (DataType == "G") ? OriginalLength / 2 : OriginalLength);
            }

            if (MaskLength != null)
            {
                element.SetAttributeValue("maskWidth", MaskLength.Value);
            }

            if (DecimalPlaces != null)
            {
                element.SetAttributeValue("dec", DecimalPlaces.Value);
            }

            if (IsHexEncoded)
            {
                element.SetAttributeValue("hex", "1");
            }

            // The fldKwds element is written even when the list is empty, so reading the element
            // back gives an empty keyword list.
            element.Add(new XElement("fldKwds", Keywords.Select(keyword => keyword.ToXml("fldKwd"))));

            return element;
		}
		
		/// <summary>
		/// Linear, case-sensitive search that returns the first keyword with exactly this name, or
		/// null when there is none.
		/// </summary>
		public Keyword FindKeyword(string name)
		{
			foreach (Keyword keyword in Keywords)
			{
				if (keyword.Name == name) return keyword;
			}
			return null;
		}
		
		/// <summary>
		/// Formats a program value for display and stores it on the screen field. Date formatting
		/// runs first for date fields. After that comes an edit code, or else an edit word, or else
		/// zero suppression or right-adjust fill taken from the field format word. EditCode and
		/// EditWord are set during the pre-apply phase, so they affect the output only if
		/// PreApplyKeyword has already run.
		/// </summary>
		public void ApplyTextValue(OpenAccessJobBase job, HostField field, string value)
		{
			string formatted = value;
			bool formatApplied = false;

            TextFormatter tf = new TextFormatter(job);

			// Date fields are recognised either by host field class or by data type L. A blank
			// value is left as it is, so an empty field does not become a formatted date.
			if (field.Class == FieldClass.DateTime || DataType == "L")
			{
				if (! string.IsNullOrEmpty(formatted.Trim()))
				{
					formatted = tf.FormatDate(formatted, field.OA.DateFormat, field.OA.DateSeparator);
					formatApplied = true;
				}
			}
			
			if (EditCode != null)
			{
				// Edit-code formatting uses the declared width (OriginalLength), not the current
				// Length. Repeated calls therefore start from the same width even after an earlier
				// call resized the field.
				formatted = tf.FormatEditCode(formatted, OriginalLength, DecimalPlaces ?? 0, Usage, EditCode);
				formatApplied = true;
			}
			else if (EditWord != null)
			{
				formatted = tf.FormatEditWord(formatted, OriginalLength, EditWord);
				formatApplied = true;
			}
			else
			{
				// Shift codes YB through YE ask for zero suppression, which is done by formatting
				// with a blank edit code.
				bool zeroSuppress = field.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.YB ||
									field.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.YC ||
									field.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.YD ||
									field.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.YE;
				// formatApplied is true here only if a date was formatted. In that case the date
				// text skips zero suppression and goes to the right-adjust branch instead.
				if (! formatApplied && (zeroSuppress))
				{
					formatted = tf.FormatEditCode(formatted, OriginalLength, DecimalPlaces ?? 0, Usage, " ");
					formatApplied = true;
					
					// For protected fields the zero-suppressed result is then right-aligned to the
					// current Length with zero fill.
					if (field.IsProtected)
					{
						formatted = tf.RightAlign(formatted, Length, '0');
					}
				}
				else
				{
					// RB right-aligns to the current Length with blank fill and RZ with zero fill.
					// Both checks are made, but the field holds a single fill code.
					if (field.FieldFormatWord.RightAdjustFill == RightAdjustFillCodes.RB)
					{
						formatted = tf.RightAlign(formatted, Length, ' ');
					}
					if (field.FieldFormatWord.RightAdjustFill == RightAdjustFillCodes.RZ)
					{
						formatted = tf.RightAlign(formatted, Length, '0');
					}
				}
			}

			if (formatApplied)
			{
				// After any formatting the width follows the text. For example, if formatting
				// turns an 8-wide value into 10 characters, Length and the host field's lengths
				// all become 10, and later RightAlign and StripNumber calls use that width.
				Length = formatted.Length;
				field.Length = field.OutLength = field.AlignLength = formatted.Length;
			}

			ApplyTextValueNoFormat(field, formatted);
		}
		
		/// <summary>
		/// Writes text without formatting. It sets both InitialText and Text, so RetrieveTextValue
		/// sees the value as unmodified until the user changes it.
		/// </summary>
		private void ApplyTextValueNoFormat(HostField field, string value)
		{
            // Outside emulator mode, numeric values lose their leading blanks; for example, "
            // 42" is stored as "42".
            if (IsNumeric && !field.Screen.IsEmulatorMode)
            {
                value = value.TrimStart();
            }
            field.InitialText = value;
            field.Text = value;
		}
		
		/// <summary>
		/// Reads back what the user entered when the modified-data tag is set, and otherwise the
		/// value last written. Numeric data is then passed to StripNumber with the current Length
		/// and the decimal places, using 0 when unset.
		/// </summary>
		public string RetrieveTextValue(OpenAccessJobBase job, HostField field)
		{
			string text = field.FieldFormatWord.IsModifiedDataTag ? field.OutputText : field.InitialText;

            if (IsNumeric)
            {
                TextFormatter tf = new TextFormatter(job);
                text = tf.StripNumber(text, Length, DecimalPlaces ?? 0);
            }

			return text;
		}		

        /// <summary>
        /// First phase: handles the keywords that set up later formatting or initial content.
        /// ApplyKeyword lists the same names as no-ops, so each of them takes effect only here.
        /// Names not listed are ignored without logging.
        /// </summary>
        public void PreApplyKeyword(RecordFormatFieldKeywordcontext context)
        {
            switch (context.Keyword.Name)
            {
                case "CCSID":
                    ApplyKeywordCCSID(context);
                    break;
                case "DATFMT":
                    ApplyKeywordDATFMT(context);
                    break;
                case "DFT":
                    ApplyKeywordDFT(context);
                    break;
                case "DFTVAL":
                    ApplyKeywordDFTVAL(context);
                    break;
                case "EDTCDE":
                    ApplyKeywordEDTCDE(context);
                    break;
                case "EDTWRD":
                    ApplyKeywordEDTWRD(context);
                    break;
                case "TIMFMT":
                    ApplyKeywordTIMFMT(context);
                    break;
            }
        }

		/// <summary>
		/// Second phase: applies display attributes, default text, choices and other effects to the
		/// host field. Names handled in the pre-apply or query phase fall through as no-ops. Any
		/// other unrecognised name is logged as an error, not thrown.
		/// </summary>
		public void ApplyKeyword(RecordFormatFieldKeywordcontext context)
		{
			switch (context.Keyword.Name)
			{
				case "ALIAS":
					ApplyKeywordALIAS(context);
					break;
                case "AUTO":
                    ApplyKeywordAUTO(context);
                    break;
                case "CHANGE":
                    ApplyKeywordCHANGE(context);
                    break;
                case "CHECK":
                    ApplyKeywordCHECK(context);
                    break;
                case "CHGINPDFT":
                    ApplyKeywordCHGINPDFT(context);
                    break;
                case "CNTFLD":
                    ApplyKeywordCNTFLD(context);
                    break;
                case "COLOR":
                    ApplyKeywordCOLOR(context);
                    break;
                case "DATE":
                    ApplyKeywordDATE(context);
                    break;
                case "DATSEP":
                    ApplyKeywordDATSEP(context);
                    break;
                case "DLTCHK":
                    ApplyKeywordDLTCHK(context);
                    break;
                case "DLTEDT":
                    ApplyKeywordDLTEDT(context);
                    break;
                case "DSPATR":
                    ApplyKeywordDSPATR(context);
                    break;
                case "ERRMSG":
                    ApplyKeywordERRMSG(context);
                    break;
                case "ERRMSGID":
                    ApplyKeywordERRMSGID(context);
                    break;
                case "*HEX":
                    ApplyKeywordHEX(context);
                    break;
                case "INDTXT":
                    ApplyKeywordINDTXT(context);
                    break;
                case "LOWER":
                    ApplyKeywordLOWER(context);
                    break;
                case "MAPVAL":
                    ApplyKeywordMAPVAL(context);
                    break;
                case "MSGCON":
                    ApplyKeywordMSGCON(context);
                    break;
                case "MSGID":
                    ApplyKeywordMSGID(context);
                    break;
                case "OVRATR":
                    ApplyKeywordOVRATR(context);
                    break;
                case "OVRDTA":
                    ApplyKeywordOVRDTA(context);
                    break;
                case "RANGE":
                    ApplyKeywordRANGE(context);
                    break;
                case "REFFLD":
                    ApplyKeywordREFFLD(context);
                    break;
                case "SFLMSGKEY":
                    ApplyKeywordSFLMSGKEY(context);
                    break;
                case "SFLPGMQ":
                    ApplyKeywordSFLPGMQ(context);
                    break;
                case "SFLRCDNBR":
                    ApplyKeywordSFLRCDNBR(context);
                    break;
                case "SYSNAME":
                    ApplyKeywordSYSNAME(context);
                    break;
                case "TEXT":
                    ApplyKeywordTEXT(context);
                    break;
                case "TIME":
                    ApplyKeywordTIME(context);
                    break;
                case "TIMSEP":
                    ApplyKeywordTIMSEP(context);
                    break;
                case "VALUES":
                    ApplyKeywordVALUES(context);
                    break;
                case "USER":
                    ApplyKeywordUSER(context);
                    break;
                case "CCSID":
                case "COMP":
                case "DATFMT":
                case "TIMFMT":
                case "DFTVAL":
                case "EDTCDE":
                case "EDTWRD":
                case "CMP":
				case "DFT":
                    // Handled in the pre-apply or query phase.
                    break;
                default:
                    context.Logger.Error("OA: Field keyword not yet supported: " + context.Keyword.Name);
                    break;
			}
		}
		
		/// <summary>
		/// Validation phase. It returns false when the entered data breaks a CHECK(ME), CMP/COMP,
		/// RANGE, VALNUM or VALUES rule, and the message text is left in the field data's Error.
		/// CHANGE and MAPVAL always succeed but update an indicator or the stored value. Unknown
		/// names pass.
		/// </summary>
		public bool QueryKeyword(RecordFormatFieldKeywordcontext context)
		{
			bool success = true;
			
			switch (context.Keyword.Name)
			{
				case "CHANGE":
					success = QueryKeywordCHANGE(context);
					break;
                case "CHECK":
                    success = QueryKeywordCHECK(context);
                    break;
				case "CMP":
					success = QueryKeywordCOMP(context);
					break;
                case "COMP":
                    success = QueryKeywordCOMP(context);
                    break;
				case "RANGE":
					success = QueryKeywordRANGE(context);
					break;
				case "VALNUM":
					success = QueryKeywordVALNUM(context);
					break;
				case "VALUES":
					success = QueryKeywordVALUES(context);
					break;
				case "MAPVAL":
					success = QueryKeywordMAPVAL(context);
					break;
			}
			
			return success;
		}		
		
		private void ApplyKeywordALIAS(RecordFormatFieldKeywordcontext context)
		{
		}
		
		/// <summary>
		/// Turns the AUTO right-adjust forms into a CHECK keyword and reuses ApplyKeywordCHECK
		/// through a derived context: RA becomes CHECK(ER), RAB becomes CHECK(RB) and RAZ becomes
		/// CHECK(RZ). Any other value is logged.
		/// </summary>
		private void ApplyKeywordAUTO(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;
			
			string value = context.Keyword.Value;
			if (value == "RA")
			{
				RecordFormatFieldKeywordcontext checkContext = new RecordFormatFieldKeywordcontext(new Keyword("CHECK", "ER"), context);
				ApplyKeywordCHECK(checkContext);
				return;
			}

			if (value == "RAB")
			{
				RecordFormatFieldKeywordcontext checkContext = new RecordFormatFieldKeywordcontext(new Keyword("CHECK", "RB"), context);
				ApplyKeywordCHECK(checkContext);
				return;
			}

			if (value == "RAZ")
			{
				RecordFormatFieldKeywordcontext checkContext = new RecordFormatFieldKeywordcontext(new Keyword("CHECK", "RZ"), context);
				ApplyKeywordCHECK(checkContext);
				return;
			}

            context.Logger.Error("OA: Unexpected AUTO value: " + context.Keyword.Value);
		}

        /// <summary>
        /// Sets CCSID and may resize the host field. The first parameter is resolved through
        /// GetFieldValue. The optional second parameter sets the length: *MIN halves the current
        /// length, *LEN reads an explicit length from a third parameter, and a plain number is
        /// doubled. The resize happens only when CCSID is 1200 or 13488; for example, parameters
        /// 1200 and 10 give length 20.
        /// </summary>
        private void ApplyKeywordCCSID(RecordFormatFieldKeywordcontext context)
        {
            if (!context.IsActive) return;

            int newLength = context.Field.Length;
            int parseIndex = 0;
            string value1 = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string value2 = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);

            string value = context.RecordFormatData.GetFieldValue(value1);
            // Int32.Parse throws FormatException when the resolved value is not an integer, before
            // any length is touched.
            CCSID = Int32.Parse(value);

            if (!string.IsNullOrEmpty(value2))
            {
                switch (value2)
                {
                    // *REFC returns before the length step, although CCSID has already been
                    // stored.
                    case "*REFC":
                        context.Logger.Error("OA: CCSID(*REFC) not yet supported.");
                        return;
                    case "*MIN":
                        newLength = newLength / 2;
                        break;
                    case "*LEN":
                        newLength = Int32.Parse(DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex));
                        break;
                    default:
                        newLength = Int32.Parse(value2) * 2;
                        break;
                }
            }

            if (CCSID == 1200 || CCSID == 13488)
            {
                if (context.Field.Length != newLength)
                {
                    context.Field.Length = context.Field.AlignLength = newLength;
                }
            }
        }

        /// <summary>
        /// Marks the indicator parsed from the value so that it is set when the field changes; the
        /// setting itself happens in QueryKeywordCHANGE.
        /// </summary>
        private void ApplyKeywordCHANGE(RecordFormatFieldKeywordcontext context)
        {
            if (!context.IsActive) return;

            string value = context.Keyword.Value;
            string message;
            int indicatorNumber = DdsUtilities.ParseIndicator(value, out message, context.Logger);
            Indicator indicator = context.RecordFormatData.GetIndicator(indicatorNumber, true);
            if (indicator != null)
            {
                indicator.Action = IndicatorActions.SetOnFieldChange;
            }
        }
		
		/// <summary>
		/// Maps CHECK codes onto the field format word. ME is accepted here and enforced in
		/// QueryKeywordCHECK. Unknown codes are logged.
		/// </summary>
		private void ApplyKeywordCHECK(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;
			
			HostField field = context.Field;
			
			switch (context.Keyword.Value)
			{
				case "FE": field.FieldFormatWord.IsFieldExitRequired = true; break;
				case "RB": field.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.RB; break;
				case "RZ": field.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.RZ; break;
				case "LC": field.FieldFormatWord.IsMonocase = false; break;
                case "RL": field.IsRightToLeft = true; break;
                case "ME": break;
                default: context.Logger.Error("OA: CHECK(" + context.Keyword.Value + ") not implemented"); break;
			}
		}

        /// <summary>
        /// Applies input-default attributes from a blank-separated list. Underline is switched off
        /// first unless an earlier keyword set it explicitly, and then each code turns its
        /// attribute on. An unknown code logs the whole keyword value, and the remaining codes
        /// still run.
        /// </summary>
        private void ApplyKeywordCHGINPDFT(RecordFormatFieldKeywordcontext context)
        {
            if (!context.IsActive) return;

            HostField field = context.Field;

            if (!IsUnderlineModified)
            {
                field.HostAttribute.IsUnderlined = false;    // Default value is off / not underlined.
            }

            string[] values = context.Keyword.Value.Split(' ');
            foreach (string value in values)
            {
                switch (value)
                {
                    case "BL": field.HostAttribute.IsBlinking = true; break;
                    case "CS": field.HostAttribute.IsColumnSeparators = true; break;
                    case "FE": field.FieldFormatWord.IsFieldExitRequired = true; break;
                    case "HI": field.HostAttribute.IsHighIntensity = true; break;
                    case "LC": field.FieldFormatWord.IsMonocase = false; break;
                    case "ME": field.FieldFormatWord.IsMandatoryEnter = true; break;
                    case "MF": field.FieldFormatWord.RightAdjustFill = RightAdjustFillCodes.MF; break;
                    case "RI": field.HostAttribute.IsReverseImage = true; break;
                    case "UL": field.HostAttribute.IsUnderlined = true; IsUnderlineModified = true; break;
                    default: context.Logger.Error("OA: CHGINPDFT(" + context.Keyword.Value + ") not implemented"); break;
                }
            }
        }

		/// <summary>
		/// Splits a long field into a column of fields of the given width, each new piece one row
		/// lower at the same column. The width must be between 1 and Length. For example, Length 10
		/// with width 4 cuts the field to 4 and creates a 6-wide field one row down; that piece is
		/// then cut to 4, leaving a 2-wide field two rows down.
		/// </summary>
		private void ApplyKeywordCNTFLD(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;
			
			HostField field = context.Field;
			
			int newWidth = 0;
			// A non-numeric value leaves newWidth at 0, which the range check then rejects.
			int.TryParse(context.Keyword.Value, out newWidth);
			if (newWidth < 1 || newWidth > field.Length)
			{
				context.Logger.Error("OA: Invalid CNTFLD column width: " + context.Keyword.Value);
				return;
			}

			HostField fieldNext;
			for (HostField fieldTemp = field; fieldTemp.Length > newWidth; fieldTemp = fieldNext)
			{
                int nextRow = fieldTemp.Row + 1;
                int nextColumn = fieldTemp.Column;
                int nextWidth = fieldTemp.Length - newWidth;

				fieldNext = fieldTemp.Screen.NewFieldAt(nextRow, nextColumn);
				fieldNext.Length = nextWidth;
				fieldNext.OutRow = nextRow;
				fieldNext.OutColumn = nextColumn;
				fieldNext.OutLength = nextWidth;
				fieldNext.AlignRow = nextRow;
				fieldNext.AlignColumn = nextColumn;
				fieldNext.AlignLength = nextWidth;
				fieldNext.AlignWidth = nextWidth;
				fieldNext.AlignHeight = 1;
				// Every new piece copies the attributes of the first field, not those of the piece
				// it was cut from.
				fieldNext.setAttrs(field.HostAttribute.ToUInt32());
				fieldNext.IsOriginal = true;

				fieldTemp.Length = newWidth;
				fieldTemp.OutLength = newWidth;
				fieldTemp.AlignLength = newWidth;
			}
		}

        /// <summary>
        /// Sets an explicit color and turns on high intensity. An unknown color is logged and
        /// returns before high intensity is touched.
        /// </summary>
        private void ApplyKeywordCOLOR(RecordFormatFieldKeywordcontext context)
        {
            if (!context.IsActive) return;

            HostField field = context.Field;

            switch (context.Keyword.Value)
            {
                case "BLU": field.HostAttribute.Color = HostColors.Blue; break;
                case "GRN": field.HostAttribute.Color = HostColors.Green; break;
                case "PNK": field.HostAttribute.Color = HostColors.Pink; break;
                case "RED": field.HostAttribute.Color = HostColors.Red; break;
                case "TRQ": field.HostAttribute.Color = HostColors.Turquoise; break;
                case "WHT": field.HostAttribute.Color = HostColors.White; break;
                case "YLW": field.HostAttribute.Color = HostColors.Yellow; break;
                default: context.Logger.Error("OA: COLOR(" + context.Keyword.Value + ") not implemented"); return;
            }

            field.HostAttribute.IsHighIntensity = true;
        }
		
		/// <summary>
		/// Fills the field with the job date (*JOB, the default) or the current system date (*SYS).
		/// The job date string is parsed as yymmdd. An unsupported value is logged, but the current
		/// time is still used.
		/// </summary>
		private void ApplyKeywordDATE(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;
			
			HostField field = context.Field;

            int parseIndex = 0;
            string value = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string yearFormat = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);

			if (string.IsNullOrEmpty(value))
			{
				value = "*JOB";
			}

			DateTime dateTime = new DateTime(System.DateTime.Now);

			if (value == "*JOB")
			{
                dateTime = DateTime.Parse(context.Job.JobDate, "yymmdd");
            }
			else if (value == "*SYS")
			{
			}
			else
			{
				context.Logger.Error("OA: Unsupported DATE value: " + value);
			}

            // The output format comes from DATFMT through field.OA.DateFormat, falling back to
            // yyyy-mm-dd when none has been set.
            string format = field.OA.DateFormat;
            if (string.IsNullOrEmpty(format))
            {
                format = "yyyy-mm-dd";
            }

			if (string.IsNullOrEmpty(yearFormat))
			{
				yearFormat = "*Y";
			}
			// *Y, the default, shortens a four-digit year, so dd/mm/yyyy becomes dd/mm/yy. *YY
			// widens yy to yyyy only when the format has no yyyy already, so yyyy-mm-dd is left
			// alone.
			if (yearFormat == "*Y")
			{
				int index = format.IndexOf("yyyy", StringComparison.Ordinal);
				if (index >= 0)
				{
					format = format.Replace("yyyy", "yy");
				}
			}
			else if (yearFormat == "*YY")
			{
				int index = format.IndexOf("yyyy", StringComparison.Ordinal);
				if (index < 0)
				{
					index = format.IndexOf("yy", StringComparison.Ordinal);
					if (index >= 0)
					{
						format = format.Replace("yy", "yyyy");
					}
				}
			}
			else
			{
				context.Logger.Error("OA: Unsupported DATE year format: " + yearFormat);
			}

            string result = dateTime.ToString(format);

            // The date string then goes through ApplyTextValue, so edit codes, edit words or
            // alignment still apply on top of it.
            ApplyTextValue(context.Job, field, result);
        }

        /// <summary>
        /// Sets the field's date format, separator, declared length and edit word from a DATFMT
        /// value whose first character is skipped; JOB is treated as ISO. MDY, DMY and USA force
        /// '/', ISO and JIS force '-', and EUR forces '.'. YMD and JUL keep the field's separator,
        /// or the job's when the field has none.
        /// </summary>
        private void ApplyKeywordDATFMT(RecordFormatFieldKeywordcontext context)
        {
            if (!context.IsActive) return;

            HostField field = context.Field;

            string value = context.Keyword.Value;
			string newDateFormat = DmyDateFormat;
            char newSeparator = context.Job.DateSeparator;
			
			if (field.OA.DateSeparator != 0)
			{
				newSeparator = field.OA.DateSeparator;
			}
			
			if (! string.IsNullOrEmpty(value))
			{
				value = value.Substring(1); // Skip past at-sign
			}
			
			if (value == "JOB")
			{
				value = "ISO";
			}
			
			if (value == "MDY")
			{
				// The digit count replaces OriginalLength: 6 for the two-digit-year layouts, 5 for
				// JUL and 8 for the four-digit ones.
				OriginalLength = 6;
				EditWord = "0  /  /  ";
                newDateFormat = MdyDateFormat;
				newSeparator = '/';
			}
            else if (value == "DMY")
            {
    			OriginalLength = 6;
				EditWord = "0  /  /  ";
	            newDateFormat = DmyDateFormat;
				newSeparator = '/';
            }
            else if (value == "YMD")
            {
    			OriginalLength = 6;
				EditWord = "0  /  /  ";
	            newDateFormat = YmdDateFormat;
            }
            else if (value == "JUL")
            {
    			OriginalLength = 5;
				EditWord = "0  /   ";
	            newDateFormat = JulianFormat;
            }
            else if (value == "ISO")
            {
    			OriginalLength = 8;
				EditWord = "0    /  /  ";
	            newDateFormat = IsoFormat;
				newSeparator = '-';
            }
            else if (value == "USA")
            {
    			OriginalLength = 8;
				EditWord = "0  /  /    ";
	            newDateFormat = UsaFormat;
				newSeparator = '/';
            }
            else if (value == "EUR")
            {
    			OriginalLength = 8;
				EditWord = "0  /  /    ";
	            newDateFormat = EuroFormat;
				newSeparator = '.';
            }
            else if (value == "JIS")
            {
    			OriginalLength = 8;
				EditWord = "0    /  /  ";
	            newDateFormat = IsoFormat;
				newSeparator = '-';
            }
            else
            {
                context.Logger.Error("OA: Unsupported DATFMT value: " + context.Keyword.Value);
                return;
            }
			
			// The swap covers both the edit word and the layout; for example, EUR gives format
			// dd.mm.yyyy and ISO gives yyyy-mm-dd.
			if (newSeparator != '/')
			{
				EditWord = EditWord.Replace('/', newSeparator);
				newDateFormat = newDateFormat.Replace('/', newSeparator);
			}
			
			// Only an unclassified field is promoted to a date field; a field that already has a
			// class keeps it.
			if (field.Class == FieldClass.None)
			{
				field.Class = FieldClass.DateTime;
				field.IsKnown = true;
			}
            field.OA.DateFormat = newDateFormat;
            field.OA.DateSeparator = newSeparator;
        }

        /// <summary>
        /// Stores an explicit date separator, or the job's for *JOB; the value must be exactly one
        /// of the five listed characters. It needs to run before DATFMT, because DATFMT reads this
        /// separator.
        /// </summary>
        private void ApplyKeywordDATSEP(RecordFormatFieldKeywordcontext context)
        {
            if (! context.IsActive) return;
            
            HostField field = context.Field;
            string value = context.Keyword.Value;
            char separator;
            
            if (value == "*JOB")
            {
                separator = context.Job.DateSeparator;
            }
            else if (value == "/" || value == "-"|| value == "." || value == ","|| value == " ")
            {
                separator = value[0];
            }
            else
            {
                context.Logger.Error("OA: Unsupported DATSEP value: " + value);
                return;
            }
            
            field.OA.DateSeparator = separator;
        }

        /// <summary>
        /// Takes the quoted literal and writes it to both InitialText and Text without formatting;
        /// DFTVAL below does the same.
        /// </summary>
        private void ApplyKeywordDFT(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

            HostField field = context.Field;

            int parseIndex = 0;
            string value = DdsUtilities.ParseQuotedString(context.Keyword.Value, ref parseIndex);
            field.InitialText = value;
            field.Text = value;
        }

        private void ApplyKeywordDFTVAL(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

            HostField field = context.Field;

            int parseIndex = 0;
            string value = DdsUtilities.ParseQuotedString(context.Keyword.Value, ref parseIndex);
            field.InitialText = value;
            field.Text = value;
        }

        private void ApplyKeywordDLTCHK(RecordFormatFieldKeywordcontext context)
        {
        }

        private void ApplyKeywordDLTEDT(RecordFormatFieldKeywordcontext context)
        {
        }

		/// <summary>
		/// Applies one display attribute. The value is first resolved through GetFieldValue, so it
		/// may come from a program field. After setting its flag, each attribute that affects color
		/// recomputes the implied color from all the combined flags.
		/// </summary>
		private void ApplyKeywordDSPATR(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;

            HostField field = context.Field;

            string value = context.RecordFormatData.GetFieldValue(context.Keyword.Value);

			switch (value)
			{
                case "BL":
                    field.HostAttribute.IsBlinking = true;
                    SetImpliedColor(field);
                    break;
                case "CS":
                    field.HostAttribute.IsColumnSeparators = true;
                    SetImpliedColor(field);
                    break;
                case "HI":
                    field.HostAttribute.IsHighIntensity = true;
                    SetImpliedColor(field);
                    break;
                case "ND":
                    field.HostAttribute.IsDisplay = false;
                    break;
                case "PR":
                    field.HostAttribute.IsProtected = true;
                    break;
                case "RI":
                    field.HostAttribute.IsReverseImage = true;
                    SetImpliedColor(field);
                    break;
                case "UL":
                    field.HostAttribute.IsUnderlined = true;
                    IsUnderlineModified = true;
                    SetImpliedColor(field);
                    break;
                case "MDT":
                    field.FieldFormatWord.IsModifiedDataTag = true;
                    break;
                case "PC":
                    // PC places the cursor only when this format is the active one. The first PC
                    // sets it, and later ones move it only to an earlier screen position, so the
                    // topmost, leftmost PC field wins. The position is row times screen columns
                    // plus column; for example, row 3, column 10 on an 80-column screen gives 250.
                    if (context.RecordFormatData.IsActiveFormat)
                    {
                        int fieldPosition = field.Row * field.Screen.PSColumns + field.Column;
                        if (!context.RecordFormatData.RecordFormat.IsCursorSet)
                        {
                            context.RecordFormatData.RecordFormat.IsCursorSet = true;
                            field.Screen.CursorPosition = fieldPosition;
                        }
                        else if (fieldPosition < field.Screen.CursorPosition)
                        {
                            field.Screen.CursorPosition = fieldPosition;
                        }
                    }
                    break;
                default:
                    // A five-character x'hh' value is read as a bit mask: 1 reverse, 2 high
                    // intensity, 4 underline, 8 blink, 16 column separators and 128 protect. Every
                    // flag except underline is assigned, so clear bits turn attributes off, while
                    // underline is only ever turned on. For example, x'03' sets reverse and high
                    // intensity and clears blink, separators and protect.
                    if (value.Length == 5 && value.StartsWith("x'", StringComparison.Ordinal))
                    {
                        byte code = Byte.Parse(value.Substring(2, 2), NumberStyles.HexNumber);
                        field.HostAttribute.IsReverseImage = (code & 1) != 0;
                        field.HostAttribute.IsHighIntensity = (code & 2) != 0;
                        if ((code & 4) != 0)
                        {
                            field.HostAttribute.IsUnderlined = true;
                            IsUnderlineModified = true;
                        }
                        field.HostAttribute.IsBlinking = (code & 8) != 0;
                        field.HostAttribute.IsColumnSeparators = (code & 16) != 0;
                        field.HostAttribute.IsProtected = (code & 128) != 0;
                        SetImpliedColor(field);
                    }
                    else
                    {
                        context.Logger.Error("OA: DSPATR(" + value + ") not implemented");
                    }
                    break;
			}
		}

        private void ApplyKeywordEDTCDE(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;
			
			char value = context.Keyword.Value[0];

			if ((value >= '1' && value <= '4') ||
                (value >= '5' && value <= '9') ||
                (value >= 'A' && value <= 'D') ||
                (value >= 'J' && value <= 'Q') ||
				(value >= 'W' && value <= 'Z'))
			{
				EditCode = value.ToString();
				return;
			}

            context.Logger.Error("OA: EDTCDE(" + context.Keyword.Value + ") not implemented");
        }
		
		private void ApplyKeywordEDTWRD(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;

			// Stores the raw edit word; ApplyTextValue uses it only when no edit code is set.
			EditWord = context.Keyword.Value;
		}

        /// <summary>
        /// Sets the message text from the first parameter as the field error, but only when no
        /// error is recorded yet, so the first error set wins.
        /// </summary>
        private void ApplyKeywordERRMSG(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;
			
			HostField field = context.Field;

            int parseIndex = 0;
            string message = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string messageId = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);

            RecordFormatFieldData fieldData = context.RecordFormatData.GetFieldData(field.OA.Name);
            if (fieldData != null && string.IsNullOrEmpty(fieldData.Error))
            {
                fieldData.Error = message;
            }
        }

        private void ApplyKeywordERRMSGID(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

            HostField field = context.Field;

            int parseIndex = 0;
            string messageId = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string messageFileName = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string library = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string messageDataValue = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            // When a message data field (starting with &) sits in the library slot, the parameters
            // shift: that value becomes the message data and the library is cleared.
            if (!string.IsNullOrEmpty(library) && library[0] == '&')
            {
                messageDataValue = library;
                library = "";
            }

            RecordFormatFieldData fieldData = context.RecordFormatData.GetFieldData(field.OA.Name);
            if (fieldData != null && string.IsNullOrEmpty(fieldData.Error))
            {
                string messageData = context.RecordFormatData.GetFieldValue(messageDataValue);
                Message message = context.Job.GetMessage(messageFileName, messageId);
                // If GetMessage returns null, the null-conditional call leaves Error null.
                fieldData.Error = message?.Format(messageData);
            }
        }

        private void ApplyKeywordHEX(RecordFormatFieldKeywordcontext context)
        {
        }

        private void ApplyKeywordINDTXT(RecordFormatFieldKeywordcontext context)
        {
        }

        /// <summary>
        /// Has the same effect as CHECK(LC): input is no longer forced to one case.
        /// </summary>
        private void ApplyKeywordLOWER(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

			HostField field = context.Field;

			// NOTE: Simulation of DDS LOWER keyword.
			field.FieldFormatWord.IsMonocase = false;
        }

        /// <summary>
        /// Shows a mapped display value. The field's program value, read through &amp;name, is
        /// compared with the first item of each pair, and on a match the second item is written
        /// without formatting. All pairs are scanned with no break, so the last matching pair wins.
        /// *BLANK stands for field-length blanks and *CUR for the current date or time in the
        /// field's format.
        /// </summary>
        private void ApplyKeywordMAPVAL(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

            HostField field = context.Field;

			string value = context.RecordFormatData.GetFieldValue("&" + field.OA.Name);

            int parseIndex = 0;
            // Each outer parameter is itself a pair, which is parsed with its own index.
            while (parseIndex < context.Keyword.Value.Length)
            {
                string values = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
				int index = 0;
                string value1 = DdsUtilities.ParseParameter(values, ref index);
                string value2 = DdsUtilities.ParseParameter(values, ref index);

                switch (value1)
                {
                    case "*BLANK":
                        value1 = new string(' ', field.Length);
                        break;
                    case "*CUR":
                        value1 = GetCurrentDateTime(context, field);
                        break;
                }

                switch (value2)
                {
                    case "*BLANK":
                        value2 = new string(' ', field.Length);
                        break;
                    case "*CUR":
                        value2 = GetCurrentDateTime(context, field);
                        break;
                }

				if (value == value1)
				{
					ApplyTextValueNoFormat(field, value2);
				}
            }
        }

        private void ApplyKeywordMSGCON(RecordFormatFieldKeywordcontext context)
        {
        }
        
        private void ApplyKeywordMSGID(RecordFormatFieldKeywordcontext context)
        {
        }

        private void ApplyKeywordOVRATR(RecordFormatFieldKeywordcontext context)
        {
        }

        private void ApplyKeywordOVRDTA(RecordFormatFieldKeywordcontext context)
        {
        }
        
        /// <summary>
        /// Records the range both as a low-high choice string (bounds 1 and 9 give "1-9") and as
        /// the raw keyword value. A missing bound is logged and nothing is set.
        /// </summary>
        private void ApplyKeywordRANGE(RecordFormatFieldKeywordcontext context)
        {
        if (! context.IsActive) return;
			
			HostField field = context.Field;

            int parseIndex = 0;
            string value1 = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
            string value2 = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
			
			if (string.IsNullOrEmpty(value1) || string.IsNullOrEmpty(value2))
			{
                context.Logger.Error("OA: Invalid RANGE parameters: " + context.Keyword.Value);
                return;
			}
			
			string value = value1 + "-" + value2;
			field.ChoiceValues = value;
			field.OA.Range = context.Keyword.Value;
		}

        private void ApplyKeywordREFFLD(RecordFormatFieldKeywordcontext context)
        {
        }

        private void ApplyKeywordSFLMSGKEY(RecordFormatFieldKeywordcontext context)
        {
        }

        private void ApplyKeywordSFLPGMQ(RecordFormatFieldKeywordcontext context)
        {
        }

        /// <summary>
        /// Acts only in a subfile control format. A field value of at least 1 becomes the
        /// zero-based record to show, so 5 shows index 4. *TOP and CURSOR anywhere in the keyword
        /// value turn on top positioning and cursor placement. Non-numeric text, or a value of zero
        /// or less, changes nothing.
        /// </summary>
        private void ApplyKeywordSFLRCDNBR(RecordFormatFieldKeywordcontext context)
        {
            if (!context.IsActive) return;
			if (context.RecordFormatData.RecordFormat.Type != "SFLCTL") return;

			Subfile subfile = context.RecordFormatData.Subfile;
			HostField field = context.Field;
			if (field == null || subfile == null) return;

            int recordNumber;
            if (int.TryParse(field.Text, out recordNumber) && recordNumber >= 1)
            {
                subfile.InitialRecordToShow = recordNumber - 1;

                string keywordValue = context.Keyword.Value;
                if (keywordValue.Contains("*TOP"))
                {
                    subfile.ShouldPositionInitialRecordAtTop = true;
                }
                if (keywordValue.Contains("CURSOR"))
                {
                    subfile.ShouldSetCursorOnInitialRecord = true;
                }
            }
        }

        private void ApplyKeywordSYSNAME(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

			HostField field = context.Field;

			// Fills the field with the job's system name through ApplyTextValue, so edit and
			// alignment rules apply.
			ApplyTextValue(context.Job, field, context.Job.SystemName);
        }
		
		/// <summary>
		/// Recognises text of the form MAP-d:segment or MAP-d:segment:initial, where d is I, O or
		/// B, and registers a field mapping for this field. Other TEXT values and other direction
		/// letters are ignored. For example, MAP-I:CUST:0 gives an input mapping on segment CUST
		/// with initial value 0.
		/// </summary>
		private void ApplyKeywordTEXT(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;
			
			string value = context.Keyword.Value;
			
			if (value.Length > 6 && value.StartsWith("MAP-", StringComparison.Ordinal) && value[5] == ':')
			{
                FieldMappingType type;
				char inoutType = value[4];
				switch (inoutType)
				{
                    case 'I':
                        type = FieldMappingType.Input;
						break;
					case 'O':
                        type = FieldMappingType.Output;
						break;
					case 'B':
                        type = FieldMappingType.Both;
						break;
					default:
						return;
                }
				string fieldName = context.Field.OA.Name;
				string fieldSegment = value.Substring(6);
				string initialValue = string.Empty;
				int index = fieldSegment.IndexOf(':');
				// index > 0 means that a colon at the very start of the segment is kept as part of
				// the segment name rather than splitting off an empty name.
				if (index > 0)
				{
					initialValue = fieldSegment.Substring(index + 1);
                    fieldSegment = fieldSegment.Substring(0, index);
				}
                string fieldDataType = context.Field.OA.DataType;
                // The mapping receives this instance's current Length, which ApplyTextValue may
                // already have changed.
                FieldMapping mapping = new FieldMapping(context.RecordFormatData, type, fieldDataType, Length, fieldName, fieldSegment, initialValue);
				context.JobData.InternalFieldMappings.Add(mapping);
                // The mapping starts from the field's current data value when one exists, and
                // otherwise from the initial value given in the text.
                string currentValue = initialValue;
                RecordFormatFieldData fieldData = context.RecordFormatData.GetFieldData(fieldName);
                if (fieldData != null)
                {
                    currentValue = fieldData.Value;
                }
				mapping.Value = currentValue;
			}
		}

        /// <summary>
        /// Fills the field with the current time in the field's time format, defaulting to
        /// hh:nn:ss, and supplies a default edit word when none exists yet.
        /// </summary>
        private void ApplyKeywordTIME(RecordFormatFieldKeywordcontext context)
        {
            if (! context.IsActive) return;
			
			HostField field = context.Field;

			if (string.IsNullOrEmpty(EditWord))
			{
                EditWord = "0  :  :  ";
			}

			DateTime dateTime = new DateTime(System.DateTime.Now);

            string format = field.OA.TimeFormat;
            if (string.IsNullOrEmpty(format))
            {
                format = "hh:nn:ss";
            }
            string result = dateTime.ToString(format);

			ApplyTextValue(context.Job, field, result);
        }		
		
		/// <summary>
		/// Works like DATFMT for times: ISO and EUR use '.', USA uses ':', JIS uses '.', and HMS
		/// keeps the field's or job's separator. Unlike DATFMT, it changes neither OriginalLength
		/// nor the field class.
		/// </summary>
		private void ApplyKeywordTIMFMT(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return;
			
			HostField field = context.Field;
			
			string value = context.Keyword.Value;
			string newTimeFormat = "hh:nn:ss";
			char newSeparator = context.Job.TimeSeparator;
			
			if (field.OA.TimeSeparator != 0)
			{
				newSeparator = field.OA.TimeSeparator;
			}
			
			if (! string.IsNullOrEmpty(value))
			{
				value = value.Substring(1); // Skip past at-sign
			}
			
			if (value == "ISO" || value == "EUR")
			{
				EditWord = "  :  :  ";
				newTimeFormat = "hh:nn:ss";
				newSeparator = '.';
			}
            else if (value == "HMS")
            {
				EditWord = "  :  :  ";
				newTimeFormat = "hh:nn:ss";
            }
            else if (value == "USA")
            {
				EditWord = "  :     ";
				newTimeFormat = "hh:nn AM/PM";
				newSeparator = ':';
            }
            else if (value == "JIS")
            {
				EditWord = "  .  .  ";
				newTimeFormat = "hh.nn.ss";
				newSeparator = '.';
            }
            else
            {
                context.Logger.Error("OA: Unsupported TIMFMT value: " + context.Keyword.Value);
                return;
            }
			
			// The swap covers both the edit word and the format; for example, EUR turns hh:nn:ss
			// into hh.nn.ss, while USA already uses ':' and is left as is.
			if (newSeparator != ':')
			{
				EditWord = EditWord.Replace(':', newSeparator);
				newTimeFormat = newTimeFormat.Replace(':', newSeparator);
			}
			
            field.OA.TimeFormat = newTimeFormat;
            field.OA.TimeSeparator = newSeparator;
        }

        /// <summary>
        /// Accepts *JOB or one of colon, period or blank; TIMFMT later reads what this stores.
        /// </summary>
        private void ApplyKeywordTIMSEP(RecordFormatFieldKeywordcontext context)
        {
            if (! context.IsActive) return;
            
            HostField field = context.Field;
            string value = context.Keyword.Value;
			char separator;
			
			if (value == "*JOB")
			{
                separator = context.Job.TimeSeparator;
			}
            else if (value == ":"|| value == "." || value == " ")
			{
				separator = value[0];
			}
			else
			{
                context.Logger.Error("OA: Unsupported TIMSEP option: " + value);
                return;
			}
			
			field.OA.TimeSeparator = separator;
        }

        private void ApplyKeywordUSER(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;

			HostField field = context.Field;

			// Fills the field with the job user through ApplyTextValue, so edit and alignment
			// rules apply.
			ApplyTextValue(context.Job, field, context.Job.JobUser);
        }

        /// <summary>
        /// Adds each parsed value as a choice. Parsing stops at the first empty result, so an empty
        /// value ends the list early. The raw keyword value is also kept on the field.
        /// </summary>
        private void ApplyKeywordVALUES(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return;
			
			HostField field = context.Field;
			
			int index = 0;
			while (true)
			{
				string value = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
				if (string.IsNullOrEmpty(value)) break;
				field.AddChoice(value, "");
			}
			
			field.OA.Values = context.Keyword.Value;
		}

        /// <summary>
        /// Sets the indicator when the field's data changed. It never fails validation and never
        /// turns the indicator off.
        /// </summary>
        private bool QueryKeywordCHANGE(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return true;

            string message;
            int indicatorNumber = DdsUtilities.ParseIndicator(context.Keyword.Value, out message, context.Logger);
            Indicator indicator = context.RecordFormatData.GetIndicator(indicatorNumber, false);
            if (indicator != null)
            {
                if (context.RecordFormatFieldData.IsChanged)
                {
                    indicator.Value = true;
                }
            }

			return true;
		}
		
		/// <summary>
		/// Enforces mandatory entry only when the record format was changed and the field is not
		/// already validated; empty output text fails with the text of message KBD0021.
		/// </summary>
		private bool QueryKeywordCHECK(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return true;
			
			HostField field = context.Field;
			
			if (context.Keyword.Value == "ME" && context.RecordFormatData.IsChanged)
			{
                if (context.RecordFormatFieldData.IsValidated)
                {
                    return true;
                }
                if (string.IsNullOrEmpty(field.OutputText))
                {
                    Message message = context.Job.GetMessage(null, "KBD0021");
                    context.RecordFormatFieldData.Error = message.Text;
                    return false;
                }
			}
			
			return true;
		}
		
		/// <summary>
		/// Compares the entered value with the constant, using the operator in the first parameter;
		/// the check is skipped unless the field changed. Numeric fields compare as decimals. Text
		/// is padded to a common length so trailing blanks do not matter: AB and ABC compare as "AB
		/// " and "ABC". Each failing operator picks its own message, formatted with the constant,
		/// which is quoted for text.
		/// </summary>
		private bool QueryKeywordCOMP(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return true;

            if (!context.RecordFormatFieldData.IsChanged) return true;

			int index = 0;
			string value1 = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
			string value2 = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
			
			if (string.IsNullOrEmpty(value1) || string.IsNullOrEmpty(value2))
			{
                context.Logger.Error("OA: Invalid CMP/COMP parameters: " + context.Keyword.Value);
                return false;
			}

			Value value1a;
			Value value2a;
            string value2d;
            string message2 = null;

            if (IsNumeric)
            {
                // decimal.Parse throws FormatException if either operand is not numeric text.
                value1a = new Value(decimal.Parse(context.RecordFormatFieldData.Value), false);
                value2a = new Value(decimal.Parse(value2), false);
                value2d = value2a.ToString();
            }
            else
            {
                int textLength = Math.Max(value2.Length, context.RecordFormatFieldData.Value.Length);
                value1a = new Value(context.RecordFormatFieldData.Value.PadRight(textLength));
                value2a = new Value(value2.PadRight(textLength));
                value2d = "'" + value2a + "'";
            }
			
			switch (value1)
			{
				case "EQ":
					if (value1a != value2a)	message2 = "CPF522A";
					break;
				case "NE":
					if (value1a == value2a) message2 = "CPF522B";
					break;
				case "LT":
					if (value1a >= value2a)	message2 = "CPF522C";
					break;
                case "GE":
                case "NL":
					if (value1a < value2a)	message2 = "CPF522D";
					break;
				case "GT":
					if (value1a <= value2a)	message2 = "CPF522E";
					break;
                case "LE":
                case "NG":
					if (value1a > value2a)	message2 = "CPF522F";
					break;
				// An unknown operator is logged, but message2 stays null, so the value still
				// passes.
				default:
                    context.Logger.Error("OA: Invalid CMP/COMP operator: " + context.Keyword.Value);
					break;
			}
			
			if (! string.IsNullOrEmpty(message2))
			{
                Message message = context.Job.GetMessage(null, message2);
                context.RecordFormatFieldData.Error = message.Format(value2d);
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Passes when the changed value lies within the inclusive bounds. For text, the value and
		/// both bounds are padded to the longer of the upper bound and the value. Numerically,
		/// bounds 1 and 9 let 5 pass, while 0 fails with CPF523A showing both bounds.
		/// </summary>
		private bool QueryKeywordRANGE(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return true;

            if (!context.RecordFormatFieldData.IsChanged) return true;
			
			int index = 0;
			string value1 = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
			string value2 = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);

			Value value;
			Value value1a;
			Value value2a;

            if (IsNumeric)
            {
                value = new Value(decimal.Parse(context.RecordFormatFieldData.Value), false);
                value1a = new Value(decimal.Parse(value1), false);
                value2a = new Value(decimal.Parse(value2), false);
            }
            else
            {
                int textLength = Math.Max(value2.Length, context.RecordFormatFieldData.Value.Length);
                value1 = value1.PadRight(textLength);
                value2 = value2.PadRight(textLength);
                value = new Value(context.RecordFormatFieldData.Value.PadRight(textLength));
                value1a = new Value(value1);
                value2a = new Value(value2);
            }
			
			if (value < value1a || value > value2a)
			{
                Message message = context.Job.GetMessage(null, "CPF523A");
                context.RecordFormatFieldData.Error = message.Format(QuoteNonNumeric(value1), QuoteNonNumeric(value2));
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Checks that the displayed text has a numeric shape: optional leading blanks, digits, at
		/// most one job decimal symbol, digits, an optional trailing sign, then only blanks. A
		/// leading sign fails. With '.' as the decimal symbol, " 12.5-" and empty text pass, while
		/// "-12" and "12a" fail. On failure the raw text is copied into the field data value.
		/// </summary>
		private bool QueryKeywordVALNUM(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return true;

            if (!context.RecordFormatFieldData.IsChanged) return true;

			HostField field = context.Field;
			
			string text = field.FieldFormatWord.IsModifiedDataTag ? field.OutputText : field.InitialText;
			bool isValid = true;
			int offset = 0;
			
			while (offset < text.Length && text[offset] == ' ') offset++;
			if (offset < text.Length && (text[offset] == '+' || text[offset] == '-')) isValid = false;
				
			while (offset < text.Length && char.IsDigit(text[offset])) offset++;
				
            if (offset < text.Length && text[offset]== context.Job.DecimalSymbol) offset++;
				
			while (offset < text.Length && char.IsDigit(text[offset])) offset++;
			
			if (offset < text.Length && (text[offset]== '+' || text[offset]== '-')) offset++;
				
			while (offset < text.Length)
			{
				if (text[offset] != ' ') { isValid = false; break; }
				offset++;
			}
			
			if (! isValid)
			{
                Message message = context.Job.GetMessage(null, "CPF520B");
                context.RecordFormatFieldData.Error = message.Text;
                context.RecordFormatFieldData.Value = text;
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Passes on the first listed value that equals the entered one. Text comparison happens
		/// after DBCS conversion and padding to a common length. Fails with CPF5223 when nothing
		/// matches, including when the list is empty.
		/// </summary>
		private bool QueryKeywordVALUES(RecordFormatFieldKeywordcontext context)
		{
			if (! context.IsActive) return true;

            if (!context.RecordFormatFieldData.IsChanged) return true;
			
			int index = 0;
			
			while (true)
			{
				string value = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
				if (string.IsNullOrEmpty(value)) break;
                string s = context.RecordFormatFieldData.Value;

                Value s1;
                Value s2;

                if (IsNumeric)
                {
                    s1 = new Value(decimal.Parse(s), false);
                    s2 = new Value(decimal.Parse(value), false);
                }
                else
                {
                    // Convert any SBCS values back to DBCS.
                    s = context.Field.FormatDBCSText(s);
                    value = context.Field.FormatDBCSText(value);
                    int textLength = Math.Max(value.Length, context.RecordFormatFieldData.Value.Length);
                    s1 = new Value(s.PadRight(textLength));
                    s2 = new Value(value.PadRight(textLength));
                }

                if (s1 == s2)
				{
					return true;
				}
			}
			
            Message message = context.Job.GetMessage(null, "CPF5223");
            context.RecordFormatFieldData.Error = message.Text;
			return false;
		}
		
        /// <summary>
        /// Reverse of ApplyKeywordMAPVAL: when the displayed text, padded to the field length,
        /// equals a pair's second item, the first item is stored as the program value. All pairs
        /// are checked, so the last match wins, and it never fails.
        /// </summary>
        private bool QueryKeywordMAPVAL(RecordFormatFieldKeywordcontext context)
        {
			if (! context.IsActive) return true;

            if (!context.RecordFormatFieldData.IsChanged) return true;

			HostField field = context.Field;

            int parseIndex = 0;
            while (parseIndex < context.Keyword.Value.Length)
            {
                string values = DdsUtilities.ParseParameter(context.Keyword.Value, ref parseIndex);
				int index = 0;
                string value1 = DdsUtilities.ParseParameter(values, ref index);
                string value2 = DdsUtilities.ParseParameter(values, ref index);

                switch (value1)
                {
                    case "*BLANK":
                        value1 = new string(' ', field.Length);
                        break;
                    case "*CUR":
                        value1 = GetCurrentDateTime(context, field);
                        break;
                }

                switch (value2)
                {
                    case "*BLANK":
                        value2 = new string(' ', field.Length);
                        break;
                    case "*CUR":
                        value2 = GetCurrentDateTime(context, field);
                        break;
                }

				if (field.OutputText.PadRight(field.Length, ' ') == value2)
				{
					context.RecordFormatFieldData.Value = value1;
				}
            }

			return true;
        }
		
		/// <summary>
		/// Data types D, F, M, N, S and Y are treated as numeric; everything else, including a null
		/// DataType, is treated as text.
		/// </summary>
		private bool IsNumeric
		{
			get
			{
                if (DataType == "D" || DataType == "F" || DataType == "M" || DataType == "N" || DataType == "S" || DataType == "Y")
				{
					return true;
				}
				
				return false;
			}
		}
		
		/// <summary>
		/// Wraps text bounds in single quotes for error messages; numeric values go out unquoted.
		/// </summary>
		private string QuoteNonNumeric(string value)
		{
			if (IsNumeric) return value;

			return "'" + value + "'";
		}

        /// <summary>
        /// Derives a base color from the current attribute flags. The flags are packed into a 5-bit
        /// index (reverse 1, high intensity 2, underline 4, blink 8, column separators 16), which
        /// selects one of 32 table entries; underline with high intensity gives index 6. An entry
        /// whose numeric value is zero also makes the field non-display.
        /// </summary>
        private void SetImpliedColor(HostField field)
        {
            HostColors[] colors = new HostColors[]
            {
                HostColors.Green,       // Nor
                HostColors.Green,
                HostColors.White,
                HostColors.White,
                HostColors.Green,
                HostColors.Green,
                HostColors.White,
                HostColors.Black,
                HostColors.Red,         // CS
                HostColors.Red,
                HostColors.Red,
                HostColors.Red,
                HostColors.Red,
                HostColors.Red,
                HostColors.Red,
                HostColors.Black,
                HostColors.Turquoise,   // UL
                HostColors.Turquoise,
                HostColors.Yellow,
                HostColors.Yellow,
                HostColors.Turquoise,
                HostColors.Turquoise,
                HostColors.Yellow,
                HostColors.Black,
                HostColors.Pink,        // RI
                HostColors.Pink,
                HostColors.Blue,
                HostColors.Blue,
                HostColors.Pink,
                HostColors.Pink,
                HostColors.Blue,
                HostColors.Black
            };
            int index = 0;
            if (field.HostAttribute.IsReverseImage) index |= 1;
            if (field.HostAttribute.IsHighIntensity) index |= 2;
            if (field.HostAttribute.IsUnderlined) index |= 4;
            if (field.HostAttribute.IsBlinking) index |= 8;
            if (field.HostAttribute.IsColumnSeparators) index |= 16;
            field.HostAttribute.Color = colors[index];
            if ((ushort)(colors[index]) == 0)
            {
                field.HostAttribute.IsDisplay = false;
            }
        }

        /// <summary>
        /// Sort key used by the XML constructor; lower values come first.
        /// </summary>
        private int GetKeywordPriority(Keyword keyword)
        {
            if (keyword.Name == "COLOR") return 1;
            if (keyword.Name == "DATFMT") return 1;
            if (keyword.Name == "TIMFMT") return 1;
            if (keyword.Name == "CNTFLD") return 2;
            return 0;
        }

        /// <summary>
        /// Formats the current time for *CUR in MAPVAL. Data type L uses the field's date format, T
        /// its time format, and Z a fixed timestamp pattern. Any other type logs an error and
        /// yields an empty string.
        /// </summary>
        private string GetCurrentDateTime(RecordFormatFieldKeywordcontext context, HostField field)
        {
            DateTime dateTime = new DateTime(System.DateTime.Now);

            switch (DataType)
            {
                case "L":
                    return dateTime.ToString(field.OA.DateFormat);
                case "T":
                    return dateTime.ToString(field.OA.TimeFormat);
                case "Z":
                    return dateTime.ToString("yy-mm-dd-hh.nn.ss.ffffff");
                default:
                    context.Logger.Error("OA: Not a date or time data type: " + DataType); 
                    return String.Empty;
            }
        }

        /// <summary>
        /// Builds a field piece by piece, mostly through write-only setters over the instance made
        /// by the private constructor. Row, Column and Length set only the live values, while the
        /// Original setters set both live and original; only the original values reach ToXml.
        /// Keywords set here are not sorted by priority.
        /// </summary>
        public class Builder
        {
            public RecordFormatField RecordFormatField { get; }

            public string Name { set { RecordFormatField.Name = value; } }

            public string DataType { set { RecordFormatField.DataType = value; } }

            public Usage Usage { set { RecordFormatField.Usage = value; } }

            public string Condition { set { RecordFormatField.Condition = value; } }

            public int Row { set { RecordFormatField.Row = value; } }

            public int Column { set { RecordFormatField.Column = value; } }

            public int Length { set { RecordFormatField.Length = value; } }

            public int DecimalPlaces { set { RecordFormatField.DecimalPlaces = value; } }

            public bool IsHexEncoded { set { RecordFormatField.IsHexEncoded = value; } }

            /// <summary>
            /// Exposes the live list, so adding keywords through the getter changes the field
            /// directly.
            /// </summary>
            public List<Keyword> Keywords { get { return RecordFormatField.Keywords; } set { RecordFormatField.Keywords = value; } }

            public int OriginalRow { set { RecordFormatField.Row = value; RecordFormatField.OriginalRow = value; } }

            public int OriginalColumn { set { RecordFormatField.Column = value; RecordFormatField.OriginalColumn = value; } }

            public int OriginalLength { set { RecordFormatField.Length = value; RecordFormatField.OriginalLength = value; } }

            public Builder()
            {
                // Uses a fresh record format from RecordFormat.Builder as the owner.
                RecordFormatField = new RecordFormatField(new RecordFormat.Builder().RecordFormat);
            }

            /// <summary>
            /// Attaches the field to the given record format without registering it there.
            /// </summary>
            public Builder(RecordFormat owner)
            {
                RecordFormatField = new RecordFormatField(owner);
            }
        }
    }
}
