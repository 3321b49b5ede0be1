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
/// This class represents an AS/400 data type.  Subclasses implement access to each data type. 
/// An AS400DataType cannot be directly instantiated.
/// </summary>
public abstract class AS400DataType : Object {

    /// <summary>
    /// Returns the length of the data type.
    /// </summary>
    /// <returns>The length of the data type.</returns>
    abstract public int getByteLength ();

    /// <summary>
    /// Returns the field type.
    /// </summary>
    /// <returns>The field type.</returns>
    abstract public char getFieldType ();

    /// <summary>
    /// Returns the default value.
    /// </summary>
    /// <returns>The default value.</returns>
    abstract public CObject getDefaultValue ();

    /// <summary>
    /// Returns a default value.
    /// </summary>
    /// <returns>A default value.</returns>
    public abstract CObject getNewDefaultValue();

    /// <summary>
    /// Converts a C++ implemented class to the AS/400 server representation of the value.
    /// </summary>
    /// <param name="cppValue">The C++ implemented class.</param>
    /// <returns>The AS/400 representation of the value.</returns>
    /// <param name="as400Value"></param>
    /// <param name="offset"></param>
    abstract public int toBytes (CObject cppValue, CByteArray as400Value, int offset = 0);

    /// <summary>
    /// Converts an AS/400 server representation of a value to the C++ class implementation of the value.
    /// </summary>
    /// <param name="cppValue">The C++ class implementation of the value.</param>
    /// <param name="as400Value"></param>
    abstract public void toObject(ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false);

    public AS400DataType() {
    }

    /// <summary>
    /// Subclasses should report a fixed byte length, because AS400Array uses it as the stride
    /// between elements.
    /// </summary>
    public AS400DataType(AS400DataType dt) : base(dt) {
    }

    public AS400DataType CopyFrom(AS400DataType dt) {
        // Returns the argument and leaves this object unchanged.
        return dt;
    }
};
}
