/*
 * Shows a tab-order list whose row selection mirrors the designer's control selection, and lets
 * rows be dragged to reorder controls under one parent. Selection changes in the list add or
 * remove the matching designer selections, unless the view model has set IgnoreSelectionChanges.
 * Drag-over and drop both read the drop index that DragDropHelper stores on the ListView and ask
 * the view model's CanDragTo to accept it. A drop is turned into old and new positions within the
 * parent's Children and passed to TabOrderViewModel.ChangeTabOrder.
 */
using System.Windows;
using ixrinia.WpfControls;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for TabOrderView.xaml
    /// </summary>
    public partial class TabOrderView : UserControl
    {
        public TabOrderView()
        {
            InitializeComponent();

            ListView.SelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as TabOrderViewModel;
            // While this flag is set, list selection changes are not copied into the designer.
            if (viewModel.IgnoreSelectionChanges)
                return;

            if (e.RemovedItems != null)
            {
                // Each deselected row drops its matching designer selection, if one exists.
                foreach (TabOrderItemViewModel item in e.RemovedItems)
                {
                    var selection = viewModel.Designer.FindSelection(item.Control);
                    if (selection != null)
                        viewModel.Designer.RemoveSelection(selection);
                }
            }

            if (e.AddedItems != null)
            {
                foreach (TabOrderItemViewModel item in e.AddedItems)
                {
                    var selection = viewModel.Designer.FindSelection(item.Control);
                    // Rows whose control is already selected in the designer are left alone.
                    if (selection == null)
                    {
                        // If the control cannot be appended, the row is unselected again, so the
                        // list never shows a selection the designer lacks. That removal raises
                        // SelectionChanged once more, but FindSelection then returns null and
                        // nothing is removed.
                        if (viewModel.Designer.CanAppendSelect(item.Control))
                            viewModel.Designer.AddSelection((ControlViewModel)item.Control, true);
                        else
                            ListView.SelectedItems.Remove(item);
                    }
                }
            }
        }

        protected override void OnPreviewDragOver(DragEventArgs eventArgs)
        {
            var viewModel = DataContext as TabOrderViewModel;

            // A drop index of -1 means there is no valid drop position under the pointer.
            var dropIndex = (int)ListView.GetValue(Controls.DragDropHelper.DropIndexProperty);
            if (dropIndex == -1 || !viewModel.CanDragTo(dropIndex))
            {
                eventArgs.Effects = DragDropEffects.None;
                eventArgs.Handled = true;
            }
            else
            {
                base.OnPreviewDragOver(eventArgs);
            }
        }

        /// <summary>
        /// Base is not called, so the default drop handling does not run; the move itself happens
        /// in OnDrop.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            // skip the WPF drag/drop handling
            e.Effects = DragDropEffects.None;
        }

        protected override void OnDrop(DragEventArgs eventArgs)
        {
            var viewModel = DataContext as TabOrderViewModel;
            if (viewModel != null)
            {
                var item = eventArgs.Data.GetData("DragDropItemsControl") as TabOrderItemViewModel;
                if (item != null)
                {
                    int oldIndex = ListView.Items.IndexOf(item);
                    // The drop index is read again so the drop uses the same position that
                    // drag-over accepted.
                    int newIndex = (int)ListView.GetValue(Controls.DragDropHelper.DropIndexProperty);

                    if (newIndex == -1 || !viewModel.CanDragTo(newIndex))
                        return;

                    // The dragged row still counts in the list, so positions after it shift down
                    // by one: dragging row 1 to drop index 4 lands at row 3.
                    if (oldIndex < newIndex)
                        newIndex--;

                    if (newIndex >= 0 && oldIndex != newIndex)
                    {
                        var parent = item.Parent;

                        int newChildIndex = 0;
                        // A drop at or past the last row puts the control last among its siblings.
                        if (newIndex >= ListView.Items.Count - 1)
                        {
                            // dropped at the end, move to the end of the child list
                            newChildIndex = parent.Control.Children.Count - 1;
                        }
                        else
                        {
                            var dropItem = ListView.Items[newIndex] as TabOrderItemViewModel;
                            // Walks up from the target row until it reaches a sibling of the
                            // dragged item; a drop on a sibling's child therefore resolves to that
                            // sibling.
                            while (dropItem != null && dropItem.Parent != item.Parent)
                                dropItem = dropItem.Parent;
                            if (dropItem == null)
                                return; // dropping on a control that does not share a parent, disallow it

                            // use the index of the item we've already dragged over
                            newChildIndex = parent.Control.Children.IndexOf((ControlViewModel)dropItem.Control);
                        }

                        // Both indexes are positions in the parent's Children, not list rows,
                        // because nested rows sit between siblings in the list.
                        int oldChildIndex = parent.Control.Children.IndexOf((ControlViewModel)item.Control);
                        viewModel.ChangeTabOrder(parent, oldChildIndex, newChildIndex);
                    }
                }
            }
        }

        private void listViewItem_SelectedHandler(object sender, RoutedEventArgs e)
        {
            // ReleaseMouseCapture guarantees that the control will not "jump" around while being dragged. 
            ListView.ReleaseMouseCapture();
        }

        void listViewItem_PreviewMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Prevent the ListView from toggling the IsSelected property of an item which has been
            // selected by another IItemsControl within the same container.
            var listViewItem = sender as ListViewItem;
            // Deselecting here lets the ListView's own click handling select the row again instead
            // of toggling it off.
            if (listViewItem.IsSelected)
                listViewItem.IsSelected = false;
        }
    }
}
