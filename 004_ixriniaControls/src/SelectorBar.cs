/*
 * A WPF ListBox subclass that tracks three roles among its SelectorBarItem children: the hot
 * (highlighted) item, the default item, and the active item whose popup is open. Assigning
 * ActiveItem runs SetActiveItem, which closes the previous item's popup, makes the new item hot
 * and opens its popup. Items ask to close through CloseItemWithDelay. While the active popup is
 * open, that method records the item and starts a DispatcherTimer. OnTimerTick later closes the
 * item unless the pointer is back over it, and CancelDelayedClose drops a pending close. On load,
 * a bar nested in a SelectorBarPopup registers with that popup and takes IsAnimationEnabled from
 * an enclosing bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Threading;



namespace ixrinia.Controls
{
    public class SelectorBar : ListBox
    {
        public static DependencyProperty AutoSelectProperty = DependencyProperty.Register(
            "AutoSelect", typeof(bool), typeof(SelectorBar), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAutoSelectChanged)));

        public static DependencyProperty IsAnimationEnabledProperty = DependencyProperty.Register(
            "IsAnimationEnabled", typeof(bool), typeof(SelectorBar), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsAnimationEnabledChanged)));

        public static DependencyProperty ActiveItemProperty = DependencyProperty.Register(
            "ActiveItem", typeof(SelectorBarItem), typeof(SelectorBar), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnActiveItemChanged)));

        /// <summary>
        /// These mirror the IsHot and IsDefault flags on items. Their setters clear the flag on the
        /// outgoing item before setting it on the incoming one, so flags set through them stay on
        /// one item per bar.
        /// </summary>
        private SelectorBarItem m_HotItem, m_DefaultItem;
        /// <summary>
        /// The item the timer will close, or null when no close is pending.
        /// </summary>
        private SelectorBarItem m_DelayedCloseItem;
        private DispatcherTimer m_PopupTimer;

        /// <summary>
        /// Both are filled by OnLoaded from the logical parent chain and stay null for a bar with
        /// no enclosing SelectorBar or SelectorBarPopup.
        /// </summary>
        private SelectorBarPopup m_ParentPopup;
        private SelectorBar m_ParentBar;

        public SelectorBar()
        {
            m_HotItem = null;
            m_DefaultItem = null;
            m_DelayedCloseItem = null;
            m_PopupTimer = null;
            m_ParentPopup = null;
            m_ParentBar = null;

            SetResourceReference(Control.BackgroundProperty, "lookSelectorBarBrush");

            // FindResource throws if no resource with this key is reachable, so the template must
            // be defined where the bar can find it.
            ControlTemplate template = (ControlTemplate)FindResource("SelectorBarTemplate");
            Template = template;

            this.Loaded += new RoutedEventHandler(this.OnLoaded);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);
            this.SelectionChanged += new SelectionChangedEventHandler(this.OnSelectionChanged);
        }

        public SelectorBarItem HotItem
        {
            get
            {
                return m_HotItem;
            }
            set
            {                
                // Pressed and hot are cleared only when the item actually changes, so reassigning
                // the same item keeps its pressed state.
                if (m_HotItem != null && m_HotItem != value)
                {
                    m_HotItem.SetValue(SelectorBarItem.IsPressedProperty, false);
                    m_HotItem.SetValue(SelectorBarItem.IsHotProperty, false);
                }

                m_HotItem = value;

                if (m_HotItem != null)
                {
                    m_HotItem.SetValue(SelectorBarItem.IsHotProperty, true);
                    // With AutoSelect on, the default marker follows the highlight.
                    if (AutoSelect == true) DefaultItem = value;
                }
            }
        }
        public SelectorBarItem DefaultItem
        {
            get
            {
                return m_DefaultItem;
            }
            set
            {
                if (m_DefaultItem != null && m_DefaultItem != value)
                    m_DefaultItem.SetValue(SelectorBarItem.IsDefaultProperty, false);

                m_DefaultItem = value;

                if (m_DefaultItem != null)
                    m_DefaultItem.SetValue(SelectorBarItem.IsDefaultProperty, true);
            }
        }
        public bool AutoSelect
        {
            get
            {
                return (bool)GetValue(SelectorBar.AutoSelectProperty);
            }
            set
            {
                SetValue(SelectorBar.AutoSelectProperty, value);
            }
        }
        static private void OnAutoSelectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsAnimationEnabled
        {
            get
            {
                // A nested bar reports its parent bar's value, which may itself defer further up.
                // Its own local value is ignored while m_ParentBar is set.
                if (m_ParentBar != null)
                    return m_ParentBar.IsAnimationEnabled;
                else
                    return (bool)GetValue(SelectorBar.IsAnimationEnabledProperty);
            }
            set
            {
                SetValue(SelectorBar.IsAnimationEnabledProperty, value);
            }
        }
        static private void OnIsAnimationEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }


        public SelectorBarItem ActiveItem {
          get { return (SelectorBarItem)GetValue(ActiveItemProperty); }
          set { SetValue(ActiveItemProperty, value); }
        }
        static private void OnActiveItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SelectorBar sb = sender as SelectorBar;
            sb.SetActiveItem(e.OldValue as SelectorBarItem, e.NewValue as SelectorBarItem);
        }

        private void SetActiveItem(SelectorBarItem oldValue, SelectorBarItem newValue)
        {
            // Activating the item that was waiting to close cancels that close, so the timer will
            // not shut the popup just opened.
            if (m_DelayedCloseItem == newValue)
                m_DelayedCloseItem = null;
                
            // Deactivation
            if (oldValue != null && oldValue != newValue)
            {
                if (oldValue.IsPopupOpen) oldValue.IsPopupOpen = false;
                oldValue.SetValue(SelectorBarItem.IsMouseOverArrowProperty, false);
                oldValue.SetValue(SelectorBarItem.IsPressedProperty, false);

            }

            // keep this item highlighted
            HotItem = newValue;

            // Activation
            if (newValue != null && newValue.Content != null && newValue.IsPopupOpen == false) newValue.IsPopupOpen = true;
        }

        public void CloseItemWithDelay(SelectorBarItem item)
        {
            if (item == null) throw new Exception();

            bool noItemStaysOpen = false;
            // The flag is true when the active item's popup is open. In that case the close is
            // left to the timer; otherwise ActiveItem is cleared at once, which also clears the
            // highlight.
            if (ActiveItem != null && ActiveItem.IsPopupOpen == true) noItemStaysOpen = true;


            if (noItemStaysOpen)
            {
                // Only the first pending item is kept. A later request for a different item
                // restarts the timer but does not replace it.
                if (m_DelayedCloseItem == null)
                    m_DelayedCloseItem = item;

                StartTimer();
            }
            else
            {
                if (m_DelayedCloseItem == item) m_DelayedCloseItem = null;
                ActiveItem = null;
            }
        }

        public void CancelDelayedClose(SelectorBarItem item)
        {
            
            if (item == null) throw new Exception();

            if (m_DelayedCloseItem == item) m_DelayedCloseItem = null;

            // Moves the highlight back to the active item, or clears it when none is active.
            HotItem = ActiveItem;
        }

        private void StartTimer()
        {
            if (m_PopupTimer == null)
            {
                // MenuShowDelay is in milliseconds; a value of 400 gives a 400 ms interval.
                int menuShowDelay = SystemParameters.MenuShowDelay;

                m_PopupTimer = new DispatcherTimer();
                m_PopupTimer.Interval = new TimeSpan(0, 0, 0, 0, menuShowDelay);
                m_PopupTimer.Tick += new EventHandler(this.OnTimerTick);
            }
            else
            {
                // Stopping before Start restarts the countdown, so each new request pushes the
                // close back a full interval.
                m_PopupTimer.Stop();
            }

            m_PopupTimer.Start();
        }

        
        private void OnLoaded(object sender, EventArgs e)
        {
            // Walks the logical Parent chain and stops at the first enclosing SelectorBar. Each
            // SelectorBarPopup passed on the way is recorded and told this bar is its child. The
            // walk ends at a parent that is not a FrameworkElement.
            object p = this.Parent;

            while (p != null)
            {
                if (p is SelectorBar)
                {
                    m_ParentBar = p as SelectorBar;
                    break;
                }
                else if (p is SelectorBarPopup)
                {
                    m_ParentPopup = (p as SelectorBarPopup);
                    
                    (p as SelectorBarPopup).ChildSelectorBar = this;

                    p = (p as FrameworkElement).Parent;
                }
                else if (p is FrameworkElement)
                {
                    p = (p as FrameworkElement).Parent;
                }
                else
                    break;
            }
        }        

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && AutoSelect && Items.Count > 0)
            {
                // The cast throws if the first item is not a SelectorBarItem.
                SelectorBarItem headItem = (SelectorBarItem)Items[0];

                // Activating the head item sets HotItem to it, and through AutoSelect makes it the
                // default. HotItem is then cleared, so the head stays default and active but not
                // highlighted.
                ActiveItem = headItem;
                HotItem = null;
                DefaultItem = headItem;
            }
        }

        protected void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            if (m_PopupTimer == null) return;

            m_PopupTimer.Stop();
            m_PopupTimer.IsEnabled = false;

            // A pointer back over the pending item cancels its close.
            if (m_DelayedCloseItem != null && m_DelayedCloseItem.IsMouseOver == true) m_DelayedCloseItem = null;

            if (m_DelayedCloseItem != null)
            {
                if (m_DelayedCloseItem.IsPopupOpen == true)
                    m_DelayedCloseItem.IsPopupOpen = false;

                // ActiveItem is cleared only if the pending item is still the active one; another
                // item activated meanwhile keeps its popup.
                if (m_DelayedCloseItem == ActiveItem)
                    ActiveItem = null;
            }

            // The pending item is dropped in every case, so each tick handles at most one close
            // request.
            m_DelayedCloseItem = null;
        }

        // Automation
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SelectorBarAutomationPeer(this);
        }

    }

    /// <summary>
    /// Exposes the bar to UI Automation as a ToolBar with class name "SelectorBar"; pattern queries
    /// go to the base peer unchanged.
    /// </summary>
    public class SelectorBarAutomationPeer : FrameworkElementAutomationPeer
    {
        public SelectorBarAutomationPeer(SelectorBar owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "SelectorBar";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ToolBar;
        }
        
        public override object GetPattern(PatternInterface patternInterface)
        {
            return base.GetPattern(patternInterface);
        }

    }
}
