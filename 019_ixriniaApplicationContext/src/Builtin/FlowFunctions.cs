/*
 * Built-in flow functions that pick one of their arguments by index or by condition, plus three
 * helpers that walk a "key=value;key=value" data string. Choose, IIf and Switch hand back an
 * argument Value as it is, so its type is kept, and In compares the first argument with the rest.
 * Description, Lookup and Value each scan the data string in args[1] pair by pair with a
 * StringIterator. For each pair they find '=' and then ';', and stop after a pair that lacks
 * either mark. A miss gives an error Value.
 */
using System;
using ixrinia.Objects;
using ixrinia.Utilities;
namespace ixrinia.ApplicationContext.Builtin
{
    /// <summary>
    /// Provides control flow functions for the expression evaluator including conditional operations and selection.
    /// </summary>
    public class FlowFunctions
    {
        // Choose function (CHOOSE)
        /// <summary>
        /// Returns specific value from list based on index value.
        /// </summary>
        /// <param name="args">Arguments containing index and values</param>
        /// <returns>Selected value or empty value if index invalid</returns>
        public static ixrinia.Objects.Value Choose(FunctionArguments args)
        {
            Value result = new Value();

            // Check inputs
            if (!args[0].IsInteger)
            {
                return result;
            }
            int lLook = (int)args[0];
            // Index 0 would select the index argument itself, so valid indexes run from 1 to
            // Count-1. For Choose(2, "a", "b", "c"), args[2] is "b". Out-of-range indexes give the
            // default-constructed Value made above.
            if (lLook < 1 || lLook >= args.Count)
            {
                return result;
            }

            return args[lLook];
        }

        // Description function (DESC)
        public static ixrinia.Objects.Value Description(FunctionArguments args)
        {
            // Pair positions are counted from 1, and args[0] chooses which pair's value is
            // returned.
            int iIndex = 1;
            string pData = (string)args[1];

            StringIterator pLook = new StringIterator(pData.ToCharArray());

            while (pLook)
            {
                int iValueLen = 0;
                StringIterator pEnd = default(StringIterator);

                // Get start of value
                StringIterator pStart = pLook.Find('=');
                if (pStart)
                {
                    pStart++;
                }

                // Get end of value
                if (pStart)
                {
                    pEnd = pStart.Find(';');
                    if (pEnd)
                    {
                        iValueLen = (int)(pEnd - pStart);
                    }
                    else
                    {
                        iValueLen = pStart.Length;
                    }
                }

                // Check for match and return match
                if ((long)args[0] == iIndex)
                {
                    if (!pStart.IsValid)
                    {
                        return Objects.Value.MakeError();
                    }

                    // The text from just past '=' is passed along with iValueLen, the length up to
                    // the next ';'. Tracing "A=1;B=2" with index 2: the first pair has length 1
                    // and no match, so pLook moves past ';' to "B=2". The second pair has no ';',
                    // so its length is all remaining text, and it returns "2".
                    return Objects.Value.From(StringHelper.PadStringWithSpaces((string)pStart, iValueLen));
                }

                // A pair without '=' or without a trailing ';' is the last one that can be read,
                // so the scan ends after checking it.
                if ((!pStart) || (!pEnd))
                {
                    break;
                }

                // Pre-increment steps past the ';' so the next pair starts at its key.
                pLook = ++pEnd;
                iIndex++;
            }

            return Objects.Value.MakeError();
        }

        // IIf function
        public static ixrinia.Objects.Value IIf(FunctionArguments args)
        {
            // The condition must be numeric. It is then converted to bool to choose between
            // args[1] and args[2].
            if (!args[0].IsNumeric)
            {
                return Objects.Value.MakeError();
            }

            if ((bool)args[0])
            {
                return args[1];
            }
            return args[2];

        }

        // In function
        public static ixrinia.Objects.Value In(FunctionArguments args)
        {
            // An error in the first argument is passed on as an error instead of being compared.
            if (args[0].Type == ixrinia.Objects.Value.vType.Error)
            {
                return Objects.Value.MakeError();
            }

            Value result = Objects.Value.From(false);
            // Scans args[1..Count-1] with Value's == operator and stops at the first equal one.
            // With no candidates the result stays false.
            for (int i = 1; i < args.Count; i++)
            {
                if (args[0] == args[i])
                {
                    result = Objects.Value.From(true);
                    break;
                }
            }

            return result;
        }

