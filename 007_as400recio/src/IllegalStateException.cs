/*
 * Exception for calls made in the wrong state, forwarding a string or CString message and an
 * optional code to the base exception.
 */
using System;
namespace as400recio {
	public class IllegalStateException : Exception {
		public IllegalStateException(string message) : base(message)
		{
		}

        public IllegalStateException(CString message) : base(message)
		{
		}

        public IllegalStateException(string message, int code) : base(message, code)
		{
		}

        public IllegalStateException(CString message, int code) : base(message, code)
		{
		}
	}
}
