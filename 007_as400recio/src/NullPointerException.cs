/*
 * Exception for a missing value that also records a return code, which is reported as its code
 * through the identity getMRIKey.
 */
using System;
namespace as400recio {
	public class NullPointerException : Exception, ReturnCodeException, System.IDisposable {
		public const int NULL_POINTER = 1;

		private int rc_;

		/// <summary>
		/// Uses NULL_POINTER as the code but leaves rc_ at 0.
		/// </summary>
		public NullPointerException(string s) : base(s, NULL_POINTER)
		{
		}
		public NullPointerException(int returnCode) : base("NullPointerException", getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}

		/// <summary>
		/// The name is appended with no separator, so dataType gives NullPointerExceptiondataType.
		/// </summary>
		public NullPointerException(string objectName, int returnCode) : base(new CString("NullPointerException") + objectName, getMRIKey(returnCode))
		{
			rc_ = returnCode;
		}

		public NullPointerException(NullPointerException srcValue) : base(srcValue.getMessage(), srcValue.getExcCode())
		{
			rc_ = srcValue.rc_;
		}
		public virtual void Dispose()
		{
		}
		public int getReturnCode()
		{
			return rc_;
		}
		public static int getMRIKey(int returnCode)
		{
			return returnCode;
		}
	}
}
