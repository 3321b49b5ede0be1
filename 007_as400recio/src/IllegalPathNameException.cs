namespace as400recio {

	/// <summary>
	/// Carries a path return code; the MRI key passed to the base is the return code itself.
	/// </summary>
	public class IllegalPathNameException : RuntimeException, ReturnCodeException {
		/** 
		 * Object type not valid.
		 **/
		public const int OBJECT_TYPE_NOT_VALID = 1;

		/** 
		 * Library length not valid.
		 **/
		public const int LIBRARY_LENGTH_NOT_VALID = 2;

		/** 
		 * Object length not valid.
		 **/
		public const int OBJECT_LENGTH_NOT_VALID = 3;

		/** 
		 * Member length not valid.
		 **/
		public const int MEMBER_LENGTH_NOT_VALID = 4;

		/** 
		 * Type length not valid.
		 **/
		public const int TYPE_LENGTH_NOT_VALID = 5;

		/** 
		 * "QSYS.LIB" prefix missing.
		 **/
		public const int QSYS_PREFIX_MISSING = 6;

		/** 
		 * "QSYS.LIB" syntax not valid.
		 **/
		public const int QSYS_SYNTAX_NOT_VALID = 7;

		/** 
		 * Member without file.
		 **/
		public const int MEMBER_WITHOUT_FILE = 8;

		/** 
		 * Library specification not valid.
		 **/
		public const int LIBRARY_SPECIFICATION_NOT_VALID = 9;

		private int rc_;

		/** 
		 * Constructs an IllegalPathNameException.
		 * @param returnCode The return code. 
		 **/
		public IllegalPathNameException(int returnCode) : base(new CString("IllegalPathNameException"), getMRIKey(returnCode)) {
			// The return code is kept separately so getReturnCode works whatever the base stores.
			rc_ = returnCode;
		}
		
		/** 
		 * Constructs an IllegalPathNameException object.
		 * @param srcValue The source value.
		 **/
		public IllegalPathNameException(IllegalPathNameException srcValue) : base(srcValue.getMessage(), srcValue.getExcCode()) {
			// Copy constructor keeps message, code and return code of the source.
			rc_ = srcValue.rc_;
		}

		/** 
		 * Constructs an IllegalPathNameException.
		 * @param pathName The pathname.
		 * @param returnCode The return code.
		 **/
		public IllegalPathNameException(CString pathName, int returnCode) : base((new CString("IllegalPathNameException ") + pathName), getMRIKey(returnCode)) {
			// The path name is appended to the message text for diagnosis.
			rc_ = returnCode;
		}

		/** 
		 * Returns an MRI key which corresponds to a specific return code.
		 * @param returnCode The return code. 
		 * @return The MRI key.
		**/
		public static int getMRIKey(int returnCode) {
			// Identity mapping: the return code is used directly as the message key.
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
