/*
 * Contract for a menu item view model that raises property change notifications, nests child items
 * in an observable collection, and carries a command with its binding and parameter. It exposes
 * display state such as text, tooltip, icon, visibility, check state and font weight, and Find
 * looks up an item by name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.Utilities.UI
{
    public interface IMenuItemViewModel : INotifyPropertyChanged
    {
        string Name { get; }
        string Text { get; set; }
        string TextArgument { get; set; }
        string ToolTip { get; set; }
        ObservableCollection<IMenuItemViewModel> Children { get; }

        ICommand Command { get; set; }
        CommandBinding CommandBinding { get; }
        object CommandParameter { get; set; }
        string IconSource { get; }

        bool IsSeparator { get; }
        bool IsHeader { get; }
        bool IsVisible { get; set; }
        Visibility Visibility { get; }
        bool IsCheckable { get; }
        bool IsChecked { get; set; }

        ImageSource Icon { get; }
        FontWeight FontWeight { get; }

        IMenuItemViewModel Find(string name);
    }
}
