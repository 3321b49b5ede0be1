/*
 * Carries a raw key input and its modifier keys to handlers, which may set the nullable Discard
 * flag.
 */
using System;
using System.Windows.Input;

namespace ixrinia.RuntimeClient
{
	public class KeyStrokeEventArgs : EventArgs
	{
		public RawKeyInput RawKeyInput { get; }
		public ModifierKeys Modifiers { get; }
		public bool? Discard { get; set; }

		public KeyStrokeEventArgs(RawKeyInput rawKeyInput, ModifierKeys modifierKeys)
			: base()
		{
			RawKeyInput = rawKeyInput;
			Modifiers = modifierKeys;
		}
	}
}
