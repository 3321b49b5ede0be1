/*
 * Models the IDE's toolbars: run and debug buttons with a separator, named toolbars, and menu
 * items that show individual toolbars. Toolbars can be found by name, appended and removed. Their
 * items are added or removed as lists of MenuItemViewModel.
 */
using System.Collections.Generic;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE {
    public interface IDeveloperToolbarsViewModel {
        ToolBarItemViewModel RunSolutionButton { get; }

        ToolBarItemViewModel DebugSolutionButton { get; }

        ToolBarItemViewModel ToggleWpfRuntimeButton { get; }

        SeparatorViewModel ToggleWpfRuntimeSeparator { get; }

        ToolBarItemViewModel RunWpfSolutionButton { get; }

        ToolBarItemViewModel DebugWpfSolutionButton { get; }

        ToolBarViewModel MainToolBar { get; }

        ToolBarViewModel MacroEditorToolBar { get; }

        ToolBarViewModel DebuggerToolBar { get; }

        ToolBarViewModel BrowserPreviewToolBar { get; }

        ToolBarViewModel AlignToolBar { get; }

        ToolBarViewModel SpacingToolBar { get; }

        ToolBarViewModel OrderToolBar { get; }

        /// <summary>
        /// There is a Show... menu item for the order, macro editor, debugging, browser preview,
        /// align and spacing toolbars, but none for MainToolBar.
        /// </summary>
        MenuItemViewModel ShowOrderToolBarMenuItem { get; }

        MenuItemViewModel ShowMacroEditorToolBarMenuItem { get; }

        MenuItemViewModel ShowDebuggingToolBarMenuItem { get; }

        MenuItemViewModel ShowBrowserPreviewToolBarMenuItem { get; }

        MenuItemViewModel ShowAlignToolBarMenuItem { get; }

        MenuItemViewModel ShowSpacingToolBarMenuItem { get; }

        ToolBarViewModel Find(string name);

        void Append(ToolBarViewModel item);

        void Remove(ToolBarViewModel item);

        void AppendItems(ToolBarViewModel toolbar, List<MenuItemViewModel> items);

        void RemoveItems(ToolBarViewModel toolbar, List<MenuItemViewModel> items);
    }
}
