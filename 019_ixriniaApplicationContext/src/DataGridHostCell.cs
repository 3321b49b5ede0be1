using System;
using System.Diagnostics;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Resources;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Represents a DataGridHostCell
	/// </summary>
	[DebuggerDisplay("HostCell(Class: {Text}, Type: {Type}, Row: {HostRow}, Col: {HostColumn})") ]
	public class DataGridHostCell : DataGridCell, ITextFacet
	{
		/// <summary>
		/// gets the Datagrid Host Field
		/// </summary>
		private DataGridField DataGridField { get; }
		/// <summary>
		/// gets the HostField
		/// </summary>
		public HostField HostField { get; }

		/// <summary>
		/// Holds the adjusted copy returned by ref from FFW, so callers never write through to the
		/// host field's own format word.
		/// </summary>
		private FieldFormatWord m_FFW;
		
		/// <summary>
		/// Gets the ID of the Field
		/// </summary>
		public override int FieldID
		{
			get { return (int)HostField.ID; }
		}

		int ITextFacet.MaxLength
		{
			get { return Length; }
			set { Length = value; }
		}

		/// <summary>
		/// Gets or sets the Text of the Cell
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				// An unchanged value returns early, so the modified data tag is only raised when
				// the text really differs.
				if (Text == value)
				{
					return;
				}

				// The modified data tag is set before the host text is written, so the field is
				// flagged as changed for the host.
				HostField.FieldFormatWord.IsModifiedDataTag = true;
				HostField.Text = value;

				base.Text = value;
			}
		}

		/// <summary>
		/// Gets the FieldFormatWord of the Host, CM is not changing the Host FFW by adjusting the SFE 
		/// so we create our own (maybe LGPREVIEW) cut off, so that we can manipulate the SFE informations
		/// We store the manipulated FFW into a protected member to avoid unnessesary copies if nothing changes.
		/// </summary>
		public ref FieldFormatWord FFW
		{
			get
			{
				// Added fields hand back a ref to the host's own format word, so writes through
				// FFW reach the host field only for them.
				if (HostField.IsAdded)
				{
					//Do not manipulate Added CM Fields
					return ref HostField.FieldFormatWord;
				}

				// Copied again on every access, so an earlier adjustment to the copy never carries
				// over to the next read.
				m_FFW = HostField.FieldFormatWord;
				
				// Changed the settings for SFE
				if (HostField.IsOpenAccessField 
				    && HostField.IsProtected 
				    && HostField.FieldFormatWord.CodeId == 0 
				    && HostField.IsNumeric)
				{
					//Numeric fields gets right adjusted fill instead left adjusted fill
					m_FFW.RightAdjustFill = RightAdjustFillCodes.lgZero;
				}

				return ref m_FFW;
			}
		}

		/// <summary>
		/// Gets whether the HostField requires a FieldExit when the User leaves the Field
		/// </summary>
		public bool FieldExitRequired { get { return DataGridField.Screen.UseFieldExit && FFW.IsFieldExitRequired; } }

		/// <summary>
		/// Gets the <see cref="Format"/> of the Field
		/// </summary>
		public override Format Format
		{
			get
			{
				// A Format set explicitly on the column wins; otherwise the shift edit from the
				// format word is used.
				return !ColumnPtr.HasPropertyValue("Format") ? (Format)FFW.FieldShiftEdit : ColumnPtr.Format;
			}
		}

		/// <summary>
		/// Gets the Column of the HostField
		/// </summary>
		public override int HostColumn
		{
			get { return HostField.Column; }
		}

		/// <summary>
		/// Gets the Length of the HostField
		/// </summary>
		public override int HostLength
		{
			get { return HostField.Length; }
		}

		/// <summary>
		/// Gets the Row of the HostField
		/// </summary>
		public override int HostRow
		{
			get { return HostField.Row; }
		}

		/// <summary>
		/// Gets whether the Field should be displayed from right to left
		/// </summary>
		public override bool IsRightToLeft
		{
			get { return HostField.IsRightToLeft; }
		}

		/// <summary>
		/// Gets or sets whether the cell is read-only
		/// </summary>
		public override bool ReadOnly
		{
			// A protected host attribute makes the cell read-only whatever the base setting says.
			get { return HostField.HostAttribute.IsProtected || base.ReadOnly; }
		}

		private bool ValidateText(ref string text, out Exception exception)
		{
			// A new validator is built on each call, so the current Format and Length are always
			// the ones applied.
			HostInputValidator validator = HostInputValidator.FromHostField(HostField);
			validator.Format = Format;
			validator.MaxLength = Length;

			// Call host input validator.
			return validator.Validate(ref text, out exception);
		}

		/// <summary>
		/// Validates the text against the host field.
		/// </summary>
		bool ITextFacet.Validate(ref string text, out Exception exception)
		{
			return ValidateText(ref text, out exception);
		}

		/// <summary>
		/// Gets the default Type of this Cell
		/// </summary>
		protected override DataGridCellType TypeDefault
		{
			get
			{
				// Header Cells and Protected Fields are always browse cells.
				if (!HostField.HostAttribute.IsProtected)
				{
					return DataGridCellType.Any;
				}

				return base.TypeDefault;
			}
		}

		/// <summary>
		/// Initializes a new instance of the DataGridHostCell
		/// </summary>
		internal DataGridHostCell(DataGridShared owner, DataGridRow row, DataGridColumn column, HostField hostField)
			: base(owner, row, column)
		{
			DataGridField = owner.DataGridField;
			HostField = hostField;
		}

		/// <summary>
		/// Initialize runtime properties.
		/// </summary>
		internal override void Initialise(int length, string textTrimmed)
		{
			base.Initialise(length, textTrimmed);

			// Set alignment.
			SetDecimalAlignment(HostField.AlignOffset);
			// Runs after the decimal places are set and before the case and sort defaults.
			SelectAlignmentDefault();

			// Set properties based on Field Format.
			UpperCase = this.DataGridField.IsMonoCase() || FFW.IsMonocase;

			// If the cell contains anything then determine sort type based on field format type
			if (textTrimmed.TrimStart() != String.Empty)
			{
				SelectSortDefault();
			}

			// Flag bit 0x01000000 on a header field marks a heading that spans two lines, so it is
			// centred.
			if (IsInHeader && 0x01000000 == (HostField.Flags & 0x01000000))
			{
				// CM field is spanned across two lines
				// we are in the CM headers
				SpanLine = true;
				AlignmentDefault = DataGridAlignment.Middle;
			}
		}

		/// <summary>
		/// Derive the fore and back colors using the Host attribute character. Normally we would
		/// set the runtime properties but we can set specific default values for style sheet
		/// purposes.
		/// </summary>
		internal override void SelectColors()
		{
			HostAttribute ccAttribute = HostField.HostAttribute;
			CssClass = Field.CreateHostAttributeCssName(ccAttribute);

			// Convert the attribute character value into an index for the colour arrays.
			ushort fIdx = Convert.ToUInt16(ccAttribute.Color);

			// Test for inverse video and get existing background index if inverse.
			ushort bIdx = 0;
			// Reverse image swaps the colours: the attribute colour becomes the background and
			// index 0 the foreground.
			if (ccAttribute.IsReverseImage)
			{
				bIdx = fIdx;
				fIdx = 0;
			}

			// Get the correct display attribute.
			DisplayAttribute attribute = SelectDisplayAttribute();

			// Set the default foreground colour.
			PSForeColorDefault = attribute.ForegroundColors[(int)fIdx];

			// Set the default background colour if not black or if this is a header cell.
			if ((bIdx != 0) || (IsInHeader))
			{
				PSBackColorDefault = attribute.BackgroundColors[(int)bIdx];
			}

			// If this is a header cell, set the backgound and foreground heading colours to default.
			if (IsInHeader)
			{
				// Header cells also set the column heading colours, so a heading's colours follow
				// its header cell.
				ColumnPtr.HeadingForeColorDefault = PSForeColorDefault;
				ColumnPtr.HeadingBackColorDefault = PSBackColorDefault;
			}
		}

		private void SelectAlignmentDefault()
		{
			// Fields with blank or zero right-adjust fill are right aligned; a header also sets
			// the column default unless the alignment was changed.
			if ((FFW.RightAdjustFill == RightAdjustFillCodes.lgBlank) ||
				(FFW.RightAdjustFill == RightAdjustFillCodes.lgZero))
			{
				AlignmentDefault = DataGridAlignment.Right;
				if (IsInHeader)
				{
					if (!ColumnPtr.IsAlignmentModified)
					{
						ColumnPtr.AlignmentDefault = DataGridAlignment.Right;
					}
				}
			}
			else
			{
				if (!IsInHeader)
				{
					// Data cells only set the column to left once the column holds more than one
					// cell, and never override a changed alignment.
					if ((!ColumnPtr.IsAlignmentModified) && (ColumnPtr.CellCount > 1))
					{
						// At least one value in the column before we replace it.
						ColumnPtr.AlignmentDefault = DataGridAlignment.Left;
					}
				}
			}
		}

		/// <summary>
		/// Sets the cell's DecimalPlaces property to that of the column.
		/// </summary>
		/// <param name="iDecPlaces">The decimal place to set</param>
		private void SetDecimalAlignment(int iDecPlaces)
		{
			// Set decimal places.
			DecimalPlaces = iDecPlaces;

			// An alignment of -1 only sets the column's mixed decimal alignment when the cell has
			// text.
			if ((Alignment == (DataGridAlignment)(-1)) && (string.IsNullOrEmpty(TextInternal) == false))
			{
				// Only set the Mixed Decimal Alignment Property if there is text
				// in the cell.
				ColumnPtr.MixedDecimalAlignment = true;
			}
		}

		/// <summary>
		/// Select the sort default type based on the field format.
		/// </summary>
		private void SelectSortDefault()
		{
			//Check if it is not in the Header before changing the sort type else nothing
			if (IsInHeader)
			{
				return;
			}

			//If column is already modified then nothing will be changed like the cell value
			if (ColumnPtr.IsSortTypeDefaultModified)
			{
				return;
			}

			//Check for the sort type
			if (Format == Format.AllNumeric || Format == Format.DayNumber ||
			    Format == Format.Period || Format == Format.YearMonthMonth)
			{
				ColumnPtr.SortTypeDefault = DataGridColumnSortType.Numeric;
			}
			else
			{
				ColumnPtr.SortTypeDefault = DataGridColumnSortType.String;
			}
		}
	}
}
