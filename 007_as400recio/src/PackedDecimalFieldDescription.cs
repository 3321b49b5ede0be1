/*
 * Describes a packed decimal field by its digit count and decimal positions, taken from an
 * AS400PackedDecimal type, and renders it as one fixed-column DDS line. setDataType keeps both
 * numbers in step with a new type, and setDFT stores the default that getDDSDescription prints as
 * DFT.
 */
using System;
namespace as400recio {
	public class PackedDecimalFieldDescription : FieldDescription {
		//
		// Constructors
		//
		public PackedDecimalFieldDescription(AS400PackedDecimal dataType, CString name) : base(dataType, name)		{
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}
		/**
		 * Constructs a PackedDecimalFieldDescription object.
		 * @param dataType The data type, length and number of decimal positions.
		 * @param name The field name.
		 **/
		public PackedDecimalFieldDescription(AS400PackedDecimal dataType, string name) : base(dataType, name) {
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}
		/// <summary>
		/// Starts with 0 decimal positions; setDataType later fills in the digits and decimals from
		/// a type.
		/// </summary>
		public PackedDecimalFieldDescription() {
			decimalPositions_ = 0;
		}
		public PackedDecimalFieldDescription(AS400PackedDecimal dataType, CString name, CString ddsName) : base(dataType, name, ddsName) {
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}
		//
		// Instance methods
		//
		public override CString getDDSDescription() {
			// The columns are the name padded to 10, then R or a blank, the digits right-aligned
			// in 5, P, the decimals right-aligned in 2, seven blanks, and then the field functions
			// and DFT. Example: AMT with 9 digits and 2 decimals gives AMT, twelve blanks, then 9P
			// 2.
			StringBuffer buffer = new StringBuffer(ddsName_);
			while (buffer.length() < 10) {
				buffer.append(" ");
			}
			if (refFld_ != new CString("")) {
				buffer.append("R");
			}
			else {
				buffer.append(" ");
			}
			StringBuffer temp = new StringBuffer(new Integer(length_).toString());
			if (temp.length() < 5) {
				int iLeft = 5 - temp.length();
				for (short i = 0; i < iLeft; i++) {
					temp = new StringBuffer(new CString(" ") + temp.toString());
				}
			}
			buffer.append(temp.toString());
			buffer.append("P");
			temp = new StringBuffer(new Integer(decimalPositions_).toString());
			// Only a one-digit count is padded; a two-digit count such as 10 fills both columns.
			if (temp.length() == 1) {
				temp = new StringBuffer(new CString(" ") + temp.toString());
			}
			buffer.append(temp.toString());
			buffer.append("       ");
			CString strTemp = getFieldFunctions();
			if (strTemp != new CString("")) {
				buffer.append(new CString(strTemp));
			}
			if (defaultValue_ != null) {
				// A default that is not an as400recio Object raises NullPointerException rather
				// than being printed.
				Object pObj = defaultValue_ as Object;
				if (pObj == null) {
					throw new NullPointerException("pObj");
				}
				buffer.append((new CString("DFT(") + pObj.toString()) + ") ");
			}
			return buffer.toString().Trim();
		}
		//
		// Get decimal positions.
		//
		//  Return:     decimalPositions_   Decimal positions.
		//
		public int getDecimalPositions()
		{
			return decimalPositions_;
		}

		public void setDataType(AS400PackedDecimal dataType)
		{
			if (dataType == null) {
				throw new NullPointerException("dataType");
			}
			dataType_ = dataType;
			length_ = dataType.getNumberOfDigits();
			decimalPositions_ = dataType.getNumberOfDecimalPositions();
		}

		public void setDFT(Decimal defaultValue) {
			if (defaultValue == null) {
				throw new NullPointerException("defaultValue");
			}
			defaultValue_ = defaultValue;
		}
		//
		// Properties
		//
		private int decimalPositions_;
	}
}
