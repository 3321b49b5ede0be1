/*
 * Exception for bad arguments; each constructor only forwards a string or CString message, with an
 * optional code, to the base exception.
 */
using System;
namespace as400recio {
	public class IllegalArgumentException : Exception {
		public IllegalArgumentException(string message) : base(message)
		{
		}
		public IllegalArgumentException(CString message) : base(message)
		{
		}
		public IllegalArgumentException(string message, int ExcCode) : base(message, ExcCode)
		{
		}
		public IllegalArgumentException(CString message, int ExcCode) : base(message, ExcCode)
		{
		}
	}
}
