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

/// <summary>
/// This class implements the 4 byte signed binary number datatype for an AS/400.
/// The values will be stored as an Integer object.
/// </summary>

public class AS400Bin4 : AS400DataType {
	private static Integer defaultValue = new Integer(0);
	private const int SIZE = 4;

	/// <summary>
	/// Constructs an AS400Bin4 object of the indicated type.
	/// </summary>
	public AS400Bin4 () {
	}

    public AS400Bin4(AS400Bin4 srcValue) : base(srcValue) {
    }

    public override int getByteLength () {
            return SIZE;
	}

    public override char getFieldType () {
		// Upper-case 'B' marks four-byte binary, while AS400Bin2 uses lower-case 'b'.
		return 'B';
	}//getFieldType

	public override CObject getDefaultValue () {
		return defaultValue;
	}

	public override CObject getNewDefaultValue() {
		return new Integer(0);
	}

	public override int toBytes (CObject cppValue, CByteArray as400Value, int offset = 0) {
		// A value of another type fails at the cast.
		Integer intValue = (Integer) cppValue;
		if (intValue == null) {
			throw new NullPointerException("Integer object not received in toBytes");
		}
		BinaryConverter.intToByteArray(intValue.intValue(), as400Value,offset);
		return SIZE;
	}

	public int toBytes (int intValue, CByteArray as400Value, int offset = 0) {
		BinaryConverter.intToByteArray(intValue, as400Value, offset);
		return SIZE;
	}

	public void toObject (CObject cppValue, CByteArray as400Value, int offset = 0) {
        Integer iValue = (Integer)cppValue;
		// Unlike the ref overload, this one cannot create a value and needs an existing Integer.
		if (iValue == null) {
			throw new NullPointerException("Integer object not received in toObject");
		}
		iValue.CopyFrom(new Integer(BinaryConverter.byteArrayToInt(as400Value, offset)));
	}//toObject

    public override void toObject (ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false) {
        Integer valLocal = new Integer(BinaryConverter.byteArrayToInt(as400Value, offset));
        // A non-null target is updated in place. A null target is replaced by a new Integer.
        if ((Integer)cppValue != null) {
            ((Integer)cppValue).CopyFrom(valLocal);
        }
        else {
            cppValue = valLocal;
        }
    }

	/// <summary>
	/// Converts the AS/400 byte array representation of a four-byte integer to an int.
	/// </summary>
	/// <param name="as400Value">The AS/400 representation of the four-byte integer.</param>
	/// <returns>The converted value.</returns>
	/// <param name="offset"></param>
	public int toInt (CByteArray as400Value, int offset = 0) {
		return BinaryConverter.byteArrayToInt(as400Value, offset);
	}
};
}
