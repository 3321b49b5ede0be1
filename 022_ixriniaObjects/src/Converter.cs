/*
 * Converts a value to a requested Type and reports success instead of throwing. TryConvert tries
 * its cases in a fixed order: enum targets through TryConvertToEnum, string inputs through
 * TryConvertFromString, one-dimensional arrays element by element with a recursive TryConvert, and
 * last Convert.ChangeType for any IConvertible input. A case that returns false does not end the
 * attempt; control falls to the next case, so a string that TryConvertFromString cannot parse
 * still gets a ChangeType try. No state is kept between calls.
 */
using System;
using System.Linq.Expressions;
using System.Globalization;
namespace ixrinia.Objects
{
    public static class Converter
    {
        /// <summary>
        /// Each helper boxes the parsed number at its exact width, so output holds a short, ushort
        /// and so on rather than an int. On failure output stays null. Out-of-range text such as
        /// "70000" for Int16 fails.
        /// </summary>
        static bool TryParseInt16(string inputString,out object output)
        {
            output = null;
            short n = 0;
            if (short.TryParse(inputString, out n))
            {
                output = n;
                return true;
            }
            return false;
        }
        static bool TryParseUInt16(string inputString,out object output)
        {
            output = null;
            ushort n = 0;
            if (ushort.TryParse(inputString, out n))
            {
                output = n;
                return true;
            }
            return false;
        }
        static bool TryParseInt32(string inputString,out object output)
        {
            output = null;
            int n = 0;
            if (int.TryParse(inputString, out n))
            {
                output = n;
                return true;
            }
            return false;
        }
        static bool TryParseUInt32(string inputString,out object output)
        {
            output = null;
            uint n = 0;
            if (uint.TryParse(inputString, out n))
            {
                output = n;
                return true;
            }
            return false;
        }
        static bool TryParseInt64(string inputString,out object output)
        {
            output = null;
            long n = 0;
            if (long.TryParse(inputString, out n))
            {
                output = n;
                return true;
            }
            return false;
        }
        static bool TryParseUInt64(string inputString, out object output)
        {
            output = null;
            ulong n = 0;
            if (ulong.TryParse(inputString, out n))
            {
                output = n;
                return true;
            }
            return false;
        }
        /// <summary>
        /// On false, output is null. Example: input "5" with target int is handled by
        /// TryConvertFromString and gives a boxed 5. Input 5L with target int reaches ChangeType
        /// and gives 5.
        /// </summary>
        public static bool TryConvert(object input, Type outputType, out object output)
        {
            output = null;
            // Handle enums first since we can convert from string etc
            if (outputType.IsEnum && TryConvertToEnum(input, outputType, ref output))
                return true;
            if (typeof(System.String).IsInstanceOfType(input) && TryConvertFromString(input, outputType, ref output))
                return true;
            if (input != null && input.GetType().IsArray && outputType.IsArray)
            {
                Array args = (Array)input;
                // Only one-dimensional arrays are converted element by element; elements that fail
                // to convert become null, and a null that cannot be stored in the destination
                // element type makes the conversion return false.
                if (args.Rank == 1 && outputType.GetArrayRank() == 1 && outputType.GetElementType() != null)
                {
                    object[] sourceArray = new object[args.Length];
                    args.CopyTo(sourceArray, 0);
                    object[] convertedArray = Array.ConvertAll(sourceArray, arrayItem =>
                    {
                        object outputItem = null;
                        TryConvert(arrayItem, outputType.GetElementType(), out outputItem);
                        return outputItem;
                    });
                    // The destination is typed by the target element type, so string[] {"1","2"}
                    // converted to int[] becomes an int[] holding 1 and 2.
                    Array destinationArray = Array.CreateInstance(outputType.GetElementType(), args.Length);
                    try
                    {
                        Array.Copy(convertedArray, destinationArray, args.Length);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    output = destinationArray;
                    return true;
                }
            }
            // A null input, or one that does not implement IConvertible, stops here with false.
            // This includes arrays the branch above did not handle, such as multidimensional ones.
            if (!CanChangeType(input, outputType))
                return false;
            // Can't convert to a byref?
            if (outputType.IsByRef)
                outputType = outputType.GetElementType();
            try
            {
                // ChangeType uses the current culture, so text such as "1,5" converts to a double
                // differently under different culture settings.
                output = System.Convert.ChangeType(input, outputType, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private static bool TryConvertFromString(object input, Type outputType, ref object output)
        {
            if (typeof(System.String).IsInstanceOfType(input))
            {
                var stringValue = (System.String)input;
                // For a char target, empty text gives '\0'. Text that parses as an integer is
                // taken as a character code, so "65" gives 'A'. Any other text gives its first
                // character, so "xyz" gives 'x'.
                if (outputType == typeof(char))
                {
                    if (String.IsNullOrEmpty(stringValue))
                    {
                        output = '\0';
                        return true;
                    }
                    int iChar = 0;
                    if (Int32.TryParse(stringValue, out iChar))
                    {
                        output = (char)iChar;
                        return true;
                    }
                    output = stringValue[0];
                    return true;
                }
                int n = 0;
                // Numeric text maps to bool by a nonzero test: "0" gives false and "2" gives true.
                // Text such as "True" returns false here, leaving ChangeType in TryConvert to
                // parse it.
                if (outputType == typeof(bool) && Int32.TryParse(stringValue, out n))
                {
                    output = (n != 0);
                    return true;
                }
                // For the six integer types the helper's result is returned directly. Other
                // targets, such as double, return false here and are left to ChangeType.
                if (outputType == typeof(Int16))
                {
                    return TryParseInt16(stringValue,out output);
                }
                if (outputType == typeof(UInt16))
                {
                    return TryParseUInt16(stringValue, out output);
                }
                if (outputType == typeof(Int32))
                {
                    return TryParseInt32(stringValue, out output);
                }
                if (outputType == typeof(UInt32))
                {
                    return TryParseUInt32(stringValue, out output);
                }
                if (outputType == typeof(Int64))
                {
                    return TryParseInt64(stringValue, out output);
                }
                if (outputType == typeof(UInt64))
                {
                    return TryParseUInt64(stringValue, out output);
                }
            }
            return false;
        }
        private static bool TryConvertToEnum(object input, Type outputType, ref object output)
        {
            // Enum.Parse matches names case-insensitively and also accepts numeric text such as
            // "2" as the underlying value. A parse failure returns false rather than throwing.
            if (typeof(String).IsInstanceOfType(input))
            {
                try
                {
                    String strInput = (String)input;
                    output = Enum.Parse(outputType, strInput, true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            if (input != null && input.GetType().IsPrimitive)
            {
                // Only these six integer types become enum values through Enum.ToObject. Other
                // primitives, such as byte or double, return false here and go on to the later
                // steps of TryConvert.
                if (input.GetType() == typeof(Int16) || input.GetType() == typeof(UInt16) || input.GetType() == typeof(Int32) || input.GetType() == typeof(UInt32) || input.GetType() == typeof(Int64) || input.GetType() == typeof(UInt64))
                {
                    try
                    {
                        output = Enum.ToObject(outputType, input);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            return false;
        }
        static bool CanChangeType(object value, Type conversionType)
        {
            // True only when the type is given, the value is non-null and the value implements
            // IConvertible, as Convert.ChangeType needs.
            return !(conversionType == null || value == null || !(value is IConvertible));
        }
    }
}
