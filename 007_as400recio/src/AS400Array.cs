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
/// This class implements an ARRAY data type based on
/// another data type. An AS/400 array is a list of elements
/// of the same data type group that are located contiguously
/// in storage
/// </summary>
public class AS400Array : AS400DataType {
    private static CArray<CObject> defaultValue = new CArray<CObject>();

	private AS400DataType arrayType;
	private int arraySize;
	private bool allowChanges;

	/// <summary>
	/// Constructs an AS400Array object.
	/// </summary>
	public AS400Array () {
		// -1 marks the element count as unset. The methods that use the count throw until it is
		// set.
		arraySize = -1;
		allowChanges = true;
		arrayType = null;
	}

    /// <summary>
    /// Shares the source's element type object and copies its lock state.
    /// </summary>
    public AS400Array (AS400Array srcValue) {
        arraySize = srcValue.arraySize;
        allowChanges = srcValue.allowChanges;
        // Copy type
        arrayType = srcValue.arrayType;
    }

    public AS400Array CopyFrom (AS400Array srcValue) {
        arraySize = srcValue.arraySize;
        allowChanges = srcValue.allowChanges;
        // Copy type
        arrayType = srcValue.arrayType;
        return this;
    }

    /// <summary>
    /// Constructs an AS400Array object.
    /// </summary>
    /// <param name="type">An AS/400 data type object representing the type of the elements stored in the array.</param>
    /// <param name="size">The number of elements in the array.</param>
    /// <exception cref="ExtendedIllegalArgumentException">If size is less than 0.</exception>
	public AS400Array (AS400DataType type, int size) {
		arraySize = size;
		// An array built with a type and size is locked from the start, so setType and
		// setNumberOfElements throw.
		allowChanges = false;
		arrayType = type;
		if (size < 0) {
			throw new ExtendedIllegalArgumentException (new CString("size (") + Integer.toString(size) + new CString(")"), 1);
		} //if
	}

	/// <summary>
	/// Returns the length of the data type.
	/// </summary>
	/// <returns>The length of the data type.</returns>
    public override int getByteLength() {
        AS400DataType type = arrayType;
        int size = arraySize;
        if (type == null) {
            throw new ExtendedIllegalStateException("Type", 4);
        }
        else if (size == -1) {
            throw new ExtendedIllegalStateException("NumberOfElements", 4);
        }

        // Computing the length locks the array. For example, 5 elements of a 4-byte type give 20.
        allowChanges = false;

        return (arraySize * arrayType.getByteLength());
    }

	/// <summary>
	/// Returns the field type.
	/// </summary>
	/// <returns>The field type of the elements.</returns>
	public override char getFieldType() {
		// Reports the element type's field type.
		return arrayType.getFieldType();
	}

	/// <summary>
	/// Returns the default value.
	/// </summary>
	/// <returns>The default value. An empty vector since there is no specific default value.</returns>
	public override CObject getDefaultValue() {
		// One shared instance is returned to every caller. getNewDefaultValue returns a fresh
		// array.
		return defaultValue;
	}

	public override CObject getNewDefaultValue() {
		return new CArray<CObject>();
	}

	/// <summary>
	/// Returns the number of elements.
	/// </summary>
	/// <returns>The number of elements.</returns>
	public int getNumberOfElements() {
		return arraySize;
	}

	/// <summary>
	/// Returns the AS/400 data type object of the elements of this array.
	/// </summary>
	/// <returns>An AS/400 data type object.</returns>
	public AS400DataType getType() {
		return arrayType;
	}

	/// <summary>
	/// Sets the number of AS/400 elements. Use of this method can affect the results of the other methods
	/// in this class. Once getByteLength(),
	/// toBytes(), or toObject()
	/// is called setting the number of elements throws a ExtendedIllegalStateException
	/// since the AS400Array should not change any of its values after these
	/// methods are called.
	/// </summary>
	/// <param name="size">The number of elements.</param>
	/// <exception cref="ExtendedIllegalArgumentException">If the size is less than 0</exception>
	/// <see cref="AS400Array.getByteLength">getByteLength</see>
	public void setNumberOfElements(int size) {
		// Cannot change array size once the array size has been used
		if (!allowChanges) {
			throw new ExtendedIllegalStateException("NumberOfElements", 5);
		} //if
		if (size < 0) {
			throw new ExtendedIllegalArgumentException(new CString("size (") + Integer.toString(size) + new CString(")"), 1);
		} else {
			arraySize = size;
		} //if
	}

