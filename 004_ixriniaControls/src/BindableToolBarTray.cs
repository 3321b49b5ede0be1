using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
    /// <summary>
    /// A ToolBarTray filled from ItemsSource, a list of ToolBarViewModel: one ToolBar per view
    /// model, with a button per item (a toggle button for a ToggleToolBarItemViewModel, a line
    /// for a SeparatorViewModel). Toolbars and items follow their IsVisible, and the tray follows
    /// changes of the lists.
    /// </summary>
    public class BindableToolBarTray : ToolBarTray
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(BindableToolBarTray),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        private static readonly BooleanToVisibilityConverter s_VisibilityConverter = new BooleanToVisibilityConverter();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tray = (BindableToolBarTray)d;
            // Unhooking the old list keeps a replaced list from rebuilding this tray.
            if (e.OldValue is INotifyCollectionChanged oldList)
                oldList.CollectionChanged -= tray.OnToolBarsChanged;
            if (e.NewValue is INotifyCollectionChanged newList)
                newList.CollectionChanged += tray.OnToolBarsChanged;
            tray.BuildToolBars();
        }

        private void OnToolBarsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any kind of change, even a single add, rebuilds every toolbar from scratch.
            BuildToolBars();
        }

        private void BuildToolBars()
        {
            ToolBars.Clear();
            if (ItemsSource == null)
                return;

            foreach (var toolBarViewModel in ItemsSource)
            {
                // Entries that are not ToolBarViewModel are skipped.
                if (toolBarViewModel is ToolBarViewModel viewModel)
                    ToolBars.Add(CreateToolBar(viewModel));
            }
        }

        private static ToolBar CreateToolBar(ToolBarViewModel viewModel)
        {
            var toolBar = new ToolBar { DataContext = viewModel, Name = viewModel.Name ?? "" };
            // The path resolves against the DataContext, which is the view model.
            toolBar.SetBinding(VisibilityProperty, new Binding(nameof(ToolBarViewModel.IsVisible)) { Converter = s_VisibilityConverter });

            void FillItems()
            {
                toolBar.Items.Clear();
                foreach (var item in viewModel.Children)
                    toolBar.Items.Add(CreateItem(item));
            }

            FillItems();
            if (viewModel.Children is INotifyCollectionChanged children)
                children.CollectionChanged += (sender, e) => FillItems();
            return toolBar;
        }

        private static FrameworkElement CreateItem(MenuItemViewModel item)
        {
            FrameworkElement element;
            // IsSeparator is tested first, so a separator gets no button even when it is a toggle
            // item.
            if (item.IsSeparator)
            {
                element = new Separator();
            }
            else
            {
                ButtonBase button;
                if (item is ToggleToolBarItemViewModel)
                {
                    button = new ToggleButton();
                    // TwoWay, so pressing the toggle writes IsChecked back to the view model.
                    button.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(MenuItemViewModel.IsChecked)) { Mode = BindingMode.TwoWay });
                }
                else
                {
                    button = new Button();
                }
                button.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(MenuItemViewModel.Command)));
                button.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(MenuItemViewModel.CommandParameter)));
                button.SetBinding(ToolTipProperty, new Binding(nameof(MenuItemViewModel.Header)));
                // An Icon wins; otherwise a 16x16 image from IconSource, with "lookUnknownImage"
                // passed as the second key.
                button.Content = item.Icon ?? (object)new Image { Source = ResourceHelper.LoadImage(item.IconSource, "lookUnknownImage"), Width = 16, Height = 16 };
                element = button;
            }

            // The bindings above are given no source, so they resolve against this DataContext.
            element.DataContext = item;
            element.SetBinding(VisibilityProperty, new Binding(nameof(MenuItemViewModel.IsVisible)) { Converter = s_VisibilityConverter });
            return element;
        }
    }
}
