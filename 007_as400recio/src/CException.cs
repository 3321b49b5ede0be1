namespace as400recio
{
	/// <summary>
	/// MFC-style exception base. It is a System.Exception, so the library's exceptions can be
	/// thrown and caught as .NET exceptions; the message text is kept by the subclasses.
	/// </summary>
	public class CException : System.Exception
	{
		public CException()
		{
		}

		public override string Message => (this as Exception)?.getMessage()?.c_str() ?? base.Message;
	}
}
