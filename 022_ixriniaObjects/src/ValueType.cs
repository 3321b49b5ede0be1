namespace ixrinia.Objects
{
    /// <summary>
    /// Values are not sequential and do not follow declaration order. Sized integers and Single
    /// form a block from 4096 (0x1000) to 4102, and Custom is 0x2000. Int64 and UInt64 sit outside
    /// that block at 3 and 4. The other types use 0–16, with WString at 14 between Collection and
    /// Record. Since every value is explicit, new members need a unique number chosen by hand, and
    /// existing numbers must not change. Ranges such as 4096–4102 are exact, not open-ended.
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// Null value.
        /// </summary>
        Null = 0,

        /// <summary>
        /// Error value.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Bool value.
        /// </summary>
        Bool = 2,

        /// <summary>
        /// Signed integer with a length of 1 byte.
        /// </summary>
        Int8 = 4096,

        /// <summary>
        /// Unsigned integer with a length of 1 byte.
        /// </summary>
        UInt8 = 4097,

        /// <summary>
        /// Signed integer with a length of 2 bytes.
        /// </summary>
        Int16 = 4098,

        /// <summary>
        /// Unsigned integer with a length of 2 bytes.
        /// </summary>
        UInt16 = 4099,

        /// <summary>
        /// Signed integer with a length of 4 bytes.
        /// </summary>
        Int32 = 4100,

        /// <summary>
        /// Unsigned integer with a length of 4 bytes.
        /// </summary>
        UInt32 = 4101,

        /// <summary>
        /// Signed integer with a length of 8 bytes.
        /// </summary>
        Int64 = 3,

        /// <summary>
        /// Unsigned integer with a length of 8 bytes.
        /// </summary>
        UInt64 = 4,

        /// <summary>
        /// Double value.
        /// </summary>
        Double = 5,

        /// <summary>
        /// Decimal value.
        /// </summary>
        Decimal = 6,

        /// <summary>
        /// Currency value.
        /// </summary>
        Currency = 7,

        /// <summary>
        /// Date/Time value.
        /// </summary>
        DateTime = 8,

        /// <summary>
        /// Ansi string value.
        /// </summary>
        String = 9,

        /// <summary>
        /// Unicode string value.
        /// </summary>
        WString = 14,

        /// <summary>
        /// Memory buffer value to store raw data, etc.
        /// </summary>
        Pointer = 10,

        /// <summary>
        /// Object value.
        /// </summary>
        Object = 11,

        /// <summary>
        /// Array value to store a set of various values in one variable.
        /// </summary>
        Array = 12,

        /// <summary>
        /// Collection value.
        /// </summary>
        Collection = 13,

        /// <summary>
        /// Record value, where you can save a set of variable values.
        /// </summary>
        Record = 15,

        /// <summary>
        /// Color value.
        /// </summary>
        Color = 16,

        /// <summary>
        /// Float type value with a length of 4 bytes.
        /// </summary>
        Single = 4102,

        /// <summary>
        /// Custom value.
        /// </summary>
        Custom = 0x2000,

        // Other names of the codes above, as the runtime, actions and data type tables use them.
        Blank = Null,
        Empty = Null,
        INVALID = Blank,
        Boolean = Bool,
        BOOL = Bool,
        Integer = Int64,
        SBYTE = Int8,
        UBYTE = UInt8,
        SWORD = Int16,
        UWORD = UInt16,
        SDWORD = Int32,
        UDWORD = UInt32,
        SQWORD = Int64,
        UQWORD = UInt64,
        FLOAT = Single,
        DOUBLE = Double,
        DECIMAL = Decimal,
        CURRENCY = Currency,
        DATE = DateTime,
        STRING = String,
        Text = String,
        eChar = String,
        WSTRING = WString,
        POINTER = Pointer,
        VRecord = Record,

        // Property types (PropertyType) of the old property record format.
        VALTYPE_STRING4 = (int)PropertyType.PT_TEXT,
        VALTYPE_BYTE = (int)PropertyType.PT_PTR
    }
}
