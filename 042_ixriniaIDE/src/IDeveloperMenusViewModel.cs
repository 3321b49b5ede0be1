/*
 * Models the IDE's menus: a main menu list, named top-level menus, and specific run, debug and
 * preview items. It provides operations to insert, append, remove and find items. Each insert
 * takes an insertAfter item as its anchor, and each single-item operation has a matching variant
 * that takes several items.
 */
using System.Collections.Generic;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE {
    public interface IDeveloperMenusViewModel {
        IEnumerable<IMenuItemViewModel> MainMenu { get; }

        IMenuItemViewModel FileMenu { get; }

        IMenuItemViewModel EditMenu { get; }

        IMenuItemViewModel ViewMenu { get; }

        IMenuItemViewModel DebugMenu { get; }

        IMenuItemViewModel ToolsMenu { get; }

        IMenuItemViewModel HelpMenu { get; }

        IMenuItemViewModel EnableWpfClientMenuItem { get; }

        IMenuItemViewModel RunSolutionMenuItem { get; }

        IMenuItemViewModel DebugSolutionMenuItem { get; }

        IMenuItemViewModel RunRunnableSeperator { get; }

        IMenuItemViewModel RunRunnableMenuItem { get; }

        IMenuItemViewModel DebugRunnableMenuItem { get; }

        IMenuItemViewModel BrowserPreviewMenu { get; }

        void InsertTopLevelMenu(IMenuItemViewModel insertAfter, IMenuItemViewModel item);

        void RemoveTopLevelMenu(IMenuItemViewModel item);

        void AppendMenuItem(IMenuItemViewModel parent, IMenuItemViewModel item);

        void AppendMenuItems(IMenuItemViewModel parent, IEnumerable<IMenuItemViewModel> items);

        void InsertMenuItem(IMenuItemViewModel parent, IMenuItemViewModel insertAfter, IMenuItemViewModel item);

        void InsertMenuItems(IMenuItemViewModel parent, IMenuItemViewModel insertAfter, IEnumerable<IMenuItemViewModel> items);

        void RemoveMenuItem(IMenuItemViewModel parent, IMenuItemViewModel item);

        void RemoveMenuItems(IMenuItemViewModel parent, IEnumerable<IMenuItemViewModel> items);

        /// <summary>
        /// Takes a params list of names, so a caller can pass a path of menu names in one call.
        /// </summary>
        IMenuItemViewModel FindMenuItem(params string[] menuNames);
    }
}
