/*
 * An ApplicationException subclass whose sole constructor takes a message and the exception that
 * caused it.
 */
using System;

namespace obderio.Web
{
	public class SessionStateException : ApplicationException
	{
		public SessionStateException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
