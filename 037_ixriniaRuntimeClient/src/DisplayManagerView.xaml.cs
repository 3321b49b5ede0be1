/*
 * Hosts a base presentation container and a popup container, switches which one is active when
 * IsPopupVisible changes, and keeps the popup placed and its title scaled during each arrange
 * pass. The popup is centred on the view by default. When the popup's screen carries its own
 * window position, that row and column are mapped onto the view instead. The result is clamped to
 * the view, and explicit PopupLeft and PopupTop values take precedence. Preview mouse handlers let
 * the user drag the popup by its title bar. ShowForms swaps the live forms for a frozen snapshot
 * image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ixrinia.ApplicationContext;
using ixrinia.WpfControls;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interaction logic for DisplayManagerView.xaml
    /// </summary>
    public partial class DisplayManagerView
    {
        #region Fields

        /// <summary>
        /// Read through the get-only ActiveContainer wrapper; it is written only with
        /// SetCurrentValue, in the constructor and in the IsPopupVisible callback.
        /// </summary>
        public static readonly DependencyProperty ActiveContainerProperty =
  DependencyProperty.Register("ActiveContainer", typeof(LookPresentationContainer), typeof(DisplayManagerView),
  new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Defaults to true, but the callback runs only when the value changes, so this code does
        /// not set the Underlay brush until the first change.
        /// </summary>
        public static readonly DependencyProperty DimPopupBackgroundProperty =
            DependencyProperty.Register("DimPopupBackground", typeof(bool), typeof(DisplayManagerView),
            new FrameworkPropertyMetadata(true, OnDimPopupBackgroundPropertyChanged));

        /// <summary>
        /// AffectsMeasure makes a toggle trigger a new layout pass, and the callback moves
        /// ActiveContainer to the matching container.
        /// </summary>
        public static readonly DependencyProperty IsPopupVisibleProperty =
            DependencyProperty.Register("IsPopupVisible", typeof(bool), typeof(DisplayManagerView),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsPopupVisibleChangedCallback));

        /// <summary>
        /// NaN means "not set", so PositionPopup keeps its computed left; any other value is used
        /// as the horizontal offset as given, without clamping.
        /// </summary>
        public static readonly DependencyProperty PopupLeftProperty =
            DependencyProperty.Register("PopupLeft", typeof(double), typeof(DisplayManagerView),
            new FrameworkPropertyMetadata(double.NaN, OnPopupPositionChangedCallback));

        public static readonly DependencyProperty PopupTopProperty =
            DependencyProperty.Register("PopupTop", typeof(double), typeof(DisplayManagerView),
            new FrameworkPropertyMetadata(double.NaN, OnPopupPositionChangedCallback));

        public static readonly DependencyProperty ShowFormsProperty =
            DependencyProperty.Register("ShowForms", typeof(bool), typeof(DisplayManagerView),
            new FrameworkPropertyMetadata(true, OnShowFormsPropertyChanged));

        /// <summary>
        /// Drag state: set on a title-bar press and cleared on release; m_DragPoint is the press
        /// point in this view's coordinates, and m_PopupLocation is the popup offset at that
        /// moment.
        /// </summary>
        private bool m_Dragging;
        private Point m_DragPoint;
        private Point m_PopupLocation;

        #endregion

        #region Constructors

        public DisplayManagerView()
        {
            InitializeComponent();

            BaseContainer.SizeChanged += OnSizeChanged;
            IsVisibleChanged += (sender, args) => InvalidateArrange();

            // SetCurrentValue is used so that ActiveContainer starts as BaseContainer without
            // replacing any binding or local value the property may carry.
            this.SetCurrentValue(DisplayManagerView.ActiveContainerProperty, this.BaseContainer);
        }

        #endregion

        #region Properties

        public LookPresentationContainer ActiveContainer => (LookPresentationContainer)GetValue(ActiveContainerProperty);

        public bool DimPopupBackground
        {
            get { return (bool)GetValue(DimPopupBackgroundProperty); }
            set { SetValue(DimPopupBackgroundProperty, value); }
        }

        public bool IsPopupVisible
        {
            get { return (bool)GetValue(IsPopupVisibleProperty); }
            set { SetValue(IsPopupVisibleProperty, value); }
        }

        public double PopupLeft
        {
            get { return (double)GetValue(PopupLeftProperty); }
            set { SetValue(PopupLeftProperty, value); }
        }

        public double PopupTop
        {
            get { return (double)GetValue(PopupTopProperty); }
            set { SetValue(PopupTopProperty, value); }
        }

        public bool ShowForms
        {
            get { return (bool)GetValue(ShowFormsProperty); }
            set { SetValue(ShowFormsProperty, value); }
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Rechecks placement whenever the popup content's size changes, because PositionPopup
            // centres and clamps using the popup's actual size.
            PopupContainer.SizeChanged += (sender, args) => InvalidateArrange();
        }

        /// <summary>
        /// Title scaling runs before the base arrange so the new transform is taken into that pass.
        /// Positioning runs after it, because PositionPopup reads the ActualWidth and ActualHeight
        /// values produced by the arrange.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (IsPopupVisible)
            {
                SizePopupTitleFont();
            }

            Size size = base.ArrangeOverride(arrangeBounds);

            if (IsPopupVisible)
            {
                PositionPopup();
            }

            return size;
        }

        /// <summary>
        /// Page Up and Page Down (Key.Prior and Key.Next) are stopped at the scroll content by
        /// marking them handled. A copy of the event is then raised from this view, so it routes
        /// from here rather than being consumed for scrolling.
        /// </summary>
        private void OnScrollViewerContentKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Prior || e.Key == Key.Next)
            {
                e.Handled = true;

                KeyEventArgs keyArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key);
                keyArgs.RoutedEvent = e.RoutedEvent;
                RaiseEvent(keyArgs);
            }
        }

        /// <summary>
        /// The base container's size only matters for placement while the popup is open, so
        /// closed-popup resizes skip the extra arrange.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!Popup.IsOpen)
                return;
            InvalidateArrange();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Dragging starts only when the press is over the title bar. The mouse is captured so
            // that later move and up events reach this view even when the pointer leaves it.
            if (PopupTitleBar.IsMouseOver)
            {
                m_Dragging = true;
                m_DragPoint = e.GetPosition(this);
                m_PopupLocation = new Point(Popup.HorizontalOffset, Popup.VerticalOffset);
                CaptureMouse();

                // Activation is posted at Input priority, so it runs after this press has finished
                // routing rather than inside the handler.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Popup.Activate();
                }), DispatcherPriority.Input);
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (m_Dragging)
            {
                m_Dragging = false;
                ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The new offset is the start offset plus the pointer's movement; for example, start
        /// (50,40) with press at (100,100) and pointer now at (130,90) gives (80,30). These offsets
        /// go straight to the Popup, not to PopupLeft or PopupTop, so a later PositionPopup run
        /// recomputes them.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (m_Dragging)
            {
                Point current = e.GetPosition(this);
                double left = m_PopupLocation.X + current.X - m_DragPoint.X;
                double top = m_PopupLocation.Y + current.Y - m_DragPoint.Y;
                Popup.HorizontalOffset = left;
                Popup.VerticalOffset = top;
            }
        }

        private static void OnDimPopupBackgroundPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is DisplayManagerView view)
            {
                view.Underlay.Background = view.DimPopupBackground ? Brushes.Black : Brushes.Transparent;
            }
        }

        private static void OnIsPopupVisibleChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is DisplayManagerView view)
            {
                // True makes the popup container active. False returns to the base container and
                // moves keyboard focus to the next tabbable control after the base container's
                // active control, if it is a Control.
                var presentationContainer = ((bool)args.NewValue) ? view.PopupContainer : view.BaseContainer;

                view.SetCurrentValue(DisplayManagerView.ActiveContainerProperty, presentationContainer);
                view.InvalidateArrange();

                if (view.BaseContainer.Equals(presentationContainer))
                {
                    if (view.BaseContainer.ActiveControl?.Control is Control control)
                    {
                        InputHelper.FocusTabbableControl(control, FocusNavigationDirection.Next);
                    }
                }
            }
        }

        private static void OnPopupPositionChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is DisplayManagerView view)
            {
                view.PositionPopup();
            }
        }

        private static void OnShowFormsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is DisplayManagerView displayManagerView)
            {
                // Clearing Source drops the view's reference to the snapshot bitmap and brings the
                // live forms back into view.
                if ((bool)args.NewValue)
                {
                    displayManagerView.FrozenFormImage.Source = null;
                    displayManagerView.FrozenFormImage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Takes a snapshot of the whole view at 96 DPI and shows it in place of the
                    // live forms while they are hidden. It is frozen so it cannot be changed
                    // afterwards. The sizes are truncated to whole pixels, with at least one pixel.
                    var rendered = new RenderTargetBitmap(
                        Math.Max(1, (int)displayManagerView.ActualWidth), Math.Max(1, (int)displayManagerView.ActualHeight),
                        96, 96, PixelFormats.Pbgra32
                    );
                    rendered.Render(displayManagerView);
                    rendered.Freeze();

                    displayManagerView.FrozenFormImage.Source = rendered;
                    displayManagerView.FrozenFormImage.Visibility = Visibility.Visible;
                }
            }
        }

        private void SizePopupTitleFont()
        {
            // The scale is at least 1, so the title never shrinks: a ScaleRatio height of 1.5
            // scales it by 1.5, while 0.8 leaves it at 1.
            double ratio = Math.Max(1, PopupContainer.ScaleRatio.Height);
            PopupTitleText.LayoutTransform = new ScaleTransform(ratio, ratio);
        }

        private void PositionPopup()
        {
            double popupWidth = PopupBorder.ActualWidth;
            double popupHeight = PopupBorder.ActualHeight;

            // Centre by default; for example, with an 800-wide view and a 400-wide popup, left is
            // 200.
            double left = (ActualWidth - popupWidth) / 2;
            double top = (ActualHeight - popupHeight) / 2;

            // When the popup's screen has its own window position, the 1-based window column and
            // row become fractions of the base screen's presentation-space size. For example,
            // WindowColumn 11 on an 80-column screen gives col 10 and a fraction of 0.125, so an
            // 800-wide view puts left at 100.
            if (BaseContainer.DisplayForm?.Screen is Screen currentScreen)
            {
                if (PopupContainer.DisplayForm?.Screen is Screen popupScreen && popupScreen.HasPs)
                {
                    int col = Math.Max(0, popupScreen.HostScreen.WindowColumn - 1);
                    int row = Math.Max(0, popupScreen.HostScreen.WindowRow - 1);
                    double psTemporalX = (double)col / currentScreen.PsCols;
                    double psTemporalY = (double)row / currentScreen.PsRows;
                    left = ActualWidth * psTemporalX;
                    top = ActualHeight * psTemporalY;
                }
            }

            // Keeps the popup inside the view; when the popup is larger than the view, the upper
            // bound is negative and Math.Max pins the value to 0.
            left = Math.Max(0, Math.Min(left, ActualWidth - PopupBorder.ActualWidth));
            top = Math.Max(0, Math.Min(top, ActualHeight - PopupBorder.ActualHeight));
            Popup.HorizontalOffset = double.IsNaN(PopupLeft) ? left : PopupLeft;
            Popup.VerticalOffset = double.IsNaN(PopupTop) ? top : PopupTop;
        }

        #endregion
    }
}
