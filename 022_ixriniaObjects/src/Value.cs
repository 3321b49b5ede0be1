using System;
using System.Globalization;
using System.Linq;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.Objects
{
    /// <summary>
    /// The variant of the script language. Type holds one of the base codes of TypeCode (NLVT_*):
    /// the sized codes (Int8 ... UInt32, Single) are stored under their base code, so every signed
    /// integer is Int64 (3), every unsigned one UInt64 (4) and Single is Double (5). default(Value)
    /// is the null value (type 0).
    /// Arithmetic follows the promotion Int &lt; UInt &lt; Float &lt; Currency &lt; Decimal (booleans count
    /// as -1/0, a signed and an unsigned integer meet as signed, and an integer result out of range
    /// continues as a Float); / always divides as Float (or decimal), ^ is always Float; an error
    /// operand gives an error, a null operand gives null. A numeric string takes part as its
    /// number, and a string that is not a number makes the result an error; + of two strings
    /// concatenates, &amp; concatenates the texts of any scalars.
    /// </summary>
    public partial struct Value : ICloneable, IEquatable<Value>, IComparable<Value>
    {
        #region Type codes

        /// <summary>
        /// Type classes as the built-in functions switch on them; the values are the Type codes.
        /// </summary>
        public static class vType
        {
            public const int Unknown = TypeCode.NLVT_NULL;
            public const int Error = TypeCode.NLVT_ERROR;
            public const int Bool = TypeCode.NLVT_BOOL;
            public const int Int = TypeCode.NLVT_INT64;
            public const int UInt = TypeCode.NLVT_UINT64;
            public const int Float = TypeCode.NLVT_DOUBLE;
            public const int Decimal = TypeCode.NLVT_DECIMAL;
            public const int Currency = TypeCode.NLVT_CURRENCY;
            public const int DateTime = TypeCode.NLVT_DATETIME;
            public const int String = TypeCode.NLVT_STRING;
            public const int Pointer = TypeCode.NLVT_POINTER;
            public const int Object = TypeCode.NLVT_OBJECT;
            public const int Array = TypeCode.NLVT_ARRAY;
            public const int Collection = TypeCode.NLVT_COLLECTION;
            /// <summary>
            /// The wide string code; it is a string like String for every rule.
            /// </summary>
            public const int FormattedString = TypeCode.NLVT_WSTRING;
            public const int Record = TypeCode.NLVT_RECORD;
            public const int Color = TypeCode.NLVT_COLOR;
        }

        // Parameter type words of built-in functions (Parameter.Type). NUMBER takes any number as a
        // Float, ANY takes the argument unchanged.
        public const int BOOLEAN = TypeCode.NLVT_BOOL;
        public const int INTEGER = TypeCode.NLVT_INT64;
        public const int DOUBLE = TypeCode.NLVT_DOUBLE;
        public const int DATE = TypeCode.NLVT_DATETIME;
        public const int STRING = TypeCode.NLVT_STRING;
        public const int ARRAY = TypeCode.NLVT_ARRAY;
        public const int NUMBER = TypeCode.NLVT_NUMBER;
        public const int ANY = TypeCode.NLVT_ANY;

        #endregion

        #region Fields

        private readonly int m_Type;

        /// <summary>
        /// Bool (0/1), Int, UInt (bit pattern), Float (bit pattern) or, for a date, its
        /// DateTimeResult.
        /// </summary>
        private readonly long m_Bits;

        /// <summary>
        /// String, boxed decimal or DateTime, byte[], LookColor, VArray, VRecord, Collection or
        /// object.
        /// </summary>
        private readonly object m_Object;

        #endregion

        #region Construction

        private Value(int type, long bits, object obj)
        {
            m_Type = type;
            m_Bits = bits;
            m_Object = obj;
        }

        public Value(bool value) : this(TypeCode.NLVT_BOOL, value ? 1 : 0, null) { }

        public Value(int value) : this(TypeCode.NLVT_INT64, value, null) { }

        public Value(long value) : this(TypeCode.NLVT_INT64, value, null) { }

        public Value(ulong value) : this(TypeCode.NLVT_UINT64, unchecked((long)value), null) { }

        public Value(double value) : this(TypeCode.NLVT_DOUBLE, BitConverter.DoubleToInt64Bits(value), null) { }

        public Value(decimal value) : this(TypeCode.NLVT_DECIMAL, 0, value) { }

        /// <summary>
        /// A decimal that is a Currency when isCurrency is set.
        /// </summary>
        public Value(decimal value, bool isCurrency)
            : this(isCurrency ? TypeCode.NLVT_CURRENCY : TypeCode.NLVT_DECIMAL, 0, value) { }

        /// <summary>
        /// A date; the parse result says whether it is shown as a date, a time or both.
        /// </summary>
        public Value(DateTime value, DateTimeResult dateTimeResult)
            : this(TypeCode.NLVT_DATETIME, (long)dateTimeResult, value) { }

        /// <summary>
        /// A null string gives the null value.
        /// </summary>
        public Value(string value) : this(value == null ? TypeCode.NLVT_NULL : TypeCode.NLVT_STRING, 0, value) { }

        public Value(byte[] value) : this(value == null ? TypeCode.NLVT_NULL : TypeCode.NLVT_POINTER, 0, value) { }

        public Value(LookColor value) : this((object)value == null ? TypeCode.NLVT_NULL : TypeCode.NLVT_COLOR, 0, value) { }

        public Value(VArray value) : this(value == null ? TypeCode.NLVT_NULL : TypeCode.NLVT_ARRAY, 0, value) { }

        public Value(VRecord value) : this(value == null ? TypeCode.NLVT_NULL : TypeCode.NLVT_RECORD, 0, value) { }

        public Value(Collection value) : this(value == null ? TypeCode.NLVT_NULL : TypeCode.NLVT_COLLECTION, 0, value) { }

        /// <summary>
        /// The empty value of the given type: 0, false, "", an empty array or record, or an object
        /// reference to nothing. Null, custom and unknown codes give the null value.
        /// </summary>
        public Value(ValueType type) : this(MakeDefault((int)type)) { }

        public Value(Value value) : this(value.m_Type, value.m_Bits, value.m_Object) { }

        private static Value MakeDefault(int type)
        {
            switch (type)
            {
                case TypeCode.NLVT_ERROR: return MakeError();
                case TypeCode.NLVT_BOOL: return new Value(false);
                case TypeCode.NLVT_INT8:
                case TypeCode.NLVT_INT16:
                case TypeCode.NLVT_INT32:
                case TypeCode.NLVT_INT64: return new Value(0L);
                case TypeCode.NLVT_UINT8:
                case TypeCode.NLVT_UINT16:
                case TypeCode.NLVT_UINT32:
                case TypeCode.NLVT_UINT64: return new Value(0UL);
                case TypeCode.NLVT_DOUBLE:
                case TypeCode.NLVT_SINGLE: return new Value(0.0);
                case TypeCode.NLVT_DECIMAL: return new Value(0m, false);
                case TypeCode.NLVT_CURRENCY: return new Value(0m, true);
                case TypeCode.NLVT_DATETIME: return new Value(DateTime.FromOADate(0), DateTimeResult.Ok);
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING: return new Value(type, 0, string.Empty);
                case TypeCode.NLVT_POINTER: return new Value(new byte[0]);
                case TypeCode.NLVT_OBJECT: return new Value(TypeCode.NLVT_OBJECT, 0, null);
                case TypeCode.NLVT_ARRAY: return new Value(new VArray());
                case TypeCode.NLVT_COLLECTION: return new Value(new Collection());
                case TypeCode.NLVT_RECORD: return new Value(new VRecord());
                case TypeCode.NLVT_COLOR: return new Value(LookColor.FromCOLORREF(0));
                default: return default(Value);
            }
        }

        public static Value From(bool value) => new Value(value);
        public static Value From(int value) => new Value(value);
        public static Value From(long value) => new Value(value);
        public static Value From(ulong value) => new Value(value);
        public static Value From(double value) => new Value(value);
        public static Value From(decimal value) => new Value(value, false);
        public static Value From(string value) => new Value(value);
        public static Value From(DateTime value) => new Value(value, DateTimeResult.Ok);
        public static Value From(VArray value) => new Value(value);
        public static Value From(VRecord value) => new Value(value);
        public static Value From(Collection value) => new Value(value);
        public static Value From(ValueType type) => new Value(type);

        /// <summary>
        /// Wraps any .NET value the way Converter.ToValue does.
        /// </summary>
        public static Value FromObject(object value) => Converter.ToValue(value);

        public static Value FromCurrency(decimal value) => new Value(value, true);

        /// <summary>
        /// Parses the text as a date, a time or both; text that is no date gives an error value.
        /// </summary>
        public static Value FromDate(string text)
        {
            if (text != null)
            {
                DateTimeResult result = DateTimeConverter.TryParse(text, out DateTime dateTime);
                if (result <= 0)
                {
                    return new Value(dateTime, result);
                }
            }
            return MakeError();
        }

        public static Value MakeError() => new Value(TypeCode.NLVT_ERROR, 0, null);

        public static Value MakeNull() => default(Value);

        /// <summary>
        /// Copies arrays and records element by element; other values are immutable or references
        /// to objects and are shared.
        /// </summary>
        public static Value DeepCopy(Value value)
        {
            switch (value.m_Type)
            {
                case TypeCode.NLVT_ARRAY:
                    return new Value(new VArray((VArray)value.m_Object));
                case TypeCode.NLVT_RECORD:
                    return new Value(new VRecord((VRecord)value.m_Object));
                case TypeCode.NLVT_POINTER:
                    return new Value((byte[])((byte[])value.m_Object).Clone());
                default:
                    return value;
            }
        }

        public object Clone() => DeepCopy(this);

        #endregion

        #region Type tests

        public int Type => m_Type;

        public bool IsNull => m_Type == TypeCode.NLVT_NULL;
        public bool IsError => m_Type == TypeCode.NLVT_ERROR;
        public bool IsBoolean => m_Type == TypeCode.NLVT_BOOL;
        public bool IsInteger => m_Type == TypeCode.NLVT_INT64 || m_Type == TypeCode.NLVT_UINT64;
        public bool IsNumeric => IsInteger || m_Type == TypeCode.NLVT_DOUBLE || IsDecimal;
        public bool IsDateTime => m_Type == TypeCode.NLVT_DATETIME;
        public bool IsString => m_Type == TypeCode.NLVT_STRING || m_Type == TypeCode.NLVT_WSTRING;
        public bool IsPointer => m_Type == TypeCode.NLVT_POINTER;
        public bool IsObject => m_Type == TypeCode.NLVT_OBJECT || m_Type == TypeCode.NLVT_COLLECTION;
        public bool IsCollection => m_Type == TypeCode.NLVT_COLLECTION;
        public bool IsArray => m_Type == TypeCode.NLVT_ARRAY;
        public bool IsRecord => m_Type == TypeCode.NLVT_RECORD;
        public bool IsColor => m_Type == TypeCode.NLVT_COLOR;

        /// <summary>
        /// Arrays, records, objects, buffers and colours: values that are not plain text, numbers
        /// or dates.
        /// </summary>
        public bool IsSpecialType => IsArray || IsRecord || IsObject || IsPointer || IsColor;

        /// <summary>
        /// Null, a string of nothing but white space, an empty array and a record whose elements
        /// are all blank.
        /// </summary>
        public bool IsBlank
        {
            get
            {
                switch (m_Type)
                {
                    case TypeCode.NLVT_NULL: return true;
                    case TypeCode.NLVT_STRING:
                    case TypeCode.NLVT_WSTRING: return string.IsNullOrWhiteSpace((string)m_Object);
                    case TypeCode.NLVT_ARRAY: return ((VArray)m_Object).Count == 0;
                    case TypeCode.NLVT_RECORD: return ((VRecord)m_Object).IsBlank;
                    default: return false;
                }
            }
        }

        private bool IsDecimal => m_Type == TypeCode.NLVT_DECIMAL || m_Type == TypeCode.NLVT_CURRENCY;

        /// <summary>
        /// Bool, the numbers and dates: the types arithmetic works on directly.
        /// </summary>
        private bool IsNumberLike => IsBoolean || IsNumeric || IsDateTime;

        /// <summary>
        /// The date display kind a date was made with.
        /// </summary>
        public DateTimeResult DateTimeResult => IsDateTime ? (DateTimeResult)m_Bits : DateTimeResult.Ok;

        /// <summary>
        /// The byte length of the value as a buffer (see the byte[] conversion).
        /// </summary>
        public int GetByteLength() => ((byte[])this)?.Length ?? 0;

        #endregion

        #region Conversions

        private double DoubleBits => BitConverter.Int64BitsToDouble(m_Bits);

        private ulong UBits => unchecked((ulong)m_Bits);

        /// <summary>
        /// Reads a number from text: an integer when the text is one, otherwise a Float. The user
        /// culture is tried before the invariant one; thousands separators are not accepted.
        /// </summary>
        internal static bool TryParseNumber(string text, out Value number)
        {
            number = default(Value);
            if (text == null)
            {
                return false;
            }
            text = text.Trim();
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long integer))
            {
                number = new Value(integer);
                return true;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double real)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                number = new Value(real);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The value as a number (Int, UInt, Float, Decimal or Currency): booleans are -1/0, dates
        /// their day count, strings their number. Anything else gives false.
        /// </summary>
        private bool TryGetNumber(out Value number)
        {
            switch (m_Type)
            {
                case TypeCode.NLVT_BOOL:
                    number = new Value(m_Bits != 0 ? -1L : 0L);
                    return true;
                case TypeCode.NLVT_INT64:
                case TypeCode.NLVT_UINT64:
                case TypeCode.NLVT_DOUBLE:
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY:
                    number = this;
                    return true;
                case TypeCode.NLVT_DATETIME:
                    number = new Value(((DateTime)m_Object).ToOADate());
                    return true;
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING:
                    return TryParseNumber((string)m_Object, out number);
                default:
                    number = default(Value);
                    return false;
            }
        }

        private long ToInt64()
        {
            if (!TryGetNumber(out Value number))
            {
                return 0;
            }
            switch (number.m_Type)
            {
                case TypeCode.NLVT_DOUBLE:
                    // Truncates toward zero, as a cast does: 3.5 gives 3 and -3.5 gives -3.
                    return (long)number.DoubleBits;
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY:
                    return (long)decimal.Truncate((decimal)number.m_Object);
                default:
                    return number.m_Bits;
            }
        }

        private ulong ToUInt64() => m_Type == TypeCode.NLVT_DOUBLE ? (ulong)DoubleBits : unchecked((ulong)ToInt64());

        private double ToDouble()
        {
            if (!TryGetNumber(out Value number))
            {
                return 0;
            }
            switch (number.m_Type)
            {
                case TypeCode.NLVT_DOUBLE: return number.DoubleBits;
                case TypeCode.NLVT_UINT64: return number.UBits;
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY: return (double)(decimal)number.m_Object;
                default: return number.m_Bits;
            }
        }

        private decimal ToDecimal()
        {
            if (!TryGetNumber(out Value number))
            {
                return 0;
            }
            switch (number.m_Type)
            {
                case TypeCode.NLVT_DOUBLE:
                    double real = number.DoubleBits;
                    // A Float beyond the decimal range has no decimal value.
                    return Math.Abs(real) < 7.9e28 ? (decimal)real : 0;
                case TypeCode.NLVT_UINT64: return number.UBits;
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY: return (decimal)number.m_Object;
                default: return number.m_Bits;
            }
        }

        private bool ToBoolean()
        {
            switch (m_Type)
            {
                case TypeCode.NLVT_BOOL: return m_Bits != 0;
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING:
                    // "True"/"False" in any case, otherwise a nonzero number.
                    if (bool.TryParse(((string)m_Object).Trim(), out bool flag))
                    {
                        return flag;
                    }
                    return TryParseNumber((string)m_Object, out Value number) && number.ToDouble() != 0;
                default:
                    return IsNumberLike && ToDouble() != 0;
            }
        }

        private DateTime ToDateTime()
        {
            switch (m_Type)
            {
                case TypeCode.NLVT_DATETIME:
                    return (DateTime)m_Object;
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING:
                    if (DateTimeConverter.TryParse((string)m_Object, out DateTime dateTime) <= 0)
                    {
                        return dateTime;
                    }
                    break;
            }
            // A number is a day count from 30 December 1899, the fraction the time of day.
            double days = ToDouble();
            return days > -657435.0 && days < 2958466.0 ? DateTime.FromOADate(days) : new DateTime();
        }

        /// <summary>
        /// The text of a scalar: booleans are "True"/"False", numbers use the user culture, null
        /// is "". Arrays, records, objects, buffers and errors have no text (null).
        /// </summary>
        private string ToText()
        {
            switch (m_Type)
            {
                case TypeCode.NLVT_NULL: return string.Empty;
                case TypeCode.NLVT_BOOL: return m_Bits != 0 ? bool.TrueString : bool.FalseString;
                case TypeCode.NLVT_INT64: return m_Bits.ToString(CultureInfo.InvariantCulture);
                case TypeCode.NLVT_UINT64: return UBits.ToString(CultureInfo.InvariantCulture);
                case TypeCode.NLVT_DOUBLE: return DoubleBits.ToString(CultureInfo.CurrentCulture);
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY: return ((decimal)m_Object).ToString(CultureInfo.CurrentCulture);
                case TypeCode.NLVT_DATETIME: return DateTimeConverter.ToString((DateTime)m_Object, DateTimeResult);
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING: return (string)m_Object;
                case TypeCode.NLVT_COLOR: return m_Object.ToString();
                default: return null;
            }
        }

        public override string ToString() => ToText() ?? string.Empty;

        /// <summary>
        /// The .NET value (see Converter.ToObject).
        /// </summary>
        public object ToObject() => Converter.ToObject(this);

        public static implicit operator string(Value value) => value.ToText();
        public static implicit operator int(Value value) => unchecked((int)value.ToInt64());
        public static implicit operator uint(Value value) => unchecked((uint)value.ToUInt64());
        public static implicit operator bool(Value value) => value.ToBoolean();
        public static explicit operator char(Value value) => (value.ToText() ?? string.Empty).FirstOrDefault();
        public static explicit operator sbyte(Value value) => unchecked((sbyte)value.ToInt64());
        public static explicit operator byte(Value value) => unchecked((byte)value.ToInt64());
        public static explicit operator short(Value value) => unchecked((short)value.ToInt64());
        public static explicit operator ushort(Value value) => unchecked((ushort)value.ToInt64());
        public static explicit operator long(Value value) => value.ToInt64();
        public static explicit operator ulong(Value value) => value.ToUInt64();
        public static explicit operator float(Value value) => (float)value.ToDouble();
        public static explicit operator double(Value value) => value.ToDouble();
        public static explicit operator decimal(Value value) => value.ToDecimal();
        public static explicit operator DateTime(Value value) => value.ToDateTime();

        /// <summary>
        /// A buffer as it is; a string as its UTF-16 bytes. Other values have no buffer.
        /// </summary>
        public static explicit operator byte[](Value value)
        {
            if (value.IsPointer)
            {
                return (byte[])value.m_Object;
            }
            return value.IsString ? System.Text.Encoding.Unicode.GetBytes((string)value.m_Object) : null;
        }

        /// <summary>
        /// A colour as it is, a number as a COLORREF, a string in any form LookColor parses.
        /// </summary>
        public static explicit operator LookColor(Value value)
        {
            if (value.IsColor)
            {
                return (LookColor)value.m_Object;
            }
            if (value.IsString && LookColor.TryParse((string)value.m_Object, out LookColor color))
            {
                return color;
            }
            return LookColor.FromCOLORREF(unchecked((uint)value.ToInt64()));
        }

        public static explicit operator VArray(Value value) => value.m_Object as VArray;
        public static explicit operator VRecord(Value value) => value.m_Object as VRecord;
        public static explicit operator Collection(Value value) => value.m_Object as Collection;

        #endregion

        #region Arithmetic

        /// <summary>
        /// Returns this value converted to the type both values share for comparing and
        /// arithmetic: two strings stay strings, otherwise both become numbers of the higher of
        /// the two number types (Int &lt; UInt &lt; Float &lt; Currency &lt; Decimal). A value that is no
        /// number is returned unchanged.
        /// </summary>
        public Value PromoteType(Value other)
        {
            if (IsString && other.IsString)
            {
                return this;
            }
            if (!TryGetNumber(out Value left) || !other.TryGetNumber(out Value right))
            {
                return this;
            }
            ConvertNumbers(ref left, ref right);
            return left;
        }

        private static int NumberRank(int type)
        {
            switch (type)
            {
                case TypeCode.NLVT_UINT64: return 1;
                case TypeCode.NLVT_DOUBLE: return 2;
                case TypeCode.NLVT_CURRENCY: return 3;
                case TypeCode.NLVT_DECIMAL: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// The higher of the two number types; a signed and an unsigned integer meet as signed.
        /// </summary>
        private static int CommonNumberType(int left, int right)
        {
            if (NumberRank(left) + NumberRank(right) == 1 && (left == TypeCode.NLVT_INT64 || right == TypeCode.NLVT_INT64))
            {
                return TypeCode.NLVT_INT64;
            }
            return NumberRank(left) >= NumberRank(right) ? left : right;
        }

        /// <summary>
        /// The number as the type. A number the type cannot hold (an unsigned one above the
        /// signed range, a Float beyond the decimal range) stays a Float instead.
        /// </summary>
        private Value ConvertNumber(int type)
        {
            if (type == m_Type)
            {
                return this;
            }
            switch (type)
            {
                case TypeCode.NLVT_UINT64: return new Value(ToUInt64());
                case TypeCode.NLVT_DOUBLE: return new Value(ToDouble());
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY:
                    return m_Type == TypeCode.NLVT_DOUBLE && !(Math.Abs(DoubleBits) < 7.9e28)
                        ? this
                        : new Value(ToDecimal(), type == TypeCode.NLVT_CURRENCY);
                default:
                    return m_Type == TypeCode.NLVT_UINT64 && UBits > long.MaxValue ? new Value((double)UBits) : new Value(ToInt64());
            }
        }

        /// <summary>
        /// Converts both numbers to their common type, or both to Float when one of them does not
        /// fit that type. Returns the type used.
        /// </summary>
        private static int ConvertNumbers(ref Value left, ref Value right)
        {
            int type = CommonNumberType(left.m_Type, right.m_Type);
            Value l = left.ConvertNumber(type);
            Value r = right.ConvertNumber(type);
            if (l.m_Type != type || r.m_Type != type)
            {
                type = TypeCode.NLVT_DOUBLE;
                l = left.ConvertNumber(type);
                r = right.ConvertNumber(type);
            }
            left = l;
            right = r;
            return type;
        }

        private delegate Value NumberOperation(Value left, Value right, int type);

        /// <summary>
        /// The common frame of the arithmetic operators: error wins, then null, then both operands
        /// are turned into numbers of one type; an operand that is no number gives an error.
        /// </summary>
        private static Value Arithmetic(Value left, Value right, NumberOperation operation)
        {
            if (left.IsError || right.IsError)
            {
                return MakeError();
            }
            if (left.IsNull || right.IsNull)
            {
                return default(Value);
            }
            if (!left.TryGetNumber(out Value l) || !right.TryGetNumber(out Value r))
            {
                return MakeError();
            }
            Value originalLeft = l;
            Value originalRight = r;
            int type = ConvertNumbers(ref l, ref r);
            try
            {
                return operation(l, r, type);
            }
            catch (OverflowException)
            {
                // An integer result out of range continues as a Float; a decimal one is an error.
                if (type == TypeCode.NLVT_INT64 || type == TypeCode.NLVT_UINT64)
                {
                    return operation(originalLeft.ConvertNumber(TypeCode.NLVT_DOUBLE), originalRight.ConvertNumber(TypeCode.NLVT_DOUBLE), TypeCode.NLVT_DOUBLE);
                }
                return MakeError();
            }
        }

        private static Value MakeNumber(decimal value, int type) => new Value(value, type == TypeCode.NLVT_CURRENCY);

        /// <summary>
        /// A date plus or minus a number of days stays a date; the difference of two dates is a
        /// Float.
        /// </summary>
        private static Value DateArithmetic(Value left, Value right, bool subtract)
        {
            double days = subtract ? left.ToDouble() - right.ToDouble() : left.ToDouble() + right.ToDouble();
            if (subtract && right.IsDateTime)
            {
                return new Value(days);
            }
            return days > -657435.0 && days < 2958466.0
                ? new Value(DateTime.FromOADate(days), left.DateTimeResult)
                : MakeError();
        }

        public static Value operator +(Value left, Value right)
        {
            if (left.IsString && right.IsString)
            {
                return new Value((string)left.m_Object + (string)right.m_Object);
            }
            if (left.IsDateTime && !right.IsDateTime && right.TryGetNumber(out _))
            {
                return DateArithmetic(left, right, false);
            }
            if (right.IsDateTime && !left.IsDateTime && left.TryGetNumber(out _))
            {
                return DateArithmetic(right, left, false);
            }
            return Arithmetic(left, right, (l, r, type) =>
            {
                switch (type)
                {
                    case TypeCode.NLVT_INT64: return new Value(checked(l.m_Bits + r.m_Bits));
                    case TypeCode.NLVT_UINT64: return new Value(checked(l.UBits + r.UBits));
                    case TypeCode.NLVT_DOUBLE: return new Value(l.DoubleBits + r.DoubleBits);
                    default: return MakeNumber((decimal)l.m_Object + (decimal)r.m_Object, type);
                }
            });
        }

        public static Value operator -(Value left, Value right)
        {
            if (left.IsDateTime && (right.IsDateTime || right.TryGetNumber(out _)) && !right.IsNull)
            {
                return DateArithmetic(left, right, true);
            }
            return Arithmetic(left, right, (l, r, type) =>
            {
                switch (type)
                {
                    case TypeCode.NLVT_INT64: return new Value(checked(l.m_Bits - r.m_Bits));
                    case TypeCode.NLVT_UINT64: return new Value(checked(l.UBits - r.UBits));
                    case TypeCode.NLVT_DOUBLE: return new Value(l.DoubleBits - r.DoubleBits);
                    default: return MakeNumber((decimal)l.m_Object - (decimal)r.m_Object, type);
                }
            });
        }

        public static Value operator *(Value left, Value right)
        {
            return Arithmetic(left, right, (l, r, type) =>
            {
                switch (type)
                {
                    case TypeCode.NLVT_INT64: return new Value(checked(l.m_Bits * r.m_Bits));
                    case TypeCode.NLVT_UINT64: return new Value(checked(l.UBits * r.UBits));
                    case TypeCode.NLVT_DOUBLE: return new Value(l.DoubleBits * r.DoubleBits);
                    default: return MakeNumber((decimal)l.m_Object * (decimal)r.m_Object, type);
                }
            });
        }

        /// <summary>
        /// Integers divide as Float (7 / 2 is 3.5); Currency and Decimal divide as decimals. A zero
        /// divisor gives an error.
        /// </summary>
        public static Value operator /(Value left, Value right)
        {
            return Arithmetic(left, right, (l, r, type) =>
            {
                if (type == TypeCode.NLVT_DECIMAL || type == TypeCode.NLVT_CURRENCY)
                {
                    decimal divisor = (decimal)r.m_Object;
                    return divisor == 0 ? MakeError() : MakeNumber((decimal)l.m_Object / divisor, type);
                }
                double denominator = r.ToDouble();
                return denominator == 0 ? MakeError() : new Value(l.ToDouble() / denominator);
            });
        }

        /// <summary>
        /// The remainder, with the sign of the dividend. A zero divisor gives an error.
        /// </summary>
        public static Value operator %(Value left, Value right)
        {
            return Arithmetic(left, right, (l, r, type) =>
            {
                switch (type)
                {
                    case TypeCode.NLVT_INT64:
                        return r.m_Bits == 0 ? MakeError() : new Value(r.m_Bits == -1 ? 0 : l.m_Bits % r.m_Bits);
                    case TypeCode.NLVT_UINT64:
                        return r.m_Bits == 0 ? MakeError() : new Value(l.UBits % r.UBits);
                    case TypeCode.NLVT_DOUBLE:
                        return r.DoubleBits == 0 ? MakeError() : new Value(l.DoubleBits % r.DoubleBits);
                    default:
                        decimal divisor = (decimal)r.m_Object;
                        return divisor == 0 ? MakeError() : MakeNumber((decimal)l.m_Object % divisor, type);
                }
            });
        }

        /// <summary>
        /// Power, always a Float: 2 ^ 3 is 8.0.
        /// </summary>
        public static Value operator ^(Value left, Value right)
        {
            return Arithmetic(left, right, (l, r, type) => new Value(Math.Pow(l.ToDouble(), r.ToDouble())));
        }

        /// <summary>
        /// Concatenation of the texts: null counts as "" unless both sides are null, an error
        /// stays an error, and a value without text (array, record, object) gives an error.
        /// </summary>
        public static Value operator &(Value left, Value right)
        {
            if (left.IsError || right.IsError)
            {
                return MakeError();
            }
            if (left.IsNull && right.IsNull)
            {
                return default(Value);
            }
            string l = left.ToText();
            string r = right.ToText();
            if (l == null || r == null)
            {
                return MakeError();
            }
            return new Value(l + r);
        }

        /// <summary>
        /// Bitwise Or of the integer values; two booleans give a boolean. An error gives an error.
        /// With a null side the result is -1 when the other side is -1 (true), otherwise null.
        /// </summary>
        public static Value BitwiseOr(Value left, Value right)
        {
            if (left.IsError || right.IsError)
            {
                return MakeError();
            }
            if (left.IsNull || right.IsNull)
            {
                Value other = left.IsNull ? right : left;
                return !other.IsNull && other.ToInt64() == -1 ? other : default(Value);
            }
            if (left.IsBoolean && right.IsBoolean)
            {
                return new Value(left.ToBoolean() || right.ToBoolean());
            }
            return new Value(left.ToInt64() | right.ToInt64());
        }

        /// <summary>
        /// Bitwise And of the integer values; two booleans give a boolean. An error gives an
        /// error. With a null side the result is 0 (false) when the other side is 0, otherwise
        /// null.
        /// </summary>
        public static Value BitwiseAnd(Value left, Value right)
        {
            if (left.IsError || right.IsError)
            {
                return MakeError();
            }
            if (left.IsNull || right.IsNull)
            {
                Value other = left.IsNull ? right : left;
                return !other.IsNull && other.ToInt64() == 0 ? other : default(Value);
            }
            if (left.IsBoolean && right.IsBoolean)
            {
                return new Value(left.ToBoolean() && right.ToBoolean());
            }
            return new Value(left.ToInt64() & right.ToInt64());
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Orders two values, or returns null when they cannot be ordered. Two strings compare by
        /// character code; numbers, booleans and dates compare by value; a string against a number
        /// or date compares as that number or date when it reads as one, otherwise as text. Null
        /// equals only null, an error only an error. Arrays, records, buffers and objects only
        /// compare for equality.
        /// </summary>
        private static int? Compare(Value left, Value right)
        {
            if (left.IsNull || right.IsNull)
            {
                return left.IsNull && right.IsNull ? 0 : (int?)null;
            }
            if (left.IsError || right.IsError)
            {
                return left.IsError && right.IsError ? 0 : (int?)null;
            }
            if (left.IsString && right.IsString)
            {
                return Math.Sign(string.CompareOrdinal((string)left.m_Object, (string)right.m_Object));
            }
            if (left.IsNumberLike || right.IsNumberLike)
            {
                if (left.IsString || right.IsString)
                {
                    Value text = left.IsString ? left : right;
                    Value other = left.IsString ? right : left;
                    bool readable = other.IsDateTime
                        ? DateTimeConverter.TryParse((string)text.m_Object, out _) <= 0
                        : TryParseNumber((string)text.m_Object, out _);
                    if (!readable)
                    {
                        return Math.Sign(string.CompareOrdinal(left.ToText(), right.ToText()));
                    }
                    if (other.IsDateTime)
                    {
                        return left.ToDateTime().CompareTo(right.ToDateTime());
                    }
                }
                if (!left.TryGetNumber(out Value l) || !right.TryGetNumber(out Value r))
                {
                    return null;
                }
                int type;
                if (l.m_Type != r.m_Type && l.IsInteger && r.IsInteger)
                {
                    // Signed against unsigned: compare exactly as decimals.
                    type = TypeCode.NLVT_DECIMAL;
                    l = l.ConvertNumber(type);
                    r = r.ConvertNumber(type);
                }
                else
                {
                    type = ConvertNumbers(ref l, ref r);
                }
                switch (type)
                {
                    case TypeCode.NLVT_INT64: return l.m_Bits.CompareTo(r.m_Bits);
                    case TypeCode.NLVT_UINT64: return l.UBits.CompareTo(r.UBits);
                    case TypeCode.NLVT_DOUBLE: return l.DoubleBits.CompareTo(r.DoubleBits);
                    default: return ((decimal)l.m_Object).CompareTo((decimal)r.m_Object);
                }
            }
            if (left.m_Type != right.m_Type)
            {
                return null;
            }
            switch (left.m_Type)
            {
                case TypeCode.NLVT_POINTER:
                    return ((byte[])left.m_Object).SequenceEqual((byte[])right.m_Object) ? 0 : (int?)null;
                case TypeCode.NLVT_ARRAY:
                    return ((VArray)left.m_Object).Equals((VArray)right.m_Object) ? 0 : (int?)null;
                case TypeCode.NLVT_RECORD:
                    return (VRecord)left.m_Object == (VRecord)right.m_Object ? 0 : (int?)null;
                default:
                    return Equals(left.m_Object, right.m_Object) ? 0 : (int?)null;
            }
        }

        public static bool operator ==(Value left, Value right) => Compare(left, right) == 0;
        public static bool operator !=(Value left, Value right) => Compare(left, right) != 0;
        public static bool operator <(Value left, Value right) => Compare(left, right) < 0;
        public static bool operator >(Value left, Value right) => Compare(left, right) > 0;
        public static bool operator <=(Value left, Value right) => Compare(left, right) <= 0;
        public static bool operator >=(Value left, Value right) => Compare(left, right) >= 0;

        public bool Equals(Value other) => this == other;

        public override bool Equals(object obj) => obj is Value && this == (Value)obj;

        /// <summary>
        /// Values that can be equal across types (numbers, booleans, dates, numeric strings) hash
        /// by their number.
        /// </summary>
        public override int GetHashCode()
        {
            if (IsString && !TryParseNumber((string)m_Object, out _))
            {
                return ((string)m_Object).GetHashCode();
            }
            if (IsNumberLike || IsString)
            {
                return ToDouble().GetHashCode();
            }
            return m_Type ^ (m_Object?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Orders values that cannot be compared after those that can, by type code.
        /// </summary>
        public int CompareTo(Value other) => Compare(this, other) ?? m_Type.CompareTo(other.m_Type);

        #endregion
    }
}
