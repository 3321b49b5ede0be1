namespace as400recio
{
	/// <summary>
	/// Implemented by exceptions that carry a numeric return code, so callers can branch on the
	/// code instead of the message.
	/// </summary>
	public interface ReturnCodeException
	{
		/**
		Returns the return code.

		@return	The return code.
		**/
		int getReturnCode();
	}
}
