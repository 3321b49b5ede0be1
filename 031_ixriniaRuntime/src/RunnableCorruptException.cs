/*
 * Signals a malformed stored runnable record; carries no extra data.
 */
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	public class RunnableCorruptException : NewlookRuntimeException
	{
	}
}
