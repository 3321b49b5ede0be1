using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using ixrinia.Utilities.UI;
#if NETCOREAPP
using System.Windows.Automation.Provider;
using System.Runtime.Versioning;
#endif

namespace ixrinia.Controls
{
    /// <summary>
    /// An item in a SelectorBar.
    /// </summary>
    #if NETCOREAPP
    [SupportedOSPlatform("windows")]
    #endif
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Arrow", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    public class SelectorBarItem : ListBoxItem
    {
        /// <summary>
        /// Identifies the HotBrush dependency property.
        /// </summary>
        public static DependencyProperty HotBrushProperty;

        /// <summary>
        /// Identifies the HotBorderBrush dependency property.
        /// </summary>
        public static DependencyProperty HotBorderBrushProperty;

        /// <summary>
        /// Identifies the HotTextBrush dependency property.
        /// </summary>
        public static DependencyProperty HotTextBrushProperty;

        /// <summary>
        /// Identifies the PressedBrush dependency property.
        /// </summary>
        public static DependencyProperty PressedBrushProperty;

        /// <summary>
        /// Identifies the PressedBorderBrush dependency property.
        /// </summary>
        public static DependencyProperty PressedBorderBrushProperty;

        /// <summary>
        /// Identifies the PressedTextBrush dependency property.
        /// </summary>
        public static DependencyProperty PressedTextBrushProperty;

        /// <summary>
        /// Identifies the Text dependency property.
        /// </summary>
        public static DependencyProperty TextProperty;

        /// <summary>
        /// Identifies the Icon dependency property.
        /// </summary>
        public static DependencyProperty IconProperty;

        /// <summary>
        /// Identifies the IsPopupOpen dependency property.
        /// </summary>
        public static DependencyProperty IsPopupOpenProperty;

        /// <summary>
        /// Identifies the IsMouseOverArrow dependency property.
        /// </summary>
        public static DependencyProperty IsMouseOverArrowProperty;
        public static DependencyProperty IsDefaultProperty;

        /// <summary>
        /// Identifies the IsHot dependency property.
        /// </summary>
        public static DependencyProperty IsHotProperty;

        /// <summary>
        /// Identifies the IsPressed dependency property.
        /// </summary>
        public static DependencyProperty IsPressedProperty;

        /// <summary>
        /// Identifies the Mode dependency property.
        /// </summary>
        public static DependencyProperty ModeProperty;

        /// <summary>
        /// Identifies the Click attached event.
        /// </summary>
        public static readonly RoutedEvent ClickEvent;

        /// <summary>
        /// Identifies the ClickArrow attached event.
        /// </summary>
        public static readonly RoutedEvent ClickArrowEvent;

        static SelectorBarItem()
        {
            HotBrushProperty = DependencyProperty.Register(
                "HotBrush",
                typeof(Brush),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                ));

            HotBorderBrushProperty = DependencyProperty.Register(
                "HotBorderBrush",
                typeof(Brush),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                ));

