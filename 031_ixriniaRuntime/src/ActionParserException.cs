using ixrinia.Resources;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Specific action parser error information for macro load.
    /// </summary>
    public class ActionParserException : ActionException
    {
        /// <summary>
        /// The generic error and its arguments form the message; the parser code and description
        /// are kept separately.
        /// </summary>
        public ActionParserException(RuntimeErrors error, ParserErrors parserErrorCode,
            string parserErrorDescription, params string[] args)
            : base(error, args)
        {
            ParserErrorCode = parserErrorCode;
            ParserDescription = parserErrorDescription;
        }

        // signifies whether this exception is an error or warning
        public ParserErrors ParserErrorCode { get; private set; }

        public string ParserDescription { get; private set; }
    }
}
