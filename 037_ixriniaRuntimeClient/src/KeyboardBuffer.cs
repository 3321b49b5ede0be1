using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Type-ahead buffer of the session: keys the user presses while the session has focus (taken
	/// from the <see cref="IKeyboardListener"/>) and keys added by scripts are queued here and sent
	/// on one at a time by the session view once the host is ready (see SessionView.ProcessKey).
	/// </summary>
	public class KeyboardBuffer : IKeyboardBuffer, IDisposable
	{
		/// <summary>
		/// One queued key message: a key going down or up, or one character of text.
		/// </summary>
		public class QueueItem
		{
			public QueueItem(RawKeyInput rawKeyInput, ModifierKeys modifiers)
			{
				RawKeyInput = rawKeyInput;
				Modifiers = modifiers;
				IsKeyDown = rawKeyInput.IsDown;
				VirtualKey = rawKeyInput.VirtualKey ?? (VirtualKey)rawKeyInput.VkCode;
				Key = rawKeyInput.VirtualKey.HasValue ? KeyInterop.KeyFromVirtualKey((int)rawKeyInput.VirtualKey.Value) : rawKeyInput.Key;
			}

			public QueueItem(char character, bool isKeyDown)
			{
				Character = character;
				IsKeyDown = isKeyDown;
				Key = Key.None;
			}

			public RawKeyInput RawKeyInput { get; }

			public Key Key { get; }

			public VirtualKey VirtualKey { get; }

			public ModifierKeys Modifiers { get; }

			public bool IsKeyDown { get; }

			/// <summary>
			/// Set for text added by a script; such an item is typed, not pressed.
			/// </summary>
			public char? Character { get; }

			public bool IsAidKey => Character == null && VirtualKey != VirtualKey.None && VirtualKey.IsAidKey();
		}

		private readonly object m_Lock = new object();
		private readonly LinkedList<QueueItem> m_Queue = new LinkedList<QueueItem>();

		private IKeyboardListener KeyboardListener { get; }
		private IWindowsKeyIssuer KeyIssuer { get; }
		private IKeyboardSettings KeyboardSettings { get; }

		public KeyboardBuffer(IKeyboardListener keyboardListener, IWindowsKeyIssuer keyIssuer, IKeyboardSettings keyboardSettings)
		{
			KeyboardListener = keyboardListener ?? throw new ArgumentNullException(nameof(keyboardListener));
			KeyIssuer = keyIssuer ?? throw new ArgumentNullException(nameof(keyIssuer));
			KeyboardSettings = keyboardSettings;
			KeyboardListener.KeyStroke += OnKeyStroke;
		}

		/// <summary>
		/// Set by the session view: only keys pressed while it (or its popup) has the focus are
		/// buffered.
		/// </summary>
		public bool HasFocus { get; set; }

		/// <summary>
		/// Set while the host is busy; queued keys then wait.
		/// </summary>
		public bool IsBusy { get; set; }

		public bool IsEmpty
		{
			get { lock (m_Lock) return m_Queue.Count == 0; }
		}

		/// <summary>
		/// An AID key at the head of the queue may be sent at once, ahead of the idle processing.
		/// </summary>
		public bool CanAidKeysBypassQueue
		{
			get { lock (m_Lock) return m_Queue.First?.Value.IsAidKey == true; }
		}

		/// <summary>
		/// A key that goes to the host even while it is busy (Attn, SysReq, Reset, ...) is waiting.
		/// </summary>
		public bool ContainsPriorityAidKey
		{
			get { lock (m_Lock) return m_Queue.Any(item => item.IsKeyDown && item.Character == null && item.VirtualKey.IsImmediateKey()); }
		}

		public event EventHandler<KeyStrokeEventArgs> PreviewKeystroke;

		public event ProcessKeystrokeEventHandler ProcessKeystroke;

		/// <summary>
		/// Raised after a key was queued.
		/// </summary>
		public event EventHandler KeystrokeAdded;

		/// <summary>
		/// Queues text and {Key} names (with optional Shift+, Ctrl+ and Alt+), e.g. "abc{Tab}{Shift+F3}".
		/// </summary>
		public void Add(string keys)
		{
			if (string.IsNullOrEmpty(keys))
			{
				return;
			}

			var items = new List<QueueItem>();
			for (int i = 0; i < keys.Length; i++)
			{
				var close = keys[i] == '{' ? keys.IndexOf('}', i + 2) : -1;
				if (close < 0)
				{
					items.Add(new QueueItem(keys[i], true));
					items.Add(new QueueItem(keys[i], false));
					continue;
				}

				var name = keys.Substring(i + 1, close - i - 1);
				var modifiers = new List<VirtualKey>();
				foreach (var (prefix, modifier) in new[] { ("Shift+", VirtualKey.ShiftKey), ("Ctrl+", VirtualKey.ControlKey), ("Alt+", VirtualKey.Menu) })
				{
					if (name.Length > prefix.Length && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					{
						modifiers.Add(modifier);
						name = name.Substring(prefix.Length);
					}
				}

				var key = VirtualKeyDescriptions.Parse(name);
				if (key == VirtualKey.None)
				{
					// Not a key name: the text is typed as it stands.
					foreach (var ch in keys.Substring(i, close - i + 1))
					{
						items.Add(new QueueItem(ch, true));
						items.Add(new QueueItem(ch, false));
					}
				}
				else
				{
					modifiers.ForEach(modifier => items.Add(new QueueItem(RawKeyInput.Create(modifier, true), ModifierKeys.None)));
					items.Add(new QueueItem(RawKeyInput.Create(key, true), ToModifierKeys(modifiers)));
					items.Add(new QueueItem(RawKeyInput.Create(key, false), ToModifierKeys(modifiers)));
					modifiers.AsEnumerable().Reverse().ToList().ForEach(modifier => items.Add(new QueueItem(RawKeyInput.Create(modifier, false), ModifierKeys.None)));
				}

				i = close;
			}

			Enqueue(items);
		}

		/// <summary>
		/// Queues one press of the key.
		/// </summary>
		public void Add(VirtualKey key)
		{
			Enqueue(new[] { new QueueItem(RawKeyInput.Create(key, true), ModifierKeys.None), new QueueItem(RawKeyInput.Create(key, false), ModifierKeys.None) });
		}

		public QueueItem Peek()
		{
			lock (m_Lock) return m_Queue.First?.Value;
		}

		public bool TryDequeue(out QueueItem item)
		{
			lock (m_Lock)
			{
				item = m_Queue.First?.Value;
				if (item == null)
				{
					return false;
				}

				m_Queue.RemoveFirst();
				return true;
			}
		}

		public void Clear()
		{
			lock (m_Lock) m_Queue.Clear();
		}

		/// <summary>
		/// Sends a dequeued key on: a key the session handles itself (a runnable's short cut key or
		/// a host function of the keyboard scheme, e.g. "Dup") goes to <see cref="ProcessKeystroke"/>;
		/// a key the scheme maps to other keys sends those; anything else goes to Windows as it was.
		/// </summary>
		public void IssueKey(QueueItem item)
		{
			if (item.Character.HasValue)
			{
				KeyIssuer.IssueCharacter(item.Character.Value, !item.IsKeyDown);
				return;
			}

			var keyText = KeyText(item);
			var keyMap = KeyboardSettings?.AppliedKeyScheme?.KeyMaps?.FirstOrDefault(map => string.Equals(map.KeyText, keyText, StringComparison.OrdinalIgnoreCase));
			if (!item.IsKeyDown)
			{
				// The press of a handled or mapped key did the work; its release is dropped.
				if (keyMap == null && !IsHandledByProcessKeystroke(keyText, false))
				{
					KeyIssuer.Issue(item.RawKeyInput);
				}

				return;
			}

			if (IsHandledByProcessKeystroke(keyText, true))
			{
				return;
			}

			if (keyMap != null && !string.IsNullOrEmpty(keyMap.NewKeys))
			{
				SendMappedKeys(keyMap.NewKeys);
				return;
			}

			KeyIssuer.Issue(item.RawKeyInput);
		}

		public void Dispose()
		{
			KeyboardListener.KeyStroke -= OnKeyStroke;
		}

		private bool IsHandledByProcessKeystroke(string keyText, bool invoke)
		{
			var handler = ProcessKeystroke;
			if (handler == null || string.IsNullOrEmpty(keyText))
			{
				return false;
			}

			if (!invoke)
			{
				// A release is dropped when the press was taken by a short cut key.
				return m_HandledKeyText == keyText;
			}

			m_HandledKeyText = handler(keyText) ? keyText : null;
			return m_HandledKeyText != null;
		}

		private string m_HandledKeyText;

		/// <summary>
		/// Sends the keys of a key map: "{Name}" host functions go to ProcessKeystroke, other
		/// key names are pressed, and plain text is typed.
		/// </summary>
		private void SendMappedKeys(string newKeys)
		{
			for (int i = 0; i < newKeys.Length; i++)
			{
				var close = newKeys[i] == '{' ? newKeys.IndexOf('}', i + 2) : -1;
				if (close < 0)
				{
					KeyIssuer.IssueCharacter(newKeys[i], false);
					KeyIssuer.IssueCharacter(newKeys[i], true);
					continue;
				}

				var name = newKeys.Substring(i + 1, close - i - 1);
				i = close;
				if (ProcessKeystroke?.Invoke(name) == true)
				{
					continue;
				}

				var key = VirtualKeyDescriptions.Parse(name);
				if (key != VirtualKey.None)
				{
					KeyIssuer.IssueKey((int)key, false);
					KeyIssuer.IssueKey((int)key, true);
				}
			}
		}

		/// <summary>
		/// The key as the keyboard scheme writes it, e.g. "Ctrl+Home".
		/// </summary>
		private static string KeyText(QueueItem item)
		{
			var name = VirtualKeyDescriptions.GetKeyDesc(item.VirtualKey);
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			var text = new StringBuilder();
			if (item.Modifiers.HasFlag(ModifierKeys.Shift)) text.Append("Shift+");
			if (item.Modifiers.HasFlag(ModifierKeys.Control)) text.Append("Ctrl+");
			if (item.Modifiers.HasFlag(ModifierKeys.Alt)) text.Append("Alt+");
			return text.Append(name).ToString();
		}

		private static ModifierKeys ToModifierKeys(IEnumerable<VirtualKey> modifiers)
		{
			var keys = ModifierKeys.None;
			foreach (var modifier in modifiers)
			{
				keys |= modifier == VirtualKey.ShiftKey ? ModifierKeys.Shift : modifier == VirtualKey.ControlKey ? ModifierKeys.Control : ModifierKeys.Alt;
			}

			return keys;
		}

		/// <summary>
		/// A key from the keyboard hook: buffered (and so kept from Windows) while the session has
		/// the focus, unless the session view leaves it to the local UI.
		/// </summary>
		private bool OnKeyStroke(object sender, RawKeyEventArgs args)
		{
			if (!HasFocus || !KeyboardListener.IsApplicationIsActivated)
			{
				return false;
			}

			var input = args.RawKeyInput;
			if (input.Key == Key.LeftShift || input.Key == Key.RightShift || input.Key == Key.LeftCtrl || input.Key == Key.RightCtrl
				|| input.Key == Key.LeftAlt || input.Key == Key.RightAlt || input.Key == Key.LWin || input.Key == Key.RWin)
			{
				// Modifiers stay with Windows, so Keyboard.Modifiers is right when keys are sent on.
				return false;
			}

			var preview = new KeyStrokeEventArgs(input, Keyboard.Modifiers);
			PreviewKeystroke?.Invoke(this, preview);
			if (preview.Discard == false)
			{
				return false;
			}

			Enqueue(new[] { new QueueItem(input, preview.Modifiers) });
			return true;
		}

		private void Enqueue(IEnumerable<QueueItem> items)
		{
			lock (m_Lock)
			{
				foreach (var item in items)
				{
					m_Queue.AddLast(item);
				}
			}

			KeystrokeAdded?.Invoke(this, EventArgs.Empty);
		}
	}
}
