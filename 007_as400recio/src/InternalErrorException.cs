namespace as400recio {
	/// <summary>
	/// Carries an internal-error return code; the MRI key passed to the base equals the return
	/// code.
	/// </summary>
	public class InternalErrorException : RuntimeException, ReturnCodeException {
		/** 
		 * Data stream level not valid.
		 **/
		public const int DATA_STREAM_LEVEL_NOT_VALID = 1;
		
		/** 
		 * Data stream type unknown.
		 **/
		public const int DATA_STREAM_UNKNOWN = 2;

		/** 
		 * Password improperly encrypted.
		 **/
		public const int PASSWORD_IMPROPERLY_ENCRYPTED = 3;

		/** 
		 * Protocol error.
		 **/
		public const int PROTOCOL_ERROR = 4;

		/** 
		 * Syntax error.
		 **/
		public const int SYNTAX_ERROR = 5;

		/** 
		 * Unknown.
		 **/
		public const int UNKNOWN = 6;

		/** 
		 * VRM not valid.
		 **/
		public const int VRM_NOT_VALID = 7;

		/** 
		 * Security invalid state.
		 **/
		public const int SECURITY_INVALID_STATE = 8;

		/** 
		 * Unexpected return code.
		 **/
		public const int UNEXPECTED_RETURN_CODE = 9;

		private int rc_;

		/** 
		 * Constructs an InternalErrorException object.
		 * @param returnCode The return code.
		 **/
		public InternalErrorException(int returnCode) : base(new CString("InternalErrorException"), getMRIKey(returnCode)) {
			// Stored separately so getReturnCode is independent of the base code.
			rc_ = returnCode;
		}
		
		/** 
		 * Constructs an InternalErrorException object.
		 * @param srcValue The source value.
		 **/
		public InternalErrorException(InternalErrorException srcValue) : base(srcValue.getMessage(), srcValue.getExcCode()) {
			rc_ = srcValue.rc_;
		}

		/// <summary>
		/// The offending value is appended to the message, e.g. "InternalErrorException - Value 7".
		/// </summary>
		public InternalErrorException(int returnCode, int value) : base((new CString("InternalErrorException - Value ") + as400recio.Integer.toString(value)), getMRIKey(returnCode)) {
			rc_ = returnCode;
		}
		
		/// <summary>
		/// Message format is "InternalErrorException &lt;text&gt; - &lt;value&gt;".
		/// </summary>
		public InternalErrorException(int returnCode, CString text, int value) : base(new CString("InternalErrorException ") + text + " - " + as400recio.Integer.toString(value), getMRIKey(returnCode)) {
			rc_ = returnCode;
		}

		/** 
		 * Constructs an InternalErrorException object.
		 * @param pathname The pathname.
		 * @param returnCode The return code.
		 **/
		public InternalErrorException(CString pathname, int returnCode) : base((new CString("InternalErrorException - ") + pathname), getMRIKey(returnCode)) {
			// Path name is appended after " - " in the message.
			rc_ = returnCode;
		}

		/**
		 * Returns an MRI key which corresponds to a specific return code.
		 * @param returnCode The return code.
		 * @return The MRI key.
		**/
		public static int getMRIKey(int returnCode) {
			// Identity mapping: return code and MRI key are the same number.
			return returnCode;
		}
		
		/** 
		 * Returns the return code.
		 * @return The return code. 
		 **/
		public int getReturnCode() {
			return rc_;
		}
	}
}
