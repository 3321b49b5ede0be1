/*
 * Prints a screen in a given format and raises an event when printing is requested.
 */
using System;
using ixrinia.Fields;

namespace ixrinia.RuntimeClient
{
	public interface IPrintService
	{
		void Print(PrintFormat format, IScreen screen);
		event EventHandler<PrintRequestEventArgs> PrintRequested;
	}

}
