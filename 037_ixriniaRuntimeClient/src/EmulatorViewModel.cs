using System;
using System.Text;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The emulator view of a session: the host's presentation space as text (one line per row,
	/// attribute bytes and hidden fields blank), the cursor, typing into input fields, cursor
	/// movement between them, and the operator information line (OIA).
	/// </summary>
	public class EmulatorViewModel : ObservableObject
	{
		public enum ConnectionStates
		{
			Disconnected,
			Connecting,
			Connected,
		}

		private IScreen m_Screen;
		private string m_Text = string.Empty;
		private int m_CaretOffset;
		private bool m_IsOverType;
		private string m_OperatorInformation = string.Empty;
		private ConnectionStates m_ConnectionState;

		private IDisplayManager DisplayManager { get; }
		private IFocusService FocusService { get; }
		private ISettings Settings { get; }
		private IClipboard Clipboard { get; }
		private IDispatcher Dispatcher { get; }
		private IApplicationObject ApplicationObject { get; }
		private RecognitionConfiguration RecognitionConfiguration { get; }

		public EmulatorViewModel(IDisplayManager displayManager, IFocusService focusService, ISettings settings, IClipboard clipboard,
			IDispatcher dispatcher, IApplicationObject applicationObject, RecognitionConfiguration recognitionConfiguration)
		{
			DisplayManager = displayManager ?? throw new ArgumentNullException(nameof(displayManager));
			FocusService = focusService;
			Settings = settings;
			Clipboard = clipboard;
			Dispatcher = dispatcher;
			ApplicationObject = applicationObject;
			RecognitionConfiguration = recognitionConfiguration;
			m_IsOverType = applicationObject?.Overtype ?? false;

			DisplayManager.ActiveScreenChanged += OnActiveScreenChanged;
			Screen = DisplayManager.ActiveScreen;
		}

		/// <summary>
		/// The screen shown; null stops following the host.
		/// </summary>
		public IScreen Screen
		{
			get => m_Screen;
			set
			{
				m_Screen = value;
				if (value == null)
				{
					DisplayManager.ActiveScreenChanged -= OnActiveScreenChanged;
				}

				Refresh();
			}
		}

		public int Rows => Host?.Rows ?? 0;

		public int Columns => Host?.Columns ?? 0;

		/// <summary>
		/// The presentation space, one line per row.
		/// </summary>
		public string Text
		{
			get => m_Text;
			private set => SetProperty(ref m_Text, value);
		}

		/// <summary>
		/// The cursor as a position in the presentation space (row * Columns + column); setting it
		/// moves the host cursor.
		/// </summary>
		public int CaretOffset
		{
			get => m_CaretOffset;
			set
			{
				var size = Rows * Columns;
				var offset = size > 0 ? ((value % size) + size) % size : 0;
				if (SetProperty(ref m_CaretOffset, offset, nameof(CaretOffset), nameof(CaretTextIndex)) && Session != null)
				{
					Session.Cursor = offset;
				}
			}
		}

		/// <summary>
		/// The cursor as an index into <see cref="Text"/> (each line ends with a line break).
		/// </summary>
		public int CaretTextIndex => Columns > 0 ? CaretOffset + CaretOffset / Columns : 0;

		public bool IsOverType
		{
			get => m_IsOverType;
			set
			{
				if (SetProperty(ref m_IsOverType, value))
				{
					UpdateOIA();
				}
			}
		}

		public ConnectionStates ConnectionState
		{
			get => m_ConnectionState;
			set => SetProperty(ref m_ConnectionState, value);
		}

		/// <summary>
		/// The operator information line: connection, busy or locked state, insert mode, cursor.
		/// </summary>
		public string OperatorInformation
		{
			get => m_OperatorInformation;
			private set => SetProperty(ref m_OperatorInformation, value);
		}

		private IDisplayHostSession Session => DisplayManager.DisplayHostSession;

		private IDisplayHost Host => Session?.IsConnected == true || Session?.IsConnectedLocally == true ? Session.Host : null;

		/// <summary>
		/// Rebuilds the text and the cursor from the host's presentation space.
		/// </summary>
		public void Refresh()
		{
			var host = Host;
			var ps = host?.PS;
			if (ps == null || host.Columns <= 0)
			{
				Text = string.Empty;
				UpdateOIA();
				return;
			}

			var text = new StringBuilder(ps.Length + host.Rows);
			var hidden = false;
			for (int i = 0; i < ps.Length; i++)
			{
				var cell = new PresentationSpaceCell(ps[i]);
				if (cell.IsAttribute)
				{
					hidden = !cell.IsDisplay;
					text.Append(' ');
				}
				else
				{
					var ch = cell.Character;
					text.Append(hidden || char.IsControl(ch) ? ' ' : ch);
				}

				if ((i + 1) % host.Columns == 0)
				{
					text.Append('\n');
				}
			}

			Text = text.ToString();
			OnPropertyChanged(nameof(Rows));
			OnPropertyChanged(nameof(Columns));
			m_CaretOffset = Math.Max(0, host.Cursor);
			OnPropertyChanged(nameof(CaretOffset));
			OnPropertyChanged(nameof(CaretTextIndex));
			UpdateOIA();
		}

		/// <summary>
		/// Types a character at the cursor when it is in an input field; returns false (and types
		/// nothing) on a protected position or while the host is busy.
		/// </summary>
		public bool TypeCharacter(char ch)
		{
			if (Session == null || DisplayManager.IsBusy || !IsInputPosition(CaretOffset))
			{
				return false;
			}

			Session.SendString(ch.ToString(), false);
			Refresh();
			return true;
		}

		/// <summary>
		/// The cursor keys of the emulator: Left, Right, Up, Down, Home, End, Tab and Shift+Tab.
		/// Returns false for any other key, which then goes to the host.
		/// </summary>
		public bool ProcessKey(string keystroke)
		{
			if (Columns <= 0)
			{
				return false;
			}

			switch (keystroke)
			{
				case "Left":
					CaretOffset--;
					return true;
				case "Right":
					CaretOffset++;
					return true;
				case "Up":
					CaretOffset -= Columns;
					return true;
				case "Down":
					CaretOffset += Columns;
					return true;
				case "Home":
					return MoveCaretFirst();
				case "End":
					return MoveCaretLast();
				case "Tab":
					return MoveToField(true);
				case "Shift+Tab":
				case "Back Tab":
					return MoveToField(false);
				default:
					return false;
			}
		}

		/// <summary>
		/// True when Tab (or Shift+Tab) would stay in the emulator: there is another input field in
		/// that direction.
		/// </summary>
		public bool PredictTab(bool isShiftKeyDown)
		{
			return FindField(CaretOffset, !isShiftKeyDown) >= 0;
		}

		/// <summary>
		/// Moves the cursor to the first input position of the screen.
		/// </summary>
		public bool MoveCaretFirst()
		{
			var first = FindField(-1, true);
			if (first < 0)
			{
				return false;
			}

			CaretOffset = first;
			return true;
		}

		/// <summary>
		/// Moves the cursor to the start of the last input field of the screen.
		/// </summary>
		public bool MoveCaretLast()
		{
			var last = FindField(Rows * Columns, false);
			if (last < 0)
			{
				return false;
			}

			CaretOffset = last;
			return true;
		}

		public void UpdateOIA()
		{
			var text = new StringBuilder();
			switch (ConnectionState)
			{
				case ConnectionStates.Connected:
					text.Append("Connected");
					break;
				case ConnectionStates.Connecting:
					text.Append("Connecting");
					break;
				default:
					text.Append(Session?.IsConnected == true ? "Connected" : "Disconnected");
					break;
			}

			if (DisplayManager.IsBusy || DisplayManager.IsClientBusy)
			{
				text.Append("  X SYSTEM");
			}

			if (IsOverType)
			{
				text.Append("  OVR");
			}

			if (Columns > 0)
			{
				text.Append($"  {CaretOffset / Columns + 1:00}/{CaretOffset % Columns + 1:000}");
			}

			OperatorInformation = text.ToString();
		}

		private void OnActiveScreenChanged(object sender, ScreenEventArgs args)
		{
			m_Screen = args.Screen;
			if (Dispatcher == null || Dispatcher.CheckAccess())
			{
				Refresh();
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(Refresh));
			}
		}

		private bool MoveToField(bool forward)
		{
			var next = FindField(CaretOffset, forward);
			if (next < 0)
			{
				return false;
			}

			CaretOffset = next;
			return true;
		}

		/// <summary>
		/// The first position of the next (or previous) input field after (before) the position,
		/// or -1.
		/// </summary>
		private int FindField(int position, bool forward)
		{
			var ps = Host?.PS;
			if (ps == null)
			{
				return -1;
			}

			for (int i = forward ? position + 1 : position - 1; i >= 0 && i < ps.Length; i += forward ? 1 : -1)
			{
				var cell = new PresentationSpaceCell(ps[i]);
				var previous = i > 0 ? new PresentationSpaceCell(ps[i - 1]) : null;
				if (!cell.IsAttribute && previous != null && previous.IsAttribute && !previous.IsProtected)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// True when the position is inside an unprotected field: the last attribute before it
		/// allows input.
		/// </summary>
		private bool IsInputPosition(int position)
		{
			var ps = Host?.PS;
			if (ps == null || position < 0 || position >= ps.Length || new PresentationSpaceCell(ps[position]).IsAttribute)
			{
				return false;
			}

			for (int i = position - 1; i >= 0; i--)
			{
				var cell = new PresentationSpaceCell(ps[i]);
				if (cell.IsAttribute)
				{
					return !cell.IsProtected;
				}
			}

			return false;
		}
	}
}
