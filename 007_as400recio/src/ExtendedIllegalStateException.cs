using ixrinia.Communications;


namespace as400recio
{
	// Base class for DDM text and other errors 

	public class ExtendedIllegalStateException	: IllegalStateException
											, ReturnCodeException
	{
		private int		rc_;

		//---------------------------------------------------------------------
//- Error codes borrowed from Java distribution - (the toolbox)
//---------------------------------------------------------------------
		/**
		Indicates that commitment control was already started.
		**/
	    public const int COMMITMENT_CONTROL_ALREADY_STARTED		=	1;

		/**
		Indicates that the object can not be open.
		**/
	    public const int OBJECT_CAN_NOT_BE_OPEN					=	2;

		/**
		Indicates that the object must be open.
		**/
	    public const int OBJECT_MUST_BE_OPEN					=	3;

		/**
		Indicates that a property was not set.
		**/
	    public const int PROPERTY_NOT_SET						=	4;

		/**
		Indicates that a property could not be changed.
		**/
	    public const int PROPERTY_NOT_CHANGED					=	5;

		/**
		Indicates that a unknown error occurred.
		**/
	    public const int UNKNOWN								=	6;


		/// <summary>
		/// The message is the fixed class name, and the code passed to the base is the return code
		/// itself.
		/// </summary>
		public ExtendedIllegalStateException(int returnCode)	: base("ExtendedIllegalStateException", getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}

		public ExtendedIllegalStateException(ExtendedIllegalStateException srcValue)	: base("ExtendedIllegalStateException", getMRIKey(srcValue.rc_))
		{
			rc_ = srcValue.rc_;
		}
		
		/// <summary>
		/// The property name is added straight after the class name with no separator.
		/// </summary>
		public ExtendedIllegalStateException(string property, int returnCode)	: base(new CString("ExtendedIllegalStateException")+property, getMRIKey(returnCode))
		{
			rc_ = returnCode;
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
