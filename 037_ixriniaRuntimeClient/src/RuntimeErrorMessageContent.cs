using ixrinia.Runtime;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// A script error in the message popup: the error's description as the message, with the
	/// error itself (runnable, action, line) kept beside it.
	/// </summary>
	public class RuntimeErrorMessageContent : RuntimeMessageContent
	{
		public RuntimeErrorMessageContent(string sessionName, RuntimeError runtimeError)
			: base(sessionName, runtimeError.Description)
		{
			RuntimeError = runtimeError;
		}

		public RuntimeError RuntimeError { get; }
	}
}
