using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ixrinia.Utilities.UI;
#if NETCOREAPP
using System.Runtime.Versioning;
#endif

namespace ixrinia.Controls
{
    /// <summary>
    /// Represents a popup container of SelectorBarItems.
    /// </summary>
    #if NETCOREAPP
    [SupportedOSPlatform("windows")]
    #endif
    public class SelectorBarPopup : Popup
    {
        private SelectorBar m_ChildSelectorBar;

        /// <summary>
        /// Gets or sets the child SelectorBar.
        /// </summary>
        internal SelectorBar ChildSelectorBar
        {
            get { return m_ChildSelectorBar; }
            set { m_ChildSelectorBar = value; }
        }

        /// <summary>
        /// Initializes a instance of the SelectorBarPopup type.
        /// </summary>
        public SelectorBarPopup()
        {
            this.StaysOpen = true;
            this.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.None;
            this.AllowsTransparency = true;

            this.Opened += new EventHandler(OnOpened);
            this.Closed += new EventHandler(OnClosed);

            this.MouseEnter += new MouseEventHandler(OnMouseEnter);
            this.MouseLeave += new MouseEventHandler(OnMouseLeave);

            this.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
            this.AddHandler(SelectorBarItem.ClickEvent, new RoutedEventHandler(OnItemClick));
        }

        private void OnOpened(object sender, EventArgs e)
        {
            UIElement childElement = this.Child;
            if (this.Child is DropShadow)
            {
                childElement = (this.Child as DropShadow).Child;
            }
            childElement.Focus();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            SelectorBarItem item = this.Parent as SelectorBarItem;
            SelectorBar selectorBar = item.Parent as SelectorBar;
            if (item == selectorBar.ActiveItem && !item.IsHot)
            {
                selectorBar.ActiveItem = null;
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            base.OnMouseEnter(e);

            SelectorBarItem item = this.Parent as SelectorBarItem;
            SelectorBar selectorBar = item.Parent as SelectorBar;
            selectorBar.CancelDelayedClose(item);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            base.OnMouseLeave(e);

            if (this.IsOpen)
            {
                SelectorBarItem item = this.Parent as SelectorBarItem;
                SelectorBar selectorBar = item.Parent as SelectorBar;
                selectorBar.CloseItemWithDelay(item);
            }
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if (!(bool)e.NewValue)
            {
                SelectorBarItem item = this.Parent as SelectorBarItem;
                SelectorBar selectorBar = item.Parent as SelectorBar;
                if (item == selectorBar.ActiveItem && !item.IsHot)
                {
                    selectorBar.ActiveItem = null;
                }
            }
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource is SelectorBarItem) && ((e.OriginalSource as SelectorBarItem).Content) == null)
            {
                SelectorBar parentSelectorBar = ((SelectorBarItem)this.Parent).Parent as SelectorBar;
                parentSelectorBar.ActiveItem = null;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            switch (e.Key)
            {
                case Key.Escape:
                case Key.Left:
                    if (e.Key == Key.Left && !this.m_ChildSelectorBar.IsKeyboardFocusWithin)
                    {
                        if (this.m_ChildSelectorBar.ActiveItem != null)
                        {
                            this.m_ChildSelectorBar.ActiveItem.Focus();
                        }
                        else
                        {
                            this.m_ChildSelectorBar.Focus();
                        }
                        e.Handled = true;
                        return;
                    }

                    IsOpen = false;
                    if (this.Parent != null && this.Parent is Control)
                    {
                        ((Control)this.Parent).Focus();
                    }
                    e.Handled = true;
                    break;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SelectorBarPopupAutomationPeer(this);
        }

    }
}
