/*
 * Tokenizes, checks and evaluates text expressions through a recursive-descent chain. The chain
 * runs from ParseExpression down through the logical, comparison and arithmetic levels to
 * parentheses and primitives: numbers, strings, builtin constants and functions, global or default
 * objects with their members and methods, and variables with arrays and records. The static entry
 * points CalculateExpression, CalculateText, CalculateLValue and CheckExpression each build a
 * Parser with a fixed set of options, read the first token and run one parse. Parse steps share
 * the current Token, its text in m_TokenCharArray, the running Value and LValue, and an error slot
 * that, once set, makes every later step return false. Speculative readings run inside
 * ScopeParserState so a failed guess rewinds; ParsePutBack undoes only the last ParseToken. With
 * evaluation off, operators are parsed without being computed and are respaced in the expression
 * buffer, though subscripts are still evaluated.
 */
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using DateTime = System.DateTime;

namespace ixrinia.Runtime
{
	public partial class Parser : ParserState
	{
		private const char CHR_NULL = '\0';

		private const char CHR_QUOTE = '\"';

		private const char CHR_CR = '\r';

		private const char CHR_NL = '\n';

		private const char CHR_TAB = '\t';

		private const char CHR_SPACE = ' ';

		/// <summary>
		/// Access codes passed as the first argument of m_ParserHook. The calls below pass the
		/// matching literals: 1 or 2 to read or assign a variable, 3 for an object, and 4 or 5 to
		/// read or assign a property.
		/// </summary>
		private const int VAR_ACCESSED = 1;

		private const int VAR_ASSIGNED = 2;

		private const int OBJ_ACCESSED = 3;

		private const int PRP_ACCESSED = 4;

		private const int PRP_ASSIGNED = 5;

		/// <summary>
		/// The token buffer and the smallest expression buffer hold this many characters plus a
		/// terminating NUL, the 4096 and 4097 used in the constructor and ScopeParserState.
		/// </summary>
		private const int MAXEXPRESSIONLEN = 4096;

		/// <summary>
		/// Truth values of the operators: comparisons yield -1 for true and 0 for false, and Not
		/// flips all bits, so Not -1 is 0.
		/// </summary>
		private const int MACRO_TRUE = -1;

		private const int MACRO_FALSE = 0;

		/// <summary>
		/// Permission callback consulted before each variable, object or property access; a false
		/// return fails the parse with PE_3021. It starts as NullParserHook and is replaced by the
		/// static entry points.
		/// </summary>
		private ParserHookHandler m_ParserHook;

		/// <summary>
		/// Not readonly because ParseExpression temporarily forces evaluation on, and assignment
		/// off, for subscript expressions and then restores both.
		/// </summary>
		private EvaluateExpressionOptions m_EvaluateExpressionOption;

		private AssignExpressionOptions m_AssignExpressionOption;

		/// <summary>
		/// When enabled, an undefined variable reads as an empty string, or as an error value when
		/// indexed or dotted, instead of failing with PE_3022 or PE_3015.
		/// </summary>
		private readonly EvaluatingForPropertyOptions m_EvaluatingForProperty;

		/// <summary>
		/// When enabled, an object that ends a member chain is replaced by its default property's
		/// value, and the LValue names that property.
		/// </summary>
		private readonly EvaluateDefaultProperties m_EvaluateDefaultProperties;

		private readonly AutoVariableOptions m_AutoVariableOption;

		/// <summary>
		/// NUL-terminated copy of the expression that m_ExprIterator walks. In check mode
		/// FormatToken inserts and removes spaces in it, and CheckExpression returns the result.
		/// </summary>
		private readonly char[] m_ExprCharArray;

		/// <summary>
		/// NUL-terminated text of the current token, written through m_TokenIterator by the
		/// scanners and read through TokenText.
		/// </summary>
		private readonly char[] m_TokenCharArray;

		/// <summary>
		/// Snapshots pushed and popped by ScopeParserState; only the top one is ever copied back.
		/// </summary>
		private readonly Stack<ParserState> m_ParserStack;

		/// <summary>
		/// Reads up to the first NUL, so the buffer must stay terminated after every write.
		/// </summary>
		public string TokenText => FromCharArray(m_TokenCharArray);

		/// <summary>
		/// Default hook: grants every access regardless of code and names.
		/// </summary>
		public static bool NullParserHook(int iCode, string pszName, string pszProp)
		{
			return true;
		}

		/// <summary>
		/// Returns the characters before the first NUL. An array with no NUL throws
		/// ArgumentOutOfRangeException rather than returning the whole array.
		/// </summary>
		private static string FromCharArray(char[] charArray)
		{
			int c = 0;
			for (c = 0; c < charArray.Length && charArray[c] != 0; c++)
			{
			}
			if (c == charArray.Length)
			{
				throw new ArgumentOutOfRangeException();
			}
			return new string(charArray, 0, c);
		}

		/// <summary>
		/// Copies text and appends a NUL. The array must be at least one longer than the text, or
		/// Array.Copy or the terminator write throws.
		/// </summary>
		private static void CopyStringToCharArray(char[] theArray, string text)
		{
			char[] array = text.ToCharArray();
			Array.Copy(array, theArray, array.Length);
			theArray[array.Length] = '\0';
		}

		/// <summary>
		/// Logs the exit and result of a parse step at trace level and returns the result
		/// unchanged, so it can wrap any return value.
		/// </summary>
		private static bool ParserReturn(bool result, [CallerMemberName] string functionName = "")
		{
			DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "{0} Exiting, rc={1}", functionName, result);
			return result;
		}

