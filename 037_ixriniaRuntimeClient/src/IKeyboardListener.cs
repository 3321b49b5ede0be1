/*
 * Disposable source of raw key events that also reports whether the application is activated.
 */
using System;

namespace ixrinia.RuntimeClient
{
	public interface IKeyboardListener : IDisposable
	{
		bool IsApplicationIsActivated { get; }
		event RawKeyEventHandler KeyStroke;
	}
}
