/*
 * Raises FocusRequested when some part of the client asks for focus.
 */
using System;

namespace ixrinia.RuntimeClient
{
	public interface IFocusService
	{
		event EventHandler FocusRequested;
	}
}
