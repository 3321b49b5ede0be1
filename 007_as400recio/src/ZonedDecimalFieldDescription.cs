namespace as400recio
{
	using System;

	/// <summary>
	/// Describes a zoned-decimal field, with its digit count as the length and its scale as the
	/// decimal positions.
	/// </summary>
	public class ZonedDecimalFieldDescription : FieldDescription
	{

		private int decimalPositions_;

		// Constructors.
		public ZonedDecimalFieldDescription()
		{
			decimalPositions_ = 0;
		}


		public ZonedDecimalFieldDescription(AS400ZonedDecimal dataType, CString name) : base(dataType, name)
		{
			// The length is the digit count, not a byte size.
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}

		public ZonedDecimalFieldDescription(AS400ZonedDecimal dataType, string name) : base(dataType, name)
		{
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}

		public ZonedDecimalFieldDescription(AS400ZonedDecimal dataType, CString name, CString ddsName) : base(dataType, name, ddsName)
		{
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}



		/**
		Constructs a ZonedDecimalFieldDescription object.

		@param dataType        The data type of the field
		@param name            The field name
		@param ddsName         The DDS name of the field

		@see #getName()
		@see #getDDSName()
		**/
		public ZonedDecimalFieldDescription(AS400ZonedDecimal dataType, string name, string ddsName) : base(dataType, name, ddsName)
		{
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}
		/**
		Returns the number of decimal positions.

		@return The number of decimal positions.
		**/
		public int getDecimalPositions()
		{
			return decimalPositions_;
		}




		/// <summary>
		/// Builds one fixed-column DDS line: the name padded to 10, then R or a blank for a
		/// reference, then the length right-aligned in 5, then S, then the decimals in 2, then 7
		/// blanks, then the functions and any DFT(). For example, 7 digits with 2 decimals gives "
		/// 7S 2".
		/// </summary>
		public override CString getDDSDescription()
		{
			StringBuffer ddsString = new StringBuffer(ddsName_);
			while (ddsString.length() < 10)
				ddsString.append(" ");

			// Reference.
			if (refFld_ != new CString(""))
				ddsString.append("R");
			else
				ddsString.append(" ");


			// Field size.
			StringBuffer bufTemp = new StringBuffer(new Integer(length_).toString());
			// A length of more than 5 digits is appended unpadded, which shifts every later
			// column.
			if (bufTemp.length() < 5)
			{
				int diff = 5 - bufTemp.length();
				CString space = new CString("     ");
				bufTemp = new StringBuffer(space.Substring(0, diff) + bufTemp.toString());
			}
			ddsString.append(bufTemp.toString());

			// Numeric.
			ddsString.append("S");

			// Number of decimals.
			StringBuffer bufDec = new StringBuffer(new Integer(decimalPositions_).toString());
			// Only a single-digit count is padded, so the decimals keep a width of 2 columns for
			// values 0 to 99.
			if (bufDec.length() == 1)
				bufDec = new StringBuffer(new CString(" ") + bufDec.toString());

			ddsString.append(bufDec.toString());

			// Beginning of usage.
			ddsString.append("       ");

			// Get the field functions.
			CString strFunctions = getFieldFunctions();
			ddsString.append(new CString(strFunctions));


			// Insert default value.
			if (defaultValue_ != null)
			{
				Object obj = defaultValue_ as Object;
				if (obj == null)
					throw new NullPointerException("pObj");
				ddsString.append(new CString("DFT(") + obj.toString() + ") ");
			}

			// The trim drops the trailing blanks when no functions or default value follow, and
			// the leading blanks of an empty name.
			return ddsString.toString().Trim();
		}

		/**
		Sets the data type.

		@param dataType 	The data type.

		**/
		public void setDataType(AS400ZonedDecimal dataType)
		{
			if (dataType == null)
				throw new NullPointerException("dataType");

			// Length and decimal positions are refreshed together so the DDS text follows the new
			// type.
			dataType_ = dataType;
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}

		public void setDFT(Decimal defaultValue)
		{
			if (defaultValue == null)
				throw new NullPointerException("defaultValue");

			defaultValue_ = defaultValue;
		}



	}
}
