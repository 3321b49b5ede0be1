using System;

namespace ixrinia.CIndex
{
	/// <summary>
	/// This is a special implementation of the C# .NET CLR exception that holds support for exceptions that return the CIndex error codes.
	/// </summary>
	public class CIndexException : Exception
	{
		/// <summary>
		/// Instance variable for holding the error code.
		/// </summary>
		private int m_CIndexErrorCode;

		/// <summary>
		/// Constructor method for the exception holding the CIndex error code and a description message.
		/// </summary>
		/// <param name="cIndexErrorCode">The int error code being returned.</param>
		/// <param name="description">The description string you want to associate with the thrown exception.</param>
		public CIndexException(int cIndexErrorCode, string description)
			: base(description)
		{
			// The code is kept apart from the message so callers can compare it with the NLCDE_
			// constants. It is either an engine code or one chosen by the wrapper, such as
			// NLCDE_BADPARM.
			m_CIndexErrorCode = cIndexErrorCode;
		}

		/// <summary>
		/// Property method for strongly typed access to the instance variable m_CIndexErrorCode.
		/// </summary>
		public int ErrorCode
		{
			get { return m_CIndexErrorCode; }
		}
	}
}
