/*
 * Defines an IllegalArgumentException that also carries an int return code, read through
 * getReturnCode. The codes 1 to 5 below tell which check failed. getMRIKey returns its input
 * unchanged, so the same number goes to the base constructor and into rc_.
 */
using ixrinia.Communications;


namespace as400recio
{
	// Base class for DDM text and other errors 

	public class ExtendedIllegalArgumentException	: IllegalArgumentException
													, ReturnCodeException
	{
		private int		rc_;

		//---------------------------------------------------------------------
//- Error codes borrowed from Java distribution - (the toolbox)
//---------------------------------------------------------------------
		public const int LENGTH_NOT_VALID			=1;
		public const int PARAMETER_VALUE_NOT_VALID  =2;
		public const int PATH_NOT_VALID				=3;
		public const int RANGE_NOT_VALID			=4;
		public const int FIELD_NOT_FOUND            =5;

		/// <summary>
		/// The string and CString constructors differ only in the message type; each passes
		/// argument as the message text.
		/// </summary>
		public ExtendedIllegalArgumentException(string argument, int returnCode) : base(argument, getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}

		public ExtendedIllegalArgumentException(CString argument, int returnCode) : base(argument, getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}
			
		/// <summary>
		/// The copy takes the message and code from the source's base accessors, and rc_ directly
		/// from its field.
		/// </summary>
		public ExtendedIllegalArgumentException(ExtendedIllegalArgumentException srcValue) : base(srcValue.getMessage(), srcValue.getExcCode())
		{
			rc_ = srcValue.rc_;
		}
		
		public static int getMRIKey(int returnCode)
		{
			return returnCode;
		}

		public int getReturnCode()
		{
			return rc_;
		}
	}
}
