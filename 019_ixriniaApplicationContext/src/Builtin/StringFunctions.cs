using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using System;
using System.Text;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.ApplicationContext.Builtin
{
	/// <summary>
	/// Functions that belong to the CMD_CALLFUNC category with
	/// the FUNC_STRING flag.
	/// </summary>
	public class StringFunctions
	{
		/// <summary>
		/// ASC(string) -> integer
		/// Return the ASCII code for the first character of a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Asc(FunctionArguments args)
		{
			// A non-string argument is an error, so a null argument never reaches the empty-string
			// check below.
			if (!args[0].IsString)
			{
				return Value.MakeError();
			}
			string value = (string)args[0];
			// An empty string has no first character, so it yields an error instead of a code;
			// only the first character is read, so "AB" and "A" give the same result.
			return (!string.IsNullOrEmpty(value)) ? Value.From(value[0]) : Value.MakeError();
		}

		/// <summary>
		/// CHR(integer) -> string
		/// Return the ASCII character corresponding to a number.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Chr(FunctionArguments args)
		{
			// A null argument is treated as code zero, which returns the empty string below rather
			// than an error.
			if (args[0].IsNull)
			{
				args[0] = Value.From(0);
			}
			else
			{
				if ((ValueType)args[0].Type != ValueType.Integer)
				{
					return Value.MakeError();
				}
			}

			// The integer is cast straight to a char, so only its low 16 bits are kept; a value
			// above 65535 wraps instead of failing.
			char charcode = (char)args[0];

			// Code zero gives an empty string rather than a one-character string holding a null
			// character.
			return ((charcode == 0x00) ? Value.From("") : Value.From(StringHelper.PadStringWithSpaces(new string(charcode, 1), 1)));
		}

		/// <summary>
		/// CSET(string, integer) -> string
		/// Return a centered string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value CSet(FunctionArguments args)
		{
			if (!args[0].IsString && !args[0].IsNull)
			{
				return Value.MakeError();
			}

			if (!args[1].IsInteger)
			{
				return Value.MakeError();
			}

			int length = (int)args[1];
			if (length < 0)
			{
				return Value.MakeError();
			}

			// This initial empty value is only kept when the target is empty.
			string result = string.Empty;

			// Leading spaces are dropped before centring, so " ab" and "ab" centre the same way.
			string target = (args[0].IsNull) ? string.Empty : StringHelper.SkipSpaces((string)args[0]);
			if (!string.IsNullOrEmpty(target))
			{
				result = target.Substring(0, Math.Min(length, target.Length));
			}

			result = StringHelper.Trim(result, ' ');

			// The offset is taken from the full target length, not the truncated result; for "abc"
			// in width 7 the offset is (7 - 3) / 2 = 2, giving "  abc  ".
			int offset = (length - target.Length) / 2;
			if (offset > 0)
			{
				result = new string(' ', offset) + result;
				// The right padding is at least the left offset, so with an odd leftover the
				// result can be one space longer than the requested length.
				result = result + new string(' ', Math.Max(length - result.Length, offset));
			}

			return Value.From(result);
		}

		/// <summary>
		/// FORMAT(double, string) -> string
		/// Returns a formatted number.
		/// </summary>
		/// <param name="runtimeEnvironment">Runtime environment.</param>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Format(IRuntimeEnvironment runtimeEnvironment, FunctionArguments args)
		{
			if (!args[0].IsNumeric)
			{
				return Value.MakeError();
			}

			if (!args[1].IsString && !args[1].IsNull)
			{
				return Value.MakeError();
			}

			// Separators are taken from the active form when one exists, so the same number can
			// format differently on different forms.
			string decimalSymbol;
			string digitGroupingSymbol;
			Value currentForm;
			if (runtimeEnvironment.TryCalculateText("App.ActiveForm", out currentForm)
				&& currentForm.IsObject
				&& Value.Converter.ToObject(currentForm) is IScreen)
			{
				IScreen screen = (IScreen)Value.Converter.ToObject(currentForm);
				decimalSymbol = screen.DecimalSymbol;
				digitGroupingSymbol = screen.DigitGroupingSymbol;
			}
			else
			{
				// Without an active form, the user's default locale supplies the decimal and
				// grouping symbols.
				RegionInfo regionInfo = new RegionInfo(Locale.UserDefaultLCID);

				decimalSymbol = regionInfo.Decimal;
				digitGroupingSymbol = regionInfo.Thousand;
			}

			double value = (double)args[0];
			string pictureFormat = (string)args[1];
			// The null check runs after the cast, so the cast must tolerate a null value; an empty
			// picture format is then passed on.
			if (args[1].IsNull)
			{
				pictureFormat = string.Empty;
			}

			string outputString;
			// The formatter is given a 256-character limit, and any failure it reports becomes an
			// error value.
			if (!NumberFormatter.Format(pictureFormat, value, out outputString, 256, decimalSymbol, digitGroupingSymbol, false))
			{
				return Value.MakeError();
			}

			return Value.From(outputString);
		}

		/// <summary>
		/// INSTR(integer, string, string, boolean) -> integer
		/// Searches a substring within a parent string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value InStr(FunctionArguments args)
		{
			if (!args[0].IsNumeric && !args[0].IsNull)
			{
				return Value.MakeError();
			}

			// The script position is one-based, so 1 means the first character and 0 or a null
			// start is an error.
			int startPosition = (int)args[0] - 1;
			if (startPosition < 0)
			{
				return Value.MakeError();
			}

			if (!args[1].IsString || !args[2].IsString)
			{
				return Value.MakeError();
			}

			// The cast happens before the null and type checks, so it must not throw for a null or
			// non-boolean value.
			bool ignoreCase = (bool)args[3];
			if (args[3].IsNull)
			{
				ignoreCase = false;
			}
			else
			{
				if ((ValueType)args[3].Type != ValueType.Boolean)
				{
					return Value.MakeError();
				}
			}

			string parentString = (string)args[1];
			string childString = (string)args[2];

			int length = parentString.Length;
			// A start past the end of the parent string returns 0 (not found) rather than an
			// error.
			if (startPosition >= length)
			{
				return Value.From(0);
			}

			if (ignoreCase)
			{
				// Both strings are lowered with the current culture before the ordinal search,
				// which makes the search case-insensitive.
				parentString = parentString.ToLower();
				childString = childString.ToLower();
			}

			int pos = parentString.Substring(startPosition).IndexOf(childString, StringComparison.Ordinal);
			// The match position is relative to the substring, so the start offset is added back
			// to give the one-based position in the whole string.
			return (((pos < 0) ? Value.From(0) : Value.From((long)(pos + startPosition + 1))));
		}

		/// <summary>
		/// LCASE(string) -> string
		/// Returns the lowercase representation of a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value LCase(FunctionArguments args)
		{
			if (args[0].IsNull)
			{
				return default(Value);
			}
			if (!args[0].IsString)
			{
				return Value.MakeError();
			}
			return Value.From(((string)args[0]).ToLower());
		}

		/// <summary>
		/// LEFT(string1, integer) -> string2
		/// Returns a substring from the beginning of a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Left(FunctionArguments args)
		{
			int n = 0;
			Value @result = Value.From(string.Empty);

			if (args[0].IsNull)
			{
				return default(Value);
			}

			if (!args[0].IsString)
			{
				@result = Value.MakeError();
				return @result;
			}

			if (!args[1].IsInteger)
			{
				@result = Value.MakeError();
			}
			else
			{
				int length = ((string)args[0]).Length;
				// The requested count is capped at the string length, so LEFT("abc", 10) returns
				// "abc"; a negative count stays negative and gives an error.
				n = Math.Min((int)args[1], length);
				if (n < 0)
				{
					@result = Value.MakeError();
				}
			}

			if (@result.IsString)
			{
				// The result is padded to exactly n characters, so the capped count decides the
				// final length.
				@result = Value.From(StringHelper.PadStringWithSpaces((string)args[0], n));
			}

			return @result;
		}

		/// <summary>
		/// LEN(string) -> integer
		/// Returns the length of a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Len(FunctionArguments args)
		{
			Value result;

			// A null string has length 0 rather than returning a null value.
			if (args[0].IsNull)
			{
				result = Value.From(0);
			}
			else
			{
				if (!args[0].IsString)
				{
					result = Value.MakeError();
					return result;
				}
				result = Value.From(((string)args[0]).Length);
			}

			return result;
		}

		/// <summary>
		/// LSET(string1, integer) -> string3
		/// Returns a left-justified string of a specific length.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value LSet(FunctionArguments args)
		{
			if (!args[0].IsString && !args[0].IsNull)
			{
				return Value.MakeError();
			}

			if (!args[1].IsInteger)
			{
				return Value.MakeError();
			}

			int length = (int)args[1];
			if (length < 0)
			{
				return Value.MakeError();
			}

			string result = string.Empty;

			string target = (args[0].IsNull) ? string.Empty : StringHelper.SkipSpaces((string)args[0]);
			if (!string.IsNullOrEmpty(target))
			{
				result = target.Substring(0, Math.Min(length, target.Length));
			}

			result = StringHelper.Trim(result, ' ');

			// Truncation to the requested length above keeps this pad count at zero or more; a
			// shorter string is padded on the right with spaces.
			result = result + new string(' ', length - result.Length);

			return Value.From(result);
		}

		/// <summary>
		/// LTRIM(string) -> string
		/// Returns a string with spaces removed from the left side.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value LTrim(FunctionArguments args)
		{
			Value @result = Value.From(string.Empty);

			// A null string still has its trim argument validated, but the result stays the
			// default value because it is no longer a string.
			if (args[0].IsNull)
			{
				@result = default(Value);
			}
			else if (!args[0].IsString)
			{
				return Value.MakeError();
			}

			char trimChar;
			if (args[1].IsNull)
			{
				trimChar = ' ';
			}
			else
			{
				if (!args[1].IsString)
				{
					return Value.MakeError();
				}

				string value = (string)args[1];
				// Only the first character of the trim argument is used, and an empty argument
				// falls back to a space.
				trimChar = (!string.IsNullOrEmpty(value)) ? value[0] : ' ';
			}
			if (@result.IsString)
			{
				@result = Value.From(StringHelper.TrimLeading((string)args[0], trimChar));
			}

			return @result;
		}

		/// <summary>
		/// MID(string1, start, count) -> string2
		/// Returns a substring from inside a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Mid(FunctionArguments args)
		{
			int n = 0;
			Value @result = Value.From(string.Empty);

			if (args[0].IsNull)
			{
				return default(Value);
			}

			if (!args[0].IsString)
			{
				@result = Value.MakeError();
				return @result;
			}
			int length = ((string)args[0]).Length;

			if (!args[1].IsInteger)
			{
				@result = Value.MakeError();
			}
			else
			{
				// The script start is one-based; a start past the end is capped to the length,
				// which yields an empty result.
				n = Math.Min((int)args[1] - 1, length);
				if (n < 0)
				{
					@result = Value.MakeError();
				}
			}

			if (!args[2].IsInteger)
			{
				if (!args[2].IsNull)
				{
					@result = Value.MakeError();
					return @result;
				}
			}
			// The count is cast before the null check, so a null count must cast without throwing;
			// it is then replaced by the rest of the string.
			int count = (int)args[2];
			if (args[2].IsNull)
			{
				count = length - n;
			}

			// The count is capped at the characters left after the start; MID("abcdef", 3, 10)
			// gives "cdef".
			count = Math.Min(count, length - n);

			if (@result.IsString)
			{
				@result = Value.From(StringHelper.PadStringWithSpaces(((string)args[0]).Substring(n), count));
			}

			return @result;
		}

		/// <summary>
		/// REPLACE(string1, string2, string3) -> string4
		/// Returns a string with a substring replaced by a
		/// different substring.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		public static Value Replace(FunctionArguments args)
		{
			Value @result = Value.From(string.Empty);

			if (args[0].IsNull)
			{
				@result = default(Value);
			}
			else if (!args[0].IsString)
			{
				return Value.MakeError();
			}

			if (!args[1].IsString && !args[1].IsNull)
			{
				return Value.MakeError();
			}

			if (!args[2].IsString && !args[2].IsNull)
			{
				return Value.MakeError();
			}

			string childString = (string)args[1];
			string replaceString = (string)args[2];

			// A null search string returns the input unchanged, or the default value when the
			// input itself is null.
			if (args[1].IsNull)
			{
				return @result;
			}

			if (args[2].IsNull)
			{
				replaceString = "";
			}

			// An empty search string would match at every position and loop forever, so it is
			// returned unchanged.
			if (string.IsNullOrEmpty(childString))
			{
				return @result;
			}

			string parentString = (string)args[0];
			int pos = parentString.IndexOf(childString, StringComparison.Ordinal);
			while (pos >= 0)
			{
				string left = parentString.Substring(0, pos);
				string right = parentString.Substring(pos + childString.Length);
				parentString = left + replaceString + right;
				// The search resumes after the inserted text, so a replacement that contains the
				// search string is not replaced again; "aa" with "a" replaced by "aa" gives
				// "aaaa".
				pos = parentString.IndexOf(childString, pos + replaceString.Length, StringComparison.Ordinal);
			}

			@result = Value.From(parentString);
			return @result;
		}

		/// <summary>
		/// RIGHT(string1, integer) -> string2
		/// Returns a substring from the end of a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Right(FunctionArguments args)
		{
			Value @result = Value.From(string.Empty);

			if (args[0].IsNull)
			{
				return default(Value);
			}
			if (!args[0].IsString)
			{
				@result = Value.MakeError();
				return @result;
			}
			int length = ((string)args[0]).Length;

			if (!args[1].IsInteger)
			{
				@result = Value.MakeError();
				return @result;
			}
			int n = (int)args[1];
			n = Math.Min(n, length);
			if (n < 0)
			{
				@result = Value.MakeError();
			}

			if (@result.IsString)
			{
				// Start and length are recomputed and clamped so the substring never goes past
				// either end; RIGHT("abcdef", 2) starts at index 4 and gives "ef".
				int start = Math.Max(0, length - n);
				n = Math.Max(0, length - start);
				@result = Value.From(StringHelper.PadStringWithSpaces(((string)args[0]).Substring(start), n));
			}

			return @result;
		}

		/// <summary>
		/// RSET(string1, integer) -> string3
		/// Returns a right-justified string of a specific length.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value RSet(FunctionArguments args)
		{
			if (!args[0].IsString && !args[0].IsNull)
			{
				return Value.MakeError();
			}

			if (!args[1].IsInteger)
			{
				return Value.MakeError();
			}

			int length = (int)args[1];
			if (length < 0)
			{
				return Value.MakeError();
			}

			string result = string.Empty;

			string target = (args[0].IsNull) ? string.Empty : StringHelper.SkipSpaces((string)args[0]);
			// An over-long value keeps its rightmost characters; "abcdef" in width 3 becomes
			// "def".
			if (target.Length > length)
			{
				target = target.Substring(target.Length - length);
			}
			result = target.Substring(0, Math.Min(length, target.Length));

			result = StringHelper.Trim(result, ' ');

			// The result is padded on the left to the full width; after the trim, trailing spaces
			// of the input become leading padding.
			int numpad = length - result.Length;
			if (numpad != 0)
			{
				result = new string(' ', numpad) + result;
			}

			return Value.From(result);
		}

		/// <summary>
		/// RTRIM(string) -> string
		/// Returns a string with spaces removed from the right side.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value RTrim(FunctionArguments args)
		{
			// Unlike LTRIM, a bad argument here only marks the result as an error and processing
			// continues, but the error is still what is returned.
			char trimChar = '\0';
			Value @result = Value.From(string.Empty);

			if (args[0].IsNull)
			{
				@result = default(Value);
			}
			else if (!args[0].IsString)
			{
				@result = Value.MakeError();
			}

			if (args[1].IsNull)
			{
				trimChar = ' ';
			}
			else if (!args[1].IsString)
			{
				@result = Value.MakeError();
			}
			else
			{
				string value = (string)args[1];
				trimChar = (!string.IsNullOrEmpty(value)) ? value[0] : ' ';
			}
			if (@result.IsString)
			{
				@result = Value.From(StringHelper.TrimTrailing((string)args[0], trimChar));
			}

			return @result;
		}

		/// <summary>
		/// SPACE(integer) -> string
		/// Returns a string of spaces of a specified length.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Space(FunctionArguments args)
		{
			if (!args[0].IsInteger)
			{
				return Value.MakeError();
			}
			else
			{
				int n = (int)args[0];

				if (n < 0)
				{
					return Value.MakeError();
				}

				// n = 0 gives an empty string; a negative count was already rejected.
				return Value.From(StringHelper.PadStringWithSpaces(string.Empty, n));
			}
		}

		/// <summary>
		/// STRING(integer, string) -> string
		/// Returns a string which concatenates a substring
		/// a specified number of times.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value String(FunctionArguments args)
		{
			Value @result = Value.From(string.Empty);

			if (!args[0].IsInteger)
			{
				return Value.MakeError();
			}

			int n = (int)args[0];
			if (n < 0)
			{
				return Value.MakeError();
			}

			if (args[1].IsNull)
			{
				args[1] = Value.From(string.Empty);
			}
			else
			{
				if (!args[1].IsString)
				{
					return Value.MakeError();
				}
				// An empty repeat string gives an empty result no matter how large the count is.
				if (string.IsNullOrEmpty((string)args[1]))
				{
					return @result;
				}
			}

			if (@result.IsString)
			{
				if (n > 0)
				{
					string childString = (string)args[1];
					if (string.IsNullOrEmpty(childString))
					{
						return @result;
					}

					string parentString = string.Empty;
					int childLength = childString.Length;
					int pos = 0;
					// The count is a character length, not a repeat count; STRING(5, "ab") builds
					// "ab" + "ab" + "a" = "ababa".
					while (pos < n)
					{
						parentString += childString.Substring(0, Math.Min(n - pos, childLength));
						pos += childLength;
					}
					// The text is padded or trimmed to exactly n characters.
					parentString = StringHelper.PadStringWithSpaces(parentString, n);
					@result = Value.From(parentString);
				}
			}

			return @result;
		}

		/// <summary>
		/// TCASE(string1) -> string2
		/// Returns a string with the first character of each word capitalized.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value TCase(FunctionArguments args)
		{

			Value @result;

			if (args[0].IsNull)
			{
				@result = default(Value);
			}
			else
			{
				if (!args[0].IsString)
				{
					@result = Value.MakeError();
					return @result;
				}

				string value = (string)args[0];
				StringBuilder newValue = new StringBuilder();
				int pos = 0;
				while (pos < value.Length)
				{
					// Runs of spaces are copied unchanged and each word between them is
					// capitalized, so the original spacing is kept.
					int p = StringHelper.IndexNotOf(value, ' ', pos);
					if (p < 0)
					{
						newValue.Append(value.Substring(pos));
						break;
					}
					if (p > pos)
					{
						newValue.Append(value.Substring(pos, p - pos));
						pos = p;
						continue;
					}
					else
					{
						// A word runs until the next space or the end of the string.
						int q = value.IndexOf(' ', pos);
						if (q < 0)
						{
							q = value.Length;
						}
						newValue.Append(StringHelper.Capitalize(value.Substring(pos, q - pos), -1));
						pos = q;
						continue;
					}
				}
				@result = Value.From(newValue.ToString());
			}

			return @result;
		}

		/// <summary>
		/// TRIM(string [, set]) -> string
		/// Returns a string with spaces removed from the left and right sides.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Trim(FunctionArguments args)
		{
			char trimChar;
			Value @result = Value.From(string.Empty);

			if (args[0].IsNull)
			{
				@result = default(Value);
			}
			else if (!args[0].IsString)
			{
				@result = Value.MakeError();
				return @result;
			}

			// Only an Empty type selects the default space; a null of another type goes to the
			// type check and can give an error.
			if ((ValueType)args[1].Type == ValueType.Empty)
			{
				trimChar = ' ';
			}
			else
			{
				if ((ValueType)args[1].Type != ValueType.String)
				{
					@result = Value.MakeError();
					return @result;
				}
				string value = (string)args[1];
				trimChar = (!string.IsNullOrEmpty(value)) ? value[0] : ' ';
			}
			if (@result.IsString)
			{
				// The same single trim character is removed from both ends, leading first, then
				// trailing.
				@result = Value.From(StringHelper.TrimTrailing(StringHelper.TrimLeading((string)args[0], trimChar), trimChar));
			}

			return @result;
		}

		/// <summary>
		/// UCASE(string) -> string
		/// Returns the uppercase representation of a string.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value UCase(FunctionArguments args)
		{

			Value result;

			if (args[0].IsNull)
			{
				result = default(Value);
			}
			else
			{
				if (!args[0].IsString)
				{
					result = Value.MakeError();
					return result;
				}
				result = Value.From(((string)args[0]).ToUpper());
			}
			return result;
		}
	}
}
