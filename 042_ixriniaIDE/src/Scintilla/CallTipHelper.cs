/*
 * Supplies the script editor's call tips. FindFunctionCall scans a line for the innermost open
 * call and the number of the argument being typed. GetVBScriptFunctions or GetJScriptFunctions
 * turns the call's name into a signature from a fixed table, and SetupCallTip finds that
 * argument's text inside the signature for highlighting. The tables are built once from signature
 * strings, and no instance state is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Scintilla
{
    /// <summary>
    /// Call tips and keywords of the script editor: finds the function call being typed on a
    /// line, looks up the signature of the VBScript or JScript built-in function, and tells which
    /// parameter to highlight.
    /// </summary>
    public class CallTipHelper
    {
        /// <summary>
        /// Keyed by the text before each signature's '(' with a case-insensitive comparer, so "mid"
        /// and "MID" both find "Mid(string, start[, length])"; square brackets mark optional
        /// arguments, which SetupCallTip trims when highlighting.
        /// </summary>
        private static readonly Dictionary<string, string> s_VBScriptFunctions = MakeTable(
            "Abs(number)", "Array(arglist)", "Asc(string)", "Atn(number)", "CBool(expression)", "CByte(expression)",
            "CCur(expression)", "CDate(date)", "CDbl(expression)", "Chr(charcode)", "CInt(expression)", "CLng(expression)",
            "Cos(number)", "CreateObject(servername.typename[, location])", "CSng(expression)", "CStr(expression)",
            "Date()", "DateAdd(interval, number, date)", "DateDiff(interval, date1, date2[, firstdayofweek[, firstweekofyear]])",
            "DatePart(interval, date[, firstdayofweek[, firstweekofyear]])", "DateSerial(year, month, day)", "DateValue(date)",
            "Day(date)", "Escape(charString)", "Eval(expression)", "Exp(number)", "Filter(InputStrings, Value[, Include[, Compare]])",
            "Fix(number)", "FormatCurrency(Expression[, NumDigitsAfterDecimal[, IncludeLeadingDigit[, UseParensForNegativeNumbers[, GroupDigits]]]])",
            "FormatDateTime(Date[, NamedFormat])", "FormatNumber(Expression[, NumDigitsAfterDecimal[, IncludeLeadingDigit[, UseParensForNegativeNumbers[, GroupDigits]]]])",
            "FormatPercent(Expression[, NumDigitsAfterDecimal[, IncludeLeadingDigit[, UseParensForNegativeNumbers[, GroupDigits]]]])",
            "GetLocale()", "GetObject([pathname][, class])", "GetRef(procname)", "Hex(number)", "Hour(time)",
            "InputBox(prompt[, title][, default][, xpos][, ypos][, helpfile, context])", "InStr([start, ]string1, string2[, compare])",
            "InStrRev(string1, string2[, start[, compare]])", "Int(number)", "IsArray(varname)", "IsDate(expression)",
            "IsEmpty(expression)", "IsNull(expression)", "IsNumeric(expression)", "IsObject(expression)", "Join(list[, delimiter])",
            "LBound(arrayname[, dimension])", "LCase(string)", "Left(string, length)", "Len(string)", "LoadPicture(picturename)",
            "Log(number)", "LTrim(string)", "Mid(string, start[, length])", "Minute(time)", "Month(date)", "MonthName(month[, abbreviate])",
            "MsgBox(prompt[, buttons][, title][, helpfile, context])", "Now()", "Oct(number)",
            "Replace(expression, find, replacewith[, start[, count[, compare]]])", "RGB(red, green, blue)", "Right(string, length)",
            "Rnd([number])", "Round(expression[, numdecimalplaces])", "RTrim(string)", "ScriptEngine()", "ScriptEngineBuildVersion()",
            "ScriptEngineMajorVersion()", "ScriptEngineMinorVersion()", "Second(time)", "SetLocale(lcid)", "Sgn(number)", "Sin(number)",
            "Space(number)", "Split(expression[, delimiter[, count[, compare]]])", "Sqr(number)", "StrComp(string1, string2[, compare])",
            "String(number, character)", "StrReverse(string1)", "Tan(number)", "Time()", "Timer()", "TimeSerial(hour, minute, second)",
            "TimeValue(time)", "Trim(string)", "TypeName(varname)", "UBound(arrayname[, dimension])", "UCase(string)",
            "Unescape(charString)", "VarType(varname)", "Weekday(date[, firstdayofweek])",
            "WeekdayName(weekday, abbreviate, firstdayofweek)", "Year(date)");

        /// <summary>
        /// Global functions and Math, String, Array, Number and Date methods share one table keyed
        /// by bare name, so a name such as "replace" maps to a single signature whatever object it
        /// is called on.
        /// </summary>
        private static readonly Dictionary<string, string> s_JScriptFunctions = MakeTable(
            "escape(charString)", "eval(codeString)", "isFinite(number)", "isNaN(numValue)", "parseFloat(numString)",
            "parseInt(numString[, radix])", "unescape(charString)", "encodeURI(URIString)", "decodeURI(URIString)",
            "encodeURIComponent(encodedURIString)", "decodeURIComponent(encodedURIString)",
            "ActiveXObject(servername.typename[, location])", "GetObject([pathname][, class])",
            "abs(number)", "acos(number)", "asin(number)", "atan(number)", "atan2(y, x)", "ceil(number)", "cos(number)",
            "exp(number)", "floor(number)", "log(number)", "max([number1[, number2[. . . [, numberN]]]])",
            "min([number1[, number2[. . . [, numberN]]]])", "pow(base, exponent)", "random()", "round(number)", "sin(number)",
            "sqrt(number)", "tan(number)", "charAt(index)", "charCodeAt(index)", "concat([item1[, item2[, . . . [, itemN]]]])",
            "indexOf(subString[, startIndex])", "lastIndexOf(substring[, startindex])", "match(rgExp)", "replace(rgExp, replaceText)",
            "search(rgExp)", "slice(start[, end])", "split([separator[, limit]])", "substr(start[, length])", "substring(start, end)",
            "toLowerCase()", "toUpperCase()", "join(separator)", "pop()", "push([item1[, item2[, . . . [, itemN]]]])", "reverse()",
            "shift()", "sort(sortFunction)", "splice(start, deleteCount[, item1[, item2[, . . . [, itemN]]]])",
            "unshift([item1[, item2[, . . . [, itemN]]]])", "toFixed([fractionDigits])", "toString([radix])", "getDate()",
            "getDay()", "getFullYear()", "getHours()", "getMinutes()", "getMonth()", "getSeconds()", "getTime()");

        /// <summary>
        /// Lower-case, space-separated words, handed out unchanged by the keyword getters, as is
        /// the JScript list below.
        /// </summary>
        private const string VBScriptKeywords =
            "and as boolean byref byte byval call case class const currency debug dim do double each else elseif empty end " +
            "endif enum eqv erase error event exit explicit false for function get goto if imp implements in integer is let " +
            "like long loop lset me mod new next not nothing null on option optional or paramarray preserve private property " +
            "public raiseevent redim rem resume rset select set single static step stop string sub then to true type typeof " +
            "until variant wend while with xor";

        private const string JScriptKeywords =
            "break case catch class const continue debugger default delete do else enum export extends false finally for " +
            "function if import in instanceof new null return super switch this throw true try typeof var void while with";

        /// <summary>
        /// Finds the call the caret (at the end of the line) is in: the innermost unclosed
        /// parenthesis, or else a VBScript statement call ("MsgBox a, b"). name is the function, e
        /// the index on the line where its name starts and s the number of the argument being
        /// typed (from 0). Text in string literals is skipped.
        /// </summary>
        public bool FindFunctionCall(string line, ref string name, ref int e, ref int s)
        {
            // Null or empty lines report no call and leave all three ref arguments untouched.
            if (string.IsNullOrEmpty(line))
                return false;
            line = line.TrimEnd('\r', '\n');
            // open holds the index of each unclosed '(' and commas, in step with it, the number of
            // commas seen at that depth; topCommas counts commas outside any parentheses, for
            // statement calls.
            var open = new Stack<int>();
            var commas = new Stack<int>();
            int topCommas = 0;
            // Holds the opening quote character while inside a string literal; everything up to
            // the same character is skipped, so commas and parentheses in strings do not count.
            char quote = '\0';
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                    continue;
                }
                switch (c)
                {
                    case '"':
                    case '\'':
                        // Outside parentheses, an apostrophe that IsVBComment takes as a comment
                        // ends the scan by moving i past the end; otherwise, and always inside
                        // parentheses, it opens a single-quoted string.
                        if (c == '\'' && open.Count == 0 && IsVBComment(line, i))
                            i = line.Length;
                        else
                            quote = c;
                        break;
                    case '(':
                        open.Push(i);
                        commas.Push(0);
                        break;
                    case ')':
                        // A ')' with no open '(' leaves the stacks as they are.
                        if (open.Count > 0)
                        {
                            open.Pop();
                            commas.Pop();
                        }
                        break;
                    case ',':
                        if (commas.Count > 0)
                            commas.Push(commas.Pop() + 1);
                        else
                            topCommas++;
                        break;
                }
            }

            int end;
            // The innermost unclosed '(' wins: in "x = Mid(s, Len(a), " the '(' at 14 is closed,
            // so end is 7, just after Mid, and s is 2, from the commas at 9 and 17.
            if (open.Count > 0)
            {
                end = open.Peek();
                s = commas.Peek();
            }
            else
            {
                // A statement call: the first word of the line, followed by a space.
                int start = 0;
                while (start < line.Length && char.IsWhiteSpace(line[start]))
                    start++;
                end = start;
                while (end < line.Length && IsNameChar(line[end]))
                    end++;
                // Needs a non-empty word followed directly by a space: "MsgBox a, b" gives end 6
                // and s 1, while a lone "MsgBox" or "MsgBox," fails.
                if (end == start || end >= line.Length || line[end] != ' ')
                    return false;
                s = topCommas;
            }

            // Walks back over blanks first, so "Mid (" still finds Mid, then over name characters;
            // in the statement case end already sits right after the word.
            int nameEnd = end;
            while (nameEnd > 0 && char.IsWhiteSpace(line[nameEnd - 1]))
                nameEnd--;
            int nameStart = nameEnd;
            while (nameStart > 0 && IsNameChar(line[nameStart - 1]))
                nameStart--;
            // A '(' with no name before it, as in "(a, b", reports no call, though s has already
            // been set.
            if (nameStart == nameEnd)
                return false;
            name = line.Substring(nameStart, nameEnd - nameStart);
            // e is where the name starts: 4 for "x = Mid(s, " and 0 for "MsgBox a".
            e = nameStart;
            return true;
        }

        /// <summary>
        /// The signature of a VBScript built-in function (names are not case sensitive), or an
        /// empty string.
        /// </summary>
        public string GetVBScriptFunctions(string name)
        {
            string signature;
            // The table's comparer ignores case, so any spelling of a name matches; null and
            // unknown names give an empty string.
            return name != null && s_VBScriptFunctions.TryGetValue(name.ToLowerInvariant(), out signature) ? signature : string.Empty;
        }

        /// <summary>
        /// The signature of a JScript built-in function or method (case sensitive), or an empty
        /// string.
        /// </summary>
        public string GetJScriptFunctions(string name)
        {
            string signature;
            // The look-up itself ignores case, so the ordinal StartsWith makes it exact:
            // "parseInt" finds "parseInt(numString[, radix])" but "ParseInt" gets an empty string.
            return name != null && s_JScriptFunctions.TryGetValue(name, out signature) && signature.StartsWith(name, StringComparison.Ordinal) ? signature : string.Empty;
        }

        public string GetVBScriptKeywords() => VBScriptKeywords;

        public string GetJScriptKeywords() => JScriptKeywords;

        /// <summary>
        /// The tip to show for the call and the range (hlt_b to hlt_e) of argument number s in it.
        /// An argument past the last one highlights nothing.
        /// </summary>
        public string SetupCallTip(string name, string defaultMessage, int s, ref int hlt_b, ref int hlt_e)
        {
            hlt_b = 0;
            hlt_e = 0;
            int open = defaultMessage.IndexOf('(');
            int close = defaultMessage.LastIndexOf(')');
            // A message without a '(' followed later by a ')' comes back with the range left at 0
            // to 0.
            if (open < 0 || close <= open)
                return defaultMessage;
            int start = open + 1;
            int argument = 0;
            // Each ',' and the final ')' end one argument; brackets are not tracked, so commas
            // inside optional parts count as well.
            for (int i = start; i <= close; i++)
            {
                if (i == close || defaultMessage[i] == ',')
                {
                    if (argument == s)
                    {
                        int b = start;
                        int e = i;
                        // Leading blanks, '[' and ',' and trailing blanks, ']' and '[' are
                        // trimmed: for "Mid(string, start[, length])" with s 2 the segment 19 to
                        // 27 shrinks to 20..26, "length"; s 1 gives 12..17, "start".
                        while (b < e && (defaultMessage[b] == ' ' || defaultMessage[b] == '[' || defaultMessage[b] == ','))
                            b++;
                        while (e > b && (defaultMessage[e - 1] == ' ' || defaultMessage[e - 1] == ']' || defaultMessage[e - 1] == '['))
                            e--;
                        hlt_b = b;
                        hlt_e = e;
                        break;
                    }
                    argument++;
                    start = i + 1;
                }
            }
            return defaultMessage;
        }

        /// <summary>
        /// Letters, digits and underscore; used both to read a statement word and to walk back over
        /// a call's name.
        /// </summary>
        private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>
        /// In VBScript an apostrophe outside a string starts a comment; JScript strings may use it,
        /// so it counts as a comment only when a double-quoted string could not start there.
        /// </summary>
        private static bool IsVBComment(string line, int index)
        {
            // An apostrophe counts as a comment only when no other apostrophe follows it on the
            // line: in "x = 'a'" the first one opens a string, while in "MsgBox a ' note" it ends
            // the scan.
            return line.IndexOf('\'', index + 1) < 0;
        }

        /// <summary>
        /// Signatures by function name (lower case for VBScript's look-up; JScript checks the exact
        /// case against the signature).
        /// </summary>
        private static Dictionary<string, string> MakeTable(params string[] signatures)
        {
            // The comparer ignores case, and a name that appears twice keeps its first signature;
            // each signature needs a '(' or Substring gets a length of -1 and throws.
            var table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var signature in signatures)
            {
                string name = signature.Substring(0, signature.IndexOf('('));
                if (!table.ContainsKey(name))
                    table.Add(name, signature);
            }
            return table;
        }
    }
}
