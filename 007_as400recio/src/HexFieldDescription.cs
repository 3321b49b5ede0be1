/*
 * Describes a hex field of a record format and renders it as one fixed-column DDS line.
 * setDataType keeps length_ in step with the data type's byte length, and setDFT stores a
 * non-empty byte default.
 */
using System;
namespace as400recio {
	public class HexFieldDescription : VariableLengthFieldDescription {
		public HexFieldDescription() {
		}
		public HexFieldDescription(AS400ByteArray dataType, CString name) : base(dataType, name) {
		}
		public HexFieldDescription(AS400ByteArray dataType, CString name, CString ddsName) : base(dataType, name, ddsName) {
		}
		/// <summary>
		/// The columns are the name padded to 10, then R or a blank, the length right-aligned in 5,
		/// H, two blank decimal columns, seven blanks, and then the field functions and VARLEN. A
		/// name over 10 characters or a length over 5 digits is not cut. Example: name ID with
		/// length 16 gives ID, twelve blanks, then 16H.
		/// </summary>
		public override CString getDDSDescription() {
			StringBuffer buffer = new StringBuffer(ddsName_);
			while (buffer.length() < 10) {
				buffer.append(" ");
			}
			if (new CString("") != refFld_) {
				buffer.append("R");
			}
			else {
				buffer.append(" ");
			}
			StringBuffer strBuf = new StringBuffer(Integer.toString(length_));
			if (strBuf.length() < 5) {
				int iLeft = 5 - strBuf.length();
				for (short i = 0; i < iLeft; i++) {
					strBuf = new StringBuffer(new CString(" ") + strBuf.toString());
				}
			}
			buffer.append(strBuf.toString());
			buffer.append("H");
			buffer.append("  ");
			buffer.append("       ");
			CString fldFunctions = getFieldFunctions();
			if (fldFunctions != new CString("")) {
				buffer.append(new CString(fldFunctions));
			}
			// Writes VARLEN(n) with the allocated length when variableLength_ is positive, and a
			// bare VARLEN otherwise.
			if (isVariableLength_) {
				if (variableLength_ > 0) {
					buffer.append(new CString("VARLEN(") + Integer.toString(variableLength_) + new CString(") "));
				}
				else {
					buffer.append("VARLEN ");
				}
			}
			return buffer.toString().Trim();
		}
		public void setDataType(AS400ByteArray dataType) 
		{
			if (dataType == null) {
				throw new NullPointerException("dataType");
			}
			dataType_ = dataType;
			// length_ follows the byte length of the new type, so the DDS length column matches
			// it.
			length_ = dataType.getByteLength();
		}
		public void setDFT(CByteArray defaultValue) 
		{
			if (defaultValue == null) {
				throw new NullPointerException("defaultValue");
			}
			if (defaultValue.GetSize() < 1) {
				throw new ExtendedIllegalArgumentException("defaultValue is < 1", 1);
			}
			defaultValue_ = defaultValue;
		}
	}
}
