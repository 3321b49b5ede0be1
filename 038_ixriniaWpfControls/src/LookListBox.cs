/*
 * A ListBox subclass that reports focus, selection, double-click and file-drop events through
 * bindable ICommand properties. It also mirrors the scroll position into TopIndex. OnApplyTemplate
 * subscribes to the template's ScrollViewer, and each scroll change copies the
 * VirtualizingStackPanel offset into TopIndex, which binds two-way by default so the value flows
 * back to a bound source. When the selection changes, the first newly selected item is scrolled
 * into view before ChangeCommand is considered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    // Summary:
    //     Represents a control that allows the user to select one or multiple items from
    //     a list.
    public class LookListBox : ListBox
    {
        /// <summary>
        /// Written only by OnScrollChanged. No change callback is registered, so setting TopIndex
        /// from outside does not scroll the list.
        /// </summary>
        public static readonly DependencyProperty TopIndexProperty = DependencyProperty.Register(
            "TopIndex", typeof(int), typeof(LookListBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int TopIndex
        {
            get => (int)GetValue(TopIndexProperty);
            set => SetValue(TopIndexProperty, value);
        }
        // Summary:
        //     Initializes a new instance of the ixrinia.WpfControls.LookListBox class.
        public LookListBox()
        {
            // Keyed to ListBox rather than LookListBox, so the stock ListBox style and template
            // are used.
            DefaultStyleKey = typeof(ListBox);
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            SelectionChanged += OnSelectionChanged;
            MouseDoubleClick += OnMouseDoubleClick;
        }
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register(
            "ChangeCommand", typeof(ICommand), typeof(LookListBox),
            new UIPropertyMetadata(null));

        public ICommand ChangeCommand
        {
            get => (ICommand)GetValue(ChangeCommandProperty);
            set => SetValue(ChangeCommandProperty, value);
        }
        public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register(
            "DblClickCommand", typeof(ICommand), typeof(LookListBox),
            new UIPropertyMetadata(null));

        public ICommand DblClickCommand
        {
            get => (ICommand)GetValue(DblClickCommandProperty);
            set => SetValue(DblClickCommandProperty, value);
        }
        public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register(
            "DropCommand", typeof(ICommand), typeof(LookListBox),
            new UIPropertyMetadata(null));

        public ICommand DropCommand
        {
            get => (ICommand)GetValue(DropCommandProperty);
            set => SetValue(DropCommandProperty, value);
        }
        public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register(
            "GotFocusCommand", typeof(ICommand), typeof(LookListBox),
            new UIPropertyMetadata(null));

        public ICommand GotFocusCommand
        {
            get => (ICommand)GetValue(GotFocusCommandProperty);
            set => SetValue(GotFocusCommandProperty, value);
        }
        public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register(
            "LostFocusCommand", typeof(ICommand), typeof(LookListBox),
            new UIPropertyMetadata(null));

        public ICommand LostFocusCommand
        {
            get => (ICommand)GetValue(LostFocusCommandProperty);
            set => SetValue(LostFocusCommandProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a ScrollViewer at this point, because the result is
            // dereferenced without a null check.
            var scrollViewer = this.FindVisualChild<ScrollViewer>();
            scrollViewer.ScrollChanged += OnScrollChanged;
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            //Get the filenames
            string[] filenames = null;
            // For drags that are not file drops, filenames stays null and DropCommand receives
            // null as its parameter.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
            }

            //Notify
            this.TriggerEventCommand(DropCommand, filenames);

            // Marking the preview event handled stops the bubbling Drop event from reaching
            // handlers that are not registered for handled events.
            e.Handled = true;
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }

            if ((bool)e.NewValue == true)
            {
                this.TriggerEventCommand(GotFocusCommand);
            }
            else
            {
                this.TriggerEventCommand(LostFocusCommand);
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll changes raised before the control has loaded, such as during initial layout,
            // are ignored.
            if (!IsLoaded)
            {
                return;
            }

            //Enter synchro
            var vsp = this.FindVisualChild<VirtualizingStackPanel>();
            if (vsp != null)
            {
                // When the panel scrolls by item, its offset counts items, so the offset is the
                // index of the first visible item. The cast truncates, so an offset of 3.0 becomes
                // TopIndex 3.
                var offset = (int)(vsp.Orientation == Orientation.Horizontal ?
                    vsp.HorizontalOffset : vsp.VerticalOffset);
                // Comparing first avoids needless writes, which would otherwise push unchanged
                // values through a two-way binding.
                if (offset != TopIndex)
                {
                    SetValue(TopIndexProperty, offset);
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Scroll into view
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is scrolled to. An event with an empty AddedItems
                // list, such as a pure deselection, skips this step.
                ScrollIntoView(e.AddedItems[0]);
            }

            //Notify
            if (EventHelper.IsEventFrom(this, e))
            {
                this.TriggerEventCommand(ChangeCommand);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // There is no source check here, unlike in LookLabel, so a double-click anywhere in
            // the control fires DblClickCommand.
            this.TriggerEventCommand(DblClickCommand);
        }
    }
}
