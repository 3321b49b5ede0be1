/*
 * Holds the expression parser's mutable position and results: three string iterators, the current
 * and previous token, error details, the evaluated Value or LValue, and the recursion depth.
 * CopyTo assigns every member onto another instance, so a parser can take a snapshot and restore
 * it later. The option structs carry flags for expression, text and l-value evaluation.
 * ParserResult holds either a result or a ParserException, and each accessor throws when read in
 * the wrong state.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using Value = ixrinia.Objects.Value;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Represents the state of the expression parser.
    /// </summary>
    /// <remarks>
    /// The member variables become modified as the parser progress through an expression.
    /// </remarks>
    public class ParserState
    {
        /// <summary>
        /// Public fields, not properties, so parser code can work on the iterators directly; CopyTo
        /// copies all three.
        /// </summary>
        public StringIterator m_ExprIterator;
        public StringIterator m_TokenIterator;
        public StringIterator m_PreviousExprIterator;

        /// <summary>
        /// Token found by the scanner.
        /// </summary>
        public ParserToken Token { get; set; }

        /// <summary>
        /// Error message code.
        /// </summary>
        public ParserErrors ErrorCode { get; set; }

        /// <summary>
        /// Identifies the parsing location where a error was detected.
        /// </summary>
        public int ErrorLocation { get; set; }

        /// <summary>
        /// Identifies the token length around the location where a parsing error was detected.
        /// </summary>
        public int ErrorLength { get; set; }

        /// <summary>
        /// Error message text.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Evaluation result
        /// </summary>
        public Value Value { get; set; }

        /// <summary>
        /// Evaluation result
        /// </summary>
        public LValue LValue { get; set; }

        /// <summary>
        /// Previous token code.
        /// </summary>
        public ParserToken PreviousToken { get; set; }

        /// <summary>
        /// Previous token value.
        /// </summary>
        public string PreviousTokenText { get; set; }

        /// <summary>
        /// Paired with PreviousToken and PreviousTokenText; saved and restored through CopyTo like
        /// the other members.
        /// </summary>
        public Value PreviousValue { get; set; }

        /// <summary>
        /// Copied by CopyTo along with the rest of the state, so restoring a snapshot also restores
        /// the depth.
        /// </summary>
        public int RecursionDepth { get; set; }

        /// <summary>
        /// Assigns all fourteen members onto the target; the target must not be null.
        /// </summary>
        public void CopyTo(ParserState parserState)
        {
            parserState.Token = Token;
            parserState.ErrorCode = ErrorCode;
            parserState.ErrorLocation = ErrorLocation;
            parserState.ErrorLength = ErrorLength;
            parserState.ErrorMessage = ErrorMessage;
            parserState.m_ExprIterator = m_ExprIterator;
            parserState.m_TokenIterator = m_TokenIterator;
            parserState.Value = Value;
            parserState.LValue = LValue;
            parserState.PreviousToken = PreviousToken;
            parserState.PreviousTokenText = PreviousTokenText;
            parserState.m_PreviousExprIterator = m_PreviousExprIterator;
            parserState.PreviousValue = PreviousValue;
            parserState.RecursionDepth = RecursionDepth;
        }
    }

    /// <summary>
    /// A default-constructed instance reads EvaluateDefaultProperties as true and
    /// AutoDefineUndefinedVariables as false.
    /// </summary>
    public struct CalculateLValueOptions
    {
        bool m_AutoDefineUndefinedVariables;

        public bool EvaluateDefaultProperties
        {
            get
            {
                // The nullable backing field lets default(CalculateLValueOptions) mean true
                // without a constructor.
                return m_EvaluateDefaultProperties ?? true;
            }
            set
            {
                m_EvaluateDefaultProperties = (value);
            }
        }
        /// <summary>
        /// Public, so callers can set it back to null, which also reads as true.
        /// </summary>
        public bool? m_EvaluateDefaultProperties;

        public bool AutoDefineUndefinedVariables
        {
            get { return m_AutoDefineUndefinedVariables; }
            set { m_AutoDefineUndefinedVariables = value; }
        }
    }

    /// <summary>
    /// Plain auto-properties, so every flag is false in a default instance.
    /// </summary>
    public struct CalculateTextOptions
    {
        public bool EvaluationForProperties { get; set; }
        public bool AutoDefineUndefinedVariables { get; set; }
        public bool ThrowOnErrorValue { get; set; }
    }

    /// <summary>
    /// Uses the same nullable-default pattern as CalculateLValueOptions for
    /// EvaluateDefaultProperties; the other two flags default to false.
    /// </summary>
    public struct CalculateExpressionOptions
    {
        bool m_EvaluationForProperties;
        bool m_AutoDefineUndefinedVariables;
        public bool EvaluateDefaultProperties
        {
            get
            {
                return m_EvaluateDefaultProperties ?? true;
            }
            set
            {
                m_EvaluateDefaultProperties = (value);
            }
        }
        /// <summary>
        /// Private here, unlike the public field in CalculateLValueOptions.
        /// </summary>
        bool? m_EvaluateDefaultProperties;

        public bool EvaluationForProperties
        {
            get { return m_EvaluationForProperties; }
            set { m_EvaluationForProperties = value; }
        }

        public bool AutoDefineUndefinedVariables
        {
            get { return m_AutoDefineUndefinedVariables; }
            set { m_AutoDefineUndefinedVariables = value; }
        }
    }

    /// <summary>
    /// A default-constructed instance counts as failed with no exception, so reading either Result
    /// or Exception from it throws.
    /// </summary>
    public struct ParserResult<TResult>
    {
        bool m_Success;
        TResult m_Result;
        ParserException m_Exception;

        public static ParserResult<TResult> Succeeded(TResult result)
        {
            return new ParserResult<TResult> { Success = true, Result = result };
        }

        public static ParserResult<TResult> Failure(ParserException exception)
        {
            // Passing a null exception gives a failed result whose Exception getter still throws.
            return new ParserResult<TResult> { Success = false, Exception = exception };
        }

        public bool Success
        {
            get { return m_Success; }
            private set { m_Success = value; }
        }

        public bool Failed
        {
            get { return !Success; }
        }

        public TResult Result
        {
            get
            {
                // Reading Result after a failure throws InvalidOperationException rather than
                // returning default(TResult).
                if (!Success)
                    throw new System.InvalidOperationException("" +
                        "'Result' not available when operation fails.");

                return m_Result;
            }
            private set { m_Result = value; }
        }

        public ParserException Exception
        {
            get
            {
                // Throws whenever the stored exception is null, which includes every successful
                // result.
                return m_Exception ?? throw new System.InvalidOperationException("" +
                    "'Exception' not available when operation succeeds.");
            }
            private set { m_Exception = value; }
        }
    }
}
