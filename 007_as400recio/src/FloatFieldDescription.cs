/*
 * Describes a floating-point field of a logical file, adding a decimal-position count and an
 * optional FLTPCN precision to the base description. Constructors either set a fixed length for
 * the 4- or 8-byte float type or take an explicit length of at least 1. The typed setDataType
 * overloads also set the length. getDDSDescription turns the settings into one fixed-column DDS
 * line: a padded name, a reference flag, a right-aligned length, the letter F, the decimal
 * positions, and then the keyword text.
 */
using ixrinia.Communications;

namespace as400recio
{
	//
	//*************************************************
	//   Class to defin a floating point field in a logical file
	//*************************************************
	//
	public class FloatFieldDescription : FieldDescription
	{
		//--------------------------------------------------
		// Private members
		//--------------------------------------------------
		private CString floatPrecision_ = new CString();

		private int decimalPositions_;
		//--------------------------------------------------
		// Public functions
		//--------------------------------------------------

		public FloatFieldDescription()
		{
			// The parameterless form sets no data type, so getDataType returns null until
			// setDataType is called.
			decimalPositions_ = 1;
		}


		public FloatFieldDescription(AS400Float8 dataType, CString name) : base(dataType, name)
		{
			decimalPositions_ = 1;
			// The length taken from getByteLength in the base constructor is replaced with 9.
			length_ = 9;
		}
	

