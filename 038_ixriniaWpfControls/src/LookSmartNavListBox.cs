using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// A list box whose items report mouse presses to the list.
    /// </summary>
    /// <remarks>
    /// <para>
    /// After an item is pressed, the SelChanging command is run; if it cancels the change, the previously
    /// selected item is selected again, otherwise the SelChanged command is run.
    /// </para>
    /// </remarks>
    public class LookSmartNavListBox : ListBox
    {
        /// <summary>
        /// Identifies the <see cref="SelChangedCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelChangedCommandProperty = DependencyProperty.Register("SelChangedCommand", typeof(ICommand), typeof(LookSmartNavListBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="SelChangingCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelChangingCommandProperty = DependencyProperty.Register("SelChangingCommand", typeof(ICommand), typeof(LookSmartNavListBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the command to run in response to when the currently selected item in the list has changed.
        /// </summary>
        public ICommand SelChangedCommand
        {
            get { return (ICommand)GetValue(SelChangedCommandProperty); }
            set { SetValue(SelChangedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command to run in response to when the currently selected item in the list is about to changed (can be cancelled as well).
        /// </summary>
        public ICommand SelChangingCommand
        {
            get { return (ICommand)GetValue(SelChangingCommandProperty); }
            set { SetValue(SelChangingCommandProperty, value); }
        }

        protected internal virtual void OnListBoxItemPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
        }

        protected internal virtual void OnListBoxItemMouseDown(MouseButtonEventArgs e)
        {
            // This is captured before the press changes the selection. It is the item restored on
            // cancel, and null clears the selection.
            var previousSelectedItem = SelectedItem;
            base.OnMouseDown(e);

            // The commands are queued so they run after the press has finished updating the
            // selection. A cancel can then restore the old item.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                CommandTriggerResult result = new CommandTriggerResult();
                // SelChangedCommand runs unless SelChangingCommand executes and cancels. Without
                // SelChangingCommand, or when it cannot execute, nothing cancels the change.
                if (SelChangingCommand?.CanExecute(result) ?? false)
                {
                    SelChangingCommand.Execute(result);

                    if (result.IsCancelled)
                    {
                        SelectedItem = previousSelectedItem;
                        return;
                    }
                }

                // SelChangedCommand gets the list as its parameter. SelChangingCommand gets
                // the result object.
                if (SelChangedCommand?.CanExecute(this) ?? false)
                    SelChangedCommand.Execute(this);
            }));
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is LookSmartListItem;
        }

        /// <summary>
        /// Every generated container is a LookSmartListItem, so every item press reaches the list's
        /// handlers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LookSmartListItem(this);
        }

        public class LookSmartListItem : ListBoxItem
        {
            private readonly LookSmartNavListBox m_SmartNavListBox;

            public LookSmartListItem(LookSmartNavListBox  tabControl)
            {
                m_SmartNavListBox = tabControl;
            }
            protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
            {
                 m_SmartNavListBox.OnListBoxItemPreviewMouseDown (e);
                // If the list's handler marks the event handled, ListBoxItem's own handling,
                // including its selection, is skipped.
                if (!e.Handled)
                {
                    base.OnPreviewMouseDown(e);
                }
            }

            protected override void OnMouseDown(MouseButtonEventArgs e)
            {
                m_SmartNavListBox.OnListBoxItemMouseDown(e);
                if (!e.Handled)
                {
                    base.OnMouseDown(e);
                }
            }
        }
    }
}
