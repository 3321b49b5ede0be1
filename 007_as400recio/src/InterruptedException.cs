/*
 * Exception for an interrupted wait that keeps its own CString message; the parameterless form
 * uses an empty message, and the copy constructor reuses the source's message.
 */
using System;

namespace as400recio {
	public class InterruptedException : Exception {
		public InterruptedException() : base(new CString(""))
		{
			message_ = new CString("");
		}
		
		public InterruptedException(CString message) : base(message)
		{
			message_ = message;
		}

		/**
		 * Constructs an InterruptedException.
		 * @param srcValue The source value.
		 **/
		public InterruptedException(InterruptedException srcValue) : base(srcValue.message_) {
			message_ = srcValue.message_;
		}

		private CString message_ = new CString();
	}
}