		public FloatFieldDescription(AS400Float8 dataType, CString name, CString ddsName, int length) : base(dataType, name, ddsName)
		{
			decimalPositions_ = 1;
			if (length < 1)
			{
				throw new ExtendedIllegalArgumentException("length", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
			}
			length_ = length;
		}


		public FloatFieldDescription(AS400Float8 dataType, CString name, CString ddsName, int length, int decimalPositions) : base(dataType, name, ddsName)
		{
			// Both values are validated here, and decimalPositions may be 0. The four-argument
			// forms instead fix it at 1.
			if (length < 1)
			{
				throw new ExtendedIllegalArgumentException("length", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);

			}

			if (decimalPositions < 0)
			{
				throw new ExtendedIllegalArgumentException("decimalPositions", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);

			}
			length_ = length;
			decimalPositions_ = decimalPositions;
		}


		public FloatFieldDescription(AS400Float4 dataType, CString name) : base(dataType, name)
		{
			decimalPositions_ = 1;
			length_ = 9;
		}


		public FloatFieldDescription(AS400Float4 dataType, CString name, CString ddsName, int length) : base(dataType, name, ddsName)
		{
			decimalPositions_ = 1;
			if (length < 1)
			{
				throw new ExtendedIllegalArgumentException("length", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);

			}
			length_ = length;
		}


		public FloatFieldDescription(AS400Float4 dataType, CString name, CString ddsName, int length, int decimalPositions) :  base(dataType, name, ddsName)
		{
			if (length < 1)
			{
				throw new ExtendedIllegalArgumentException("length", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);

			}

			if (decimalPositions < 0)
			{
				throw new ExtendedIllegalArgumentException("decimalPositions", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);

			}
			length_ = length;
			decimalPositions_ = decimalPositions;
		}


		override public CString getDDSDescription()
		{
			StringBuffer sb = new StringBuffer(ddsName_);



			// The name is padded to 10 columns; the base class keeps ddsName_ to at most 10, so
			// "PRICE" becomes "PRICE" plus five spaces.
			while (sb.length() < 10)
			{
				sb.append(" ");
			}

			if (new CString("") != refFld_)
			{
				// Column 11 holds R when a reference field is set and a blank otherwise.
				sb.append("R");
			}
			else
			{
				sb.append(" ");
			}


			StringBuffer len = new StringBuffer(Integer.toString(length_));
			int i;
			// The length is right-aligned in 5 columns, so 9 becomes four spaces then "9". A
			// length with more digits is written in full and shifts the later columns right.
			if (len.length() < 5)
			{
				i = 5 - len.length();
				for (short tmpShort = 0; tmpShort < i; tmpShort++)
				{

					len = new StringBuffer(new CString(" ") + len.toString());

				}
			}

			sb.append(len.toString());
			sb.append("F");

			StringBuffer decial = new StringBuffer(Integer.toString(decimalPositions_));
			// Decimal positions take 2 columns, so 1 becomes " 1".
			if (decial.length() == 1)
			{

				decial = new StringBuffer(new CString(" ") + decial.toString());
			}

			sb.append(decial.toString());

			sb.append("       ");

			CString temp = getFieldFunctions();
			if (temp != new CString(""))
			{
				sb.append(new CString( temp ));
			}

			if (new CString("") != floatPrecision_)
			{
				sb.append(new CString("FLTPCN(") + floatPrecision_ + new CString( ") " ));
			}

			// For name "PRICE", no reference field, length 9, 1 decimal and no keywords, the line
			// is "PRICE", ten spaces, then "9F 1", because Trim drops the seven trailing spaces.
			if (defaultValue_ != null)
			{
				Object pObj = defaultValue_ as Object;
				// A default that is not an Object throws instead of being left out of the line.
				if (pObj == null)
				{
					throw new NullPointerException("pObj");
				}
				sb.append(new CString("DFT(") + pObj.toString() + new CString( ") "));
			}

			return sb.toString().Trim();
		}
		
		public int getDecimalPositions()
		{
			return decimalPositions_;
		}


		public CString getFLTPCN()
		{
			return new CString( floatPrecision_ );
		}


		/// <summary>
		/// These typed overloads are chosen only when the argument's static type is AS400Float4 or
		/// AS400Float8. A call through an AS400DataType variable goes to the base setDataType,
		/// which leaves length_ unchanged.
		/// </summary>
		public void setDataType(AS400Float4 dataType)
		{
			if (dataType == null)
			{
				throw new NullPointerException("dataType");
			}
			dataType_ = dataType;
			// A 4-byte float gets length 9 here, and the 8-byte overload below sets 17.
			length_ = 9;
		}


		public void setDataType(AS400Float8 dataType)
		{
			if (dataType == null)
			{
				throw new NullPointerException("dataType");
			}
			dataType_ = dataType;
			length_ = 17;
		}


		public void setDecimalPositions(int decimalPositions)
		{
			if (decimalPositions < 0)
			{
				throw new ExtendedIllegalArgumentException(new CString("decimalPositions") + " (" + Integer.toString(decimalPositions) + new CString( ")" ), ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
			}
			decimalPositions_ = decimalPositions;
		}


		public void setFLTPCN(CString floatPrecision)
		{
			if (floatPrecision == new CString(""))
			{
				throw new NullPointerException("floatPrecision");
			}

			// Only *SINGLE or *DOUBLE is accepted, with case ignored. The text is stored as given,
			// so "*single" is written as FLTPCN(*single).
			if (! floatPrecision.EqualsIgnoreCase("*SINGLE") && !floatPrecision.EqualsIgnoreCase("*DOUBLE") )
			{
				throw new ExtendedIllegalArgumentException(new CString("floatPrecision") + " (" + floatPrecision + new CString( ")" ), ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
			}

			floatPrecision_ = floatPrecision;
		}


		/// <summary>
		/// Only Double or Float defaults can be set. getDDSDescription writes them through
		/// toString, so Double(1.5) gives DFT(1.5).
		/// </summary>
		public void setDFT(Double defaultValue)
		{
			if (defaultValue == null)
			{
				throw new NullPointerException("defaultValue");
			}
			
			defaultValue_ = defaultValue;
		}


		public void setDFT(Float defaultValue)
		{
			if (defaultValue == null)
			{
				throw new NullPointerException("defaultValue");
			}
			defaultValue_ = defaultValue;
		}

		public void setLength(int length)
		{
			// Any length below 1 is rejected, and the message includes the value, as in "length
			// (0)".
			if (length < 1)
			{
				throw new ExtendedIllegalArgumentException(new CString("length") + " (" + Integer.toString(length) + new CString( ")" ), ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
			}
			length_ = length;
		}
	}

}