            HotTextBrushProperty = DependencyProperty.Register(
                "HotTextBrush",
                typeof(Brush),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                ));

            PressedBrushProperty = DependencyProperty.Register(
                "PressedBrush",
                typeof(Brush),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                ));

            PressedBorderBrushProperty = DependencyProperty.Register(
                "PressedBorderBrush",
                typeof(Brush),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                ));

            PressedTextBrushProperty = DependencyProperty.Register(
                "PressedTextBrush",
                typeof(Brush),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                ));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectorBarItem),
                    new FrameworkPropertyMetadata(typeof(SelectorBarItem)));

            TextProperty = DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    "Text",
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback(OnTextChanged)
                ));

            IconProperty = DependencyProperty.Register(
                "Icon",
                typeof(ImageSource),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback(OnIconChanged)
                ));

            IsPopupOpenProperty = DependencyProperty.Register(
                "IsPopupOpen",
                typeof(bool),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    false,
                    new PropertyChangedCallback(OnIsPopupOpenChanged)
                ));

            IsMouseOverArrowProperty = DependencyProperty.Register(
                "IsMouseOverArrow",
                typeof(bool),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    false
                ));

            IsDefaultProperty = DependencyProperty.Register(
                "IsDefault",
                typeof(bool),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    false,
                    new PropertyChangedCallback(OnIsDefaultChanged)
                ));

            IsHotProperty = DependencyProperty.Register(
                "IsHot",
                typeof(bool),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    false,
                    new PropertyChangedCallback(OnIsHotChanged)
                ));

            IsPressedProperty = DependencyProperty.Register(
                "IsPressed",
                typeof(bool),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    false,
                    new PropertyChangedCallback(OnIsPressedChanged)
                ));

            ModeProperty = DependencyProperty.Register(
                "Mode",
                typeof(SelectorBarItemMode),
                typeof(SelectorBarItem),
                new FrameworkPropertyMetadata(
                    SelectorBarItemMode.Button,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback(OnModeChanged)
                ));

            ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectorBarItem));

            ClickArrowEvent = EventManager.RegisterRoutedEvent("ClickArrow", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectorBarItem));
        }

        /// <summary>
        /// Initializes a instance of the SelectorBarItem type.
        /// </summary>
        public SelectorBarItem()
        {
            SetResourceReference(ForegroundProperty, "lookSelectorBarTextBrush");

            ControlTemplate template = (ControlTemplate)FindResource("SelectorBarItemTemplate");
            this.Template = template;

            this.Focusable = true;
            this.IsTabStop = true;
        }

        /// <summary>
        /// Gets or sets the brush that is used when the item is hot.
        /// </summary>
        public Brush HotBrush
        {
            get { return (Brush)GetValue(HotBrushProperty); }
            set { SetValue(HotBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the border brush that is used when the item is hot.
        /// </summary>
        public Brush HotBorderBrush
        {
            get { return (Brush)GetValue(HotBorderBrushProperty); }
            set { SetValue(HotBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text brush that is used when the item is hot.
        /// </summary>
        public Brush HotTextBrush
        {
            get { return (Brush)GetValue(HotTextBrushProperty); }
            set { SetValue(HotTextBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush that is used when the item is pressed.
        /// </summary>
        public Brush PressedBrush
        {
            get { return (Brush)GetValue(PressedBrushProperty); }
            set { SetValue(PressedBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the border brush that is used when the item is pressed.
        /// </summary>
        public Brush PressedBorderBrush
        {
            get { return (Brush)GetValue(PressedBorderBrushProperty); }
            set { SetValue(PressedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text brush that is used when the item is pressed.
        /// </summary>
        public Brush PressedTextBrush
        {
            get { return (Brush)GetValue(PressedTextBrushProperty); }
            set { SetValue(PressedTextBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the icon to display.
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        private static void OnIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating if the item is expanded to show its child popup.
        /// </summary>
        public bool IsPopupOpen
        {
            get
            {
                SelectorBarPopup popup = GetChildPopup();
                return popup != null && popup.IsOpen;
            }
            set
            {
                SetValue(IsPopupOpenProperty, value);

                SelectorBarPopup popup = GetChildPopup();
                if (popup != null)
                {
                    popup.IsOpen = value;
                }
            }
        }

        private static void OnIsPopupOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SelectorBarItem item = sender as SelectorBarItem;
            SelectorBarPopup popup = item.GetChildPopup();

            if (popup != null)
            {
                if ((bool)e.NewValue)
                {
                    if (!popup.IsOpen)
                    {
                        popup.PlacementTarget = item;
                        popup.Placement = PlacementMode.Right;
                        popup.IsOpen = true;
                    }
                }
                else
                {
                    if (popup.IsOpen)
                    {
                        popup.IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if the mouse is currently over the Arrow part.
        /// </summary>
        public bool IsMouseOverArrow
        {
            get { return (bool)GetValue(IsMouseOverArrowProperty); }
        }

        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
        }

        private static void OnIsDefaultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SelectorBarItem item = sender as SelectorBarItem;
            SelectorBar selectorBar = item.Parent as SelectorBar;
            if (item.IsDefault && selectorBar.AutoSelect)
            {
                RoutedEventArgs eventArgs = new RoutedEventArgs(SelectorBarItem.ClickArrowEvent, item);
                item.RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the item is currently hot (the mouse is over the item).
        /// </summary>
        public bool IsHot
        {
            get { return (bool)GetValue(IsHotProperty); }
        }

        private static void OnIsHotChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the item is currently pressed (the mouse left-button is down over the item).
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
        }

        private static void OnIsPressedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SelectorBarItem item = sender as SelectorBarItem;
            if (item.IsPressed && item.Content == null && item.IsMouseOverArrow)
            {
                RoutedEventArgs eventArgs = new RoutedEventArgs(SelectorBarItem.ClickArrowEvent, item);
                item.RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the visual mode of the item.
        /// </summary>
        public SelectorBarItemMode Mode
        {
            get { return (SelectorBarItemMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        private static void OnModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((SelectorBarItemMode)e.NewValue == SelectorBarItemMode.SplitButton)
            {
                (sender as SelectorBarItem).MinWidth = 85;
            }
        }

        /// <summary>
        /// Occurs when the item is clicked.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Occurs when the item arrow is clicked.
        /// </summary>
        public event RoutedEventHandler ClickArrow
        {
            add { AddHandler(ClickArrowEvent, value); }
            remove { RemoveHandler(ClickArrowEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);

            this.MouseEnter += new MouseEventHandler(OnMouseEnter);
            this.MouseLeave += new MouseEventHandler(OnMouseLeave);

            #region Arrow
            var arrow = this.Template.FindName("PART_Arrow", this) as Border;
            if (arrow != null)
            {
                arrow.MouseEnter += new MouseEventHandler(OnArrowMouseEnter);
                arrow.MouseLeave += new MouseEventHandler(OnArrowMouseLeave);
            }
            #endregion
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            base.OnKeyDown(e);

            switch (e.Key)
            {
                case Key.Return:
                case Key.Space:
                case Key.Right:
                    SelectorBarPopup popup = GetChildPopup();
                    if (e.Key == Key.Right)
                    {
                        bool focusNext = false;
                        if (this.Mode == SelectorBarItemMode.SplitButton)
                        {
                            if (!this.IsMouseOverArrow)
                            {
                                SetValue(IsMouseOverArrowProperty, true);
                                SetValue(IsDefaultProperty, true);
                            }
                            else
                            {
                                focusNext = true;
                            }
                        }
                        else
                        {
                            if (popup == null)
                            {
                                if (GetParentPopup() != null)
                                {
                                    focusNext = true;
                                }
                                else
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }

                        if (focusNext)
                        {
                            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        SetValue(IsMouseOverArrowProperty, false);
                    }
                    MouseButtonEventArgs args = new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left);
                    args.RoutedEvent = SelectorBarItem.PreviewMouseLeftButtonDownEvent;
                    args.Source = this;
                    this.RaiseEvent(args);
                    SetValue(IsPressedProperty, false);
                    e.Handled = true;
                    break;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            base.OnKeyUp(e);

            switch (e.Key)
            {
                case Key.Return:
                case Key.Space:
                case Key.Right:

                    SelectorBarPopup popup = GetChildPopup();
                    if (e.Key == Key.Right && popup == null)
                    {
                        e.Handled = true;
                        return;
                    }

                    MouseButtonEventArgs args = new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left);
                    args.RoutedEvent = SelectorBarItem.PreviewMouseLeftButtonUpEvent;
                    args.Source = this;
                    this.RaiseEvent(args);

                    if (popup != null)
                    {
                        SelectorBar selectorBar = popup.ChildSelectorBar;
                        if (selectorBar != null && selectorBar.Items.Count > 0)
                        {
                            (selectorBar.Items[0] as SelectorBarItem)?.Focus();
                        }
                    }
                    e.Handled = true;
                    break;
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            SetValue(IsPressedProperty, true);
            Focus();

            if (IsPopupOpen)
            {
                IsPopupOpen = false;
            }
            else
            {
                SelectorBar selectorBar = this.Parent as SelectorBar;
                if (selectorBar.ActiveItem == this)
                {
                    IsPopupOpen = true;
                }
                else
                {
                    selectorBar.ActiveItem = this;
                }
                if (AutomationPeer.ListenerExists(AutomationEvents.InvokePatternOnInvoked))
                {
                    var peer = UIElementAutomationPeer.FromElement(this) as SelectorBarItemAutomationPeer;
                    if (peer != null)
                    {
                        peer.RaiseAutomationEvent(AutomationEvents.InvokePatternOnInvoked);
                    }
                }
            }

            e.Handled = true;
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            SetValue(IsPressedProperty, false);

            if (Content == null && !IsMouseOverArrow && Mode != SelectorBarItemMode.Arrow)
            {
                SelectorBar selectorBar = this.Parent as SelectorBar;
                selectorBar.ActiveItem = null;

                if (AutomationPeer.ListenerExists(AutomationEvents.InvokePatternOnInvoked))
                {
                    var peer = UIElementAutomationPeer.FromElement(this) as SelectorBarItemAutomationPeer;
                    if (peer != null)
                    {
                        peer.RaiseAutomationEvent(AutomationEvents.InvokePatternOnInvoked);
                    }
                }

                RoutedEventArgs eventArgs = new RoutedEventArgs(SelectorBarItem.ClickEvent, this);
                this.RaiseEvent(eventArgs);
            }

            e.Handled = true;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            SelectorBar selectorBar = this.Parent as SelectorBar;

            SetValue(IsPressedProperty, (Mouse.LeftButton == MouseButtonState.Pressed));
            SetValue(IsHotProperty, true);

            if (IsPressed)
            {
                selectorBar.ActiveItem = this;
            }

            if (selectorBar.IsAnimationEnabled)
            {
                AnimateImages(true);
            }

            e.Handled = true;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            SelectorBar selectorBar = this.Parent as SelectorBar;

            SetValue(IsPressedProperty, false);
            SetValue(IsHotProperty, false);

            bool isMouseOverChildPopup = false;
            if (IsPopupOpen)
            {
                SelectorBarPopup popup = GetChildPopup();
                IInputElement io = Mouse.DirectlyOver;
                if (io is Visual && ((Visual)io).IsDescendantOf(popup.Child))
                {
                    isMouseOverChildPopup = true;
                }
            }

            if (!isMouseOverChildPopup)
            {
                if (selectorBar.AutoSelect)
                {
                    if (IsPopupOpen)
                    {
                        IsPopupOpen = false;
                    }
                }
                else
                {
                    selectorBar.CloseItemWithDelay(this);
                }
            }

            if (selectorBar.IsAnimationEnabled)
            {
                AnimateImages(false);
            }

            e.Handled = true;
        }

        private void OnArrowMouseEnter(object sender, MouseEventArgs e)
        {
            SetValue(IsMouseOverArrowProperty, true);
        }

        private void OnArrowMouseLeave(object sender, MouseEventArgs e)
        {
            SetValue(IsMouseOverArrowProperty, false);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            Point point = hitTestParameters.HitPoint;
            return new PointHitTestResult(this, point);
        }

        private SelectorBarPopup GetChildPopup()
        {
            if (this.Content == null)
            {
                return null;
            }

            var popup = this.Content as SelectorBarPopup;
            if (popup == null)
            {
                throw new Exception("Child element must be SelectorBarPopup");
            }

            return popup;
        }

        private SelectorBarPopup GetParentPopup()
        {
            DependencyObject obj = this.Parent;
            while (obj != null)
            {
                if (obj is SelectorBarPopup)
                {
                    return obj as SelectorBarPopup;
                }
                else if (obj is FrameworkElement)
                {
                    obj = (obj as FrameworkElement).Parent;
                    continue;
                }
                break;
            }
            return null;
        }

        private void AnimateImages(bool enlarge)
        {
            SelectorBar selectorBar = this.Parent as SelectorBar;

            // Get the index of the current item (only count SelectorBarItem objects)
            int itemIndex = 0;
            for (int i = 0; i < selectorBar.Items.Count; i++)
            {
                SelectorBarItem item = selectorBar.Items[i] as SelectorBarItem;
                if (item != null)
                {
                    if (item == this)
                    {
                        break;
                    }
                    itemIndex += 1;
                }
            }

            // Enumerate through the items and perform animations
            int animatedIndex = 0;
            for (int i = 0; i < selectorBar.Items.Count; i++)
            {
                SelectorBarItem selectorBarItem = selectorBar.Items[i] as SelectorBarItem;
                if (selectorBarItem != null)
                {
                    int itemSizeModifier = (animatedIndex - itemIndex);
                    animatedIndex += 1;

                    ScaleTransform scaleTransform = selectorBarItem.Template.FindName("scaleTransform", selectorBarItem) as ScaleTransform;
                    if (scaleTransform != null)
                    {
                        double scale = 0.75;
                        if (enlarge)
                        {
                            if (Math.Abs(itemSizeModifier) == 0)
                            {
                                scale = 1.00;
                            }
                            else
                            {
                                scale = 0.75;
                            }
                        }

                        DoubleAnimation scaleXAnimation = new DoubleAnimation();
                        scaleXAnimation.From = scaleTransform.ScaleX;
                        scaleXAnimation.To = scale;
                        scaleXAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.200));

                        DoubleAnimation scaleYAnimation = new DoubleAnimation();
                        scaleYAnimation.From = scaleTransform.ScaleY;
                        scaleYAnimation.To = scale;
                        scaleYAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.200));

                        scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnimation);
                        scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnimation);
                    }
                }
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SelectorBarItemAutomationPeer(this);
        }

    }
}
