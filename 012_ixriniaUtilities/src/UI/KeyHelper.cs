using System;
using System.Windows.Input;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Conversions between WPF keys, virtual keys and key texts ("Shift+F2"), and the test for
	/// AID keys: the keys that send the screen to the host.
	/// </summary>
	public static class KeyHelper
	{
		/// <summary>
		/// The AID keys are those of VirtualKey.IsAidKey (Enter, F1-F24, PA1-PA3, Clear, ...).
		/// </summary>
		public static bool IsAidVKey(VirtualKey key)
		{
			return key.IsAidKey();
		}

		public static bool IsAidKey(this Key key)
		{
			return key != Key.None && IsAidVKey(ToVKey(key));
		}

		public static VirtualKey ToVKey(Key key)
		{
			return (VirtualKey)KeyInterop.VirtualKeyFromKey(key);
		}

		/// <summary>
		/// The text that shows the key to the user ("Page Up", "F3").
		/// </summary>
		public static string ToString(VirtualKey key)
		{
			return VirtualKeyDescriptions.GetKeyDesc(key);
		}

		/// <summary>
		/// The gesture of a key text such as "Ctrl+Shift+F2" (parts are key names or
		/// descriptions); the text is kept as the gesture's display string.
		/// </summary>
		public static KeyGesture ToKeyGesture(string keyText)
		{
			if (String.IsNullOrWhiteSpace(keyText))
				throw new ArgumentException("No key text.", nameof(keyText));

			var modifiers = ModifierKeys.None;
			var key = Key.None;
			foreach (var part in keyText.Split('+'))
			{
				var virtualKey = VirtualKeyDescriptions.GetKeyCode(part);
				switch (virtualKey)
				{
					case VirtualKey.ShiftKey:
						modifiers |= ModifierKeys.Shift;
						break;
					case VirtualKey.ControlKey:
						modifiers |= ModifierKeys.Control;
						break;
					case VirtualKey.Menu:
						modifiers |= ModifierKeys.Alt;
						break;
					case VirtualKey.None:
						throw new ArgumentException("Unknown key '" + part.Trim() + "' in '" + keyText + "'.", nameof(keyText));
					default:
						key = KeyInterop.KeyFromVirtualKey((int)virtualKey);
						break;
				}
			}

			return new KeyGesture(key, modifiers, keyText);
		}
	}
}