		private static void ParserTrace(string expression, [CallerMemberName] string functionName = "")
		{
			DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "{0}: Entering, pe=\"{1}\"", functionName, expression);
		}

		/// <summary>
		/// Logs entry to a parse step together with the unparsed rest of the expression.
		/// </summary>
		private void PARSER_TRACE([CallerMemberName] string functionName = "")
		{
			ParserTrace(m_ExprIterator.ToString(), functionName);
		}

		private static bool PARSER_RETURN(bool result, [CallerMemberName] string functionName = "")
		{
			return ParserReturn(result, functionName);
		}

		/// <summary>
		/// Records the error through ParseError, which always returns false; only the first error
		/// of a parse is kept.
		/// </summary>
		private static bool PARSER_FAIL(Parser parser, ParserErrors errorCode)
		{
			return parser.ParseError(errorCode);
		}

		/// <summary>
		/// Resolves text such as a variable, array element, record field or object property to an
		/// assignable LValue. Evaluation and assignment are both on, so a missing variable can be
		/// created when auto-define is set. The first token must be an identifier that is not a
		/// builtin constant; objects are tried before variables, and any token after the target
		/// gives PE_3005.
		/// </summary>
		public static ParserResult<LValue> CalculateLValue(IParserEnvironment parserEnvironment, string expression, CalculateLValueOptions options = default(CalculateLValueOptions))
		{
			Parser parser = new Parser(parserEnvironment, parserEnvironment.VariableManager, parserEnvironment.Globals, parserEnvironment.Builtins, expression, EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION, AssignExpressionOptions.ENABLE_EXPRESSION_ASSIGNMENT, EvaluatingForPropertyOptions.DISABLE_EVALUATION_FOR_PROPERTY, options.EvaluateDefaultProperties ? EvaluateDefaultProperties.ENABLE_DEFAULT_PROPERTIES : EvaluateDefaultProperties.DISABLE_DEFAULT_PROPERTIES, options.AutoDefineUndefinedVariables ? AutoVariableOptions.ENABLE_AUTO_DEFINE_UNDEFINED_VARIABLES : AutoVariableOptions.DISABLE_AUTO_DEFINE_UNDEFINED_VARIABLES)
			{
				m_ParserHook = parserEnvironment.OnGetOrSetMember
			};
			// Anything but a leading identifier, such as a number, an operator or empty text,
			// falls through to PE_3005.
			if (parser.ParseToken() && parser.Token == ParserToken.Identifier)
			{
				// A constant cannot be assigned to. ParseConstant leaves the token unchanged when
				// the name is not a constant, so the later attempts still see it.
				if (parser.ParseConstant())
				{
					return ParserResult<LValue>.Failure(new ParserException(ParserErrors.PE_3005_ExpectedObjectOrVariable, expression));
				}
				// If ParseObject fails without an error, the scope rewinds the token so
				// ParseVariable sees the identifier again; after an error it is not rewound.
				using (new ScopeParserState(parser))
				{
					if (parser.ParseObject())
					{
						// Trailing text, as in "x y", makes the whole target invalid.
						if (parser.Token != ParserToken.None)
						{
							return ParserResult<LValue>.Failure(new ParserException(ParserErrors.PE_3005_ExpectedObjectOrVariable, expression));
						}
						return ParserResult<LValue>.Succeeded(parser.LValue);
					}
					if (parser.ErrorCode != 0)
					{
						return ParserResult<LValue>.Failure(new ParserException(parser.ErrorCode, parser.ErrorLocation, parser.ErrorLength, parser.ErrorMessage));
					}
				}
				if (parser.ParseVariable())
				{
					if (parser.Token != ParserToken.None)
					{
						return ParserResult<LValue>.Failure(new ParserException(ParserErrors.PE_3005_ExpectedObjectOrVariable, expression));
					}
					return ParserResult<LValue>.Succeeded(parser.LValue);
				}
				if (parser.ErrorCode != 0)
				{
					return ParserResult<LValue>.Failure(new ParserException(parser.ErrorCode, parser.ErrorLocation, parser.ErrorLength, parser.ErrorMessage));
				}
			}
			return ParserResult<LValue>.Failure(new ParserException(ParserErrors.PE_3005_ExpectedObjectOrVariable, expression));
		}

		/// <summary>
		/// Evaluates text as a read-only expression with assignment off. It returns the value with
		/// EndPosition, the offset of the first unparsed token, or -1 when the parse reached the
		/// end.
		/// </summary>
		public static ParserResult<CalculateExpressionResult> CalculateExpression(IParserEnvironment parserEnvironment, string expression, CalculateExpressionOptions options = default(CalculateExpressionOptions))
		{
			int endPosition = -1;
			Parser parser = new Parser(parserEnvironment, parserEnvironment.VariableManager, parserEnvironment.Globals, parserEnvironment.Builtins, expression, EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION, AssignExpressionOptions.DISABLE_EXPRESSION_ASSIGNMENT, options.EvaluationForProperties ? EvaluatingForPropertyOptions.ENABLE_EVALUATION_FOR_PROPERTY : EvaluatingForPropertyOptions.DISABLE_EVALUATION_FOR_PROPERTY, options.EvaluateDefaultProperties ? EvaluateDefaultProperties.ENABLE_DEFAULT_PROPERTIES : EvaluateDefaultProperties.DISABLE_DEFAULT_PROPERTIES, options.AutoDefineUndefinedVariables ? AutoVariableOptions.ENABLE_AUTO_DEFINE_UNDEFINED_VARIABLES : AutoVariableOptions.DISABLE_AUTO_DEFINE_UNDEFINED_VARIABLES)
			{
				m_ParserHook = parserEnvironment.OnGetOrSetMember
			};
			// Empty text gives Token None at once, so ParseExpression is skipped and the result is
			// the default Value.
			if (parser.ParseToken())
			{
				parser.ParseExpression();
			}
			Value value = parser.CalculatedValue();
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "Parser.calcExpr: Value of \"{0}\"", expression);
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "Parser.calcExpr:       is {0}", GetDescription(value));
			}
			// A token left unparsed (as in "1 2") was read ahead, so parsing stopped where it
			// began.
			int offset = parser.Token == ParserToken.None ? parser.m_ExprIterator.Offset : parser.m_PreviousExprIterator.Offset;
			// When everything was consumed the offset equals the length and EndPosition stays -1.
			// For example, "1+2" ends at offset 3 of 3.
			if (offset < expression.Length)
			{
				endPosition = offset;
			}
			// Value may no longer be the error value set by ParseError, because the operator
			// levels put the left operand back after a failed right side. A string left there is
			// forwarded as error text.
			if (parser.ErrorCode != 0)
			{
				string errorText = null;
				if (value.IsString)
				{
					errorText = (string)value;
				}
				return ParserResult<CalculateExpressionResult>.Failure(new ParserException(parser.ErrorCode, parser.ErrorLocation, parser.ErrorLength, parser.ErrorMessage, errorText));
			}
			return ParserResult<CalculateExpressionResult>.Succeeded(new CalculateExpressionResult
			{
				Value = value,
				EndPosition = endPosition
			});
		}

		/// <summary>
		/// Treats text that starts with a single "=" as a formula and anything else as literal
		/// text. Examples: "=1+2" evaluates "1+2"; "==x" gives the string "=x"; "=" alone gives "";
		/// "abc" and "" come back unchanged.
		/// </summary>
		public static ParserResult<Value> CalculateText(IParserEnvironment parserEnvironment, string expression, CalculateTextOptions calculateTextOptions = default(CalculateTextOptions))
		{
			if (!string.IsNullOrEmpty(expression) && expression[0] == '=')
			{
				if (expression.Length >= 2 && expression[1] != '=')
				{
					// Default properties are always resolved here, so "=Obj" yields the object's
					// default property value rather than the object.
					CalculateExpressionOptions options = new CalculateExpressionOptions
					{
						EvaluationForProperties = calculateTextOptions.EvaluationForProperties,
						EvaluateDefaultProperties = true,
						AutoDefineUndefinedVariables = calculateTextOptions.AutoDefineUndefinedVariables
					};
					ParserResult<CalculateExpressionResult> parserResult = CalculateExpression(parserEnvironment, expression.Substring(1), options);
					if (parserResult.Failed)
					{
						return ParserResult<Value>.Failure(parserResult.Exception);
					}
					Value value = parserResult.Result.Value;
					// Leftover text, as in "=1 2", is an error here, unlike in
					// CalculateExpression.
					if (parserResult.Result.EndPosition >= 0)
					{
						return ParserResult<Value>.Failure(new ParserException(ParserErrors.PE_3019_ExpectedEndOfExpr, expression));
					}
					// An error value is turned into a failure only when the caller asks; otherwise
					// it is returned as a successful result.
					if (value.IsError && calculateTextOptions.ThrowOnErrorValue)
					{
						return ParserResult<Value>.Failure(new ParserException(ParserErrors.PE_3005_ExpectedObjectOrVariable, expression.Substring(1)));
					}
					return ParserResult<Value>.Succeeded(value);
				}
				return ParserResult<Value>.Succeeded(new Value(expression.Substring(1)));
			}
			return ParserResult<Value>.Succeeded(new Value(expression));
		}

		/// <summary>
		/// Validates syntax without computing operators; undefined variables are ignored. On
		/// return, expression holds the respaced text and the out values describe the first error,
		/// with an empty message when there is none. The result is the text from where parsing
		/// stopped, which is empty when everything was consumed.
		/// </summary>
		public static string CheckExpression(IParserEnvironment parserEnvironment, ref string expression, out string errorMessage, out int errorPosition, out int errorLength)
		{
			errorMessage = null;
			Parser parser = new Parser(parserEnvironment, parserEnvironment.VariableManager, parserEnvironment.Globals, parserEnvironment.Builtins, expression, EvaluateExpressionOptions.DISABLE_EXPRESSION_EVALUATION, AssignExpressionOptions.DISABLE_EXPRESSION_ASSIGNMENT, EvaluatingForPropertyOptions.DISABLE_EVALUATION_FOR_PROPERTY, EvaluateDefaultProperties.ENABLE_DEFAULT_PROPERTIES, AutoVariableOptions.IGNORE_UNDEFINED_VARIABLES)
			{
				m_ParserHook = parserEnvironment.OnGetOrSetMember
			};
			// A leading "=" is accepted and skipped, so "=a+b" checks the same as "a+b".
			if (parser.ParseToken())
			{
				if (parser.Token == ParserToken.LogicalEquals)
				{
					parser.ParseToken();
				}
				parser.ParseExpression();
			}
			// A token left after parsing is a stray ')' or an operand with no operator before it;
			// at the end of the text (or after an error already reported) there is nothing to add.
			switch (parser.Token)
			{
			case ParserToken.RightParenthesis:
				PARSER_FAIL(parser, ParserErrors.PE_3002_ExpectedLeftParen);
				break;
			case ParserToken.None:
			case ParserToken.Error:
			case ParserToken.Unknown:
				break;
			default:
				PARSER_FAIL(parser, ParserErrors.PE_3004_ExpectedExpression);
				break;
			}
			// Read back from the buffer because FormatToken may have changed the spacing; for
			// example "a+b" becomes "a + b".
			expression = FromCharArray(parser.m_ExprCharArray);
			errorMessage = parser.ErrorMessage;
			errorPosition = parser.ErrorLocation;
			errorLength = parser.ErrorLength;
			// Min keeps Substring in range if the iterator's offset exceeds the text length.
			return expression.Substring(Math.Min(parser.m_ExprIterator.Offset, expression.Length));
		}

		/// <summary>
		/// Entry to the precedence chain, lowest first: Imp, Eqv, Xor, Or, And, Not, comparison,
		/// &amp;, + and -, Mod, \, * and /, ^, sign, then parentheses and primitives. Each level
		/// parses its operands through the next, so "1+2*3" multiplies before adding. A caller that
		/// passes ENABLE_EXPRESSION_EVALUATION, as ParseSubscripts and ParseArray do, gets
		/// evaluation forced on and assignment off for this subexpression only.
		/// </summary>
		private bool ParseExpression(EvaluateExpressionOptions evaluateExpressionOption = EvaluateExpressionOptions.DISABLE_EXPRESSION_EVALUATION)
		{
			EvaluateExpressionOptions savedEvaluateOption = m_EvaluateExpressionOption;
			AssignExpressionOptions savedAssignOption = m_AssignExpressionOption;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			// The depth counts nested ParseExpression calls, that is parentheses, subscripts and
			// arguments; the eleventh level fails with PE_3019.
			RecursionDepth++;
			if (RecursionDepth > 10)
			{
				return PARSER_FAIL(this, ParserErrors.PE_3019_ExpectedEndOfExpr);
			}
			if (evaluateExpressionOption == EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION)
			{
				m_EvaluateExpressionOption = EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION;
				m_AssignExpressionOption = AssignExpressionOptions.DISABLE_EXPRESSION_ASSIGNMENT;
			}
			bool success = ParseLogicalImp();
			// Restored whether or not the parse succeeded, so the caller's mode comes back
			// unchanged.
			if (evaluateExpressionOption == EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION)
			{
				m_EvaluateExpressionOption = savedEvaluateOption;
				m_AssignExpressionOption = savedAssignOption;
			}
			RecursionDepth--;
			if (success && DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExpression:  Value = {0}", GetDescription(Value));
			}
			return PARSER_RETURN(success);
		}

		/// <summary>
		/// Imp level: parses one Eqv operand and, if Imp follows, a second one. Unlike Or and And,
		/// only one Imp is taken here; a following Imp stays the current token for the caller.
		/// </summary>
		private bool ParseLogicalImp()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseLogicalEqv())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.LogicalImputation)
			{
				// The left result is kept aside and Value cleared, because parsing the right
				// operand writes into the same Value.
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalImp:  Getting 2nd expression");
				}
				// On failure Value is put back to the left operand; any error has already been
				// recorded.
				if (!ParseToken() || !ParseLogicalEqv())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalImp:  Got 2nd expression");
				}
				right = Value;
				// In check mode the operands are parsed but not combined, and Value keeps the left
				// operand.
				if (IsEvaluateExpression())
				{
					// Types 1 and 0 are the kinds GetDescription prints as error and null. An
					// error on either side gives an error. Null Imp null, -1 Imp null and null Imp
					// 0 give null, and any other pair is computed bitwise.
					if (left.Type == 1 || right.Type == 1)
					{
						left = Value.MakeError();
					}
					else
					{
						int leftNumber = (int)left;
						int rightNumber = (int)right;
						if (left.Type == 0 && right.Type == 0)
						{
							left = default(Value);
						}
						else if (leftNumber == -1 && right.Type == 0)
						{
							left = default(Value);
						}
						else if (left.Type == 0 && rightNumber == 0)
						{
							left = default(Value);
						}
						else
						{
							// Examples: 0 Imp 0 is ~0 | 0 = -1; -1 Imp 0 is 0 | 0 = 0; 6 Imp 3 is
							// ~6 | 3 = -5.
							left = new Value(~(long)left | (long)right);
						}
					}
					Value = left;
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalImp:  Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Eqv level over Xor operands; like Imp, it consumes a single Eqv.
		/// </summary>
		private bool ParseLogicalEqv()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseLogicalXor())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.LogicalEquivalence)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalEqv:  Getting 2nd expression");
				}
				if (!ParseToken() || !ParseLogicalXor())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalEqv:  Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					// Error if either side is an error, null if either is null, else ~(left ^
					// right). Examples: -1 Eqv -1 is ~0 = -1; 5 Eqv 3 is ~6 = -7.
					left = ((left.Type == 1 || right.Type == 1) ? Value.MakeError() : ((left.Type != 0 && right.Type != 0) ? new Value(~((long)left ^ (long)right)) : default(Value)));
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalEqv:  Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Xor level over Or operands; it consumes a single Xor.
		/// </summary>
		private bool ParseLogicalXor()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseLogicalOr())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.LogicalExclusiveOr)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalXor:  Getting 2nd expression");
				}
				if (!ParseToken() || !ParseLogicalOr())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalXor:  Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					// An error on either side gives an error, a null on either side gives null,
					// otherwise the bits are combined; for example 6 Xor 3 is 5.
					left = ((left.Type == 1 || right.Type == 1) ? Value.MakeError() : ((left.Type != 0 && right.Type != 0) ? new Value((long)left ^ (long)right) : default(Value)));
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalXor:  Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Or level over And operands. It loops, so "a Or b Or c" folds left to right; null and
		/// type handling is left to Value.BitwiseOr.
		/// </summary>
		private bool ParseLogicalOr()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseLogicalAnd())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.LogicalOr)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalOr:   Getting 2nd expression");
				}
				if (!ParseToken() || !ParseLogicalAnd())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalOr:   Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					left = Value.BitwiseOr(left, right);
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalOr:   Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// And level over Not operands, folding left to right.
		/// </summary>
		private bool ParseLogicalAnd()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseLogicalNot())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.LogicalAnd)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalAnd:  Getting 2nd expression");
				}
				if (!ParseToken() || !ParseLogicalNot())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalAnd:  Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					// An error on either side gives an error; every other pair, nulls included,
					// goes to Value.BitwiseAnd.
					left = ((left.Type == 1 || right.Type == 1) ? Value.MakeError() : Value.BitwiseAnd(left, right));
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalAnd:  Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Not is a prefix operator that binds more loosely than comparison, so "Not a = b" negates
		/// the comparison. Its operand is parsed by ParseLogicalCmp, which does not accept a second
		/// Not.
		/// </summary>
		private bool ParseLogicalNot()
		{
			Value operand = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.LogicalNot)
			{
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalNot:  Getting not expression");
				}
				if (!ParseToken() || !ParseLogicalCmp())
				{
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalNot:  Got not expression");
				}
				operand = Value;
				if (IsEvaluateExpression())
				{
					// Error and null pass through unchanged; other values are complemented
					// bitwise. Examples: Not 0 is -1, Not -1 is 0, Not 5 is -6.
					operand = ((operand.Type == 1 || operand.Type == 0) ? operand : new Value(~(long)operand));
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalNot:  Value = {0}", GetDescription(operand));
					}
				}
				Value = operand;
				return PARSER_RETURN(result: true);
			}
			if (!ParseLogicalCmp())
			{
				return PARSER_RETURN(result: false);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Comparison level over concatenation operands. It takes one of =, &lt;&gt;, &lt;, &gt;,
		/// &lt;=, &gt;= or Like, once, and gives -1 for true and 0 for false.
		/// </summary>
		private bool ParseLogicalCmp()
		{
			int result = 0;
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseExprConcat())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.LogicalEquals || Token == ParserToken.NotEquals || Token == ParserToken.LessThan || Token == ParserToken.GreaterThan || Token == ParserToken.LessThanOrEquals || Token == ParserToken.GreaterThanOrEquals || Token == ParserToken.Like)
			{
				// The operator is saved because parsing the right operand replaces Token.
				ParserToken token = Token;
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalCmp:  Getting 2nd expression");
				}
				if (!ParseToken() || !ParseExprConcat())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalCmp:  Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					// Error beats null: an error operand gives an error; otherwise a null operand
					// gives null before any comparison runs.
					if (left.Type == 1 || right.Type == 1)
					{
						left = Value.MakeError();
					}
					else if (left.Type == 0 || right.Type == 0)
					{
						left = default(Value);
					}
					else
					{
						switch (token)
						{
						case ParserToken.LogicalEquals:
							result = ((left == right) ? (-1) : 0);
							break;
						case ParserToken.NotEquals:
							result = ((left != right) ? (-1) : 0);
							break;
						case ParserToken.LessThan:
							result = ((left < right) ? (-1) : 0);
							break;
						case ParserToken.GreaterThan:
							result = ((left > right) ? (-1) : 0);
							break;
						case ParserToken.LessThanOrEquals:
							result = ((left <= right) ? (-1) : 0);
							break;
						case ParserToken.GreaterThanOrEquals:
							result = ((left >= right) ? (-1) : 0);
							break;
						case ParserToken.Like:
							// Like compares the string forms of both operands. If either
							// conversion does not give a string (type 9) the result is an error.
							// For example, "abc" Like "a?c" is -1.
							left = new Value((string)left);
							right = new Value((string)right);
							if (left.Type != 9 || right.Type != 9)
							{
								left = Value.MakeError();
							}
							else
							{
								result = CompareLike((string)left, (string)right, bRecurs: true);
							}
							break;
						}
						// The -1/0 conversion is skipped so that an error from Like is kept.
						if (left.Type != 1)
						{
							left = new Value((long)result);
						}
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseLogicalCmp:  Value = {0}", GetDescription(left));
						}
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// &amp; level over + and - operands, folding left to right; the joining itself is Value's
		/// &amp; operator.
		/// </summary>
		private bool ParseExprConcat()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseExprTerms())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.Concatenate)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprConcat:  Getting 2nd expression");
				}
				if (!ParseToken() || !ParseExprTerms())
				{
					Value = left;
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprConcat:  Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					left &= right;
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprConcat:  Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// + and - level over Mod operands. Its PE_3006 takes effect only when nothing was recorded
		/// first. A missing operand, as in "1+", already gets PE_3005 from ParsePrimitive.
		/// </summary>
		private bool ParseExprTerms()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (!ParseExprModulus())
			{
				return PARSER_RETURN(result: false);
			}
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.Plus || Token == ParserToken.Minus)
			{
				// Saved because Token moves on while the right operand is parsed.
				ParserToken token = Token;
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprTerms:   Getting 2nd expression");
				}
				if (!ParseToken() || !ParseExprModulus())
				{
					Value = left;
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3006_ExpectedOperand));
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprTerms:   Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					switch (token)
					{
					case ParserToken.Plus:
						left += right;
						break;
					case ParserToken.Minus:
						left -= right;
						break;
					}
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprTerms:   Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Mod level over integer-division operands; the remainder rules are those of Value's %
		/// operator.
		/// </summary>
		private bool ParseExprModulus()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseExprIntDiv())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.Modulus)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprModulus: Getting 2nd expression");
				}
				if (!ParseToken() || !ParseExprIntDiv())
				{
					Value = left;
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3006_ExpectedOperand));
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprModulus: Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					left %= right;
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprModulus: Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// \ level over * and / operands. The quotient from Value's / operator is turned into an
		/// int through Value's int conversion.
		/// </summary>
		private bool ParseExprIntDiv()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseExprFactors())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.DivideInt)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprIntDiv:  Getting 2nd expression");
				}
				if (!ParseToken() || !ParseExprFactors())
				{
					Value = left;
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3006_ExpectedOperand));
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprIntDiv:  Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					left /= right;
					// Error values are kept as they are instead of being converted.
					if (left.Type != 1)
					{
						left = new Value((int)left);
					}
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprIntDiv: Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// * and / level over ^ operands, folding left to right, so "8/4/2" is (8/4)/2.
		/// </summary>
		private bool ParseExprFactors()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseExprPower())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.Multiply || Token == ParserToken.Divide)
			{
				ParserToken token = Token;
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprFactors: Getting 2nd expression");
				}
				if (!ParseToken() || !ParseExprPower())
				{
					Value = left;
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3006_ExpectedOperand));
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprFactors: Got 2nd expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					switch (token)
					{
					case ParserToken.Multiply:
						left *= right;
						break;
					case ParserToken.Divide:
						left /= right;
						break;
					}
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprFactors: Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// ^ level over signed operands. It loops, so "2^3^2" is (2^3)^2. The sign is parsed below
		/// it, so "-2^2" applies the sign to 2 before raising.
		/// </summary>
		private bool ParseExprPower()
		{
			Value left = default(Value);
			Value right = default(Value);
			Value empty = default(Value);
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseUnarySign())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token == ParserToken.Exponent)
			{
				left = Value;
				Value = empty;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprPower:   Getting 2nd expression");
				}
				if (!ParseToken() || !ParseUnarySign())
				{
					return PARSER_RETURN(result: false);
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprPower:   Got sign expression");
				}
				right = Value;
				if (IsEvaluateExpression())
				{
					left ^= right;
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseExprPower:   Value = {0}", GetDescription(left));
					}
				}
				Value = left;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Takes at most one leading + or -, then a parenthesised expression or a primitive. A
		/// second sign is not accepted: in "--1" the second "-" reaches ParsePrimitive and gives
		/// PE_3005.
		/// </summary>
		private bool ParseUnarySign()
		{
			ParserToken parserToken = ParserToken.Unknown;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.Plus || Token == ParserToken.Minus)
			{
				parserToken = Token;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseUnarySign:   Getting sign expression");
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3006_ExpectedOperand));
				}
			}
			// A failure below is reported as PE_3005 only if nothing more specific was recorded
			// first.
			if (!ParseParenthesis())
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3005_ExpectedObjectOrVariable));
			}
			if (parserToken != 0 && DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseUnarySign:   Got sign expression");
			}
			// Negation multiplies by the double -1.0, so the result type follows Value's *
			// operator; a + sign changes nothing.
			if (IsEvaluateExpression() && parserToken == ParserToken.Minus)
			{
				Value minusOne = new Value(-1.0);
				Value *= minusOne;
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseUnarySign:   Value = {0}", GetDescription(Value));
				}
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Handles "( expression )" with a full nested ParseExpression, which counts toward the
		/// depth limit; any other token goes to ParsePrimitive.
		/// </summary>
		private bool ParseParenthesis()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.LeftParenthesis)
			{
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseParenthesis: Getting enclosed expression");
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(result: false);
				}
				if (!ParseExpression())
				{
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3006_ExpectedOperand));
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseParenthesis: Got enclosed expression");
				}
				// For example, "(1+2" reaches the end with Token None and gives PE_3003.
				if (Token != ParserToken.RightParenthesis)
				{
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3003_ExpectedRightParen));
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(result: false);
				}
				return PARSER_RETURN(result: true);
			}
			if (!ParsePrimitive())
			{
				return PARSER_RETURN(result: false);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Numbers and strings already carry their Value from the scanner, so only the next token
		/// is read. An identifier is tried, in order, as a builtin constant, a builtin function, a
		/// global or default-object member, then a variable. Each of the first three runs inside a
		/// ScopeParserState that rewinds a failed try, and DontRestore keeps a successful one. A
		/// leading "." goes straight to object parsing.
		/// </summary>
		private bool ParsePrimitive()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			ParserToken token = Token;
			switch (token)
			{
			// ParseNumber stored the value while scanning; reading the next token leaves it in
			// Value unless that token is itself a number or string.
			case ParserToken.Number:
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got number!");
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(result: false);
				}
				return PARSER_RETURN(result: true);
			case ParserToken.String:
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got string!");
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(result: false);
				}
				return PARSER_RETURN(result: true);
			case ParserToken.Identifier:
				using (ScopeParserState constantState = new ScopeParserState(this))
				{
					if (ParseConstant())
					{
						constantState.DontRestore();
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got constant!");
						}
						return PARSER_RETURN(result: true);
					}
					// A recorded error ends the search; the scope then keeps the failed state
					// instead of rewinding.
					if (ErrorCode != 0)
					{
						return PARSER_RETURN(result: false);
					}
				}
				using (ScopeParserState functionState = new ScopeParserState(this))
				{
					if (ParseFunction())
					{
						functionState.DontRestore();
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got function!");
						}
						return PARSER_RETURN(result: true);
					}
					if (ErrorCode != 0)
					{
						return PARSER_RETURN(result: false);
					}
				}
				using (ScopeParserState objectState = new ScopeParserState(this))
				{
					if (ParseObject())
					{
						objectState.DontRestore();
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got object!");
						}
						return PARSER_RETURN(result: true);
					}
					if (ErrorCode != 0)
					{
						return PARSER_RETURN(result: false);
					}
				}
				// Last attempt, with no scope: ParseVariable's own rules decide whether an unknown
				// name is an error.
				if (ParseVariable())
				{
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got variable!");
					}
					return PARSER_RETURN(result: true);
				}
				break;
			case ParserToken.Period:
				if (ParseObject())
				{
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParsePrimitive:   Got object!");
					}
					return PARSER_RETURN(result: true);
				}
				break;
			}
			// Any other token, including the end of text, or a variable attempt that failed
			// quietly, gives PE_3005.
			return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3005_ExpectedObjectOrVariable));
		}

		/// <summary>
		/// Looks the token up among the builtin constants. On a miss it returns false without
		/// consuming anything, which lets ParsePrimitive and CalculateLValue try other readings.
		/// </summary>
		private bool ParseConstant()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!Builtins.TryFindConstant(TokenText, out var constant))
			{
				return PARSER_RETURN(result: false);
			}
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseConstant:    Got \"{0}\"", constant.Name);
			}
			if (IsEvaluateExpression())
			{
				// The constant's Type picks how FloatValue is represented: 2 bool (non-zero is
				// true), 3 long and 4 ulong by truncation, 5 double, 6 and 7 decimal, 9 the
				// constant's own Value, 0 and 1 null and error. Type 10 and unlisted codes leave
				// Value as it was. For example, FloatValue 2.9 with type 3 gives 2.
				switch (constant.Type)
				{
				case 0:
					Value = default(Value);
					break;
				case 1:
					Value = Value.MakeError();
					break;
				case 2:
					Value = new Value(constant.FloatValue != 0.0);
					break;
				case 3:
					Value = new Value((long)constant.FloatValue);
					break;
				case 4:
					Value = new Value((ulong)constant.FloatValue);
					break;
				case 5:
					Value = new Value(constant.FloatValue);
					break;
				case 6:
				case 7:
				{
					// If the conversion to decimal fails, the constant is rejected without
					// recording an error, and the enclosing scope rewinds.
					if (!DecimalConverter.TryFromDouble(constant.FloatValue, out decimal value))
					{
						return PARSER_RETURN(result: false);
					}
					Value = new Value(value, false);
					break;
				}
				case 9:
					Value = new Value(constant.Value);
					break;
				case 10:
					break;
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseConstant:     Value = {0}", GetDescription(Value));
				}
			}
			// The constant's name is consumed only after the lookup succeeded, in check mode as
			// well.
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Parses a builtin call "name(args)": the name must be a builtin and be followed by "(".
		/// Arguments are matched to the function's Parameters list, which ends at an entry of type
		/// 0 or after ten entries. Evaluated arguments are coerced to each parameter's type, and
		/// the function is called with exactly the collected count.
		/// </summary>
		private bool ParseFunction()
		{
			DateTime dateTime = default(DateTime);
			int paramIndex = 0;
			int argCount = 0;
			// Scratch space for up to ten arguments; it is trimmed before the call.
			Value[] args = new Value[10];
			bool repeating = false;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			// The lookup happens before the name is consumed because ParseToken overwrites the
			// token text.
			bool found = Builtins.TryFindFunction(TokenText, out var function);
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token != ParserToken.LeftParenthesis)
			{
				// A builtin name used without parentheses is an error whose message has the
				// function name appended.
				if (found)
				{
					PARSER_FAIL(this, ParserErrors.PE_3002_ExpectedLeftParen);
					ErrorMessage += StringResource.Load(Strings.ParserErrorInFunction);
					ErrorMessage += function.Name;
					return PARSER_RETURN(result: false);
				}
				// Not a builtin: the name is put back so the caller can try it as an object or
				// variable.
				ParsePutBack();
				return PARSER_RETURN(result: false);
			}
			if (!found)
			{
				ParsePutBack();
				return PARSER_RETURN(result: false);
			}
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseFunction:    Got \"{0}\"", function.Name);
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			paramIndex = 0;
			while (true)
			{
				Parameter parameter = function.Parameters[paramIndex];
				bool optional = false;
				// The optional and repeating flags come from the current parameter; repeating
				// stays set once seen.
				if (paramIndex < 10)
				{
					if (parameter.IsOptional)
					{
						optional = true;
					}
					if (parameter.IsRepeating)
					{
						repeating = true;
					}
				}
				// Past the last parameter: without a repeating parameter the loop ends, and a
				// leftover comma is reported below. With one, paramIndex drops by two so the
				// increment at the bottom lands on the last declared parameter again. For example,
				// parameters [A, B repeating, end] with "f(1,2,3,4)" use A for 1 and B for 2, 3
				// and 4.
				if (paramIndex >= 10 || parameter.Type == 0)
				{
					if (!repeating)
					{
						if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							break;
						}
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseFunction:    Shouldn't be any more parameters.");
						break;
					}
					// A ")" right after the last argument ends a repeating list.
					if (Token == ParserToken.RightParenthesis)
					{
						break;
					}
					paramIndex -= 2;
				}
				else
				{
					// Inside the declared list, a repeating parameter may be left out entirely
					// when ")" follows.
					if (Token == ParserToken.RightParenthesis && repeating)
					{
						break;
					}
					// The first argument needs no separator. Later ones take the current token as
					// the separator and consume it if it is a comma.
					ParserToken separator = ParserToken.Comma;
					if (paramIndex > 0)
					{
						separator = Token;
						if (Token == ParserToken.Comma && !ParseToken())
						{
							return PARSER_RETURN(result: false);
						}
					}
					// An empty slot for an optional parameter becomes a null argument. For
					// example, "f(1,,3)" passes 1, null and 3; a ")" or the end of text after the
					// empty slot finishes the list.
					if ((Token == ParserToken.Comma || Token == ParserToken.RightParenthesis || Token == ParserToken.None) && optional)
					{
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "Function Parm {0}:  <null> (Optional)", argCount);
						}
						args[argCount] = default(Value);
						argCount++;
						if (Token != ParserToken.Comma)
						{
							break;
						}
					}
					else
					{
						// Two arguments with no comma between them, as in "f(1 2)" when a second
						// parameter exists, give PE_3010.
						if (separator != ParserToken.Comma)
						{
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3010_ExpectedComma));
						}
						// A required argument that is missing, as in "f()" or "f(1," at the end of
						// text, gives PE_3013 with the function name as the token text.
						if (Token == ParserToken.RightParenthesis || Token == ParserToken.None)
						{
							CopyStringToCharArray(m_TokenCharArray, function.Name);
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3013_ExpectedArgument));
						}
						// The result is not checked here. Once an error is recorded, every later
						// ParseToken and ParseExpression returns false, which ends the call parse.
						ParseExpression();
						if (IsEvaluateExpression())
						{
							args[argCount] = Value;
							// Arguments are coerced by parameter type: 3 to long, 4 to ulong, 5
							// and 256 to double, 6 and 7 to decimal, 9 to string, 8 to a date.
							// Values of other kinds, and parameters of type 257, are passed
							// unchanged.
							switch (parameter.Type)
							{
							case 3:
								if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime || Value.IsString)
								{
									args[argCount] = new Value((long)Value);
								}
								break;
							case 4:
								if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime || Value.IsString)
								{
									args[argCount] = new Value((ulong)Value);
								}
								break;
							case 5:
								if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime || Value.IsString)
								{
									args[argCount] = new Value((double)Value);
								}
								break;
							case 6:
							case 7:
								if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime || Value.IsString)
								{
									args[argCount] = new Value((decimal)Value, false);
								}
								break;
							case 9:
								if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime || Value.IsString)
								{
									args[argCount] = new Value((string)Value);
								}
								break;
							case 256:
								if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime || Value.IsString)
								{
									args[argCount] = new Value((double)Value);
								}
								break;
							// A string argument for a date parameter is parsed; text that does not
							// parse becomes an error value rather than failing the call.
							case 8:
								if (Value.IsString)
								{
									DateTimeResult dateTimeResult = DateTimeConverter.TryParse((string)Value, out dateTime);
									args[argCount] = ((dateTimeResult != DateTimeResult.Invalid) ? new Value(dateTime, dateTimeResult) : Value.MakeError());
								}
								else if (Value.IsBoolean || Value.IsNumeric || Value.IsDateTime)
								{
									args[argCount] = new Value((DateTime)Value, DateTimeResult.None);
								}
								break;
							case 257:
								break;
							}
							if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
							{
								DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "Function Parm {0}:  \"{1}\"", argCount, (string)args[argCount]);
							}
						}
						argCount++;
						// Collection stops at ten arguments; a comma still pending then gives
						// PE_3014 below.
						if (argCount >= 10)
						{
							break;
						}
					}
				}
				paramIndex++;
			}
			// A leftover comma means more arguments than the function declares; it is reported as
			// PE_3014 with the function name.
			if (Token == ParserToken.Comma)
			{
				CopyStringToCharArray(m_TokenCharArray, function.Name);
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3014_ExpectedEndOfFunction));
			}
			if (Token != ParserToken.RightParenthesis)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3003_ExpectedRightParen));
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			if (IsEvaluateExpression())
			{
				// The scratch array is trimmed so the function sees only the arguments given,
				// optional nulls included.
				Value[] callArgs = new Value[argCount];
				Array.Copy(args, callArgs, argCount);
				Value = function.FunctionCall(callArgs);
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseFunction:    Value = {0}", GetDescription(Value));
				}
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Resolves an identifier or a leading "." against the global objects. A named global
		/// object is taken, checked with hook code 3, and indexed if it is a Collection followed by
		/// "(". It is then either followed into its members or returned itself, or as its default
		/// property. Otherwise the token is tried as a member of each default object in turn, under
		/// a scope that rewinds failed tries.
		/// </summary>
		private bool ParseObject()
		{
			string name = string.Empty;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			// This scope guards the name lookup. It is kept when a global object is found and
			// popped before the default-object search.
			using (ScopeParserState scopeParserState = new ScopeParserState(this))
			{
				if (Token == ParserToken.Identifier)
				{
					// The indexer returns null for names that are not global objects, and the code
					// then moves on to the default-object search.
					object globalObject = GlobalObjectCollection[TokenText];
					if (globalObject != null)
					{
						name = ObjectMetaInfo.GetName(globalObject);
						scopeParserState.DontRestore();
						if (!ParseToken())
						{
							return PARSER_RETURN(result: false);
						}
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseObject:      Got \"{0}\"", name);
						}
						if (!m_ParserHook(3, name, null))
						{
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3021_NotHavePermission));
						}
						// Only a single non-negative subscript selects an element; other
						// subscripts are parsed and not applied. With three items, "Items(3)"
						// gives PE_3026 because 3 is not below Count.
						if (Token == ParserToken.LeftParenthesis && globalObject is Collection)
						{
							Collection collection = globalObject as Collection;
							Index index = new Index();
							string member = "";
							if (!ParseSubscripts(ref index, ref member))
							{
								return PARSER_RETURN(result: false);
							}
							if (index.ToArray().Length == 1 && index[0] >= 0)
							{
								int position = index[0];
								if (position >= collection.Count)
								{
									return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3026_ExpectedObjectReference));
								}
								globalObject = collection[position];
								name = ObjectMetaInfo.GetName(globalObject);
								if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
								{
									DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseObject:      Got \"{0}\"", name);
								}
							}
						}
						// When text remains, ParseMember continues the chain. If it fails, or the
						// text ends here, the object itself becomes the result.
						if (Token != ParserToken.None && ParseMember(globalObject, name))
						{
							return PARSER_RETURN(result: true);
						}
						LValue = LValueFactory.CreateLValue(globalObject, "");
						Value = Value.FromObject(globalObject);
						// With default properties on, "Obj" alone yields its default property's
						// value and an LValue naming that property.
						if (m_EvaluateDefaultProperties == EvaluateDefaultProperties.ENABLE_DEFAULT_PROPERTIES && TryResolveDefaultPropertyValue(globalObject, out var result))
						{
							LValue = LValueFactory.CreateLValue(globalObject, result.Item2);
							Value = result.Item3;
						}
						return PARSER_RETURN(result: true);
					}
				}
				if (Token != ParserToken.Period && Token != ParserToken.Identifier)
				{
					scopeParserState.DontRestore();
					return PARSER_RETURN(result: false);
				}
				// The name "*" tells ParseMember that a missing member is not an error, so the
				// next default object can be tried.
				name = "*";
				// Rewinds to the state saved on entry and marks the scope popped, so its Dispose
				// does nothing.
				scopeParserState.Pop();
				// DefaultObject(null) gives the first default object and DefaultObject(previous)
				// the next one. The walk ends at null, or with false when the same object comes
				// back, which prevents an endless loop.
				object defaultObject = GlobalObjectCollection.DefaultObject(null);
				while (defaultObject != null)
				{
					using (ScopeParserState memberState = new ScopeParserState(this, restoreOnError: true))
					{
						if (ParseMember(defaultObject, name))
						{
							// Success: the member scope is popped without restoring, so the tokens
							// consumed by ParseMember are kept.
							memberState.Pop(bRestore: false);
							return PARSER_RETURN(result: true);
						}
						object previousObject = defaultObject;
						defaultObject = GlobalObjectCollection.DefaultObject(defaultObject);
						if (previousObject == defaultObject)
						{
							return PARSER_RETURN(result: false);
						}
					}
				}
				// No default object has the member: ParseToken followed by ParsePutBack leaves the
				// identifier as the current token.
				if (Token == ParserToken.Identifier)
				{
					if (!ParseToken())
					{
						return PARSER_RETURN(result: false);
					}
					ParsePutBack();
					return PARSER_RETURN(result: false);
				}
				// A "." that no default object takes is reported with the whole expression as the
				// token text.
				CopyStringToCharArray(m_TokenCharArray, Expression);
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3016_ConflictWithArguments));
			}
		}

		/// <summary>
		/// Walks a dotted chain such as "Obj.Prop(1).Sub" from _object, reading each property or
		/// calling a method and stepping into object or collection values. constName "*" means the
		/// walk starts on a default object: no leading dot is needed, and an unknown first member
		/// returns false quietly. At the end it follows default properties of an object result when
		/// enabled, calls the hook, and sets Value and LValue for the final property.
		/// </summary>
		private bool ParseMember(object _object, string constName)
		{
			// usedDefault marks a step that inserted a default property without consuming a token;
			// expectDot requires "." before the next member; searchDefault turns a miss into a
			// quiet false.
			bool usedDefault = false;
			bool expectDot = false;
			bool searchDefault = false;
			int propertyCode = -1;
			int savedPropertyCode = -1;
			object current = _object;
			string member = "";
			string name = constName;
			Index index = null;
			Value invoker = default(Value);
			PARSER_TRACE();
			if (name == "*")
			{
				searchDefault = true;
			}
			else
			{
				expectDot = true;
			}
			while (true)
			{
				// Each segment starts with an empty index, so subscripts never carry over from one
				// member to the next.
				index = new Index();
				if (Token == ParserToken.Period)
				{
					if (!ParseToken())
					{
						return PARSER_RETURN(result: false);
					}
					expectDot = true;
				}
				else if (expectDot && !usedDefault)
				{
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3011_ExpectedDot));
				}
				// A default property used in the previous step consumed no token, so the current
				// identifier is looked up again on the new object.
				usedDefault = false;
				propertyCode = -1;
				bool found = false;
				member = "";
				if (Token != ParserToken.Identifier)
				{
					break;
				}
				member = TokenText;
				if (current != null)
				{
					// Properties are looked up by name in the object's registered metadata.
					// Design-time-only properties are skipped, and the registry's spelling of the
					// name is kept.
					PropertyMetaInfo propertyMetaInfo = ObjectMetaInfoRegistry.Get(current)?.Properties.Find(TokenText);
					if (propertyMetaInfo != null && !propertyMetaInfo.DesignTimeOnly)
					{
						propertyCode = propertyMetaInfo.PropertyCode;
						member = propertyMetaInfo.Name;
						found = true;
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseMember:      Got \"{0}\"", member);
						}
						// The hook is asked with code 3 for each property found; a refusal gives
						// PE_3021.
						if (!m_ParserHook(3, name, null))
						{
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3021_NotHavePermission));
						}
					}
				}
				// Not a property: a method call is tried in a scope that rewinds on failure even
				// after an error. A successful call ends the chain, since ParseMethod itself
				// continues on an object it returns.
				if (!found && current != null)
				{
					using (ScopeParserState scopeParserState = new ScopeParserState(this, restoreOnError: true))
					{
						if (ParseMethod(current))
						{
							scopeParserState.DontRestore();
							return PARSER_RETURN(result: true);
						}
						scopeParserState.Pop();
						// Failing that, the object's default property stands in without consuming
						// the token, and the loop looks the same name up on its value.
						PropertyMetaInfo defaultProperty = ObjectMetaInfoRegistry.Get(current)?.DefaultProperty;
						found = false;
						if (defaultProperty != null)
						{
							propertyCode = defaultProperty.PropertyCode;
							member = defaultProperty.Name;
							found = true;
							usedDefault = true;
						}
					}
				}
				// Nothing found: during a default-object search this is a quiet miss; when
				// evaluating it is PE_3017; in check mode the name is accepted unchecked.
				if (!found)
				{
					if (searchDefault)
					{
						return PARSER_RETURN(result: false);
					}
					if (IsEvaluateExpression())
					{
						return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3017_MemberExpected));
					}
				}
				// Reads the property's current value into invoker. With no object or no property
				// code, invoker is left as it was and the read succeeds.
				if (!GetObjectPropertyProxy(current, propertyCode, index, ref invoker))
				{
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3026_ExpectedObjectReference));
				}
				if (!usedDefault)
				{
					if (!ParseToken())
					{
						return PARSER_RETURN(result: false);
					}
					// Subscripts after the name, as in "Prop(2,3)", are parsed, and the property
					// is read again with that index.
					if (Token == ParserToken.LeftParenthesis)
					{
						if (!ParseSubscripts(ref index, ref member))
						{
							return PARSER_RETURN(result: false);
						}
						if (!GetObjectPropertyProxy(current, propertyCode, index, ref invoker))
						{
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3026_ExpectedObjectReference));
						}
					}
				}
				// The chain ends at the first member not followed by ".", unless a default
				// property was just inserted.
				if (!usedDefault && Token != ParserToken.Period)
				{
					break;
				}
				// name accumulates the dotted path used for hook calls and messages; a
				// default-object walk starts it from the object's own name.
				if (name == "*")
				{
					name = ObjectMetaInfo.GetName(current);
				}
				name = name + "." + member;
				// Only object (type 11) and collection (type 13) values can be followed by ".";
				// anything else gives PE_3018 with the path so far as the token text.
				if (IsEvaluateExpression() && Token == ParserToken.Period && invoker.Type != 11 && invoker.Type != 13)
				{
					CopyStringToCharArray(m_TokenCharArray, name);
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3018_ApplyMethodOrProperty));
				}
				// Steps into the value for the next segment: a collection or object becomes
				// current, and any other value leaves no current object.
				if (propertyCode != -1)
				{
					if (invoker.Type == 13)
					{
						current = (Collection)invoker;
						propertyCode = -1;
						// A collection reached through more than one subscript gives PE_3024.
						if (index.Count != 0 && index.Count > 1)
						{
							CopyStringToCharArray(m_TokenCharArray, name);
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3024_ObjectIndexOutOfRange));
						}
					}
					else if (invoker.Type == 11)
					{
						current = Value.Converter.ToObject(invoker);
						propertyCode = -1;
					}
					else
					{
						current = null;
						propertyCode = -1;
					}
				}
			}
			// The final property is saved so it can be restored if following default properties
			// leads nowhere.
			object savedObject = current;
			savedPropertyCode = propertyCode;
			Index savedIndex = new Index(index);
			Value savedInvoker = invoker;
			// Follows default properties while the final value is an object or collection, moving
			// into that value and reading its default property each time. A property holding an
			// object whose default property is a number ends on that number. If the object has no
			// default property, the saved property is restored below.
			while (propertyCode != -1 && (invoker.Type == 11 || invoker.Type == 13))
			{
				if (member.Length > 0)
				{
					name = name + "." + member;
					member = "";
				}
				if (invoker.Type == 13)
				{
					current = (Collection)invoker;
					propertyCode = -1;
					invoker = default(Value);
					if (index.Count != 0 && index.Count > 1)
					{
						CopyStringToCharArray(m_TokenCharArray, name);
						return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3024_ObjectIndexOutOfRange));
					}
				}
				else if (invoker.Type == 11)
				{
					current = Value.Converter.ToObject(invoker);
					propertyCode = -1;
					invoker = default(Value);
				}
				else
				{
					current = null;
					propertyCode = -1;
					invoker = default(Value);
				}
				if (current != null && m_EvaluateDefaultProperties == EvaluateDefaultProperties.ENABLE_DEFAULT_PROPERTIES && TryResolveDefaultPropertyValue(current, out var result))
				{
					index = new Index();
					propertyCode = result.Item1;
					member = result.Item2;
					invoker = result.Item3;
				}
			}
			if (propertyCode == -1)
			{
				current = savedObject;
				propertyCode = savedPropertyCode;
				index = savedIndex;
				invoker = savedInvoker;
			}
			if (propertyCode != -1)
			{
				// Hook code 5 for an assignment while evaluating, otherwise 4; a refusal gives
				// PE_3021.
				if (!m_ParserHook((IsEvaluateExpression() && IsAssignExpression()) ? 5 : 4, name, member))
				{
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3021_NotHavePermission));
				}
				if (member.Length > 0)
				{
					name = name + "." + member;
				}
			}
			if (IsEvaluateExpression())
			{
				if (propertyCode != -1)
				{
					// For an assignment target the current Value is left alone; only the LValue
					// matters.
					if (!IsAssignExpression())
					{
						Value = invoker;
					}
					// The LValue is built from the property code so it carries the registry's
					// name, together with the subscripts used.
					PropertyMetaInfo propertyMetaInfo = ObjectMetaInfoRegistry.Get(current)?.Properties.Find(propertyCode);
					LValue = LValueFactory.CreateLValue(current, propertyMetaInfo.Name);
					LValue.SetIndex(index);
				}
				else if (m_EvaluateDefaultProperties == EvaluateDefaultProperties.ENABLE_DEFAULT_PROPERTIES)
				{
					Value = new Value("");
				}
				else
				{
					LValue = LValueFactory.CreateLValue(current, "");
					LValue.SetIndex(index);
				}
				return PARSER_RETURN(result: true);
			}
			// In check mode an empty "()" may follow the chain; anything other than ")" inside it
			// gives PE_3003.
			if (Token != ParserToken.LeftParenthesis)
			{
				return PARSER_RETURN(result: true);
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token != ParserToken.RightParenthesis)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3003_ExpectedRightParen));
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Parses "(e1, e2, ...)" with Token on "(". Each expression is evaluated even in check
		/// mode; when the caller is evaluating, each one becomes an index dimension and is appended
		/// to member as "(n)". For example, "(2,3)" adds dimensions 2 and 3 and member gains
		/// "(2)(3)"; "()" adds nothing.
		/// </summary>
		private bool ParseSubscripts(ref Index index, ref string member)
		{
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token != ParserToken.RightParenthesis)
			{
				if (!ParseExpression(EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION))
				{
					return PARSER_RETURN(result: false);
				}
				if (IsEvaluateExpression())
				{
					int subscript;
					// The subscript goes through Value's int conversion.
					index.AddDimension(subscript = (int)Value);
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseMember:      Subscripted by ({0})", subscript);
					}
					string text = $"({subscript})";
					member += text;
				}
				// Any token other than a comma ends the list; it must then be ")", or PE_3003
				// follows.
				if (Token != ParserToken.Comma)
				{
					break;
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(result: false);
				}
			}
			if (Token != ParserToken.RightParenthesis)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3003_ExpectedRightParen));
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Returns the object's default property as (code, name, value), or false with (-1, "",
		/// null) when it has none. In check mode a failed read gives the default Value.
		/// </summary>
		private bool TryResolveDefaultPropertyValue(object theObject, out (int propertyCode, string member, Value invoker) result)
		{
			PropertyMetaInfo propertyMetaInfo = ObjectMetaInfoRegistry.Get(theObject)?.DefaultProperty;
			if (propertyMetaInfo != null)
			{
				Value invoker;
				if (IsEvaluateExpression())
				{
					ObjectMetaInfo.TryGetProperty<int>(theObject, propertyMetaInfo.PropertyCode, out object property);
					invoker = Value.Converter.ToValue(property);
				}
				else if (ObjectMetaInfo.TryGetProperty<int>(theObject, propertyMetaInfo.PropertyCode, out object property2))
				{
					invoker = Value.Converter.ToValue(property2);
				}
				else
				{
					invoker = default(Value);
				}
				result = (propertyMetaInfo.PropertyCode, propertyMetaInfo.Name, invoker);
				return true;
			}
			result = (-1, string.Empty, default(Value));
			return false;
		}

		/// <summary>
		/// Calls a method found by the token's name in theObject's metadata; "(" must follow the
		/// name. Arguments are parsed as for builtins, converted to each parameter's type (the
		/// element type for a params parameter) and passed to Invoke. An object result followed by
		/// more text is walked further with ParseMember.
		/// </summary>
		private bool ParseMethod(object theObject)
		{
			int argCount = 0;
			Value[] args = new Value[100];
			bool isParams = false;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			MethodMetaInfo methodMetaInfo = ObjectMetaInfoRegistry.Get(theObject).FindMethodInfo(TokenText);
			// Unknown name: false without consuming, so ParseMember can fall back to the default
			// property.
			if (methodMetaInfo == null)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			// A method name without "(" is not a call; the caller's scope rewinds the name.
			if (Token != ParserToken.LeftParenthesis)
			{
				return PARSER_RETURN(result: false);
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			int paramIndex = 0;
			while (true)
			{
				bool optional = false;
				if (paramIndex < methodMetaInfo.Parameters.Length)
				{
					ParameterInfo parameterInfo = methodMetaInfo.Parameters[paramIndex];
					optional = parameterInfo.IsOptional;
					isParams = parameterInfo.IsParams();
				}
				// Past the declared parameters: without a params parameter the loop ends; with
				// one, paramIndex is moved back to it so the next argument binds to it again. For
				// example, parameters (x, params rest) with "M(1,2,3)" bind 1 to x and 2 and 3 to
				// rest.
				if (paramIndex >= methodMetaInfo.Parameters.Length)
				{
					if (!isParams)
					{
						if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							break;
						}
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseMethod:    Shouldn't be any more parameters.");
						break;
					}
					if (Token == ParserToken.RightParenthesis)
					{
						break;
					}
					paramIndex--;
					while (paramIndex > 1 && !methodMetaInfo.Parameters[paramIndex].IsParams())
					{
						paramIndex--;
					}
					paramIndex--;
				}
				else
				{
					// A params parameter may receive no arguments at all.
					if (Token == ParserToken.RightParenthesis && methodMetaInfo.Parameters[paramIndex].IsParams())
					{
						break;
					}
					ParserToken separator = ParserToken.Comma;
					if (paramIndex > 0)
					{
						separator = Token;
						if (Token == ParserToken.Comma && !ParseToken())
						{
							return PARSER_RETURN(result: false);
						}
					}
					// An empty optional slot before ")" ends the list without adding an argument,
					// unlike ParseFunction; between commas it adds a null.
					if ((Token == ParserToken.Comma || Token == ParserToken.RightParenthesis || Token == ParserToken.None) && optional)
					{
						if (Token == ParserToken.RightParenthesis)
						{
							break;
						}
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "Method Parm {0}:  <null> (Optional)", argCount);
						}
						args[argCount] = default(Value);
						argCount++;
						if (Token != ParserToken.Comma)
						{
							break;
						}
					}
					else
					{
						if (separator != ParserToken.Comma)
						{
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3010_ExpectedComma));
						}
						if (Token == ParserToken.RightParenthesis || Token == ParserToken.None)
						{
							return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3013_ExpectedArgument));
						}
						ParseExpression();
						if (IsEvaluateExpression())
						{
							args[argCount] = Value;
							ParameterInfo parameterInfo2 = methodMetaInfo.Parameters[paramIndex];
							// The value converted to the parameter's type is what gets invoked.
							object value = Value.Converter.Convert(Value, isParams ? parameterInfo2.ParameterType.GetElementType() : parameterInfo2.ParameterType);
							Value = args[argCount] = Value.Converter.ToValue(value);
							if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
							{
								DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "Method Parm {0}:  \"{1}\"", argCount, (string)args[argCount]);
							}
						}
						argCount++;
						// Collection stops at ten arguments; a comma still pending then gives
						// PE_3014.
						if (argCount >= 10)
						{
							break;
						}
					}
				}
				paramIndex++;
			}
			if (Token == ParserToken.Comma)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3014_ExpectedEndOfFunction));
			}
			if (Token != ParserToken.RightParenthesis)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3003_ExpectedRightParen));
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			if (IsEvaluateExpression())
			{
				// Arguments go to Invoke as objects, and its return is converted back to a Value.
				object[] callArgs = new object[argCount];
				for (int i = 0; i < argCount; i++)
				{
					callArgs[i] = Value.Converter.ToObject(args[i]);
				}
				Value = Value.Converter.ToValue(methodMetaInfo.Invoke(theObject, callArgs));
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseMethod:    Value = {0}", GetDescription(Value));
				}
			}
			// An object result followed by more tokens, as in "Obj.M().Prop", continues as a
			// member chain on the returned object. If that fails, the scope rewinds to just after
			// the call.
			if (Value.Type == 11 && Token != ParserToken.None)
			{
				object returnedObject = Value.Converter.ToObject(Value);
				if (returnedObject != null)
				{
					using (ScopeParserState scopeParserState = new ScopeParserState(this))
					{
						if (!ParseMember(returnedObject, "*"))
						{
							scopeParserState.Pop();
						}
						scopeParserState.DontRestore();
					}
				}
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Resolves the token as a variable in VariableManager. When evaluating, a known variable's
		/// value is loaded and an unknown one reads as "", which is PE_3022 unless assigning or
		/// evaluating for a property. Unknown names are then rejected, ignored or created according
		/// to m_AutoVariableOption. A following "(" or "." leads into ParseArray or ParseRecord.
		/// </summary>
		private bool ParseVariable()
		{
			Variable variable = null;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			string tokenText = TokenText;
			if (IsEvaluateExpression())
			{
				variable = VariableManager[TokenText];
				if (variable != null)
				{
					Value = variable.Get();
				}
				else
				{
					Value = new Value("");
					if (!IsAssignExpression() && !IsEvaluatingForProperty())
					{
						return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3022_UndefinedVariable));
					}
				}
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseVariable:    Value = {0}", GetDescription(Value));
				}
			}
			// The hook is asked even in check mode, with code 2 when assigning and 1 when reading.
			if (!m_ParserHook(IsAssignExpression() ? 2 : 1, tokenText, null))
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3021_NotHavePermission));
			}
			// With auto-define disabled, an unknown name is PE_3022 even as an assignment target.
			if (variable == null && m_AutoVariableOption != AutoVariableOptions.IGNORE_UNDEFINED_VARIABLES && m_AutoVariableOption == AutoVariableOptions.DISABLE_AUTO_DEFINE_UNDEFINED_VARIABLES)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3022_UndefinedVariable));
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			if (variable == null)
			{
				// Check mode: an unknown name is accepted without any further parsing.
				if (m_AutoVariableOption == AutoVariableOptions.IGNORE_UNDEFINED_VARIABLES)
				{
					return true;
				}
				// Only an evaluated assignment creates the variable. A following "(" makes its
				// initial value an empty VArray so that it can be indexed.
				if (IsAssignExpression() && IsEvaluateExpression())
				{
					Value initialValue = default(Value);
					if (Token == ParserToken.LeftParenthesis)
					{
						initialValue = new Value(new VArray());
					}
					// If Add returns null, the parse fails without recording an error.
					if ((variable = VariableManager.Add(tokenText, initialValue)) == null)
					{
						return PARSER_RETURN(result: false);
					}
				}
			}
			// A plain name: the LValue is the variable itself.
			if (Token != ParserToken.LeftParenthesis && Token != ParserToken.Period)
			{
				if (IsEvaluateExpression() && variable != null)
				{
					LValue = LValueFactory.CreateLValue(variable);
				}
				return PARSER_RETURN(result: true);
			}
			if (IsEvaluateExpression())
			{
				if (variable != null)
				{
					LValue = LValueFactory.CreateLValue(variable);
					Value pValue = variable.Get();
					switch (Token)
					{
					case ParserToken.LeftParenthesis:
						if (!ParseArray(pValue))
						{
							return PARSER_RETURN(result: false);
						}
						break;
					case ParserToken.Period:
						if (!ParseRecord(pValue))
						{
							return PARSER_RETURN(result: false);
						}
						break;
					}
				}
				else if (!IsAssignExpression())
				{
					if (IsEvaluatingForProperty())
					{
						Value = Value.MakeError();
					}
					else
					{
						return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3015_UndefinedArrayOrRecord));
					}
				}
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Handles ".field" on a record value (type 15, cast to VRecord) with Token on ".". The
		/// LValue names the field, and Value becomes the field's value, or stays the record when no
		/// such field exists. A further "(" or "." continues into ParseArray or ParseRecord on that
		/// value.
		/// </summary>
		private bool ParseRecord(Value pValue)
		{
			PARSER_TRACE();
			if (pValue.Type != 15)
			{
				// A non-record fails without recording an error; the caller then reports PE_3005.
				return PARSER_RETURN(result: false);
			}
			VRecord vRecord = (VRecord)pValue;
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			// The LValue names the field even when the record does not have it yet.
			LValue = LValueFactory.CreateLValue(vRecord, TokenText);
			VElement element;
			if ((element = vRecord[TokenText]) != null)
			{
				pValue = element.Value;
			}
			if (IsEvaluateExpression())
			{
				Value = pValue;
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			switch (Token)
			{
			case ParserToken.LeftParenthesis:
				ParseArray(pValue);
				break;
			case ParserToken.Period:
				ParseRecord(pValue);
				break;
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Handles "(i, j, ...)" on an array value (type 12, cast to VArray). The subscripts are
		/// evaluated into an Index. The element then becomes the result, with the incoming LValue
		/// plus the index, or a following "." treats the element as a record.
		/// </summary>
		private bool ParseArray(Value pValue)
		{
			Index index = new Index();
			PARSER_TRACE();
			// LValue is copied first because evaluating the subscripts, such as the variable in
			// "a(i)", overwrites LValue.
			LValue lValue = new LValue(LValue);
			if (pValue.Type != 12)
			{
				return PARSER_RETURN(result: false);
			}
			VArray vArray = (VArray)pValue;
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			while (Token != ParserToken.RightParenthesis)
			{
				if (!ParseExpression(EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION))
				{
					return PARSER_RETURN(result: false);
				}
				if (IsEvaluateExpression())
				{
					index.AddDimension((int)Value);
				}
				if (Token != ParserToken.Comma)
				{
					break;
				}
				if (!ParseToken())
				{
					return PARSER_RETURN(result: false);
				}
			}
			if (Token != ParserToken.RightParenthesis)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3003_ExpectedRightParen));
			}
			if (!ParseToken())
			{
				return PARSER_RETURN(result: false);
			}
			if (Token == ParserToken.Period)
			{
				pValue = vArray[index];
				if (!ParseRecord(pValue))
				{
					return PARSER_RETURN(result: false);
				}
			}
			else
			{
				// For example, "a(2,3)" sets Value to the element at index (2,3) and the LValue to
				// a with that index.
				Value = vArray[index];
				LValue = new LValue(lValue);
				LValue.SetIndex(index);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Reads the next token into Token and the token buffer, after saving the current iterator,
		/// token, value and text for ParsePutBack. Number, string, identifier or keyword, and
		/// operator are tried in that order, and the first match wins.
		/// </summary>
		private bool ParseToken()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			// Saved before whitespace is skipped, so CalculateExpression's EndPosition for "1 2"
			// points at the space, offset 1.
			m_PreviousExprIterator = m_ExprIterator;
			PreviousToken = Token;
			PreviousValue = Value;
			PreviousTokenText = TokenText;
			while (IsWhiteSpace((char)m_ExprIterator))
			{
				m_ExprIterator++;
			}
			// "]" also ends the text, so "1]2" parses as "1" and CalculateExpression reports
			// EndPosition 1.
			if ((char)m_ExprIterator == 0 || (char)m_ExprIterator == ']')
			{
				Token = ParserToken.None;
				CopyStringToCharArray(m_TokenCharArray, "<END>");
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseToken:       <end of expression>");
				}
				return PARSER_RETURN(result: true);
			}
			// Each scanner writes its text from the start of the token buffer.
			m_TokenIterator = new StringIterator(m_TokenCharArray, 0);
			if (ParseNumber())
			{
				return PARSER_RETURN(result: true);
			}
			if (ParseString())
			{
				return PARSER_RETURN(result: true);
			}
			if (ParseIdentifier())
			{
				return PARSER_RETURN(result: true);
			}
			if (ParseOperator())
			{
				return PARSER_RETURN(result: true);
			}
			// No scanner matched: the single character becomes the token text, Token is Error and
			// PE_3000 is recorded; "1 @ 2" stops at "@".
			m_TokenIterator.Value = (char)m_ExprIterator++;
			m_TokenIterator++;
			m_TokenIterator.Value = '\0';
			Token = ParserToken.Error;
			return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3000_ExpectedOperator));
		}

		/// <summary>
		/// Undoes the last ParseToken only. A second call restores the same state again, so it
		/// cannot step back two tokens.
		/// </summary>
		private void ParsePutBack()
		{
			m_ExprIterator = m_PreviousExprIterator;
			Token = PreviousToken;
			Value = PreviousValue;
			CopyStringToCharArray(m_TokenCharArray, PreviousTokenText);
		}

		/// <summary>
		/// Tries the table in order against the start of the remaining text; FormatToken is what
		/// moves the iterator past the match.
		/// </summary>
		private bool ParseOperator()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			OperatorDefinition[] operators = OperatorTable.Operators;
			int i = 0;
			while (i < operators.Length)
			{
				OperatorDefinition operatorDefinition = operators[i];
				if (string.Compare(m_ExprIterator.ToString(), 0, operatorDefinition.Name, 0, operatorDefinition.Name.Length) == 0)
				{
					CopyStringToCharArray(m_TokenCharArray, operatorDefinition.Name);
					Token = operatorDefinition.Token;
					FormatToken();
					if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
					{
						DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseOperator:    Got \"{0}\"", TokenText);
					}
					return PARSER_RETURN(result: true);
				}
				i++;
			}
			return PARSER_RETURN(result: false);
		}

		/// <summary>
		/// Reads a keyword operator or a name. A name starts with a letter, "_" or char 171,
		/// continues with letters, digits and "_", and may end with char 187. Keywords are checked
		/// first.
		/// </summary>
		private bool ParseIdentifier()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if (!char.IsLetter((char)m_ExprIterator) && (char)m_ExprIterator != '_' && (char)m_ExprIterator != 171)
			{
				return PARSER_RETURN(result: false);
			}
			OperatorDefinition[] keywords = KeywordTable.Keywords;
			for (int i = 0; i < keywords.Length; i++)
			{
				OperatorDefinition keyword = keywords[i];
				if (string.Compare(m_ExprIterator.ToString(), 0, keyword.Name, 0, keyword.Name.Length, StringComparison.OrdinalIgnoreCase) == 0)
				{
					// A keyword counts only when no name character follows: in "Notes", Not is
					// followed by "e", so the whole word is read as an identifier; at the end of
					// text the NUL ends the keyword.
					char next = (char)(m_ExprIterator + keyword.Name.Length);
					if (!char.IsLetter(next) && !char.IsDigit(next) && next != '_')
					{
						CopyStringToCharArray(m_TokenCharArray, keyword.Name);
						Token = keyword.Token;
						FormatToken();
						if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
						{
							DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseKeyword:     Got \"{0}\"", TokenText);
						}
						return PARSER_RETURN(result: true);
					}
				}
			}
			if ((char)m_ExprIterator == 171)
			{
				m_TokenIterator.Value = (char)m_ExprIterator++;
				m_TokenIterator++;
			}
			while (char.IsLetter((char)m_ExprIterator) || char.IsDigit((char)m_ExprIterator) || (char)m_ExprIterator == '_')
			{
				m_TokenIterator.Value = (char)m_ExprIterator++;
				m_TokenIterator++;
			}
			if ((char)m_ExprIterator == 187)
			{
				m_TokenIterator.Value = (char)m_ExprIterator++;
				m_TokenIterator++;
			}
			m_TokenIterator.Value = '\0';
			Token = ParserToken.Identifier;
			// A name that starts with char 171 is read whole and then reported as PE_3005.
			if (m_TokenCharArray[0] == 171)
			{
				return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3005_ExpectedObjectOrVariable));
			}
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseIdentifier:  Got \"{0}\"", TokenText);
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Scans a numeric literal. "0x", "&amp;H" or "#" introduce hex and "&amp;O" octal, neither
		/// taking a fraction; decimal digits may take one "." and more digits, giving a double.
		/// Integers are parsed as uint, saturating at uint.MaxValue when too large, then
		/// reinterpreted as int.
		/// </summary>
		private bool ParseNumber()
		{
			bool allowFraction = true;
			bool isHex = false;
			bool isOctal = false;
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			string prefix = m_ExprIterator.ToString();
			if (prefix.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || prefix.StartsWith("&H", StringComparison.OrdinalIgnoreCase))
			{
				prefix = prefix.Substring(0, 2);
			}
			else if (prefix.StartsWith("#", StringComparison.OrdinalIgnoreCase))
			{
				prefix = prefix.Substring(0, 1);
			}
			else
			{
				prefix = null;
			}
			if (prefix != null)
			{
				// A prefix counts only when a hex digit follows; otherwise nothing is consumed, so
				// "&Hz" reads as "&" followed by the name "Hz".
				if (!Uri.IsHexDigit((char)(m_ExprIterator + prefix.Length)))
				{
					return PARSER_RETURN(result: false);
				}
				isHex = true;
				allowFraction = false;
				m_ExprIterator += prefix.Length;
				// Hex text is stored with a "0x" prefix whatever was written, so "&H1F" and "#1F"
				// both become "0x1F".
				m_TokenIterator.Value = '0';
				m_TokenIterator++;
				m_TokenIterator.Value = 'x';
				m_TokenIterator++;
				while (Uri.IsHexDigit((char)m_ExprIterator))
				{
					m_TokenIterator.Value = (char)m_ExprIterator++;
					m_TokenIterator++;
				}
			}
			else
			{
				string octalPrefix = m_ExprIterator.ToString();
				if (octalPrefix.StartsWith("&O", StringComparison.OrdinalIgnoreCase))
				{
					octalPrefix = octalPrefix.Substring(0, 2);
					if ((char)(m_ExprIterator + octalPrefix.Length) < '0' || (char)(m_ExprIterator + octalPrefix.Length) > '7')
					{
						return PARSER_RETURN(result: false);
					}
					isOctal = true;
					allowFraction = false;
					m_ExprIterator += octalPrefix.Length;
					while ((char)m_ExprIterator >= '0' && (char)m_ExprIterator <= '7')
					{
						m_TokenIterator.Value = (char)m_ExprIterator++;
						m_TokenIterator++;
					}
				}
				else
				{
					if (!char.IsDigit((char)m_ExprIterator))
					{
						return PARSER_RETURN(result: false);
					}
					while (char.IsDigit((char)m_ExprIterator))
					{
						m_TokenIterator.Value = (char)m_ExprIterator++;
						m_TokenIterator++;
					}
				}
			}
			Token = ParserToken.Number;
			// A "." directly after decimal digits starts a fraction: "1.5" becomes the double 1.5
			// and "1." becomes 1.0.
			if (allowFraction && (char)m_ExprIterator == '.')
			{
				m_TokenIterator.Value = (char)m_ExprIterator++;
				m_TokenIterator++;
				while (char.IsDigit((char)m_ExprIterator))
				{
					m_TokenIterator.Value = (char)m_ExprIterator++;
					m_TokenIterator++;
				}
				m_TokenIterator.Value = '\0';
				Value = new Value(double.Parse(TokenText, CultureInfo.InvariantCulture));
				if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
				{
					DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseNumber:      Value = {0}", GetDescription(Value));
				}
				return PARSER_RETURN(result: true);
			}
			m_TokenIterator.Value = '\0';
			string numberText = TokenText;
			uint number;
			if (isHex)
			{
				// The "0x" is stripped for parsing, and values above uint.MaxValue saturate. For
				// example, "&H1F" is 31, and "&HFFFFFFFF" is -1 after the int cast.
				if (!uint.TryParse(numberText.Substring(2), NumberStyles.AllowHexSpecifier, null, out number))
				{
					number = uint.MaxValue;
				}
			}
			else if (isOctal)
			{
				number = Convert.ToUInt32(numberText, 8);
			}
			else if (!uint.TryParse(numberText, out number))
			{
				number = uint.MaxValue;
			}
			// The cast keeps the bits, so values above int.MaxValue turn negative: "3000000000"
			// gives -1294967296, and "99999999999" saturates and gives -1.
			int pInt = (int)number;
			Value = new Value(pInt);
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseNumber:      Value = {0}", GetDescription(Value));
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Reads a double-quoted string literal. A doubled quote inside stands for one quote, so
		/// the literal "a""b" gives a"b. Reaching NUL before the closing quote gives PE_3001.
		/// </summary>
		private bool ParseString()
		{
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			if ((char)m_ExprIterator != '"')
			{
				return PARSER_RETURN(result: false);
			}
			m_ExprIterator++;
			while (true)
			{
				if ((char)m_ExprIterator == 0)
				{
					m_TokenIterator.Value = '\0';
					return PARSER_RETURN(PARSER_FAIL(this, ParserErrors.PE_3001_UnterminatedStringConstant));
				}
				if ((char)m_ExprIterator == '"')
				{
					m_ExprIterator++;
					if ((char)m_ExprIterator != '"')
					{
						break;
					}
				}
				m_TokenIterator.Value = (char)m_ExprIterator++;
				m_TokenIterator++;
			}
			m_TokenIterator.Value = '\0';
			Token = ParserToken.String;
			Value = new Value(TokenText);
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Trace, "ParseString:      Value = {0}", GetDescription(Value));
			}
			return PARSER_RETURN(result: true);
		}

		/// <summary>
		/// Records only the first error: once ErrorCode is set, later calls change nothing and
		/// return false. At the end of text the location is the expression length with length 0,
		/// and the message names the whole expression. Otherwise the location covers the current
		/// token and the message names its text; in both cases Value becomes an error value.
		/// </summary>
		private bool ParseError(ParserErrors iError, [CallerFilePath] string filename = "", [CallerLineNumber] int lineNumber = 0)
		{
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Error, "ParseError called from {0}:{1}", filename, lineNumber);
			}
			PARSER_TRACE();
			if (ErrorCode != 0)
			{
				return PARSER_RETURN(result: false);
			}
			ErrorCode = iError;
			if (Token == ParserToken.None)
			{
				ErrorLocation = Expression.Length;
				ErrorLength = 0;
			}
			else
			{
				// The position is computed from the text after the current token. Example: offset
				// 7 with token "abc" gives location 4. In check mode FormatToken has also stepped
				// over the spaces after an operator, which are not part of it.
				StringIterator tokenEnd = m_ExprIterator;
				while (!IsEvaluateExpression() && tokenEnd.Offset > 0 && (char)(tokenEnd - 1) == ' ')
				{
					tokenEnd--;
				}
				ErrorLocation = tokenEnd.Offset - TokenText.Length;
				ErrorLength = TokenText.Length;
			}
			Value = Value.MakeError();
			string text = StringResource.Load(iError);
			if (Token == ParserToken.None)
			{
				ErrorMessage = ixrinia.Utilities.ErrorMessage.Format(text, new string[] { Expression });
			}
			else
			{
				ErrorMessage = ixrinia.Utilities.ErrorMessage.Format(text, new string[] { TokenText });
			}
			if (DebugSingleton.IsLogCategoryEnabled(LogCategory.Parser, LogLevel.Debug))
			{
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Error, "Error:       {0}", ErrorMessage);
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Error, " Code:       {0} ({1})", Token, Token.ToString());
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Error, "Token:       \"{0}\"", TokenText);
				DebugSingleton.Trace(LogCategory.Parser, LogLevel.Error, " Expr:       \"{0}\"", m_ExprIterator.ToString());
			}
			return PARSER_RETURN(result: false);
		}

		/// <summary>
		/// Space, tab, CR and LF only; other Unicode spaces are not skipped.
		/// </summary>
		private static bool IsWhiteSpace(char c)
		{
			if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Steps the iterator over an operator or keyword. In check mode it also fixes the spacing
		/// around it: one space before, except before ")", "," and ".", and one after, except after
		/// "(" and ".". For example, "a+b" becomes "a + b".
		/// </summary>
		private void FormatToken()
		{
			int pSpaces;
			if (!IsEvaluateExpression())
			{
				pSpaces = ((Token == ParserToken.RightParenthesis || Token == ParserToken.Comma || Token == ParserToken.Period) ? 0 : 1);
				FormatSpaces(pSpaces);
			}
			m_ExprIterator += TokenText;
			if (!IsEvaluateExpression())
			{
				pSpaces = ((Token == ParserToken.LeftParenthesis || Token == ParserToken.Period) ? 0 : 1);
				FormatSpaces(pSpaces);
			}
		}

		/// <summary>
		/// Leaves exactly iSpaces spaces (0 or 1) before the iterator's text. It backs up over all
		/// spaces there, keeps up to iSpaces of them, inserts any that are missing and deletes the
		/// surplus, ending after the kept spaces. At offset 0 no space is kept. For example, "a
		/// +b" at "+" with one wanted keeps one space and deletes the other.
		/// </summary>
		private void FormatSpaces(int iSpaces)
		{
			if (m_ExprIterator.Offset == 0)
			{
				iSpaces = 0;
			}
			while (m_ExprIterator.Offset > 0)
			{
				if ((char)(m_ExprIterator - 1) != ' ')
				{
					break;
				}
				m_ExprIterator--;
			}
			for (; iSpaces > 0; iSpaces--)
			{
				if ((char)m_ExprIterator != ' ')
				{
					break;
				}
				m_ExprIterator++;
			}
			// Missing spaces are inserted by moving the rest of the text, with its NUL, one place
			// right; surplus spaces are removed by moving it one place left.
			while (iSpaces > 0)
			{
				int length = m_ExprIterator.ToString().Length;
				for (int i = length; i >= 0; i--)
				{
					StringIterator target = m_ExprIterator + (i + 1);
					target.Value = (char)(m_ExprIterator + i);
				}
				m_ExprIterator.Value = ' ';
				m_ExprIterator++;
				iSpaces--;
			}
			while ((char)m_ExprIterator == ' ')
			{
				int length = m_ExprIterator.ToString().Length;
				for (int i = 0; i < length; i++)
				{
					StringIterator target = m_ExprIterator + i;
					target.Value = (char)(m_ExprIterator + (i + 1));
				}
			}
		}

		/// <summary>
		/// Matches value against a Like pattern and returns -1 on a match, 0 otherwise. "?" is any
		/// one character, "#" one digit, "*" any run, "[list]" one listed character and "[!list]"
		/// one unlisted; other characters must match exactly, case included. For example, "a1c"
		/// Like "a#c" is -1, and "abc" Like "a[!b]c" is 0.
		/// </summary>
		private static int CompareLike(string value, string pattern, bool bRecurs)
		{
			char[] valueChars = value.ToCharArray();
			char[] patternChars = pattern.ToCharArray();
			StringIterator valueIterator = new StringIterator(valueChars, 0);
			StringIterator patternIterator = new StringIterator(patternChars, 0);
			while ((bool)valueIterator && (bool)patternIterator)
			{
				if ((char)patternIterator == '?')
				{
					valueIterator++;
					patternIterator++;
				}
				else if ((char)patternIterator == '#')
				{
					if ((char)valueIterator >= '0' && (char)valueIterator <= '9')
					{
						valueIterator++;
						patternIterator++;
					}
					else
					{
						return 0;
					}
				}
				else if ((char)patternIterator == '*')
				{
					// Only the top level expands '*'. Inner calls return 0 when they meet another
					// '*' before the value ends.
					if (!bRecurs)
					{
						return 0;
					}
					// Finds the first value position from which the rest of the pattern matches
					// without further "*" expansion, and resumes there. "abc" against "a*c" tries
					// "bc" against "c", then "c", which matches. If no position matches, the value
					// is used up, and any pattern left other than trailing "*" makes the result 0.
					StringIterator matchIterator = valueIterator;
					for (; (bool)matchIterator; matchIterator++)
					{
						if (CompareLike(matchIterator.ToString(), (patternIterator + 1).ToString(), bRecurs: false) != 0)
						{
							break;
						}
					}
					valueIterator = matchIterator;
					patternIterator++;
				}
				else if ((char)patternIterator == '[')
				{
					bool negate = false;
					patternIterator++;
					if ((char)patternIterator == '!')
					{
						negate = true;
						patternIterator++;
					}
					// A "[" with no closing "]", or a list longer than 256 characters, never
					// matches.
					StringIterator endIterator = patternIterator.Find(']');
					if (!endIterator)
					{
						return 0;
					}
					if ((int)(endIterator - patternIterator) > 256)
					{
						return 0;
					}
					// The whole rest of the pattern is passed; ExpandCharList stops at the "]".
					string charList = ExpandCharList(patternIterator.ToString());
					if (negate)
					{
						if (-1 != charList.IndexOf((char)valueIterator))
						{
							return 0;
						}
					}
					else if (-1 == charList.IndexOf((char)valueIterator))
					{
						return 0;
					}
					valueIterator++;
					patternIterator = endIterator + 1;
				}
				else
				{
					if ((char)valueIterator != (char)patternIterator)
					{
						return 0;
					}
					valueIterator++;
					patternIterator++;
				}
			}
			// Trailing '*' match the empty rest of the value.
			while (!valueIterator && (char)patternIterator == '*')
			{
				patternIterator++;
			}
			if ((bool)valueIterator || (bool)patternIterator)
			{
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Turns a Like character list into the distinct characters it covers, in code order. "x-y"
		/// adds the inclusive range when x &lt;= y; any other character adds itself. For example,
		/// "ca-c]" gives "abc", while "c-a" gives "-ac" because a reversed range is read as three
		/// plain characters.
		/// </summary>
		private static string ExpandCharList(string chars)
		{
			char[] charArray = chars.ToCharArray();
			bool[] included = new bool[256];
			StringIterator iterator = new StringIterator(charArray, 0);
			while ((bool)iterator && (char)iterator != 0 && (char)iterator != ']')
			{
				if ((char)(iterator + 1) == '-')
				{
					int first = (char)iterator;
					int last = (char)(iterator + 2);
					if (first != 0 && first <= last)
					{
						for (int i = first; i <= last; i++)
						{
							included[i] = true;
						}
						iterator += 3;
						continue;
					}
				}
				included[(char)iterator] = true;
				iterator++;
			}
			// A range can expand past the length of the input, so the list is built anew.
			StringBuilder list = new StringBuilder();
			// Index 0 is skipped, so NUL never appears in the list.
			for (int j = 1; j < 256; j++)
			{
				if (included[j])
				{
					list.Append((char)j);
				}
			}
			return list.ToString();
		}

		/// <summary>
		/// Debug text for a Value: type codes 0, 1, 2, 3, 5 and 9 get named forms and the rest show
		/// their string form; an empty string prints as NULL!.
		/// </summary>
		public static string GetDescription(Value value)
		{
			switch (value.Type)
			{
			case 0:
				return "NLVT_NULL";
			case 1:
				return "NLVT_ERROR";
			case 2:
				return string.Format("NLVT_BOOL({0})", (bool)value);
			case 3:
				return string.Format("NLVT_INTEGER({0})", (long)value);
			case 5:
				return string.Format("NLVT_DOUBLE({0})", (double)value);
			case 9:
			{
				string text = (string)value;
				if (!string.IsNullOrEmpty(text))
				{
					return "NLVT_STRING(\"" + text + "\")";
				}
				return "NLVT_STRING(NULL!)";
			}
			default:
			{
				string text = (string)value;
				if (!string.IsNullOrEmpty(text))
				{
					return "NLVT_?(\"" + text + "\")";
				}
				return "NLVT_?(NULL!)";
			}
			}
		}

		/// <summary>
		/// Stores the services and options and starts with no token, no error and a null Value. The
		/// expression buffer is at least 4097 characters, the text plus a NUL. The hook starts as
		/// NullParserHook until the static entry points replace it.
		/// </summary>
		private Parser(ILValueFactory lvalueFactory, IVariableManager variableManager, IGlobalObjectCollection globalObjectCollection, IBuiltins builtins, string expression, EvaluateExpressionOptions evaluateExpressionOption, AssignExpressionOptions assignExpressionOption, EvaluatingForPropertyOptions evaluatingForProperty, EvaluateDefaultProperties evaluateDefaultProperties, AutoVariableOptions autoVariableOption)
		{
			LValueFactory = lvalueFactory;
			VariableManager = variableManager;
			GlobalObjectCollection = globalObjectCollection;
			Builtins = builtins;
			m_EvaluateExpressionOption = evaluateExpressionOption;
			m_AssignExpressionOption = assignExpressionOption;
			m_EvaluatingForProperty = evaluatingForProperty;
			m_AutoVariableOption = autoVariableOption;
			m_EvaluateDefaultProperties = evaluateDefaultProperties;
			m_ParserStack = new Stack<ParserState>();
			Value = default(Value);
			Token = ParserToken.Unknown;
			ErrorCode = 0;
			ErrorLocation = 0;
			ErrorLength = 0;
			PreviousToken = ParserToken.Unknown;
			RecursionDepth = 0;
			Expression = expression;
			ErrorMessage = string.Empty;
			int length = Math.Max(expression.Length, 4096);
			m_ExprCharArray = new char[length + 1];
			m_TokenCharArray = new char[4097];
			CopyStringToCharArray(m_ExprCharArray, expression);
			m_ExprIterator = new StringIterator(m_ExprCharArray, 0);
			m_TokenIterator = new StringIterator(m_TokenCharArray, 0);
			m_ParserHook = NullParserHook;
		}

		/// <summary>
		/// Pushes a copy of the current ParserState, made by CopyTo.
		/// </summary>
		private void PushState()
		{
			ParserState parserState = new ParserState();
			CopyTo(parserState);
			m_ParserStack.Push(parserState);
		}

		/// <summary>
		/// Drops the top snapshot, first copying it back when bRestore is set; an empty stack is
		/// ignored.
		/// </summary>
		private void PopState(bool bRestore)
		{
			if (m_ParserStack.Count != 0)
			{
				if (bRestore)
				{
					m_ParserStack.Peek().CopyTo(this);
				}
				m_ParserStack.Pop();
			}
		}

		private bool IsEvaluateExpression()
		{
			return m_EvaluateExpressionOption == EvaluateExpressionOptions.ENABLE_EXPRESSION_EVALUATION;
		}

		private bool IsAssignExpression()
		{
			return m_AssignExpressionOption == AssignExpressionOptions.ENABLE_EXPRESSION_ASSIGNMENT;
		}

		private bool IsEvaluatingForProperty()
		{
			return m_EvaluatingForProperty == EvaluatingForPropertyOptions.ENABLE_EVALUATION_FOR_PROPERTY;
		}

		private Value CalculatedValue()
		{
			return Value;
		}

		private ILValueFactory LValueFactory { get; }

		private IVariableManager VariableManager { get; }

		private IGlobalObjectCollection GlobalObjectCollection { get; }

		private IBuiltins Builtins { get; }

		private string Expression { get; }

		/// <summary>
		/// Reads property innerPropertyCode of innerObject into propertyValue. With no object or a
		/// negative code it succeeds and leaves propertyValue unchanged. When evaluating, the
		/// subscripts in innerIndex are used and a failed read returns false, which callers report
		/// as PE_3026. In check mode the read ignores the index, and a failure yields the default
		/// Value.
		/// </summary>
		private bool GetObjectPropertyProxy(object innerObject, int innerPropertyCode, Index innerIndex, ref Value propertyValue)
		{
			if (innerObject != null && innerPropertyCode >= 0)
			{
				if (IsEvaluateExpression())
				{
					if (!ObjectMetaInfo.TryGetProperty<int>(innerObject, innerPropertyCode, (int[])innerIndex, out object property))
					{
						return false;
					}
					propertyValue = Value.Converter.ToValue(property);
				}
				else if (ObjectMetaInfo.TryGetProperty<int>(innerObject, innerPropertyCode, out object property2))
				{
					propertyValue = Value.Converter.ToValue(property2);
				}
				else
				{
					propertyValue = default(Value);
				}
			}
			return true;
		}
	}
}
