/*
 * Extends DatePicker with bindable commands for change, click, double click, drop-down and focus,
 * and adds text-box conveniences. The constructor wires the calendar open/close and focus-within
 * handlers, and OnApplyTemplate caches the template's text box, drop-down button and popup and
 * then wires the text box handlers. A text edit raises ChangeCommand and then auto-tabs unless
 * IsFieldExitRequired is set; a left click raises ClickCommand only when it lands outside the
 * button and the popup content. When the selected date is today at template time, the popup's
 * calendar is hooked so that releasing the mouse on today's button reassigns SelectedDate.
 */
using ixrinia.Utilities.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    public class LookDateCombo : DatePicker
    {
        /// <summary>
        /// Template parts are cached in OnApplyTemplate; each stays null when the template lacks a
        /// matching part or the part has a different type.
        /// </summary>
        private TextBox m_TextBox;
        private Button m_Button;
        private Popup m_Popup;

        public LookDateCombo()
        {
            DefaultStyleKey = typeof(LookDateCombo);
            CalendarOpened += OnCalendarOpened;
            CalendarClosed += OnCalendarClosed;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }

        #region Properties
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookDateCombo), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookDateCombo), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookDateCombo), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DropDownCommandProperty = DependencyProperty.Register("DropDownCommand", typeof(ICommand), typeof(LookDateCombo), new UIPropertyMetadata(null));
        public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookDateCombo), new UIPropertyMetadata(null));
        public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookDateCombo), new UIPropertyMetadata(null));
        /// <summary>
        /// When true, OnTextBoxTextChanged skips InputHelper.AutoTabTextBox, so typing never moves
        /// focus onward automatically.
        /// </summary>
        public static readonly DependencyProperty IsFieldExitRequiredProperty = DependencyProperty.Register("IsFieldExitRequired", typeof(bool), typeof(LookDateCombo), new PropertyMetadata(false));

        public ICommand ChangeCommand
        {
            get { return (ICommand)GetValue(ChangeCommandProperty); }
            set { SetValue(ChangeCommandProperty, value); }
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

        public ICommand DropDownCommand
        {
            get { return (ICommand)GetValue(DropDownCommandProperty); }
            set { SetValue(DropDownCommandProperty, value); }
        }

        public ICommand GotFocusCommand
        {
            get { return (ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }

        public bool IsFieldExitRequired
        {
            get { return (bool)GetValue(IsFieldExitRequiredProperty); }
            set { SetValue(IsFieldExitRequiredProperty, value); }
        }

        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }
        #endregion

        #region Event handlers
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            m_Button = GetTemplateChild("PART_Button") as Button;
            m_Popup = GetTemplateChild("PART_Popup") as Popup;
            SelectedDateChanged += OnSelectedDateChanged;
            if (m_TextBox != null)
            {
                m_TextBox.TextChanged += OnTextBoxTextChanged;
                m_TextBox.PreviewTextInput += OnPreviewTextInput;
            }

            // SelectedDate is nullable, so the comparison is false when no date is selected; the
            // popup hook is installed only if the selected date equals today's date when the
            // template is applied.
            if (SelectedDate == DateTime.Now.Date && m_Popup != null)
            {
                m_Popup.Loaded += OnPopupLoaded;
            }

            // If the control itself holds focus when the template arrives, focus moves into the
            // inner text box so typing goes there.
            if (this.IsFocused)
            {
                Keyboard.Focus(m_TextBox);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // For F4 the method returns before InputHelper and the base handler run, so neither
            // sees the key; the event is not marked handled and keeps routing.
            if (e.Key == Key.F4)
            {
                return;
            }

            // Every other key goes to InputHelper first, and the DatePicker base handling runs
            // after it.
            InputHelper.OnPreviewPageUpPageDown(this, e);

            base.OnPreviewKeyDown(e);
        }

        private void OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // ChangeCommand fires only when EventHelper.IsEventFrom accepts the event for this
            // control; the auto-tab step below runs whatever that check returns.
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, ChangeCommand, null);
            }

            if (IsFieldExitRequired)
            {
                return;
            }
            // m_TextBox is non-null here, because this handler is attached to it only when it
            // exists.
            InputHelper.AutoTabTextBox(m_TextBox);
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                InputHelper.OnPreviewTextInput(tb);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // The press goes to EventHelper.HandleMouseDown after base handling; the matching
            // release goes to EventHelper.HandleMouseUp below, whose true result suppresses
            // ClickCommand.
            EventHelper.HandleMouseDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (EventHelper.IsEventFrom(this, e))
            {
                // Three exits keep ClickCommand from firing: EventHelper.HandleMouseUp returns
                // true, the release happened inside the drop-down button, or it happened inside
                // the popup's content such as the calendar. A release anywhere else in the
                // control, such as the text box, raises the command.
                if (EventHelper.HandleMouseUp(e))
                {
                    return;
                }
                if (m_Button != null && m_Button.IsAncestorOf((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                if (m_Popup != null && m_Popup.Child.IsAncestorOf((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                EventHelper.TriggerEventCommand(this, ClickCommand, null);
            }
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);

            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, DblClickCommand, null);
            }
        }

        private void OnCalendarOpened(object sender, RoutedEventArgs e)
        {
            // Before the calendar appears, its shown month is aligned with the selected date. For
            // example, if the user browsed to another month last time, DisplayDate is reset to the
            // selected date. Nothing changes when no date is selected, and only the date parts are
            // compared.
            if (SelectedDate.HasValue)
            {
                if (DateTime.Compare(DisplayDate.Date, SelectedDate.Value.Date) != 0)
                {
                    DisplayDate = SelectedDate.Value;
                }
            }
            // Contained makes Tab cycle inside the picker while the calendar is open;
            // OnCalendarClosed restores Local.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Contained);
            EventHelper.TriggerEventCommand(this, DropDownCommand, null);
        }

        private void OnCalendarClosed(object sender, RoutedEventArgs e)
        {
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Local);
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // EventHelper.IgnoreFocusEvents suppresses the visual-state change as well as the
            // focus commands.
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                VisualStateManager.GoToState(this, "Focused", true);

                // Text is selected only when focus arrives with neither the left nor the right
                // button held, for example by Tab; after a click the caret stays where the user
                // pressed.
                if (Mouse.LeftButton != MouseButtonState.Pressed
                                && Mouse.RightButton != MouseButtonState.Pressed)
                {
                    m_TextBox?.SelectAll();
                }

                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unfocused", true);

                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
            }
        }

        private void OnPopupLoaded(object sender, RoutedEventArgs e)
        {
            // If the popup's child is not a Calendar, the pattern match fails and nothing is
            // hooked.
            if (m_Popup?.Child is Calendar calendar)
            {
                calendar.Loaded += Calendar_OnLoaded;
            }
        }

        private void Calendar_OnLoaded(object sender, RoutedEventArgs e)
        {
            Grid monthView = (Grid)VisualHelper.FindVisualChildByName(sender as DependencyObject, "PART_MonthView");
            // The handler stays attached until the month view exists and contains day buttons, so
            // a Loaded raised before the buttons are generated is retried on the next Loaded. Once
            // the buttons are found, it detaches itself, so today's button is hooked in one pass
            // only.
            if (monthView != null && monthView.Children.OfType<CalendarDayButton>().Any())
            {
                foreach (CalendarDayButton dayButton in monthView.Children.OfType<CalendarDayButton>())
                {
                    if (dayButton.IsToday)
                    {
                        dayButton.PreviewMouseUp += CalendarDayButton_OnPreviewMouseUp;
                    }
                }
                if (sender is Calendar createdCalendar)
                {
                    createdCalendar.Loaded -= Calendar_OnLoaded;
                }
            }
        }

        private void CalendarDayButton_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The day button's DataContext carries its date; if it is not a DateTime, the as-cast
            // yields null and SelectedDate is cleared. This runs on preview mouse-up, before the
            // calendar's own handling of the release.
            DateTime? dateTime = ((CalendarDayButton)sender).DataContext as DateTime?;
            SelectedDate = dateTime;
        }
        #endregion
    }
}
