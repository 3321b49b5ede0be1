/*
 * Declares the IDE's shared routed UI commands as static readonly fields, so menus, toolbars and
 * command bindings can refer to the same objects. Each command is an instance of a private
 * RoutedUICommand subclass. Its constructors set display text and optionally add one keyboard
 * shortcut. Several commands are created with neither text nor shortcut. Only FindAll is given an
 * explicit name and owner type.
 */
using System.Windows.Input;

namespace ixrinia.IDE
{
	public static class DeveloperCommands
	{
		/// <summary>
		/// A private subclass that lets each field be declared in one expression with its text and
		/// an optional shortcut.
		/// </summary>
		class DeveloperCommand: RoutedUICommand
		{
			/// <summary>
			/// Used by the commands created with no text or gesture. Name and owner are left to the
			/// base parameterless constructor.
			/// </summary>
			public DeveloperCommand() : base() {}

			/// <summary>
			/// Sets Text after the base parameterless constructor runs, so the command has display
			/// text but no name or owner type. A null gesture adds no shortcut. A gesture added to
			/// InputGestures lets WPF raise the command from that key combination.
			/// </summary>
			public DeveloperCommand(string text, KeyGesture gesture = null)
			{
				Text = text;
				if(gesture != null)
					InputGestures.Add(gesture);
			}

			/// <summary>
			/// Passes the text, the name and DeveloperCommands as the owner type to the base
			/// constructor. The gesture is handled as in the two-argument form.
			/// </summary>
			public DeveloperCommand(string text, string name, KeyGesture gesture = null)
				: base(text, name, typeof(DeveloperCommands))
			{
				if(gesture != null)
					InputGestures.Add(gesture);
			}
		}

		/// <summary>
		/// The commands from here down to Options mostly carry display text for menu or toolbar
		/// captions.
		/// </summary>
		public static readonly RoutedUICommand NewSolution = new DeveloperCommand("New Solution");
		public static readonly RoutedUICommand NewForm = new DeveloperCommand("New Form");
		public static readonly RoutedUICommand NewHostForm = new DeveloperCommand("New Host Form");
		public static readonly RoutedUICommand NewAddedForm = new DeveloperCommand("New Added Form");
		public static readonly RoutedUICommand NewMasterForm = new DeveloperCommand("New Master Form");
		public static readonly RoutedUICommand NewRunnable = new DeveloperCommand("New Runnable");
		public static readonly RoutedUICommand NewMacro = new DeveloperCommand("New Macro");
		public static readonly RoutedUICommand NewScript = new DeveloperCommand("New Script");
		public static readonly RoutedUICommand NewAppGraph = new DeveloperCommand("New Application Graph");
		public static readonly RoutedUICommand OpenMRUSolution = new DeveloperCommand("Open recently used solution");
		public static readonly RoutedUICommand OpenAppGraph = new DeveloperCommand("Open Application Graph");
		/// <summary>
		/// Ctrl+Shift+S is bound to SaveAll. This is the first command here that has a shortcut.
		/// </summary>
		public static readonly RoutedUICommand SaveAll = new DeveloperCommand("Save All", new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand CloseAll = new DeveloperCommand("Close All");
		public static readonly RoutedUICommand CloseAllButThis = new DeveloperCommand("Close All But This");
		public static readonly RoutedUICommand CloseSolution = new DeveloperCommand("Close Solution");
		/// <summary>
		/// These commands are created without text or shortcut.
		/// </summary>
		public static readonly RoutedUICommand Exit = new DeveloperCommand();
		public static readonly RoutedUICommand ShowRecentSolutions = new DeveloperCommand();
		public static readonly RoutedUICommand RequestLock = new DeveloperCommand();
		/// <summary>
		/// Ctrl+Shift+F opens Find All. This is the only command built through the named
		/// constructor.
		/// </summary>
		public static readonly RoutedUICommand FindAll = new DeveloperCommand("Find All", "FindAll", new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift));

		public static readonly RoutedUICommand SmartFramePreview = new DeveloperCommand("Start the solution within the SmartFrame");
		public static readonly RoutedUICommand BrowserPreview = new DeveloperCommand("Start the solution within a browser");
		public static readonly RoutedUICommand MobilePreview = new DeveloperCommand("Start the solution within a mobile browser");

		public static readonly RoutedUICommand ShowMacroEditorToolBar = new DeveloperCommand("Show the macro/script editor toolbar");
		public static readonly RoutedUICommand ShowDebuggingToolBar = new DeveloperCommand("Show the debugging toolbar");
		public static readonly RoutedUICommand ShowBrowserPreviewToolBar = new DeveloperCommand("Show the browser preview toolbar");
		public static readonly RoutedUICommand ShowAlignToolBar = new DeveloperCommand("Show the designer alignment toolbar");
		public static readonly RoutedUICommand ShowSpacingToolBar = new DeveloperCommand("Show the designer spacing toolbar");
		public static readonly RoutedUICommand ShowOrderToolBar = new DeveloperCommand("Show the designer order toolbar");

		public static readonly RoutedUICommand EnableWpfClient = new DeveloperCommand();
		public static readonly RoutedUICommand RequestTrialLicense = new DeveloperCommand();

		public static readonly RoutedUICommand ShowStartPage = new DeveloperCommand("Show the start page");
		public static readonly RoutedUICommand ShowGetStartedPage = new DeveloperCommand();
		/// <summary>
		/// F5 is bound to launching the current solution.
		/// </summary>
		public static readonly RoutedUICommand LaunchSolution = new DeveloperCommand("Launch current solution in client runtime.", new KeyGesture(Key.F5));

		public static readonly RoutedUICommand DatabaseDescription = new DeveloperCommand("DatabaseDescription Dialog");
		public static readonly RoutedUICommand WSDL = new DeveloperCommand("WSDL Browser");

		public static readonly RoutedUICommand MergeRepository = new DeveloperCommand();
		public static readonly RoutedUICommand ExportRepository = new DeveloperCommand();
		public static readonly RoutedUICommand ImportRepository = new DeveloperCommand();
		public static readonly RoutedUICommand DeploymentWizard = new DeveloperCommand("Deployment Wizard");

		public static readonly RoutedUICommand VerifyForms = new DeveloperCommand();
		public static readonly RoutedUICommand VerifyCompatibility = new DeveloperCommand();
		public static readonly RoutedUICommand ExpressionBuilder = new DeveloperCommand("Expression Builder");
		
		public static readonly RoutedUICommand Options = new DeveloperCommand("Options");

		/// <summary>
		/// The commands in this last group, including DeleteRepositoryItem, have no text or
		/// shortcut.
		/// </summary>
		public static readonly RoutedUICommand EnableHints = new DeveloperCommand();
		public static readonly RoutedUICommand ResetHints = new DeveloperCommand();
		public static readonly RoutedUICommand WhatsNew = new DeveloperCommand();
		public static readonly RoutedUICommand GettingStartedGuide = new DeveloperCommand();
		public static readonly RoutedUICommand Support = new DeveloperCommand();
		public static readonly RoutedUICommand License = new DeveloperCommand();
		public static readonly RoutedUICommand CheckForUpdates = new DeveloperCommand();
		public static readonly RoutedUICommand AboutDeveloper = new DeveloperCommand();

		public static readonly RoutedUICommand DeleteRepositoryItem = new DeveloperCommand();
	}
}
