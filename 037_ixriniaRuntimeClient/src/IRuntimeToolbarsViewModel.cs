/*
 * Toolbar model with visibility flags for auto-save stop, developer tools and transaction
 * recorder, plus the main toolbar and emulator toggle.
 */
using ixrinia.ApplicationContext;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeToolbarsViewModel
	{
		bool ShowStopAutoSave { get; set; }
		bool ShowDeveloperTools { get; set; }
		bool ShowTransactionRecorder { get; set; }
		ToolBarViewModel MainToolBar { get; }
		ToggleToolBarItemViewModel EmulatorToolBarItem { get; }
	}
}
