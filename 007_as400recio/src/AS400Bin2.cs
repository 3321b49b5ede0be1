/*
 * Converts between a 2-byte signed binary field and a Short object, handing the byte layout to
 * BinaryConverter; AS400Array calls these methods once per element.
 */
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
/// This class implements the 2 byte signed binary number data type for an AS/400.
/// The values will be stored as a Short object.
/// </summary>

public class AS400Bin2 : AS400DataType {
	/// <summary>
	/// Shared by every caller of getDefaultValue, so changing it in place would affect them all;
	/// getNewDefaultValue gives a separate object for callers that fill it, as AS400Array.toObject
	/// does.
	/// </summary>
	private static Short defaultValue = new Short((short)0);
	private const int SIZE = 2;

	/// <summary>
	/// Constructs an AS400Bin2 object of the indicated type.
	/// </summary>
	public AS400Bin2 () {
	}

    public AS400Bin2 (AS400Bin2 srcValue) : base(srcValue) {
    }

    public override int getByteLength () {
		return SIZE;
	}//getByteLength

	public override char getFieldType () {
		return 'b';
	}//getFieldType

	public override CObject getDefaultValue () {
		return defaultValue;
	}

	public override CObject getNewDefaultValue() {
		return new Short((short)0);
	}

    /// <summary>
    /// Returns 2 whatever the value, and AS400Array adds that to its running offset.
    /// </summary>
    public override int toBytes (CObject cppValue, CByteArray as400Value, int offset = 0) {
		if (((Short)cppValue) == null) {
			throw new NullPointerException("Short object not received in toBytes");
		}
		BinaryConverter.shortToByteArray(((Short)cppValue).shortValue(), as400Value, offset);
		return SIZE;
	}

	public int toBytes (short shortValue, CByteArray as400Value, int offset = 0) {
		BinaryConverter.shortToByteArray(shortValue, as400Value, offset);
		return SIZE;
	}

    /// <summary>
    /// A non-null Short passed in is updated in place so existing references see the value; a null
    /// reference is replaced by a new Short.
    /// </summary>
    public override void toObject (ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false) {
        Short valLocal = new Short(BinaryConverter.byteArrayToShort(as400Value, offset));
        if ((Short)cppValue != null) {
            ((Short)cppValue).CopyFrom(valLocal);
        }
        else {
            cppValue = valLocal;
        }
    }

	public short toShort (CByteArray as400Value, int offset = 0) {
		return BinaryConverter.byteArrayToShort(as400Value, offset);
	}//toShort

};
}
