/*
 * Provides the inspection functions that scripts can call. Each one receives the argument array
 * but reads only args[0], picks a case by casting that Value's Type to ObjectType, and returns a
 * new Value wrapping a bool. When a case does not apply, the result stays at the false it started
 * with rather than raising an error.
 */
using System;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    public class BuiltinFunctions
    {
        public static Value FncIsEmpty(Value[] args)
        {
            Value result = new(false);

            // Types not listed here, such as numbers, records or errors, fall through and leave
            // the default false.
            switch ((ObjectType)args[0].Type)
            {
                case ObjectType.VNull:
                    {
                        result = new Value(true);
                        break;
                    }

                case ObjectType.VChar:
                case ObjectType.VString:
                    {
                        // The Value is passed where a string is expected, so it goes through a
                        // conversion from Value to string; a char or string that converts to null
                        // or "" counts as empty.
                        if (string.IsNullOrEmpty(args[0]))
                        {
                            result = new Value(true);
                        }

                        break;
                    }

                case ObjectType.VArray:
                    {
                        VArray theArray = (VArray)args[0];
                        // The null test guards the result of the cast; a null array gives false,
                        // and only a non-null array with Count 0 gives true.
                        if (theArray != null && theArray.Count == 0)
                        {
                            result = new Value(true);
                        }

                        break;
                    }
            }

            return result;
        }

        public static Value FncIsError(Value[] args)
        {
            Value result = new(false);

            // Only the type tag is tested; the error's contents are never read.
            if ((ObjectType)args[0].Type == ObjectType.VError)
            {
                result = new Value(true);
            }

            return result;
        }

        public static Value FncIsNull(Value[] args)
        {
            Value result = new(false);

            if ((ObjectType)args[0].Type == ObjectType.VNull)
            {
                result = new Value(true);
            }

            return result;
        }

        public static Value FncIsSpaces(Value[] args)
        {
            // Anything other than VString returns false straight away, so a single whitespace char
            // is not accepted here even though IsEmpty accepts chars.
            if ((ObjectType)args[0].Type != ObjectType.VString)
            {
                return new Value(false);
            }

            string aString = args[0];
            Utilities.StringIterator anIterator = new(aString.ToCharArray());

            // Walks forward from the first character and stops early at the first character that
            // is not whitespace; an empty string skips the loop entirely.
            while (anIterator.IsValid)
            {
                if (!char.IsWhiteSpace(anIterator.Value))
                {
                    break;
                }

                anIterator++;
            }

            // The loop leaves the iterator either past the end (all whitespace, or an empty
            // string) or on the first non-whitespace character, and the iterator's negation is
            // what tells those two states apart.
            return new Value(!anIterator); // !!INVERSION INTENDED
        }
    }
}
