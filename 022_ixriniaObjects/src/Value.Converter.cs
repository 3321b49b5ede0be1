using System;
using System.Linq;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.Objects
{
    public partial struct Value
    {
        /// <summary>
        /// Moves values between the script and .NET: ToValue wraps .NET values, ToObject unwraps
        /// them, and the conversions to a target type go through ixrinia.Objects.Converter.
        /// </summary>
        public static class Converter
        {
            /// <summary>
            /// Signed integers and enums become Int, unsigned integers UInt, float and double
            /// Float, a char a one-character string, a System.Array (other than byte[]) an array
            /// of converted elements, a Collection a collection, and any other object an object
            /// value. null and DBNull give the null value.
            /// </summary>
            public static Value ToValue(object value)
            {
                switch (value)
                {
                    case null:
                    case DBNull _:
                        return default(Value);
                    case Value v:
                        return v;
                    case bool b:
                        return new Value(b);
                    case string s:
                        return new Value(s);
                    case char c:
                        return new Value(c.ToString());
                    case sbyte _:
                    case short _:
                    case int _:
                    case long _:
                        return new Value(System.Convert.ToInt64(value));
                    case byte _:
                    case ushort _:
                    case uint _:
                    case ulong _:
                        return new Value(System.Convert.ToUInt64(value));
                    case float f:
                        return new Value((double)f);
                    case double d:
                        return new Value(d);
                    case decimal m:
                        return new Value(m, false);
                    case DateTime dateTime:
                        return new Value(dateTime, DateTimeResult.Ok);
                    case Enum e:
                        return new Value(System.Convert.ToInt64(e));
                    case byte[] bytes:
                        return new Value(bytes);
                    case LookColor color:
                        return new Value(color);
                    case VArray array:
                        return new Value(array);
                    case VRecord record:
                        return new Value(record);
                    case Collection collection:
                        return new Value(collection);
                    case Array array:
                        return new Value(new VArray(array.Cast<object>().Select(ToValue)));
                    default:
                        return new Value(TypeCode.NLVT_OBJECT, 0, value);
                }
            }

            /// <summary>
            /// Int gives long, UInt ulong, Float double, Decimal and Currency decimal, an array an
            /// object[] (nested arrays nested), a record its VRecord, an object the object. Null
            /// and error give null.
            /// </summary>
            public static object ToObject(Value value)
            {
                switch (value.m_Type)
                {
                    case TypeCode.NLVT_BOOL: return value.m_Bits != 0;
                    case TypeCode.NLVT_INT64: return value.m_Bits;
                    case TypeCode.NLVT_UINT64: return value.UBits;
                    case TypeCode.NLVT_DOUBLE: return value.DoubleBits;
                    case TypeCode.NLVT_ARRAY: return ToArray((VArray)value.m_Object, ToObject);
                    case TypeCode.NLVT_NULL:
                    case TypeCode.NLVT_ERROR: return null;
                    default: return value.m_Object;
                }
            }

            /// <summary>
            /// The elements of the array converted one by one.
            /// </summary>
            public static object[] ToArray(VArray array, Func<Value, object> converter)
            {
                return array?.Select(converter).ToArray();
            }

            /// <summary>
            /// Converts a .NET value or a Value to the type. A Value is unwrapped first unless the
            /// type takes the Value, its array, record or object as it is. Returns false when the
            /// value does not convert.
            /// </summary>
            public static bool TryConvert(object input, Type outputType, out object output)
            {
                if (outputType.IsByRef)
                {
                    outputType = outputType.GetElementType();
                }
                if (outputType == typeof(Value))
                {
                    output = ToValue(input);
                    return true;
                }
                if (input is Value value)
                {
                    if (value.m_Object != null && outputType.IsInstanceOfType(value.m_Object))
                    {
                        output = value.m_Object;
                        return true;
                    }
                    input = ToObject(value);
                }
                if (outputType.IsInstanceOfType(input))
                {
                    output = input;
                    return true;
                }
                if (outputType == typeof(LookColor))
                {
                    // A colour, a COLORREF number or colour text.
                    Value colorValue = ToValue(input);
                    output = colorValue.IsColor || colorValue.IsNumberLike || colorValue.IsString ? (object)(LookColor)colorValue : null;
                    return output != null;
                }
                return ixrinia.Objects.Converter.TryConvert(input, outputType, out output);
            }

            /// <summary>
            /// Converts to the .NET type of a property type code: CHAR char, SHORT short, LONG int,
            /// COLOR LookColor, TEXT string, BOOL bool, PTR byte[]. None keeps the value.
            /// </summary>
            public static bool TryConvert(object input, PropertyTypeCode propertyTypeCode, out object output)
            {
                switch (propertyTypeCode)
                {
                    case PropertyTypeCode.CHAR: return TryConvert(input, typeof(char), out output);
                    case PropertyTypeCode.SHORT: return TryConvert(input, typeof(short), out output);
                    case PropertyTypeCode.LONG: return TryConvert(input, typeof(int), out output);
                    case PropertyTypeCode.COLOR: return TryConvert(input, typeof(LookColor), out output);
                    case PropertyTypeCode.TEXT: return TryConvert(input, typeof(string), out output);
                    case PropertyTypeCode.BOOL: return TryConvert(input, typeof(bool), out output);
                    case PropertyTypeCode.PTR: return TryConvert(input, typeof(byte[]), out output);
                    default:
                        output = input is Value value ? ToObject(value) : input;
                        return true;
                }
            }

            /// <summary>
            /// As TryConvert; a value that does not convert is returned unwrapped as it is, and
            /// reflection decides whether it binds (as MethodMetaInfo does with its arguments).
            /// </summary>
            public static object Convert(object input, Type outputType)
            {
                if (TryConvert(input, outputType, out object output))
                {
                    return output;
                }
                return input is Value value ? ToObject(value) : input;
            }

            /// <summary>
            /// The enum member of the value (a number or a member name); a value that names no
            /// member gives the default.
            /// </summary>
            public static TEnum ToEnum<TEnum>(Value value, TEnum defaultValue = default(TEnum)) where TEnum : struct
            {
                if (value.IsNumberLike && !value.IsDateTime)
                {
                    return (TEnum)Enum.ToObject(typeof(TEnum), value.ToInt64());
                }
                if (value.IsString && Enum.TryParse((string)value.m_Object, true, out TEnum result))
                {
                    return result;
                }
                return defaultValue;
            }

            /// <summary>
            /// The .NET type of values of the type code.
            /// </summary>
            public static Type TypeOf(ValueType valueType)
            {
                switch (valueType)
                {
                    case ValueType.Bool: return typeof(bool);
                    case ValueType.Int8: return typeof(sbyte);
                    case ValueType.UInt8: return typeof(byte);
                    case ValueType.Int16: return typeof(short);
                    case ValueType.UInt16: return typeof(ushort);
                    case ValueType.Int32: return typeof(int);
                    case ValueType.UInt32: return typeof(uint);
                    case ValueType.Int64: return typeof(long);
                    case ValueType.UInt64: return typeof(ulong);
                    case ValueType.Double: return typeof(double);
                    case ValueType.Single: return typeof(float);
                    case ValueType.Decimal:
                    case ValueType.Currency: return typeof(decimal);
                    case ValueType.DateTime: return typeof(DateTime);
                    case ValueType.String:
                    case ValueType.WString: return typeof(string);
                    case ValueType.Pointer: return typeof(byte[]);
                    case ValueType.Array: return typeof(object[]);
                    case ValueType.Collection: return typeof(Collection);
                    case ValueType.Record: return typeof(VRecord);
                    case ValueType.Color: return typeof(LookColor);
                    default: return typeof(object);
                }
            }
        }
    }
}
