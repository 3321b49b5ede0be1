/*
 * Event data pairing a context string with the exception raised during loading, both fixed at
 * construction.
 */
using System;

namespace ixrinia.RuntimeClient
{
	public class RepositoryLoadErrorArgs : EventArgs
	{
		public string Context { get; }

		public Exception LoadException { get; }

		public RepositoryLoadErrorArgs(string context, Exception exception)
		{
			Context = context;
			LoadException = exception;
		}
	}
}
