/*
 * Event data that hands subscribers a settable list of result strings.
 */
using System;
using System.Collections.Generic;

namespace ixrinia.ApplicationContext
{
	public class ResponseCompleteEventArgs : EventArgs
	{
		public List<string> Results { get; set; }

		public ResponseCompleteEventArgs(List<string> results)
		{
			// Stores the caller's list reference itself, so later edits show through.
			Results = results;
		}
	}
}
