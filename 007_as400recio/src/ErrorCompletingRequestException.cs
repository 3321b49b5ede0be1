using ixrinia.Communications;

namespace as400recio
{
	// Base class for DDM text and other errors 

	public class ErrorCompletingRequestException	: Exception
													, ReturnCodeException
	{
		/// <summary>
		/// Return code for this error, taken from the constants below.
		/// </summary>
		private int		rc_;

		/**
		Indicates an AS/400 system error occurred.
		**/
	    public const int AS400_ERROR					=	1;

		/**
		Indicates an exit point processing error occurred for
		server job user exit program.
		**/
	    public const int EXIT_POINT_PROCESSING_ERROR	=	2;

		/**
		Indicates a system error occurred during exit program call for
		server job user exit program.
		**/
	    public const int EXIT_PROGRAM_CALL_ERROR		=	3;

		/**
		Indicates an exit program denied request is returned
		for server job user exit program.
		**/
	    public const int EXIT_PROGRAM_DENIED_REQUEST	=	4;

		/**
		Indicates an exit program error occurred for
		server job user exit program.
		**/
	    public const int EXIT_PROGRAM_ERROR				=	5;

		/**
		Indicates an exit program was not found for
		server job user exit program.
		**/
	    public const int EXIT_PROGRAM_NOT_FOUND			=	6;

		/**
		Indicates an exit program number is not valid for server job user exit program.
		**/
	    public const int EXIT_PROGRAM_NUMBER_NOT_VALID	=	7;

	/**
		Indicates system is unable to resolve exit program for
		server job user exit program.
		**/
	    public const int EXIT_PROGRAM_RESOLVE_ERROR		=	8;

		/**
		Indicates the length is too large for
		server job user exit program.
		**/
	    public const int LENGTH_NOT_VALID				=	9;

		/**
		Indicates an unknown error occurred.
		**/
	    public const int UNKNOWN						=	11;

		/// <summary>
		/// There is no code 10. UNKNOWN is 11, and 12 and 13 come after it.
		/// </summary>
		public const int SPOOLED_FILE_NO_MESSAGE_WAITING= 12;
        public const int WRITER_JOB_ENDED               = 13;

		public ErrorCompletingRequestException(int returnCode, string message) : base( message)
		{
			rc_ = returnCode;
		}
			
		public ErrorCompletingRequestException(int returnCode, CString message) : base( message)
		{
			rc_ = returnCode;
		}
			
		/// <summary>
		/// The copy keeps only the return code. Its message is rebuilt from that code instead of
		/// being taken from the source.
		/// </summary>
		public ErrorCompletingRequestException(ErrorCompletingRequestException srcValue) : base(new CString("ErrorCompletingRequestException EXC")+ Integer.toString( srcValue.rc_ ))
		{
			rc_ = srcValue.rc_;
		}
		
		public ErrorCompletingRequestException(int returnCode)	: base(new CString("ErrorCompletingRequestException EXC")+ Integer.toString( returnCode ))
		{
			rc_ = returnCode;
		}


		public int getReturnCode()
		{
			return rc_;
		}
	}
}
