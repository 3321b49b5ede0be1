/*
 * Menu model for the runtime shell, with flags for showing developer tools and the transaction
 * recorder.
 */
using System.Collections.ObjectModel;
using ixrinia.ApplicationContext;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeMenusViewModel
	{
		bool ShowDeveloperTools { get; set; }
		bool ShowTransactionRecorder { get; set; }
		/// <summary>
		/// An observable collection, so a bound menu bar updates as entries are added or removed;
		/// the properties below give direct access to individual top-level menus.
		/// </summary>
		ObservableCollection<MenuItemViewModel> MainMenu { get; }
		MenuItemViewModel FileMenu { get; }
		MenuItemViewModel SessionMenu { get; }
		MenuItemViewModel EditMenu { get; }
		MenuItemViewModel ToolsMenu { get; }
		MenuItemViewModel MacrosMenu { get; }
		MenuItemViewModel FunctionMenu { get; }
		MenuItemViewModel KeyboardMenu { get; }
		MenuItemViewModel HelpMenu { get; }
		MenuItemViewModel RecentFilesMenu { get; }
	}
}
