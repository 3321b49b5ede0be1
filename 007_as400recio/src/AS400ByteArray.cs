using _C = ixrinia.Communications;
using _D = ixrinia.Utilities;
using _E = System.Collections.Generic;
using _F = System.Collections;
using _G = System;
using _H = System.IO;
using _I = System.Text;
using _J = System.Threading;
using _K = System.Threading.Tasks;
using _L = System.Linq;

namespace as400recio {

public class AS400ByteArray : AS400DataType {
	private static CByteArray defaultValue = new CByteArray();

	private int length_;

    /// <summary>
    /// Constructs an AS400ByteArray object of the indicated length.
    /// </summary>
    public AS400ByteArray(int length) {
        // Zero is accepted and gives a field that reads and writes no bytes.
        if (length < 0) {
            throw new ExtendedIllegalArgumentException(new CString("length (") + Integer.toString(length) + new CString(")"), 1);
        } //if
        length_ = length;
    }

    public AS400ByteArray(AS400ByteArray srcValue) {
        // A source that was constructed normally always passes this check.
        if (srcValue.length_ < 0) {
            throw new ExtendedIllegalArgumentException(new CString("length (") + Integer.toString(srcValue.length_) + new CString(")"), 1);
        } //if
        length_ = srcValue.length_;
    }

    public override void Dispose() {
        base.Dispose();
    }

    public AS400ByteArray CopyFrom(AS400ByteArray srcValue) {
        if (srcValue.length_ < 0) {
            throw new ExtendedIllegalArgumentException(new CString("length (") + Integer.toString(srcValue.length_) + new CString(")"), 1);
        } //if
        length_ = srcValue.length_;
        return this;
    }

    /// <summary>
    /// Returns the length of the byte array.
    /// </summary>
    /// <returns>The length of the byte array.</returns>
    public override int getByteLength() {
        return length_;
    }

    /// <summary>
    /// Returns the field type.
    /// </summary>
    /// <returns>The field type H.</returns>
    public override char getFieldType() {
        return 'H';
    }

    /// <summary>
    /// Returns the default value.
    /// </summary>
    /// <returns>The default value, a zero length byte array.</returns>
    public override CObject getDefaultValue() {
        return defaultValue;
    }

    public override CObject getNewDefaultValue() {
        return new CByteArray();
    }

    /// <summary>
    /// Converts a byte array to an AS/400 server representation of a byte array.
    /// </summary>
    /// <param name="cppValue">The byte array.</param>
    /// <returns>The length of the AS/400 representation of the value.</returns>
    /// <param name="as400Value"></param>
    /// <param name="offset"></param>
    /// <exception cref="NullPointerException">If cppValue is null</exception>
    public override int toBytes (CObject cppValue, CByteArray as400Value, int offset = 0) {
        int byteLength = length_;
        CByteArray byteArray = (CByteArray) cppValue;
		if (byteArray == null) {
            throw new NullPointerException("CByteArray* not supplied to toBytes");
		} //if

        // If cppValue is not the correct length then it will be truncated or padded with 0x00
		int iLen = byteLength < byteArray.GetSize() ? byteLength : byteArray.GetSize();
        _System.arraycopy(byteArray, 0, as400Value, offset, iLen);
		for (int x = byteArray.GetSize(); x < byteLength; ++x) {
            as400Value[offset + x] = 0;
		}//for

		// Always reports the full field length, whatever the input size.
		return byteLength;
	}

    /// <summary>
    /// Converts an AS/400 representation of the byte array to a byte array.
    /// </summary>
    /// <param name="cppValue">A byte array.</param>
    /// <param name="as400Value"></param>
    /// <param name="offset"></param>
    public void toObject (CObject cppValue, CByteArray as400Value, int offset = 0) {
        int valueLength = length_;
        CByteArray byteCppValue = (CByteArray) cppValue;
		if (byteCppValue == null) {
            throw new NullPointerException("CByteArray* not supplied to toObject");
        } //if

        // The target is resized to the field length, so its previous size does not matter.
        byteCppValue.SetSize(valueLength, -1);
        _System.arraycopy(as400Value, offset, byteCppValue, 0, valueLength);
	}

    public override void toObject (ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false) {
        int valueLength = length_;
        // A null target throws instead of being replaced by a new array.
        if (cppValue as CByteArray != null) {
            CByteArray byteCppValue = cppValue as CByteArray;
            byteCppValue.SetSize(valueLength, -1);
            _System.arraycopy(as400Value, offset, byteCppValue, 0, valueLength);
        }
        else {
            throw new NullPointerException("CByteArray* not supplied to toObject");
        }
    }
};
}
