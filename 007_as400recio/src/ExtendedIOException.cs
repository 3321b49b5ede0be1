using ixrinia.Communications;


namespace as400recio
{
	// Base class for DDM text and other errors 

	public class ExtendedIOException	: IOException
										, ReturnCodeException
	{
		private int rc_;

		//---------------------------------------------------------------------
//- Error codes borrowed from Java distribution - (the toolbox)
//---------------------------------------------------------------------
		/**
		Indicates that an open request was issued and the file is
		already in use that is incompatible with the request.
		**/
	    public const int FILE_IN_USE					=	1;

		/**
		Indicates that the file does not exist.
		**/
	    public const int FILE_NOT_FOUND					=	2;

		/**
		Indicates that a file could not be created
		because a parent directory in its path does not exist.
		**/
	    public const int PATH_NOT_FOUND					=	3;

		/**
		Indicates that a directory entry already exists on the system,
		but the create option is create and fail if exists, ERROR_ALREADY_EXISTS.
		**/
	    public const int DIR_ENTRY_EXISTS				=	4;

		/**
		Indicates that the calling application does not
		have sufficient authority to perform an operation on the file server.
		**/
	    public const int ACCESS_DENIED					=	5;

		/**
		Indicates that an unopened file handle was specified.
		**/
	    public const int INVALID_HANDLE					=	6;

		/**
		Indicates that a directory entry name on the file server
		is not either a regular file name or a special device name.
		**/
	    public const int INVALID_DIR_ENTRY_NAME			=	7;

		/**
		Indicates that the requested file server file substream is not valid.
		**/
	    public const int INVALID_ATTRIBUTE_NAME			=	8;

		/**
		Indicates that an attempt to remove a directory failed
		because it contains entries other than . or ... .
		**/
	    public const int DIR_NOT_EMPTY					=	9;

		/**
		Indicates that some application has the specified substream of the
		open request file open and the desired share-access is denied by the existing file access.
		**/
	    public const int FILE_SUBSTREAM_IN_USE			=	10;

		/**
		Indicates that a file system limit has been exceeded.
		For example, the file server limit of 131,071 files in a
		directory or 32,767 open files per tree connection may have been exceeded.
		**/
	    public const int RESOURCE_LIMIT_EXCEEDED		=	11;

		/**
		Indicates that the file server resource is not available.
		For example, not enough disk space.
		**/
	    public const int RESOURCE_NOT_AVAILABLE			=	12;

		/**
		Indicates that the server received an unsolicited
		message or the message was misformed due to a
		server defect or a communications error.
		**/
	    public const int REQUEST_DENIED					=	13;

		/**
		Indicates that the directory entry is no longer usable
		due to some defect in the underlying physical file system.
		**/
	    public const int DIR_ENTRY_DAMAGED				=	14;

		/**
		Indicates that the connection ID is not valid. 
		This could be for several reasons including the
		connection was never established,
		there is a fault in the network, or the server connection failed.
		**/
	    public const int INVALID_CONNECTION				=	15;

		/**
		Indicates that an invalid request was made.
		This could be because the server does not support
		requesting a file of the requested type.
		**/
	    public const int INVALID_REQUEST				=	16;

		/**
		Indicates that the data stream has a syntax error.
		**/
	    public const int DATA_STREAM_SYNTAX_ERROR		=	17;

		/**
		Indicates that there are no more files that match
		the specification given in the last list request.
		**/
	    public const int NO_MORE_FILES					=	18;

		/**
		Indicates that a parameter specified in an API 
		is not supported for a particular target.
		**/
	    public const int PARM_NOT_SUPPORTED				=	19;

		/**
		Indicates that a parameter value specified in an API 
		is not supported for a particular target.
		**/
	    public const int PARM_VALUE_NOT_SUPPORTED		=	20;

		/**
		Indicates that an number could not be converted.
		**/
	    public const int CANNOT_CONVERT_VALUE			=	21;

		/**
		Indicates that the file end of file has been reached.
		**/
	    public const int END_OF_FILE        			=	22;

		/**
		Indicates that a the request to file server is not supported.
		**/
		public const int REQUEST_NOT_SUPPORTED			=	23;

		/**
		Indicates that the specified user does not have authority
		to the specified path.
		**/
	    public const int INVALID_USER					=	24;

	/**
		Indicates that a unknown error has occurred.
		**/
	    public const int UNKNOWN_ERROR					=	25;

		// ERROR_SHARING_VIOLATION.
		/**
		Indicates an open request was issued and the file is
		already open for delete, write, or read access and is in deny-write,
		deny-read, or deny-read/write mode.
		**/
	    public const int SHARING_VIOLATION	=	32;
	    /// <summary>
	    /// LOCK_VIOLATION has the same value as PATH_NOT_FOUND, so a return code of 3 cannot tell
	    /// the two apart.
	    /// </summary>
	    public const int LOCK_VIOLATION	=	3;

	    /// <summary>
	    /// The code passed to the base is the return code, since getMRIKey returns it unchanged.
	    /// </summary>
	    public ExtendedIOException(int returnCode) : base(new CString("ExtendedIOException"), getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}

		/// <summary>
		/// The object name is added straight after "ExtendedIOException" with no separator.
		/// </summary>
		public ExtendedIOException(CString objectName, int returnCode) : base(new CString("ExtendedIOException") + objectName, getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}
			
		public ExtendedIOException(ExtendedIOException srcValue) : base(srcValue.getMessage(), srcValue.getExcCode())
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
