/*
 * Hosts a row of function keys and moves any that don't fit into an overflow popup. Each child
 * view model added through the base container becomes a LookFunctionKey placed in the layout panel
 * or overflow panel at the view model's list position. Size changes, additions, removals and text
 * edits all end in ArrangeFunctionKeys, which re-measures the keys in view-model order and splits
 * them between the two panels. The template parts must be applied before any of this runs, since
 * most helpers use the panels and overflow button without null checks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ixrinia.Utilities;
using ixrinia.Configuration;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Function key bar whose template supplies a layout panel for keys that fit, plus an overflow
    /// button that toggles a popup holding the rest.
    /// </summary>
    [TemplatePart(Name = "PART_LayoutPanel", Type = typeof (StackPanel))]
    [TemplatePart(Name = "PART_OverflowButton", Type = typeof (Button))]
    [TemplatePart(Name = "PART_OverflowPopup", Type = typeof (Popup))]
    [TemplatePart(Name = "PART_OverflowPanel", Type = typeof (StackPanel))]
    [TemplatePart(Name = "PART_DockPanel", Type = typeof (DockPanel))]
    public class LookFunctionKeyBar : LookContainerControl
    {
        #region Private Fields
        /// <summary>
        /// Template parts, set in OnApplyTemplate and null until then.
        /// </summary>
        private StackPanel m_LayoutPanel;
        private Button m_OverflowButton;
        private Popup m_OverflowPopup;
        private StackPanel m_OverflowPanel;
        private DockPanel m_DockPanel;
        /// <summary>
        /// Only this class holds the key, so only ArrangeFunctionKeys sets IsOverflowUsed; outside
        /// code can only read it.
        /// </summary>
        public static readonly DependencyPropertyKey IsOverflowUsedPropertyKey = DependencyProperty.RegisterReadOnly(
           "IsOverflowUsed", typeof(bool), typeof(LookFunctionKeyBar), new PropertyMetadata(false));

        public static readonly DependencyProperty IsOverflowUsedProperty = IsOverflowUsedPropertyKey.DependencyProperty;


        #endregion

        #region Constructors
        public LookFunctionKeyBar()
        {
            DefaultStyleKey = typeof(LookFunctionKeyBar);
            // Every resize re-splits the keys, because the available width drives the split.
            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }
        #endregion

        #region Properties
        public Button OverflowButton
        {
            get { return m_OverflowButton; }
        }

        public Popup OverflowPopup
        {
            get { return m_OverflowPopup; }
        }

        public bool IsOverflowUsed
        {
            get { return (bool) GetValue(IsOverflowUsedProperty); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Height is at least the tallest key's desired height plus 4, so keys are not clipped
        /// vertically; width comes from the base unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // adjust the height according to the height of the function keys, if any
            Size ret = base.MeasureOverride(availableSize);

            if (ChildControlViewModels == null)
            {
                return ret;
            }

            foreach (ControlViewModel viewModel in ChildControlViewModels)
            {
                // View models added before the template was applied have no Control and are
                // skipped here and in ArrangeFunctionKeys.
                if (viewModel.Control != null)
                {
                    LookFunctionKey functionKey = viewModel.Control as LookFunctionKey;
                    ret.Height = Math.Max(ret.Height, functionKey.DesiredSize.Height + 4); // 4 is the magic number to take into account margins
                }
            }

            return ret;
        }

        /// <summary>
        /// Parts are captured before the base call, so any child callbacks run from it already see
        /// the panels.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_LayoutPanel = (StackPanel) GetTemplateChild("PART_LayoutPanel");
            m_OverflowButton = (Button) GetTemplateChild("PART_OverflowButton");
            m_OverflowPopup = (Popup) GetTemplateChild("PART_OverflowPopup");
            m_OverflowPanel = (StackPanel) GetTemplateChild("PART_OverflowPanel");
            m_DockPanel = (DockPanel) GetTemplateChild("PART_DockPanel");

            if (m_OverflowButton != null)
            {
                m_OverflowButton.Click += new RoutedEventHandler(OnOverflowButtonClicked);
            }

            if (m_OverflowPopup != null)
            {
                // The popup positions itself through PositionPopup rather than a built-in
                // placement mode.
                m_OverflowPopup.CustomPopupPlacementCallback =
                    new CustomPopupPlacementCallback(PositionPopup);
                m_OverflowPopup.LostFocus += new RoutedEventHandler(OnOverflowPopupLostFocus);
            }
            base.OnApplyTemplate();
        }

        protected override void OnChildControlViewModelAdded(ControlViewModel viewModel)
        {
            // Without a layout panel no key is built; the view model keeps a null Control, and
            // removal later ignores it.
            if (m_LayoutPanel != null)
            {
                LookFunctionKey control = new LookFunctionKey();
                control.DataContext = viewModel;
                control.Click += new RoutedEventHandler(OnFunctionKeyClicked);
                viewModel.Control = control;
                // The view model's index in the child list decides where AddControl inserts the
                // key, so key order follows the list order.
                int index = ChildControlViewModels.IndexOf(viewModel);
                AddControl(control, index);
                InvalidateMeasureOfPopup();

                // Text changes can alter key widths, so the bar listens to each view model until
                // it is removed.
                viewModel.PropertyChanged += new PropertyChangedEventHandler(OnFunctionKeyViewModelPropertyChanged);
            }
        }

        protected override void OnChildControlViewModelRemoved(ControlViewModel viewModel)
        {
            // The same handlers attached on add are detached here before the key leaves its panel.
            if (m_LayoutPanel != null && viewModel.Control != null)
            {
                LookFunctionKey control = viewModel.Control as LookFunctionKey;
                control.Click -= new RoutedEventHandler(OnFunctionKeyClicked);
                viewModel.PropertyChanged -= new PropertyChangedEventHandler(OnFunctionKeyViewModelPropertyChanged);

                RemoveControl(control);
                InvalidateMeasureOfPopup();
            }
        }

        /// <summary>
        /// Both panels are emptied before the base reset runs.
        /// </summary>
        protected override void OnChildControlViewModelsReset()
        {
            if (m_LayoutPanel != null)
            {
                m_LayoutPanel.Children.Clear();
                m_OverflowPanel.Children.Clear();
            }
            base.OnChildControlViewModelsReset();
        }
        #endregion

        #region Event Handlers
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrangeFunctionKeys();
        }

        /// <summary>
        /// Every key click closes the popup, whichever panel holds the key; closing an already
        /// closed popup has no effect.
        /// </summary>
        private void OnFunctionKeyClicked(object sender, RoutedEventArgs e)
        {
            // if the overflow window is active, then the user selected one of the function keys in the overflow window,
            // so close the overflow window
            m_OverflowPopup.IsOpen = false;
        }

        /// <summary>
        /// Toggles the popup and, when it opens with keys in it, focuses the first overflow key.
        /// </summary>
        private void OnOverflowButtonClicked(object sender, RoutedEventArgs e)
        {
            if (m_OverflowPopup != null)
            {
                m_OverflowPopup.IsOpen = !m_OverflowPopup.IsOpen;

                if (m_OverflowPopup.IsOpen && m_OverflowPanel.Children.Count > 0)
                {
                    (m_OverflowPanel.Children[0] as LookFunctionKey).Focus();
                }
            }
        }

        /// <summary>
        /// Whenever the popup loses focus, the overflow button is enabled again.
        /// </summary>
        private void OnOverflowPopupLostFocus(object sender, RoutedEventArgs e)
        {
            m_OverflowButton.IsEnabled = true;
        }

        /// <summary>
        /// Reacts only to Text changes from FunctionKeyViewModel senders.
        /// </summary>
        private void OnFunctionKeyViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                FunctionKeyViewModel viewModel = sender as FunctionKeyViewModel;

                if (viewModel == null)
                {
                    return;
                }


                LookFunctionKey control = viewModel.Control as LookFunctionKey;

                // when the text gets longer, it's possible one of
                // the function keys in the overflow box can fit inside 
                // the control bar so move it out the overflow box back into the control bar
                int index = m_OverflowPanel.Children.IndexOf(control);
                // Moves the edited key and every key after it from overflow to the end of the
                // layout panel; a key already in the layout panel gives index -1 and nothing
                // moves. ArrangeFunctionKeys then re-splits them by width.
                while (index < m_OverflowPanel.Children.Count)
                {
                    if (index < 0)
                    {
                        break;
                    }

                    UIElement element = m_OverflowPanel.Children[index];
                    m_OverflowPanel.Children.RemoveAt(index);
                    m_LayoutPanel.Children.Add(element);
                }

                ArrangeFunctionKeys();
            }
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// Places a new key at its list position across both panels, then re-splits by width.
        /// </summary>
        private void AddControl(LookFunctionKey control, int index)
        {
            // try to insert it into the layout panel.
            if (m_OverflowPanel.Children.Count == 0)
            {
                // With no overflow, an index past the end appends; otherwise the key is inserted
                // before the key now at that index.
                if (index < 0 || index >= m_LayoutPanel.Children.Count)
                {
                    m_LayoutPanel.Children.Add(control);
                }
                else
                {
                    m_LayoutPanel.Children.Insert(index, control);
                }
            }
            else
            {
                // With overflow present, indexes beyond the layout panel map into the overflow
                // panel. Example: 3 keys in layout and 2 in overflow; index 4 becomes 1 and the
                // key is inserted at overflow position 1, while index 5 becomes 2 and is appended.
                if (index < m_LayoutPanel.Children.Count)
                {
                    m_LayoutPanel.Children.Insert(index, control);
                }
                else
                {
                    // adjust the index to take into account the number of function keys currently in the layout panel
                    index -= m_LayoutPanel.Children.Count;
                    if (index < 0 || index >= m_OverflowPanel.Children.Count)
                    {
                        m_OverflowPanel.Children.Add(control);
                    }
                    else
                    {
                        m_OverflowPanel.Children.Insert(index, control);
                    }
                }
            }

            // don't call InvalidateMeasure() here because it's too early...the call to AddChild() or Insert()
            // hasn't completed yet so the call to Arrange() will fail
            ArrangeFunctionKeys();
        }

        /// <summary>
        /// A key not found in the layout panel is assumed to be in the overflow panel.
        /// </summary>
        private void RemoveControl(LookFunctionKey control)
        {
            if (m_LayoutPanel.Children.Contains(control))
            {
                m_LayoutPanel.Children.Remove(control);
            }
            else
            {
                m_OverflowPanel.Children.Remove(control);
            }

            // don't call InvalidateMeasure() here because it's too early...the call to RemoveChild() or Remove()
            // hasn't completed yet so the call to Arrange() will fail

            ArrangeFunctionKeys();
        }

        /// <summary>
        /// Walks the keys in view-model order, adding each desired width to a running total, and
        /// sends a key to overflow once the total reaches the available width. Example: 400
        /// available and keys 120 wide give 120, 240 and 360, which stay; the fourth reaches 480
        /// and overflows, as does every later key.
        /// </summary>
        private void ArrangeFunctionKeys()
        {
            bool redrawNecessary = false;

            // force the overflow button to be visible at least for a little bit so the ActualWidth will not be zero
            m_OverflowButton.Visibility = Visibility.Visible;

            // Usable width is the bar's width minus the overflow button and its margins and the
            // layout panel's margins, capped at the layout panel's own width.
            double width = ActualWidth - m_OverflowButton.ActualWidth - m_OverflowButton.Margin.Left -
                           m_OverflowButton.Margin.Right - m_LayoutPanel.Margin.Right - m_LayoutPanel.Margin.Left;

            // take into account the grid that holds the layout panel, look for the minimum of
            // the width of the overflow button and the grid, then subtract those from the available width
            width = Math.Min(width, m_LayoutPanel.ActualWidth);

            // Before layout has produced sizes there is nothing to split; this early return leaves
            // the overflow button visible.
            if (double.IsNaN(width) || width <= 0)
            {
                return;
            }

            double cumulativeWidth = 0;
            int currentIndexInsideLayoutPanel = 0;
            int currentIndexInsideOverflowPanel = 0;

            if (ChildControlViewModels != null)
            {
                foreach (ControlViewModel viewModel in ChildControlViewModels)
                {
                    if (viewModel.Control != null)
                    {

                        LookFunctionKey functionKey = viewModel.Control as LookFunctionKey;
                        // Each key is measured against the bar's full size, so DesiredSize
                        // reflects its content, not the space left over.
                        Size measureSize = new Size(this.ActualWidth, this.ActualHeight);
                        functionKey.Measure(measureSize);

                        cumulativeWidth += functionKey.DesiredSize.Width;

                        // A key whose width brings the total exactly to the limit also overflows,
                        // because the test is >=.
                        if (cumulativeWidth >= width)
                        {
                            // the function keys will no longer fit in the layout panel...move them to the overflow panel
                            if (m_LayoutPanel.Children.IndexOf(functionKey) >= 0)
                            {
                                m_LayoutPanel.Children.Remove(functionKey);
                                // The per-panel counters give each moved key its slot, so both
                                // panels keep view-model order.
                                m_OverflowPanel.Children.Insert(currentIndexInsideOverflowPanel, functionKey);
                                functionKey.InvalidateMeasure();
                                redrawNecessary = true;
                            }

                            currentIndexInsideOverflowPanel++;
                        }
                        else
                        {
                            if (m_OverflowPanel.Children.IndexOf(functionKey) >= 0)
                            {
                                // the function keys will now fit in the layout panel...move them to there
                                m_OverflowPanel.Children.Remove(functionKey);
                                m_LayoutPanel.Children.Insert(currentIndexInsideLayoutPanel, functionKey);
                                functionKey.InvalidateMeasure();
                                redrawNecessary = true;
                            }

                            currentIndexInsideLayoutPanel++;
                        }
                    }
                }
            }

            // Overflow is in use whenever at least one key remains in the overflow panel, and the
            // button is shown only then.
            SetValue(IsOverflowUsedPropertyKey, m_OverflowPanel.Children.Count > 0);

            if (m_OverflowButton != null)
            {
                m_OverflowButton.Visibility = IsOverflowUsed ? Visibility.Visible : Visibility.Collapsed;
            }

            // Layout is invalidated only when a key changed panels.
            if (redrawNecessary)
            {
                InvalidateMeasureOfPopup();
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Supplies two placements, above and then below the target, with the popup's right edge
        /// aligned to the target's right edge; WPF uses the first that fits on screen.
        /// </summary>
        private CustomPopupPlacement[] PositionPopup(Size popupSize, Size targetSize, Point offset)
        {
            ScaleTransform scaleTransform = null;
            DependencyObject element;
            // Starts at the logical parent and climbs the visual tree, stopping at the first
            // FrameworkElement whose LayoutTransform is a ScaleTransform.
            for (element = Parent;
                element != null && scaleTransform == null;
                element = VisualTreeHelper.GetParent(element))
            {
                if (element is FrameworkElement)
                {
                    scaleTransform = ((FrameworkElement) element).LayoutTransform as ScaleTransform;
                }
            }

            if (scaleTransform != null)
            {
                // Example: a 200x100 popup under a 2x scale becomes 100x50, so with a 40-wide
                // target the offset is x = -60 and the upper placement uses y = -50.
                popupSize.Width /= scaleTransform.ScaleX;
                popupSize.Height /= scaleTransform.ScaleY;
            }

            CustomPopupPlacement topLeftPlacement = new CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, -popupSize.Height),
                PopupPrimaryAxis.Horizontal);

            CustomPopupPlacement bottomLeftPlacement = new CustomPopupPlacement(
                new Point(targetSize.Width - popupSize.Width, targetSize.Height),
                PopupPrimaryAxis.Horizontal);

            return new[]
                       {
                           topLeftPlacement, bottomLeftPlacement
                       };
        }

        /// <summary>
        /// Invalidates the popup, the overflow panel and its parent, which is cast directly to
        /// FrameworkElement.
        /// </summary>
        private void InvalidateMeasureOfPopup()
        {
            // the call to Invalidate() doesn't seem to be propagating up to the window level...so we do it explicitly
            m_OverflowPopup.InvalidateMeasure();
            m_OverflowPanel.InvalidateMeasure();
            ((FrameworkElement) m_OverflowPanel.Parent).InvalidateMeasure();
        }
        #endregion
    }
}
