/*
 * Holds the runtime client's routed commands as public static fields and builds command sink
 * bindings from them. CreateCommandSinkBindings finds the commands by reflection, not by a
 * hand-kept list, so the field declarations themselves are the registry: any public static field
 * whose value is an ICommand gets a binding without further changes.
 */
using ixrinia.ApplicationContext;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Represents command classes for RuntimeClient.
	/// </summary>
	public static class RuntimeCommands
	{
		/// <summary>
		/// Commands given a KeyGesture here carry that key combination, Ctrl+O for this one; those
		/// created with no arguments get no gesture from this class.
		/// </summary>
		public static readonly UIRoutedCommand OpenHostFile = new UIRoutedCommand(new KeyGesture(Key.O, ModifierKeys.Control));
		public static readonly UIRoutedCommand CloseHostFile = new UIRoutedCommand();

		public static readonly UIRoutedCommand ShowRecentFiles = new UIRoutedCommand();
		public static readonly UIRoutedCommand OpenMRUFile = new UIRoutedCommand();

		/// <summary>
		/// SavePS also gets a text, and its KeyGesture takes a third argument, "Ctrl+S", which is
		/// the display string shown for the shortcut instead of one built from the key and
		/// modifiers.
		/// </summary>
		public static readonly UIRoutedCommand SavePS = new UIRoutedCommand("Save Host Screen", new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl+S"));
		public static readonly UIRoutedCommand StopAutoSave = new UIRoutedCommand();

		public static readonly UIRoutedCommand Connect = new UIRoutedCommand(new KeyGesture(Key.N, ModifierKeys.Control));
		public static readonly UIRoutedCommand Disconnect = new UIRoutedCommand();

		public static readonly UIRoutedCommand ToggleView = new UIRoutedCommand(new KeyGesture(Key.E, ModifierKeys.Control));
		public static readonly UIRoutedCommand DefaultViewSize = new UIRoutedCommand();

		public static readonly UIRoutedCommand LoadInDesigner = new UIRoutedCommand(new KeyGesture(Key.D, ModifierKeys.Control));
		public static readonly UIRoutedCommand LoadInIdentify = new UIRoutedCommand(new KeyGesture(Key.I, ModifierKeys.Control));
		public static readonly UIRoutedCommand TransactionRecorder = new UIRoutedCommand(new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly UIRoutedCommand OpenInspector = new UIRoutedCommand(new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+I"));

		/// <summary>
		/// Plain WPF RoutedCommand fields are created with no gesture and no text;
		/// CreateCommandSinkBindings picks them up the same way, since RoutedCommand implements
		/// ICommand.
		/// </summary>
		public static readonly RoutedCommand ShowDisplayProperties = new RoutedCommand();
		public static readonly RoutedCommand ShowPrinterProperties = new RoutedCommand();
		public static readonly RoutedCommand ShowMailStatus = new RoutedCommand();
		public static readonly RoutedCommand ShowErrorStatus = new RoutedCommand();

		public static readonly RoutedCommand MessageHelp = new RoutedCommand();
		public static readonly RoutedCommand PreviousMessage = new RoutedCommand();
		public static readonly RoutedCommand NextMessage = new RoutedCommand();
		public static readonly RoutedCommand ToggleOvertype = new RoutedCommand();

		public static readonly RoutedCommand StartMacro = new RoutedCommand();
		public static readonly RoutedCommand EditSource = new RoutedCommand();
		public static readonly UIRoutedCommand RunRunnable = new UIRoutedCommand();

		public static readonly UIRoutedCommand FunctionKey = new UIRoutedCommand();

		/// <summary>
		/// The keyboard commands are declared without gestures, so nothing in this class maps a
		/// physical key to them.
		/// </summary>
		public static readonly RoutedCommand KeyboardAttn = new RoutedCommand();
		public static readonly RoutedCommand KeyboardReset = new RoutedCommand();
		public static readonly RoutedCommand KeyboardSysReq = new RoutedCommand();
		public static readonly RoutedCommand KeyboardClear = new RoutedCommand();
		public static readonly RoutedCommand KeyboardDup = new RoutedCommand();
		public static readonly RoutedCommand KeyboardEraseEOF = new RoutedCommand();
		public static readonly RoutedCommand KeyboardFldPlus = new RoutedCommand();
		public static readonly RoutedCommand KeyboardFldMinus = new RoutedCommand();
		public static readonly RoutedCommand KeyboardFldExit = new RoutedCommand();
		public static readonly RoutedCommand KeyboardHelp = new RoutedCommand();
		public static readonly RoutedCommand KeyboardHomeField = new RoutedCommand();
		public static readonly RoutedCommand KeyboardNewLine = new RoutedCommand();
		public static readonly RoutedCommand KeyboardPrint = new RoutedCommand();

		public static readonly UIRoutedCommand ShowProductHelp = new UIRoutedCommand("Help");
		public static readonly UIRoutedCommand ShowWhatsNewHelp = new UIRoutedCommand();
		public static readonly UIRoutedCommand ShowGettingStartedHelp = new UIRoutedCommand();
		public static readonly UIRoutedCommand ShowSupport = new UIRoutedCommand();
		public static readonly UIRoutedCommand HelpAbout = new UIRoutedCommand();
		public static readonly UIRoutedCommand ShowLicense = new UIRoutedCommand();
		public static readonly UIRoutedCommand CheckForUpdates = new UIRoutedCommand();

		/// <summary>
		/// One CommandSinkBinding for each runtime command and for the application commands the
		/// runtime view models register (Save, Print, Close). A view adds them to its CommandBindings;
		/// its CommandSinkBinding.CommandSink is its view model's sink, and a command that sink does
		/// not handle routes on to the views around it.
		/// </summary>
		public static CommandSinkBinding[] CreateCommandSinkBindings()
		{
			// GetValue(null) reads each static field without an instance. OfType<ICommand> drops
			// any field whose value is null or not a command, so a new public static field of
			// another type adds no binding. Save, Print and Close from ApplicationCommands are
			// appended after the runtime commands. Each command then gets its own
			// CommandSinkBinding, with only Command set.
			return typeof(RuntimeCommands).GetFields(BindingFlags.Public | BindingFlags.Static)
				.Select(field => field.GetValue(null)).OfType<ICommand>()
				.Concat(new ICommand[] { ApplicationCommands.Save, ApplicationCommands.Print, ApplicationCommands.Close })
				.Select(command => new CommandSinkBinding { Command = command })
				.ToArray();
		}
	}
}
