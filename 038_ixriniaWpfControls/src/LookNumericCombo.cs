/*
 * Hosts a numeric text box with a drop-down button and popup, and reports user actions through
 * bindable ICommand properties. OnApplyTemplate looks up the three template parts and wires their
 * events. The handlers then pass typing to InputHelper and toggle IsDropDownOpen from the button.
 * They also forward clicks, double-clicks, text changes and focus changes to the matching commands
 * through EventHelper. IsDropDownOpen is the shared state: the button toggles it, and losing
 * keyboard focus or closing the popup (unless the button is held) sets it back to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace ixrinia.WpfControls
{
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_Button", Type = typeof(Button))]
	[TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
	[TemplatePart(Name = "PART_Calculator", Type = typeof(LookCalculator))]
	public class LookNumericCombo : Control
	{
		/// <summary>
		/// Template parts, set in OnApplyTemplate; each is null before then, or when the template
		/// lacks that part.
		/// </summary>
		private TextBox m_TextBox;
		private ButtonBase m_Button;
		private Popup m_Popup;
		/// <summary>
		/// Writable mirror of IsKeyboardFocusWithin so it can be bound;
		/// OnIsKeyboardFocusWithinChanged keeps it in step unless EventHelper.IgnoreFocusEvents is
		/// set.
		/// </summary>
		public static readonly DependencyProperty BindableIsKeyboardFocusWithinProperty = DependencyProperty.Register("BindableIsKeyboardFocusWithin", typeof(bool), typeof(LookNumericCombo), new PropertyMetadata(false));
		/// <summary>
		/// Drop-down state: the button click toggles it, and a popup close or a loss of keyboard
		/// focus sets it to false.
		/// </summary>
		public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(LookNumericCombo), new PropertyMetadata(false));
		/// <summary>
		/// When false, every text change is also passed to InputHelper.AutoTabTextBox; when true
		/// that call is skipped.
		/// </summary>
		public static readonly DependencyProperty IsFieldExitRequiredProperty = DependencyProperty.Register("IsFieldExitRequired", typeof(bool), typeof(LookNumericCombo), new PropertyMetadata(false));
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(LookNumericCombo), new PropertyMetadata(""));
		public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookNumericCombo), new UIPropertyMetadata(null));
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookNumericCombo), new UIPropertyMetadata(null));
		public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookNumericCombo), new UIPropertyMetadata(null));
		public static readonly DependencyProperty DropDownCommandProperty = DependencyProperty.Register("DropDownCommand", typeof(ICommand), typeof(LookNumericCombo), new UIPropertyMetadata(null));
		public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookNumericCombo), new UIPropertyMetadata(null));
		public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookNumericCombo), new UIPropertyMetadata(null));
		public bool BindableIsKeyboardFocusWithin
		{
			get
			{
				return (bool)GetValue(BindableIsKeyboardFocusWithinProperty);
			}
			set
			{
				SetValue(BindableIsKeyboardFocusWithinProperty, value);
			}
		}

		public bool IsDropDownOpen
		{
			get
			{
				return (bool)GetValue(IsDropDownOpenProperty);
			}
			set
			{
				SetValue(IsDropDownOpenProperty, value);
			}
		}

		public bool IsFieldExitRequired
		{
			get
			{
				return (bool)GetValue(IsFieldExitRequiredProperty);
			}
			set
			{
				SetValue(IsFieldExitRequiredProperty, value);
			}
		}

		public string Value
		{
			get
			{
				return (string)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		public ICommand ChangeCommand
		{
			get
			{
				return (ICommand)GetValue(ChangeCommandProperty);
			}
			set
			{
				SetValue(ChangeCommandProperty, value);
			}
		}

		public ICommand ClickCommand
		{
			get
			{
				return (ICommand)GetValue(ClickCommandProperty);
			}
			set
			{
				SetValue(ClickCommandProperty, value);
			}
		}

		public ICommand DblClickCommand
		{
			get
			{
				return (ICommand)GetValue(DblClickCommandProperty);
			}
			set
			{
				SetValue(DblClickCommandProperty, value);
			}
		}

		public ICommand DropDownCommand
		{
			get
			{
				return (ICommand)GetValue(DropDownCommandProperty);
			}
			set
			{
				SetValue(DropDownCommandProperty, value);
			}
		}

		public ICommand GotFocusCommand
		{
			get
			{
				return (ICommand)GetValue(GotFocusCommandProperty);
			}
			set
			{
				SetValue(GotFocusCommandProperty, value);
			}
		}

		public ICommand LostFocusCommand
		{
			get
			{
				return (ICommand)GetValue(LostFocusCommandProperty);
			}
			set
			{
				SetValue(LostFocusCommandProperty, value);
			}
		}

		public LookNumericCombo()
		{
			DefaultStyleKey = typeof(LookNumericCombo);
			// Subscribed in the constructor, so focus tracking does not depend on a template being
			// applied.
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Direct casts throw InvalidCastException if a part has the wrong type, while a
			// missing part gives null; PART_Button is read as ButtonBase, so any button type
			// satisfies it.
			m_TextBox = (TextBox)GetTemplateChild("PART_TextBox");
			m_Button = (ButtonBase)GetTemplateChild("PART_Button");
			m_Popup = (Popup)GetTemplateChild("PART_Popup");
			if (m_TextBox != null)
			{
				m_TextBox.TextChanged += OnTextBoxTextChanged;
				m_TextBox.PreviewTextInput += OnPreviewTextInput;
			}
			if (m_Button != null)
			{
				m_Button.Click += OnDropDownButtonClicked;
			}
			if (m_Popup != null)
			{
				m_Popup.Closed += OnPopupClosed;
			}
			// If the control itself held focus when the template arrived, focus is passed on to
			// the text box.
			if (IsFocused)
			{
				Keyboard.Focus(m_TextBox);
			}
		}

		private void OnDropDownButtonClicked(object sender, RoutedEventArgs e)
		{
			// Focus moves to the text box at once, but the toggle is queued on the dispatcher, so
			// it runs only after this click has finished routing.
			Keyboard.Focus(m_TextBox);
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
			{
				// DropDownCommand runs only on opening and before the flip, so it executes while
				// IsDropDownOpen is still false.
				if (!IsDropDownOpen)
				{
					DropDownCommand?.Execute(this);
				}
				IsDropDownOpen = !IsDropDownOpen;
			}));
			// Marking Click handled stops it routing on to ancestors.
			e.Handled = true;
		}

		private void OnPopupClosed(object sender, EventArgs e)
		{
			// Trace: the popup is open (true) and it closes while the button is held down. Setting
			// false here would let the queued toggle flip the state back to true and reopen it.
			// Returning early leaves true, so the toggle turns it false.
			if (m_Button != null && m_Button.IsPressed)
			{
				return;
			}
			IsDropDownOpen = false;
		}

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			InputHelper.OnPreviewTextInput(m_TextBox);
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			// Preview overrides let the control see the press and release before its text box or
			// button handles them.
			EventHelper.HandleMouseDown(e);
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);
			if (EventHelper.IsEventFrom(this, e))
			{
				// ClickCommand is skipped when HandleMouseUp returns true, or when the release
				// came from inside the drop-down button or the popup's content, so using those
				// parts does not count as a click on the field.
				if (EventHelper.HandleMouseUp(e) || (m_Button != null && m_Button.IsAncestorOf((DependencyObject)e.OriginalSource)) || (m_Popup != null && m_Popup.Child.IsAncestorOf((DependencyObject)e.OriginalSource)))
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

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// While EventHelper.IgnoreFocusEvents is set, a focus change updates neither the
			// bindable flag, the visual state nor the commands.
			if (!EventHelper.IgnoreFocusEvents)
			{
				BindableIsKeyboardFocusWithin = (bool)e.NewValue;
				if ((bool)e.NewValue)
				{
					VisualStateManager.GoToState(this, "Focused", useTransitions: true);
					// The text is selected only when focus arrived with no mouse button down, as
					// with Tab; focus gained by a click leaves the selection to the click.
					if (Mouse.LeftButton != MouseButtonState.Pressed && Mouse.RightButton != MouseButtonState.Pressed)
					{
						m_TextBox?.SelectAll();
					}
					EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
				}
				else
				{
					VisualStateManager.GoToState(this, "Unfocused", useTransitions: true);
					// Leaving the control closes the drop-down.
					IsDropDownOpen = false;
					EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
				}
			}
		}

		private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// Only ChangeCommand is gated by IsEventFrom; the auto-tab step below runs for every
			// text change.
			if (EventHelper.IsEventFrom(this, e))
			{
				EventHelper.TriggerEventCommand(this, ChangeCommand, null);
			}
			if (!IsFieldExitRequired)
			{
				InputHelper.AutoTabTextBox(m_TextBox);
			}
		}
	}
}
