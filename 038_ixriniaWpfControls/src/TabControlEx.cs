/*
 * Extends TabControl so that each visited tab's content lives in its own ContentPresenter inside
 * the PART_ItemsHolder grid, with only the selected one visible and the rest collapsed.
 * UpdateSelectedItem is the shared step. It finds or creates the presenter for the selected item,
 * raises the matching header's z-order and toggles visibility. It runs after template application,
 * after the first container generation, and after item and selection changes. When
 * OnTabItemMouseDown is called for a tab other than the selected one, it defers running
 * SelChangingCommand, which can cancel and restore the previous selection, and then
 * SelChangedCommand.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_ItemsHolder", Type = typeof(Grid))]
    public class TabControlEx : TabControl
    {
        // Fields

        private TabPanel m_TabPanel;
        private Grid m_ItemsHolderPanel;

        // Dependency Properties

        public static readonly DependencyProperty SelChangedCommandProperty;
        /// <summary>
        /// Receives a CommandTriggerResult. Setting IsCancelled on it puts the previous selection
        /// back.
        /// </summary>
        public static readonly DependencyProperty SelChangingCommandProperty;

        // Properties

        public ICommand SelChangedCommand
        {
            get => (ICommand)GetValue(SelChangedCommandProperty);
            set => SetValue(SelChangedCommandProperty, value);
        }

        public ICommand SelChangingCommand
        {
            get => (ICommand)GetValue(SelChangingCommandProperty);
            set => SetValue(SelChangingCommandProperty, value);
        }

        // Constructor

        static TabControlEx()
        {
            SelChangedCommandProperty = DependencyProperty.Register(
                                                        "SelChangedCommand",
                                                        typeof(ICommand),
                                                        typeof(TabControlEx),
                                                        new UIPropertyMetadata(null));

            SelChangingCommandProperty = DependencyProperty.Register(
                                                        "SelChangingCommand",
                                                        typeof(ICommand),
                                                        typeof(TabControlEx),
                                                        new UIPropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabControlEx), new FrameworkPropertyMetadata(typeof(TabControlEx)));
        }

        public TabControlEx()
        {
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        // EventHandlers

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // Unsubscribes on the first ContainersGenerated status, so this initial update
                // runs only once.
                ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                UpdateSelectedItem();
            }
        }


        // Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_TabPanel = GetTemplateChild("HeaderTabPanel") as TabPanel;
            m_ItemsHolderPanel = GetTemplateChild("PART_ItemsHolder") as Grid;
            // Shows the selection that was set before the template was applied.
            UpdateSelectedItem();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Before the template is applied, no presenters exist. OnApplyTemplate's update
            // catches up later.
            if (m_ItemsHolderPanel == null)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                {
                    // Reset drops every presenter. They are recreated only when their tab is
                    // selected again.
                    m_ItemsHolderPanel.Children.Clear();
                    UpdateSelectedItem();
                    break;
                }

                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                {
                    // Add supplies no OldItems, so only the update runs. Remove drops the
                    // presenters of the removed items.
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            var cp = FindChildContentPresenter(item);
                            if (cp != null)
                            {
                                m_ItemsHolderPanel.Children.Remove(cp);
                            }
                        }
                    }
                    UpdateSelectedItem();
                    break;
                }

                case NotifyCollectionChangedAction.Replace:
                {
                    throw new NotImplementedException("Replace not implemented yet");
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Passes the first newly selected item. With none, UpdateSelectedItem falls back to
            // SelectedItem.
            var addedItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            UpdateSelectedItem(addedItem);
        }

        protected internal virtual void OnTabItemPreviewMouseDown(TabItem tabItem, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
        }

        protected internal virtual void OnTabItemMouseDown(TabItem tabItem, MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // A mouse-down on the tab whose content is already selected does nothing more.
            if (tabItem.Content == SelectedItem)
                return;
            // Captured now so that a cancelled change can restore it later.
            var previousSelectedItem = SelectedItem;
            // BeginInvoke runs the body after the current mouse handling returns, when
            // SelectedItem may already hold the newly clicked tab.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var canceller = new CommandTriggerResult();
                // SelChangedCommand is reached only when SelChangingCommand exists, can execute,
                // and does not cancel.
                if (SelChangingCommand?.CanExecute(canceller) == true)
                {
                    SelChangingCommand.Execute(canceller);
                    if (canceller.IsCancelled)
                    {
                        SelectedItem = previousSelectedItem;
                        return;
                    }
                    if (SelChangedCommand?.CanExecute(this) == true)
                    {
                        SelChangedCommand.Execute(this);
                    }
                }
            }));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // TabItemEx items are used as their own containers. Any other item is wrapped by
            // GetContainerForItemOverride.
            return item is TabItemEx;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TabItemEx(this);
        }

        // Helpers

        private void UpdateSelectedItem(object selectedItem = null)
        {
            if (m_ItemsHolderPanel == null)
            {
                return;
            }

            // show the right child
            if (selectedItem == null)
            {
                selectedItem = SelectedItem;
            }
            var newChild = CreateChildContentPresenter(selectedItem);
            if (newChild == null)
            {
                return;
            }

            if (m_TabPanel != null)
            {
                // Each header is cast to TabItemEx. The one whose DataContext is the selected item
                // gets ZIndex 1 and the others 0, so the selected header draws on top.
                foreach (TabItemEx item in m_TabPanel.Children)
                {
                    Panel.SetZIndex(item, item.DataContext == selectedItem ? 1 : 0);
                }
            }

            foreach (ContentPresenter cp in m_ItemsHolderPanel.Children)
            {
                // Exactly one presenter stays visible, and the others are collapsed but kept in
                // the grid.
                cp.Visibility = cp == newChild ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private ContentPresenter CreateChildContentPresenter(object item)
        {
            // With nothing selected there is no presenter, and UpdateSelectedItem leaves the
            // current visibility unchanged.
            if (item == null)
            {
                return null;
            }

            // Reuses an existing presenter, so a tab's content is not rebuilt when it is selected
            // again.
            var cp = FindChildContentPresenter(item);
            if (cp != null)
            {
                return cp;
            }
            // the actual child to be added
            cp = new ContentPresenter
            {
                Content = (item is TabItem) ? ((TabItem)item).Content : item,
                ContentTemplate = SelectedContentTemplate,
                ContentTemplateSelector = SelectedContentTemplateSelector,
                ContentStringFormat = SelectedContentStringFormat,
                Visibility = Visibility.Collapsed,
            };
            // The template, selector and string format are copied once from the Selected* values,
            // so later changes to them do not reach existing presenters. The presenter starts
            // collapsed until UpdateSelectedItem shows it.
            m_ItemsHolderPanel.Children.Add(cp);
            return cp;
        }

        private ContentPresenter FindChildContentPresenter(object data)
        {
            // A TabItem is unwrapped to its Content, the value that presenters hold.
            if (data is TabItem)
            {
                data = ((TabItem)data).Content;
            }
            if (data == null)
            {
                return null;
            }
            if (m_ItemsHolderPanel == null)
            {
                return null;
            }

            // Matches by reference equality of Content.
            foreach (ContentPresenter cp in m_ItemsHolderPanel.Children)
            {
                if (cp.Content == data)
                {
                    return cp;
                }
            }
            return null;
        }
    }
}