	/// <summary>
	/// Sets the AS/400 data type of the elements. Use of this method can affect the results of the other methods
	/// in this class. Once getByteLength(),
	/// toBytes(), or toObject()
	/// is called setting the type throws a ExtendedIllegalStateException
	/// since the AS400Array should not change any of its values after these
	/// methods are called.
	/// </summary>
	/// <param name="type">An AS/400 data type object representing the type of the elements stored in the array.</param>
	/// <exception cref="ExtendedIllegalStateException">If the array was already used</exception>
	/// <see cref="AS400Array.getByteLength">getByteLength</see>
	public void setType(AS400DataType type) {
		// Cannot change type once the type has been used
		if (!allowChanges) {
			throw new ExtendedIllegalStateException("Type", 5);
		} //if

		arrayType = type;
	}

	/// <summary>
	/// Converts the C++ class implementation of a Vector to an AS/400 server.
	/// </summary>
	/// <param name="cppValue">The C++ class implementation of a Vector.</param>
	/// <returns>The AS/400 representation of the value.</returns>
	/// <param name="as400Value"></param>
	/// <param name="offset"></param>
	/// <exception cref="NullPointerException">If cppValue is null</exception>
	/// <exception cref="ExtendedIllegalArgumentException">If the size of cppValue is inconsistant with the set number of elements</exception>
	public override int toBytes(CObject cppValue, CByteArray as400Value, int offset = 0) {
		AS400DataType type = arrayType;
		int size = arraySize;

		// Input check
		if (type == null) {
			throw new ExtendedIllegalStateException("Type", 4);
		} //if
		else if (size == -1) {
			throw new ExtendedIllegalStateException("NumberOfElements", 4);
		} //if

		// Converting to bytes for AS/400, lock for changes
		allowChanges = false;

		// Validate array size
		CArray<CObject> vector = (CArray<CObject>) cppValue;
		if (vector == null) {
			throw new NullPointerException("CArray<CObject*, CObject*>* not supplied to toBytes");
		} //if
		// The element count must match exactly. Shorter or longer vectors are rejected, not
		// padded.
		if (vector.GetSize() != size) {
			throw new ExtendedIllegalArgumentException(new CString("cppValue (") + vector.GetSize().ToString() + ")", 1);
		} //if

		// Convert each of the items according to type
		for (int x = 0; x < size; ++x) {
			// The offset advances by each element's reported size. The return value assumes every
			// element wrote getByteLength bytes.
			offset += type.toBytes(vector[x], as400Value, offset);
		}
		return type.getByteLength() * size;
	}

	/// <summary>
	/// Converts an AS/400 server representation of a vector to the C++ class implementation of a Vector.
	/// </summary>
	/// <param name="cppValue">The C++ class implementation of a vector.</param>
	/// <param name="as400Value"></param>
	/// <param name="offset"></param>
	/// <exception cref="ExtendedIllegalStateException">If the type or the number of elements is not set</exception>
	/// <exception cref="NullPointerException">If cppValue is null</exception>
	public void toObject(CObject cppValue, CByteArray as400Value, int offset = 0) {
		AS400DataType type = arrayType;
		int size = arraySize;

		// Input check
		if (type == null) {
			throw new ExtendedIllegalStateException("Type", 4);
		} //if
		else if (size == -1) {
			throw new ExtendedIllegalStateException("NumberOfElements", 4);
		} //if

		// Converting to object, lock for changes
		allowChanges = false;

		int itemLength = type.getByteLength();
		CArray<CObject> result = (CArray<CObject>) cppValue;
		if (result == null) {
			throw new NullPointerException("CArray<CObject*, CObject*>* not supplied to toObject");
		}
		// Resizes the target to the set count and replaces every slot with a new default before
		// decoding, so previous contents are dropped.
		result.SetSize(size, -1);

		for (int x = 0; x < size; ++x) {
			result.SetAt(x, type.getNewDefaultValue());
			type.toObject(ref result[x], as400Value, offset, false);
			// Elements are read at a fixed stride of the element byte length.
			offset += itemLength;
		} //for
	}

    public override void toObject (ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false) {
        AS400DataType typeLocal = arrayType;
        int sizeLocal = arraySize;

        // Input check
        if (typeLocal == null) {
            throw new ExtendedIllegalStateException("Type", 4);
        }
        else if (sizeLocal == -1) {
            throw new ExtendedIllegalStateException("NumberOfElements", 4);
        }

        // Converting to object, lock for changes
        allowChanges = false;

        int itemLength = typeLocal.getByteLength();
        CArray<CObject> vecCppValue = cppValue as CArray<CObject>;
        // A null target is not replaced by a new array here. It throws instead.
        if (vecCppValue != null) {
            vecCppValue.SetSize(sizeLocal, -1);
            for (int i = 0; i < sizeLocal; ++i) {
                vecCppValue.SetAt(i, typeLocal.getNewDefaultValue());
                typeLocal.toObject(ref vecCppValue[i], as400Value, offset, false);
                offset += itemLength;
            }
        }
        else {
            throw new NullPointerException("CArray<CObject*, CObject*>* not supplied to toObject");
        }
    }
};
}
