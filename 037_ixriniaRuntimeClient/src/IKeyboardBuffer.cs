/*
 * Buffers keys added as strings or virtual keys and raises preview and process events per
 * keystroke.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public interface IKeyboardBuffer
	{
		bool IsBusy { get; set; }
		bool IsEmpty { get; }
		void Add(string keys);
		void Add(VirtualKey key);
		event EventHandler<KeyStrokeEventArgs> PreviewKeystroke;
		event ProcessKeystrokeEventHandler ProcessKeystroke;
	}
}
