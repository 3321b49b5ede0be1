/*
 * Builds the main toolbar once, in a fixed order, and then only changes the visibility of its
 * optional buttons. The buttons for stop-auto-save, the developer tools and the transaction
 * recorder are kept in private properties, all created hidden, so the Show setters can reach them
 * later. The emulator toggle is public, so its state can be set from outside.
 */
using System.Windows.Input;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The runtime client's main toolbar: open, save screen (and stop continuous saving), print,
	/// connect, disconnect, the emulator toggle and, when allowed, the developer tools and the
	/// transaction recorder. The buttons use the commands of the menus.
	/// </summary>
	public class RuntimeToolBarsViewModel : ObservableObject, IRuntimeToolbarsViewModel
	{
		private bool m_ShowStopAutoSave;
		private bool m_ShowDeveloperTools;
		private bool m_ShowTransactionRecorder;

		/// <summary>
		/// Shares its text and icon with the Save button but runs StopAutoSave. It stays hidden
		/// until ShowStopAutoSave is set.
		/// </summary>
		private ToolBarItemViewModel StopAutoSaveToolBarItem { get; } = new ToolBarItemViewModel
		{
			Name = "tbStopAutoSave",
			Text = UIStrings.MenuSave,
			Command = RuntimeCommands.StopAutoSave,
			IconSource = "{lookSaveImage}",
			IsVisible = false,
		};

		/// <summary>
		/// Designer, Identify and Inspector are shown and hidden together by ShowDeveloperTools.
		/// </summary>
		private ToolBarItemViewModel DesignerToolBarItem { get; } = new ToolBarItemViewModel
		{
			Name = "tbDesigner",
			Text = UIStrings.MenuDesign,
			Command = RuntimeCommands.LoadInDesigner,
			IconSource = "{lookDesignerImage}",
			IsVisible = false,
		};

		private ToolBarItemViewModel IdentifyToolBarItem { get; } = new ToolBarItemViewModel
		{
			Name = "tbIdentify",
			Text = UIStrings.MenuIdentify,
			Command = RuntimeCommands.LoadInIdentify,
			IconSource = "{lookIdentifyImage}",
			IsVisible = false,
		};

		private ToolBarItemViewModel InspectorToolBarItem { get; } = new ToolBarItemViewModel
		{
			Name = "tbInspector",
			Text = UIStrings.MenuInspector,
			Command = RuntimeCommands.OpenInspector,
			IconSource = "{lookInspectorImage}",
			IsVisible = false,
		};

		private ToolBarItemViewModel TransactionRecorderToolBarItem { get; } = new ToolBarItemViewModel
		{
			Name = "tbTransactionRecorder",
			Text = UIStrings.MenuTransactionRecorder,
			Command = RuntimeCommands.TransactionRecorder,
			IconSource = "{lookTransactionRecorderImage}",
			IsVisible = false,
		};

		public RuntimeToolBarsViewModel()
		{
			// The order of these Add calls is the order of Children, and the two plain buttons are
			// added between the kept items.
			MainToolBar = new ToolBarViewModel { Name = "MainToolBar" };
			MainToolBar.Children.Add(new ToolBarItemViewModel { Name = "tbOpen", Text = UIStrings.MenuOpen, Command = RuntimeCommands.OpenHostFile, IconSource = "{lookOpenImage}" });
			MainToolBar.Children.Add(new ToolBarItemViewModel { Name = "tbSave", Text = UIStrings.MenuSave, Command = RuntimeCommands.SavePS, IconSource = "{lookSaveImage}" });
			MainToolBar.Children.Add(StopAutoSaveToolBarItem);
			// Print uses the WPF ApplicationCommands.Print rather than a runtime command, so
			// whatever binds that routed command handles it.
			MainToolBar.Children.Add(new ToolBarItemViewModel { Name = "tbPrint", Text = UIStrings.MenuPrint, Command = ApplicationCommands.Print, IconSource = "{lookPrinterImage}" });
			MainToolBar.Children.Add(new ToolBarItemViewModel { Name = "tbConnect", Text = UIStrings.MenuConnect, Command = RuntimeCommands.Connect, IconSource = "{lookConnectImage}" });
			MainToolBar.Children.Add(new ToolBarItemViewModel { Name = "tbDisconnect", Text = UIStrings.MenuDisconnect, Command = RuntimeCommands.Disconnect, IconSource = "{lookDisconnectImage}" });
			// EmulatorToolBarItem has its initializer run before this constructor body, so it is
			// not null when it is added here.
			MainToolBar.Children.Add(EmulatorToolBarItem);
			MainToolBar.Children.Add(DesignerToolBarItem);
			MainToolBar.Children.Add(IdentifyToolBarItem);
			MainToolBar.Children.Add(InspectorToolBarItem);
			MainToolBar.Children.Add(TransactionRecorderToolBarItem);
		}

		public ToolBarViewModel MainToolBar { get; }

		public ToggleToolBarItemViewModel EmulatorToolBarItem { get; } = new ToggleToolBarItemViewModel
		{
			Name = "tbToggleView",
			Text = UIStrings.MenuEmulator,
			Command = RuntimeCommands.ToggleView,
			IconSource = "{lookEmulatorImage}",
		};

		/// <summary>
		/// Shows the button that stops saving each screen (while continuous saving is on).
		/// </summary>
		public bool ShowStopAutoSave
		{
			get => m_ShowStopAutoSave;
			set
			{
				// SetProperty returns true only when the value changes, so setting the same value
				// again leaves the item alone.
				if (SetProperty(ref m_ShowStopAutoSave, value))
				{
					StopAutoSaveToolBarItem.IsVisible = value;
				}
			}
		}

		public bool ShowDeveloperTools
		{
			get => m_ShowDeveloperTools;
			set
			{
				if (SetProperty(ref m_ShowDeveloperTools, value))
				{
					// The three developer buttons always share one visibility, taken from the same
					// flag.
					DesignerToolBarItem.IsVisible = value;
					IdentifyToolBarItem.IsVisible = value;
					InspectorToolBarItem.IsVisible = value;
				}
			}
		}

		public bool ShowTransactionRecorder
		{
			get => m_ShowTransactionRecorder;
			set
			{
				if (SetProperty(ref m_ShowTransactionRecorder, value))
				{
					// The recorder button follows ShowTransactionRecorder alone, apart from the
					// developer tools.
					TransactionRecorderToolBarItem.IsVisible = value;
				}
			}
		}
	}
}
