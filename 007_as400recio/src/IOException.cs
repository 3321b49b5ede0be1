/*
 * Exception that carries an optional code plus its own CString copy of the message, which
 * getMessage and toString read instead of the base message.
 */
using System;
namespace as400recio {
	public class IOException : Exception {
		public IOException(string message) : base(message)
		{
			message_ = new CString(message);
		}

		public IOException(CString message) : base(message)
		{
			message_ = message;
		}

		public IOException(string message, int code) : base(message, code)
		{
			this.message_ = new CString(message);
		}

		public IOException(CString message, int code) : base(message, code)
		{
			message_ = message;
		}

		public IOException() : base("")
		{
		}
		/// <summary>
		/// Takes the message and code from another IOException.
		/// </summary>
		public IOException(IOException srcValue) : base(srcValue.getMessage(), srcValue.getExcCode()) {
			message_ = srcValue.message_;
		}
		
		public override CString getMessage() {
			return message_;
		}

		/// <summary>
		/// Gives just IOException when message_ is empty, and otherwise IOException followed by a
		/// colon and the message.
		/// </summary>
		public CString toString() {
			CString msg = new CString("IOException");
			if (message_.IsEmpty()) {
				return msg;
			}
			return msg + new CString(": ") + message_;
		}

		private CString message_ = new CString();

	}
}
