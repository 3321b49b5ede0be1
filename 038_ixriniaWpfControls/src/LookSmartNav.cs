/*
 * Hosts a templated navigation bar whose PART_Items ListBox lists group view models, and turns
 * focus, click, double-click and mouse enter and leave events into its ICommand properties through
 * EventHelper. OnApplyTemplate wires up that ListBox. Its selection and unselection handlers copy
 * the selection into each SmartNavGroupViewModel's IsSelected flag and ask for a new measure. In
 * the Material skin, MeasureOverride subtracts every visible group header from the available
 * height and posts the remainder, and the width, to ContentHeight and ContentWidth. Size changes
 * and selection changes both invalidate measure, so those two values follow the layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    #region usings
    #endregion
    #region LookSmartNav
    /// <summary>
    /// This class represents a SmartNav navigation bar.
    /// </summary>
    [TemplatePart(Name = "RootElement", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Groups", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_Items", Type = typeof(ListBox))]
    public class LookSmartNav : Control
    {
        #region private members
        /// <summary>
        /// Set only in OnApplyTemplate. It stays null until a template with a ListBox named
        /// PART_Items is applied, and MeasureOverride checks for null before using it.
        /// </summary>
        public ListBox m_ItemsListBox;
        #endregion

        #region public methods
        public LookSmartNav()
        {
            // Picks up the implicit style keyed by this type, which supplies the template that
            // holds PART_Items.
            this.DefaultStyleKey = typeof(LookSmartNav);

            this.IsKeyboardFocusWithinChanged += this.OnIsKeyboardFocusWithinChanged;
            // Uses the tunnelling preview event, so the press is seen here before the ListBox or
            // its items can handle it.
            this.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
            this.MouseDoubleClick += this.OnMouseDoubleClick;
            this.MouseEnter += OnMouseEnter;
            this.MouseLeave += OnMouseLeave;
            // Any resize runs MeasureOverride again, so ContentWidth and ContentHeight are
            // recomputed for the new size.
            this.SizeChanged += OnSizeChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-cast leaves the field null if the part is missing or is not a ListBox. The
            // control then skips the selection syncing and the height calculation.
            m_ItemsListBox = GetTemplateChild("PART_Items") as ListBox;
            if (m_ItemsListBox != null)
            {
                m_ItemsListBox.SelectionChanged += OnItemSelectionChanged;
                // Passing true for handledEventsToo makes OnItemUnselected run even after
                // something inside the list has marked Unselected as handled, so a handled
                // unselection still clears the flag.
                m_ItemsListBox.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(OnItemUnselected), true);
                // An item selected before the template was applied raised its SelectionChanged
                // before this handler existed, so its flag is set here directly.
                if (m_ItemsListBox.SelectedItem != null)
                {
                    ((SmartNavGroupViewModel)m_ItemsListBox.SelectedItem).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Runs the normal measure first and returns that size unchanged. The Material branch only
        /// derives ContentWidth and ContentHeight as a side effect.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size result = base.MeasureOverride(constraint);

            if (SkinHelper.IsMaterial)
            {
                // Starts from the full available height. Under an infinite height constraint there
                // is nothing to divide, so the calculation is skipped and the content size keeps
                // its previous value.
                double remainingSpace = constraint.Height;
                if (!double.IsInfinity(remainingSpace) && m_ItemsListBox != null)
                {
                    foreach (var item in m_ItemsListBox.Items)
                    {
                        // ContainerFromItem returns null for items whose container has not been
                        // generated, so those items take no space in the sum.
                        ListBoxItem listBoxItem = m_ItemsListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                        if (listBoxItem != null && listBoxItem.Visibility == Visibility.Visible)
                        {
                            FrameworkElement headerText = VisualHelper.FindVisualChildByName(listBoxItem, "PART_TextBlock") as FrameworkElement;
                            if (headerText != null)
                            {
                                // Each visible header costs its rendered height plus its vertical
                                // margins plus 2 pixels. Example: a 20-pixel header with 4-pixel
                                // top and bottom margins costs 30, so three such headers take 90
                                // from a 400-pixel constraint.
                                double headerHeight = headerText.ActualHeight + headerText.Margin.Top + headerText.Margin.Bottom + 2D;
                                remainingSpace -= headerHeight;
                                // Only the selected item also gives up its own vertical margins.
                                // Continuing the example, a selected item with 2-pixel top and
                                // bottom margins leaves 400 - 90 - 4 = 306 for ContentHeight.
                                if (listBoxItem.IsSelected)
                                {
                                    remainingSpace -= listBoxItem.Margin.Top + listBoxItem.Margin.Bottom;
                                }
                            }
                        }
                    }

                    // The values are posted at Render priority instead of being set during
                    // measure, because both properties are registered with AffectsMeasure and
                    // changing them inside the pass would invalidate the layout being computed.
                    // When a posted value differs from the current one, one more measure pass
                    // follows.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                        new Action(() =>
                                    {
                                        // Example: a 250-pixel width constraint gives a
                                        // ContentWidth of 248.
                                        this.ContentWidth = constraint.Width  - 2D;
                                        // Clamped at zero because the headers can need more than
                                        // the available height, which would otherwise leave a
                                        // negative remainder.
                                        this.ContentHeight = System.Math.Max(0, remainingSpace);
                                    }));
                }
            }

            return result;
        }
        #endregion

        #region private methods
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While EventHelper.IgnoreFocusEvents is set, focus moving into or out of the control
            // raises neither command.
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }
            // NewValue is true when keyboard focus enters this control or any descendant, and
            // false when focus leaves all of them. Moving focus between children inside the bar
            // therefore raises no command.
            if ((bool)e.NewValue)
            {
                EventHelper.TriggerEventCommand(this, this.GotFocusCommand);
            }
            else
            {
                EventHelper.TriggerEventCommand(this, this.LostFocusCommand);
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ClickCount 1 keeps the second press of a double click from raising ClickCommand
            // again. That press reaches DblClickCommand through OnMouseDoubleClick instead.
            if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
            {
                EventHelper.TriggerEventCommand(this, this.ClickCommand);
            }
        }

        private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, this.DblClickCommand);

            }
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, this.MouseEnterCommand);
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, this.MouseExitCommand);
            }
        }

        /// <summary>
        /// Clears the flag on the item whose container raised the Unselected event. If that
        /// item is not a SmartNavGroupViewModel, nothing changes.
        /// </summary>
        private void OnItemUnselected(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the container that lost selection, and ItemFromContainer maps it
            // back to the bound data item.
            ListBoxItem container = e.OriginalSource as ListBoxItem;
            SmartNavGroupViewModel item = container != null ? m_ItemsListBox.ItemContainerGenerator.ItemFromContainer(container) as SmartNavGroupViewModel : null;
            if (item != null)
            {
                item.IsSelected = false;
            }

        }

        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Outside a SmartNavViewModel data context, selection changes are ignored entirely,
            // including the re-measure below.
            if (!(DataContext is SmartNavViewModel))
            {
                return;
            }

            // Only the first added item is flagged, which under single selection is the newly
            // selected group. Items that lose selection are cleared by OnItemUnselected, not here.
            if (e.AddedItems.Count > 0)
            {
                var addedItem = e.AddedItems[0] as SmartNavGroupViewModel;
                if (addedItem != null)
                {
                    addedItem.IsSelected = true;
                }
            }

            // The selected item's margins enter the height sum in MeasureOverride, so a new
            // selection can change ContentHeight.
            this.InvalidateMeasure();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }
        #endregion

        #region properties
        #region ContentHeight

        /// <summary>
        /// Gets or sets a property to store the ActualHeight return value by the Measure Override
        /// </summary>
        public double ContentHeight
        {
            get
            {
                return (double)this.GetValue(ContentHeightProperty);
            }

            set
            {
                this.SetValue(ContentHeightProperty, value);
            }
        }

        /// <summary>
        /// Stays at 0 until a Material measure with a finite height posts a value. Outside the
        /// Material skin, this control never writes it.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register(
                "ContentHeight",
                typeof(double),
                typeof(LookSmartNav),
                new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion


        #region ContentWidth

        /// <summary>
        /// Gets or sets a property to store the ActualWidth return value by the Measure Override
        /// </summary>
        public double ContentWidth
        {
            get
            {
                return (double)this.GetValue(ContentWidthProperty);
            }

            set
            {
                this.SetValue(ContentWidthProperty, value);
            }
        }

        /// <summary>
        /// Written together with ContentHeight, as the width constraint minus 2.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register(
                "ContentWidth",
                typeof(double),
                typeof(LookSmartNav),
                new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion

        #region TextDecorations

        /// <summary>
        /// Gets or sets the TextDecorations property.
        /// </summary>
        public System.Windows.TextDecorationCollection TextDecorations
        {
            get
            {
                return (System.Windows.TextDecorationCollection)GetValue(TextDecorationsProperty);
            }
            set
            {
                SetValue(TextDecorationsProperty, value);
            }
        }

        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register(
            "TextDecorations",
            typeof(System.Windows.TextDecorationCollection),
            typeof(LookSmartNav),
            new System.Windows.PropertyMetadata(null));
        #endregion

        #region ClickCommand

        /// <summary>
        /// Gets or sets the event command for the Click event.
        /// </summary>
        public System.Windows.Input.ICommand ClickCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(ClickCommandProperty);
            }

            set
            {
                SetValue(ClickCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ClickCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(
            "ClickCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(LookSmartNav),
            new System.Windows.UIPropertyMetadata(null));

        #endregion

        #region DblClickCommand
        /// <summary>
        /// Gets or sets the event command for the DblClick event.
        /// </summary>
        public System.Windows.Input.ICommand DblClickCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(DblClickCommandProperty);
            }

            set
            {
                SetValue(DblClickCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DblClickCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register(
            "DblClickCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(LookSmartNav),
            new System.Windows.UIPropertyMetadata(null));

        #endregion

        #region GotFocusCommand
        /// <summary>
        /// Gets or sets the event command for the GotFocus event.
        /// </summary>
        public System.Windows.Input.ICommand GotFocusCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(GotFocusCommandProperty);
            }

            set
            {
                SetValue(GotFocusCommandProperty, value);
            }
        }


        /// <summary>
        /// Identifies the GotFocusCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register(
            "GotFocusCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(LookSmartNav),
            new System.Windows.UIPropertyMetadata(null));

        #endregion

        #region LostFocusCommand
        /// <summary>
        /// Gets or sets the event command for the LostFocus event.
        /// </summary>
        public System.Windows.Input.ICommand LostFocusCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(LostFocusCommandProperty);
            }

            set
            {
                SetValue(LostFocusCommandProperty, value);
            }
        }


        /// <summary>
        /// Identifies the LostFocusCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register(
            "LostFocusCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(LookSmartNav),
            new System.Windows.UIPropertyMetadata(null));

        #endregion

        #region MouseEnterCommand
        /// <summary>
        /// Getx or sets the event command for the MouseEnter event.
        /// </summary>
        public System.Windows.Input.ICommand MouseEnterCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(MouseEnterCommandProperty);
            }

            set
            {
                SetValue(MouseEnterCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MouseEnterCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.Register(
            "MouseEnterCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(LookSmartNav),
            new System.Windows.UIPropertyMetadata(null));
        #endregion

        #region MouseExitCommand
        /// <summary>
        /// Gets or sets the event command for the MouseExit event.
        /// </summary>
        public System.Windows.Input.ICommand MouseExitCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(MouseExitCommandProperty);
            }

            set
            {
                SetValue(MouseExitCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MouseExitCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseExitCommandProperty = DependencyProperty.Register(
            "MouseExitCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(LookSmartNav),
            new System.Windows.UIPropertyMetadata(null));
        #endregion
        #endregion
    }
    #endregion
}
