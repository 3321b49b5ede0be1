using ixrinia.Communications;

namespace as400recio
{
	//
	// A concrete type of CException
	//
	// accepts a full text error message as well as the ability to do a simple 
	// int error code
	//
	public class Exception : CException 
	{
		/// <summary>
		/// Numeric error code. It stays 0 unless a constructor is given one.
		/// </summary>
		private int				ExcCode_;
		private CString message_ = new CString();

		public Exception( string message )
		{
			message_ = new CString( message );
			ExcCode_ = 0 ;
		}

		public Exception( CString message )
		{
			message_ = message;
			ExcCode_ = 0 ;
		}

		public Exception( string message, int ExcCode )
		{
			message_ = new CString( message );
			ExcCode_ = ExcCode;
		}

		public Exception( CString message, int ExcCode )
		{
			message_ = message ;
			ExcCode_ = ExcCode;
		}

		public Exception( Exception srcValue )
		{
			message_ = srcValue.message_;
			ExcCode_ = srcValue.ExcCode_;
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the stored message.
		/// </summary>
		virtual public CString getMessage()		
		{
			return new CString( message_ );
		}

		public int getExcCode()	
		{ 
			return ExcCode_; 
		}

	};

}
