/*
 * Wraps a templated TabControl and adds command hooks, paged scrolling of the tab strip and an
 * animated underline under the selected tab. OnApplyTemplate finds the inner TabControl, the
 * header ScrollViewer, a sibling ScrollBar and the underline Border, and subscribes to their
 * events. Those handlers call two shared routines: AnimateMaterialUnderline, which moves the
 * underline, and CheckForWindowedControls, which briefly selects each page that has windowed
 * children and no page control yet, so that the page gets built. The fields
 * m_IgnoreSelectionChange, m_ForceCreateTabItem and m_RestoreTabItem hold that forced-selection
 * sequence across dispatcher callbacks until the original selection is put back.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using SysWin=System.Windows;
using SysCtrl=System.Windows.Controls;
using SysPrim=System.Windows.Controls.Primitives;
using SysInput=System.Windows.Input;
using SysAutomation=System.Windows.Automation;

using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Hosts an inner TabControl taken from the template, plus optional header parts found by name
    /// in the visual tree.
    /// </summary>
    [TemplatePart(Name = "PART_TabControl", Type = typeof(TabControl))]
    public class LookTabControl : Control
    {
        /// <summary>
        /// Each command is run through EventHelper.TriggerEventCommand with this control as the
        /// source and a null parameter.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookTabControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DblClickCommandProperty =
            DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookTabControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty GotFocusCommandProperty =
            DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookTabControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookTabControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Set in OnApplyTemplate; until then, most routines return early when this is null.
        /// </summary>
        private TabControl m_TabControl;
        private ScrollViewer m_TabScrollViewer;
        private ScrollBar m_TabScrollBar;
        private Storyboard m_Storyboard;
        /// <summary>
        /// The Border whose left margin and width are animated to follow the selected tab; found by
        /// the name "Underline".
        /// </summary>
        private Border m_MaterialUnderline;
        /// <summary>
        /// Stays true from the moment a forced selection is dispatched until the deferred restore
        /// of the original selection has run.
        /// </summary>
        private bool m_IgnoreSelectionChange;
        /// <summary>
        /// The tab whose page is being forced into existence; non-null means a forced selection is
        /// already under way.
        /// </summary>
        private TabItem m_ForceCreateTabItem;
        /// <summary>
        /// The tab that was selected before the first forced selection, so that it can be selected
        /// again at the end. It is set only when empty, so a chain of several forced tabs still
        /// restores the first one.
        /// </summary>
        private TabItem m_RestoreTabItem;
        /// <summary>
        /// Cleared after one pass of CheckForWindowedControls finds nothing left to force, so later
        /// calls do nothing.
        /// </summary>
        private bool m_CheckForWindowedControls = true;

        public LookTabControl()
        {
            // Makes the default theme look up the style keyed by this type, not the one for
            // Control.
            DefaultStyleKey = typeof(LookTabControl);
            Loaded += OnLoaded;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            MouseDoubleClick += OnMouseDoubleClick;
            SizeChanged += OnSizeChanged;
        }

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public ICommand DblClickCommand
        {
            get { return (ICommand)GetValue(DblClickCommandProperty); }
            set { SetValue(DblClickCommandProperty, value); }
        }

        public ICommand GotFocusCommand
        {
            get { return (ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }

        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_TabControl = GetTemplateChild("PART_TabControl") as TabControl;
            if (m_TabControl != null)
            {
                // Applying the inner template now puts its header parts into the visual tree, so
                // the name lookups below can find them.
                m_TabControl.ApplyTemplate();

                // The windowed-control check needs generated containers, because ContainerFromItem
                // returns null until they exist.
                m_TabControl.ItemContainerGenerator.StatusChanged += OnTabControlItemContainerGeneratorStatusChanged;

                ((INotifyCollectionChanged)m_TabControl.Items).CollectionChanged += OnItemsCollectionChanged;

                m_TabControl.SelectionChanged += OnSelectionChanged;

                // The scroll bar found below is a sibling of this viewer, and its arrows page this
                // viewer.
                m_TabScrollViewer = VisualHelper.FindVisualChildByName(this, "headerPanel") as ScrollViewer;
                if (m_TabScrollViewer != null)
                {
                    m_TabScrollViewer.ScrollChanged += OnTabsScrollViewerScrolled;
                }

                m_TabScrollBar = VisualHelper.FindVisualChildByName(this, "PART_TabScrollBar") as ScrollBar;

                m_TabScrollBar = VisualHelper.FindSibling<ScrollBar>(m_TabScrollViewer);
                if (m_TabScrollBar != null)
                {
                    m_TabScrollBar.Scroll += OnTabsScrollBarScrolled;

                    // Sizes the scroll bar and sets its range and visibility once, before the
                    // first ScrollChanged event arrives.
                    UpdateTabScrollButtons();
                }

                m_MaterialUnderline = VisualHelper.FindVisualChildByName(this, "Underline") as Border;

            }
        }

        protected override SysAutomation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new LookTabControlAutomationPeer(this);
        }
        #endregion

        #region Event Handlers
        private void OnLoaded(object sender, EventArgs e)
        {
            CheckForWindowedControls();
            // Deferred to Loaded priority so that the selected tab has been measured and arranged
            // before its position is read.
            Dispatcher.BeginInvoke(new Action(AnimateMaterialUnderline), DispatcherPriority.Loaded);
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
                return;

            if ((bool)e.NewValue)
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
            else
                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
        }

        /// <summary>
        /// Runs the windowed-control check once, as soon as containers first exist, then
        /// unsubscribes so that later regenerations do not repeat it.
        /// </summary>
        private void OnTabControlItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (m_TabControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                m_TabControl.ItemContainerGenerator.StatusChanged -= OnTabControlItemContainerGeneratorStatusChanged;
                CheckForWindowedControls();
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                foreach (var item in m_TabControl.Items)
                {
                    var tabItem = (TabItem)m_TabControl.ItemContainerGenerator.ContainerFromItem(item);
                    // Each tab is hit-tested at the point in its own coordinates, so only clicks
                    // on a tab container fire the command; clicks elsewhere in the control do not.
                    // Double clicks are skipped here by the ClickCount test, because
                    // OnMouseDoubleClick handles them.
                    if (tabItem != null && tabItem.InputHitTest(e.GetPosition(tabItem)) != null)
                    {
                        EventHelper.TriggerEventCommand(this, ClickCommand, null);
                        return;
                    }
                }
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            foreach (var item in m_TabControl.Items)
            {
                var tabItem = (TabItem)m_TabControl.ItemContainerGenerator.ContainerFromItem(item);
                if (tabItem != null && tabItem.InputHitTest(e.GetPosition(tabItem)) != null)
                {
                    EventHelper.TriggerEventCommand(this, DblClickCommand, null);
                    return;
                }
            }
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems)
                {
                    var tabItem = newItem as TabItem;
                    if (tabItem != null)
                    {
                        // Items that are TabItems move the underline once they are loaded, because
                        // a new tab can shift the selected tab's position.
                        tabItem.Loaded += (s, args) =>
                        {
                            Dispatcher.BeginInvoke(new Action(AnimateMaterialUnderline), DispatcherPriority.Loaded);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// While a forced selection is in progress, selection changes are handled here and marked
        /// handled. They never reach the underline animation or outer handlers.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_IgnoreSelectionChange)
            {
                // Chooses the forced tab if there is one; otherwise the tab being restored.
                var newTabItem = m_ForceCreateTabItem ?? m_RestoreTabItem;
                if (newTabItem != null)
                {
                    // Applying the template and updating layout makes the selected tab build its
                    // page now; for a TabPageViewModel that is what sets its Control.
                    newTabItem.ApplyTemplate();
                    newTabItem.UpdateLayout();
                    m_ForceCreateTabItem = null;

                    // If another tab still needs forcing, that call has already dispatched its
                    // selection. The flag stays set and m_RestoreTabItem is kept for the final
                    // restore.
                    if (CheckForWindowedControls())
                        return;

                    // The restore target is copied and the field cleared first. When the deferred
                    // assignment raises SelectionChanged, newTabItem is then null, so that change
                    // is also swallowed without further forcing.
                    var restoreTabItem = m_RestoreTabItem;
                    m_RestoreTabItem = null;
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                    {
                        try
                        {
                            // Items are view models, so the restore selects the old tab's
                            // DataContext. If nothing was selected at first, this selects null.
                            m_TabControl.SelectedItem = restoreTabItem?.DataContext;
                        }
                        finally
                        {
                            // Cleared in finally so that an exception in the selection change
                            // cannot leave later selections ignored.
                            m_IgnoreSelectionChange = false;
                        }
                    }));
                }
                e.Handled = true;
                return;
            }

            AnimateMaterialUnderline();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnimateMaterialUnderline();
        }

        private void OnTabsScrollBarScrolled(object sender, ScrollEventArgs e)
        {
            // Only the arrow clicks move the view; every other scroll type leaves direction at 0,
            // so the offset is set to its current value.
            int direction = 0;
            switch (e.ScrollEventType)
            {
                case ScrollEventType.SmallDecrement:
                    direction = -1;
                    break;
                case ScrollEventType.SmallIncrement:
                    direction = 1;
                    break;
            }

            // An arrow moves the viewer by a whole viewport. For example, offset 100 with viewport
            // width 300 becomes 400 on SmallIncrement and -200 on SmallDecrement; the ScrollViewer
            // clamps that to its range.
            if (m_TabScrollBar.Orientation == Orientation.Horizontal)
                m_TabScrollViewer.ScrollToHorizontalOffset(m_TabScrollViewer.HorizontalOffset + direction * m_TabScrollViewer.ViewportWidth);
            else
                m_TabScrollViewer.ScrollToVerticalOffset(m_TabScrollViewer.VerticalOffset + direction * m_TabScrollViewer.ViewportHeight);
        }

        private void OnTabsScrollViewerScrolled(object sender, ScrollChangedEventArgs e)
        {
            UpdateTabScrollButtons();
            AnimateMaterialUnderline();
        }
        #endregion

        #region Private Methods
        private void UpdateTabScrollButtons()
        {
            if (m_TabScrollBar == null || m_TabScrollViewer == null)
                return;

            // With tabs at the left or right, the bar is two arrow buttons tall and stretches in
            // width; otherwise it is two buttons wide and stretches in height.
            if (m_TabControl.TabStripPlacement == Dock.Left || m_TabControl.TabStripPlacement == Dock.Right)
            {
                m_TabScrollBar.Width = double.NaN;
                m_TabScrollBar.Height = SystemParameters.VerticalScrollBarButtonHeight * 2;
            }
            else
            {
                m_TabScrollBar.Width = SystemParameters.HorizontalScrollBarButtonWidth * 2;
                m_TabScrollBar.Height = double.NaN;
            }

            // The bar's range follows the viewer's extent and its value follows the offset, so its
            // arrows enable and disable at the ends.
            if (m_TabScrollBar.Orientation == Orientation.Horizontal)
            {
                m_TabScrollBar.Minimum = 0;
                m_TabScrollBar.Maximum = m_TabScrollViewer.ExtentWidth;
                m_TabScrollBar.Value = m_TabScrollViewer.HorizontalOffset;
                // Hidden, not Collapsed, so the bar keeps its layout space. For example, viewport
                // 500 with extent 480 hides it, and extent 600 shows it.
                m_TabScrollBar.Visibility = m_TabScrollViewer.ViewportWidth >= m_TabScrollViewer.ExtentWidth ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                m_TabScrollBar.Minimum = 0;
                m_TabScrollBar.Maximum = m_TabScrollViewer.ExtentHeight;
                m_TabScrollBar.Value = m_TabScrollViewer.VerticalOffset;
                m_TabScrollBar.Visibility = m_TabScrollViewer.ViewportHeight >= m_TabScrollViewer.ExtentHeight ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Moves the underline to the selected tab's left edge and matches its width over 200 ms.
        /// It does nothing without a loaded selected container, a Material skin or an underline
        /// part.
        /// </summary>
        private void AnimateMaterialUnderline()
        {
            if (m_TabControl == null)
                return;

            var selectedTabItem = (TabItem)m_TabControl.ItemContainerGenerator.ContainerFromItem(m_TabControl.SelectedItem);
            if (selectedTabItem == null || !selectedTabItem.IsLoaded)
                return;

            if (!SkinHelper.IsMaterial || m_MaterialUnderline == null)
                return;

            // Updates layout first so that the position and ActualWidth read below match the
            // current arrangement, including any scroll offset.
            selectedTabItem.UpdateLayout();
            // The tab's origin in this control's coordinates gives the left margin for the
            // underline. For example, a tab starting 120 px from the left gives Margin(120,0,0,0).
            var position = selectedTabItem.TranslatePoint(new Point(), this);

            m_Storyboard?.Stop();
            m_Storyboard = new Storyboard();
            Storyboard.SetTarget(m_Storyboard, m_MaterialUnderline);

            var marginAnimation = new ThicknessAnimationUsingKeyFrames();
            marginAnimation.KeyFrames.Add(new EasingThicknessKeyFrame
            {
                KeyTime = TimeSpan.FromMilliseconds(200),
                Value = new Thickness(position.X, 0, 0, 0)
            });
            m_Storyboard.Children.Add(marginAnimation);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));

            var widthAnimation = new DoubleAnimationUsingKeyFrames();
            widthAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = TimeSpan.FromMilliseconds(200),
                Value = selectedTabItem.ActualWidth
            });
            m_Storyboard.Children.Add(widthAnimation);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            // SnapshotAndReplace starts the new animation from the underline's current animated
            // values. A move that interrupts an earlier one continues from where the underline is.
            m_Storyboard.Begin(this, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Returns true when it has dispatched a forced selection of a tab whose page has windowed
        /// children but no page control yet. It returns false when there is nothing to do, a forced
        /// selection is already in progress, or no such tab remains. It is called on load, when
        /// containers are first generated, and after each forced page is built. Each call finds the
        /// first such tab in item order.
        /// </summary>
        private bool CheckForWindowedControls()
        {
            if (m_TabControl == null)
                return false;

            if (!m_CheckForWindowedControls)
                return false;

            // A forced selection is already in flight; starting another would replace the page
            // being built.
            if (m_ForceCreateTabItem != null)
                return false;

            // Read before any forcing, so that m_RestoreTabItem records the user's selection and
            // not a forced tab.
            var selectedTabItem = (TabItem)m_TabControl.ItemContainerGenerator.ContainerFromItem(m_TabControl.SelectedItem);
            foreach (var item in m_TabControl.Items)
            {
                var tabItem = (TabItem)m_TabControl.ItemContainerGenerator.ContainerFromItem(item);
                // A null Control means no page control has been created for this item yet; the
                // page control sets Control when it gets this view model as its DataContext.
                var tabPageViewModel = tabItem?.DataContext as TabPageViewModel;
                if (tabPageViewModel != null && tabPageViewModel.Control == null)
                {
                    if (tabPageViewModel.Children.Any(x => x.IsWindowedControl))
                    {
                        if (m_RestoreTabItem == null)
                            m_RestoreTabItem = selectedTabItem;

                        if (m_ForceCreateTabItem != tabItem)
                        {
                            m_ForceCreateTabItem = tabItem;
                            // Deferred to Loaded priority so that the current layout pass finishes
                            // before the selection switches to the page being forced.
                            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                            {
                                m_IgnoreSelectionChange = true;
                                m_TabControl.SelectedItem = tabPageViewModel;
                            }));
                            return true;
                        }
                    }
                }
            }

            // Reached only when no item still needs forcing, so the check is turned off for the
            // rest of this control's life.
            m_CheckForWindowedControls = false;
            return false;
        }
        #endregion

        /// <summary>
        /// Reports this control to UI Automation as a Tab-type element and adds its hosted page
        /// elements to its children.
        /// </summary>
        private class LookTabControlAutomationPeer : FrameworkElementAutomationPeer
        {
            public LookTabControlAutomationPeer(LookTabControl owner)
                : base(owner)
            { }

            protected override string GetClassNameCore()
            {
                return "LookTabControl";
            }

            protected override SysAutomation.Peers.AutomationControlType GetAutomationControlTypeCore()
            {
                return SysAutomation.Peers.AutomationControlType.Tab;
            }

            /// <summary>
            /// Adds a peer for each child of the PART_ItemsHolder grid. If the base list is null, a
            /// new list is created on the first child; with no holder or no children, the base list
            /// is returned as it is.
            /// </summary>
            protected override System.Collections.Generic.List<SysAutomation.Peers.AutomationPeer> GetChildrenCore()
            {
                var childrenList = base.GetChildrenCore();

                if (Owner is LookTabControl lookTabControl)
                {
                    var holder = VisualHelper.FindVisualChildByName(lookTabControl, "PART_ItemsHolder") as Grid;
                    if (holder != null)
                    {
                        foreach (FrameworkElement element in holder.Children)
                        {
                            if (childrenList == null)
                                childrenList = new System.Collections.Generic.List<AutomationPeer>();
                            childrenList.Add(new FrameworkElementAutomationPeer(element));
                        }
                    }
                }

                return childrenList;
            }
        }
    }
}