        // Lookup function
        public static ixrinia.Objects.Value Lookup(FunctionArguments args)
        {
            // args[0] is the key to find and args[1] the data string. The first pair whose key
            // text equals args[0] gives its value.
            string pTest = (string)args[0];
            string pData = (string)args[1];

            StringIterator pLook = new StringIterator(pData.ToCharArray());

            while (pLook)
            {
                int iDescLen = 0;
                int iValueLen = 0;
                StringIterator pEnd = default(StringIterator);

                // Get start of value
                StringIterator pStart = pLook.Find('=');
                if (pStart)
                {
                    // Key length is the distance from the pair start to '='. A pair without '='
                    // counts all of its remaining text as its key.
                    iDescLen = (int)(pStart - pLook);
                    pStart++;
                }
                else
                {
                    iDescLen = pLook.Length;
                }

                // Get end of value
                if (pStart)
                {
                    pEnd = pStart.Find(';');
                    if (pEnd)
                    {
                        iValueLen = (int)(pEnd - pStart);
                    }
                    else
                    {
                        iValueLen = pStart.Length;
                    }
                }

                // Check for match and return match
                if (pTest.Length == iDescLen)
                {
                    // Lengths are compared first, so this Substring never asks for more characters
                    // than the key has. String.Compare then checks the text itself.
                    string pDesc = (string)pLook;
                    pDesc = pDesc.Substring(0, iDescLen);
                    if (String.Compare(pTest, pDesc) == 0)
                    {
                        return Objects.Value.From(StringHelper.PadStringWithSpaces((string)pStart, iValueLen));
                    }
                }

                if ((!pStart) || (!pEnd))
                {
                    break;
                }
                pLook = ++pEnd;
            }

            return Objects.Value.MakeError();
        }

        // Value function
        public static ixrinia.Objects.Value Value(FunctionArguments args)
        {
            // Returns the key, not the value, of the args[0]-th pair, counted from 1. For
            // "A=1;B=2" with index 2, the result is built from the text at "B" with length 1.
            string pData = (string)args[1];
            StringIterator pLook = new StringIterator(pData.ToCharArray());
            int iIndex = 1;

            while (pLook)
            {
                int iDescLen = 0;
                StringIterator pEnd = default(StringIterator);

                // Get start of value
                StringIterator pStart = pLook.Find('=');
                if (pStart)
                {
                    iDescLen = (int)(pStart - pLook);
                    pStart++;
                }
                else
                {
                    iDescLen = pLook.Length;
                }

                // Get end of value
                if (pStart)
                {
                    // The ';' position is needed only to move on to the next pair; no value length
                    // is taken here.
                    pEnd = pStart.Find(';');
                }

                // Check for match and return match
                if ((int)args[0] == iIndex)
                {
                    return Objects.Value.From(StringHelper.PadStringWithSpaces((string)pLook, iDescLen));
                }

                if ((!pStart) || (!pEnd))
                {
                    break;
                }
                pLook = ++pEnd;
                iIndex++;
            }

            return Objects.Value.MakeError();
        }

        // Switch function
        public static ixrinia.Objects.Value Switch(FunctionArguments args)
        {
            // Arguments are read as condition/result pairs. Switch(0, "a", 1, "b") skips the first
            // pair and returns "b".
            for (int i = 0; i < args.Count; i += 2)
            {
                // An odd count leaves a final condition with no result. That yields an error only
                // if no earlier condition was true.
                if ((i + 1) >= args.Count)
                {
                    return Objects.Value.MakeError();
                }
                Value arg = args[i];
                // A non-numeric condition stops the scan with an error, even when a later pair
                // would match.
                if (!arg.IsNumeric)
                {
                    return Objects.Value.MakeError();
                }

                if ((bool)args[i])
                {
                    return args[i + 1];
                }
            }
            // When no condition is true, the default-constructed Value is returned rather than an
            // error.
            return new Value();
        }

    }
}
