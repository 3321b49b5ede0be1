using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixrinia.Controls
{
    /// <summary>
    /// Reordering items of an ItemsControl by dragging (the designer's collection editors and tab
    /// order list). On a drag source, dragging an item starts a move whose data, under the format
    /// "DragDropItemsControl", is the item itself. On a drop target, DropIndex holds the position the
    /// item would be inserted at (the index of the item under the pointer, plus one past its middle),
    /// or -1 while nothing is dragged over it; the owner does the move on Drop.
    /// </summary>
    public static class DragDropHelper
    {
        public const string DataFormat = "DragDropItemsControl";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDropHelper), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDropHelper), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropIndexProperty = DependencyProperty.RegisterAttached(
            "DropIndex", typeof(int), typeof(DragDropHelper), new UIPropertyMetadata(-1));

        /// <summary>
        /// Where the button went down over an item; null when the press missed every item, and once
        /// a drag has started.
        /// </summary>
        private static readonly DependencyProperty DragStartProperty = DependencyProperty.RegisterAttached(
            "DragStart", typeof(Point?), typeof(DragDropHelper), new UIPropertyMetadata(null));

        private static readonly DependencyProperty DragItemProperty = DependencyProperty.RegisterAttached(
            "DragItem", typeof(object), typeof(DragDropHelper), new UIPropertyMetadata(null));

        public static bool GetIsDragSource(DependencyObject obj) => (bool)obj.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(DependencyObject obj, bool value) => obj.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(DependencyObject obj) => (bool)obj.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(DependencyObject obj, bool value) => obj.SetValue(IsDropTargetProperty, value);

        public static int GetDropIndex(DependencyObject obj) => (int)obj.GetValue(DropIndexProperty);
        public static void SetDropIndex(DependencyObject obj, int value) => obj.SetValue(DropIndexProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // On anything but an ItemsControl the flag is stored and nothing else happens.
            if (!(obj is ItemsControl itemsControl))
                return;
            if ((bool)e.NewValue)
            {
                itemsControl.PreviewMouseLeftButtonDown += OnDragSourcePreviewMouseLeftButtonDown;
                itemsControl.PreviewMouseMove += OnDragSourcePreviewMouseMove;
            }
            else
            {
                itemsControl.PreviewMouseLeftButtonDown -= OnDragSourcePreviewMouseLeftButtonDown;
                itemsControl.PreviewMouseMove -= OnDragSourcePreviewMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ItemsControl itemsControl))
                return;
            // Without AllowDrop no drag events reach the control.
            itemsControl.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                // Enter and Over share the handler, so DropIndex is already set when the pointer
                // first enters.
                itemsControl.PreviewDragEnter += OnDropTargetPreviewDragOver;
                itemsControl.PreviewDragOver += OnDropTargetPreviewDragOver;
                itemsControl.PreviewDragLeave += OnDropTargetPreviewDragLeave;
            }
            else
            {
                itemsControl.PreviewDragEnter -= OnDropTargetPreviewDragOver;
                itemsControl.PreviewDragOver -= OnDropTargetPreviewDragOver;
                itemsControl.PreviewDragLeave -= OnDropTargetPreviewDragLeave;
            }
        }

        private static void OnDragSourcePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            var container = ContainerAt(itemsControl, e.OriginalSource as DependencyObject);
            // A press outside every item clears both values, so the next move starts no drag.
            itemsControl.SetValue(DragItemProperty, container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container));
            itemsControl.SetValue(DragStartProperty, container == null ? (Point?)null : e.GetPosition(itemsControl));
        }

        private static void OnDragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            var start = (Point?)itemsControl.GetValue(DragStartProperty);
            object item = itemsControl.GetValue(DragItemProperty);
            if (start == null || item == null || item == DependencyProperty.UnsetValue || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(itemsControl) - start.Value;
            // The drag starts only once the pointer has passed the system drag distance on either
            // axis.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // DoDragDrop returns only when the drag is over; clearing the start first means a
            // further drag needs a new press.
            itemsControl.SetValue(DragStartProperty, null);
            DragDrop.DoDragDrop(itemsControl, new DataObject(DataFormat, item), DragDropEffects.Move);
            // Resets the index once the drag is dropped or cancelled, for when the source is also
            // the target.
            itemsControl.SetValue(DropIndexProperty, -1);
        }

        private static void OnDropTargetPreviewDragOver(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            // Data without DataFormat gives -1, so a foreign drag shows no drop position.
            itemsControl.SetValue(DropIndexProperty, e.Data.GetDataPresent(DataFormat) ? InsertionIndex(itemsControl, e) : -1);
        }

        private static void OnDropTargetPreviewDragLeave(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            Point position = e.GetPosition(itemsControl);
            // Leaving onto a child element also raises DragLeave; only a pointer outside the
            // control's bounds clears the index.
            if (position.X < 0 || position.Y < 0 || position.X >= itemsControl.ActualWidth || position.Y >= itemsControl.ActualHeight)
                itemsControl.SetValue(DropIndexProperty, -1);
        }

        /// <summary>
        /// The index of the item under the pointer, plus one when the pointer is past its middle;
        /// below the last item, the count.
        /// </summary>
        private static int InsertionIndex(ItemsControl itemsControl, DragEventArgs e)
        {
            // Tab headers run across, so a TabControl is measured along X and every other control
            // along Y.
            bool horizontal = itemsControl is TabControl;
            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                // Items without a generated container, or hidden ones, are skipped.
                if (!(itemsControl.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container) || !container.IsVisible)
                    continue;
                Point position = e.GetPosition(container);
                double along = horizontal ? position.X : position.Y;
                double extent = horizontal ? container.ActualWidth : container.ActualHeight;
                // The first visible item whose far edge lies beyond the pointer takes it, e.g. in
                // a 20-high container a pointer at 7 gives i and at 15 gives i + 1.
                if (along < extent)
                    return along < extent / 2 ? i : i + 1;
            }
            return itemsControl.Items.Count;
        }

        private static FrameworkElement ContainerAt(ItemsControl itemsControl, DependencyObject element)
        {
            while (element != null && element != itemsControl)
            {
                if (element is FrameworkElement frameworkElement && itemsControl.ItemContainerGenerator.ItemFromContainer(frameworkElement) != DependencyProperty.UnsetValue)
                    return frameworkElement;
                // Elements outside the visual tree, such as text runs, have no visual parent, so
                // the logical parent is taken.
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
