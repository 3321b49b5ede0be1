using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Parser error carrying its code and, when known, the position and length of the offending
	/// text.
	/// </summary>
	public class ParserException : NewlookRuntimeException
	{
		private readonly ParserErrors m_iError;			// Parser error code
		private readonly int m_iErrPos;					// Error position in parsed text
		private readonly int m_iErrLen;					// Number of characters in error
		private readonly string m_strParsedText;			// Text that was parsed

		public static string FormattedStringFrom(ParserErrors parseError, params string[] args)
		{
			// Load the string from the string resources
			string stringResource = StringResource.Load(parseError);

			// Format the string with the provided parameters
			return ErrorMessage.Format(stringResource, args);
		}

		/// <summary>
		/// The message is the resource string for the code, formatted with strError. Position and
		/// length are -1 because no location is known.
		/// </summary>
		public ParserException(ParserErrors iError, string strError) : base(FormattedStringFrom(iError, strError))
		{
			m_iError = iError;
			m_iErrPos = -1;
			m_iErrLen = -1;
		}

		public ParserException(ParserErrors iError, int iErrPos, int iErrLen, string strError)
			: base(strError)
		{
			m_iError = iError;
			m_iErrPos = iErrPos;
			m_iErrLen = iErrLen;
		}

		/// <summary>
		/// Only this overload sets ParsedText; the others leave it null.
		/// </summary>
		public ParserException(ParserErrors iError, int iErrPos, int iErrLen, string strError, string strParsedText)
			: base(strError)
		{
			m_iError = iError;
			m_iErrPos = iErrPos;
			m_iErrLen = iErrLen;
			m_strParsedText = strParsedText;
		}

		/*
		   Description: Return the error code from the parser
		*/

		public ParserErrors ErrorCode => m_iError;

		/*
		   Description: Return the position where the parsing error occured
		*/

		public int ErrorPosition => m_iErrPos;

		/*
		   Description: Return the number of characters in error, to highlight in the text
		*/

		public int ErrorLength => m_iErrLen;

		/*
		   Description: Return the string value that has information about what happened.
		*/

		public string ErrorDescription => Message;

		/*
		   Description: Return the parsed text that failed
		*/

		public string ParsedText => m_strParsedText;
	}
}
