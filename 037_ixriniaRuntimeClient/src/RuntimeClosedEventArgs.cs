/*
 * Event data with no members beyond EventArgs; only its type carries meaning.
 */
using System;

namespace ixrinia.RuntimeClient
{
	public class RuntimeClosedEventArgs : EventArgs
	{
		public RuntimeClosedEventArgs()
		{
		}
	}
}
