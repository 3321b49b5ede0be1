/*
 * Templated control that wraps a standard CheckBox template part and exposes a nullable, two-way
 * IsChecked. It forwards the inner checkbox's Checked, Unchecked, Indeterminate and Click events,
 * and the outer control's keyboard-focus changes, to bindable commands through EventHelper. None
 * of the inner wiring exists until OnApplyTemplate runs. A left press on the inner checkbox sets
 * the shared EventHelper.IgnoreFocusEvents flag when TakeFocusOnClick is false, and a click or
 * mouse leave clears it. Typed characters matching the semicolon-separated Choices set the state
 * and move focus onward.
 */
using ixrinia.Fields.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;

namespace ixrinia.WpfControls
{
	//--------------------------------------------------------------
	[TemplatePart(Name = "RootElement", Type = typeof(LookBorder))]
	[TemplatePart(Name = "PART_CheckBox", Type = typeof(System.Windows.Controls.CheckBox))]
	[TemplatePart(Name = "PART_TextBlock", Type = typeof(LookTextBlock))]
	public class LookCheckBox : Control
	{
		//----------------------------------
		private System.Windows.Controls.CheckBox m_CheckBox;
		private LookTextBlock m_TextBlock;
		/// <summary>
		/// Returns null whenever the inner checkbox has no content, and clears the cached part as
		/// it does so. When content is present it fetches PART_TextBlock again only if the cache is
		/// empty, so the text block comes back after content returns.
		/// </summary>
		public LookTextBlock TextBlockElement
		{
			get
			{
				if (m_CheckBox.HasContent == false)
					m_TextBlock = null;
				else
				{
					if (m_TextBlock == null)
						m_TextBlock = (LookTextBlock)GetTemplateChild("PART_TextBlock");
				}

				return m_TextBlock;
			}
		}
		//----------------------------------
		public static readonly DependencyProperty ChoicesProperty = DependencyProperty.Register("Choices", typeof(string), typeof(LookCheckBox), new UIPropertyMetadata(null));
		/// <summary>
		/// Semicolon-separated characters for keyboard entry. Only the first three entries count,
		/// and OnTextInput maps them in order to true, false and null.
		/// </summary>
		public string Choices
		{
			get { return (string)GetValue(ChoicesProperty); }
			set { SetValue(ChoicesProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(LookCheckBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		/// <summary>
		/// Nullable so that null can stand for the third state. It defaults to false and binds
		/// two-way unless a binding says otherwise.
		/// </summary>
		public bool? IsChecked
		{
			get { return (bool?)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty TakeFocusOnClickProperty = DependencyProperty.Register("TakeFocusOnClick", typeof(bool), typeof(LookCheckBox), new UIPropertyMetadata(true));
		/// <summary>
		/// When false, pressing the inner checkbox raises IgnoreFocusEvents, so the focus shifts
		/// caused by the click fire neither focus command.
		/// </summary>
		public bool TakeFocusOnClick
		{
			get { return (bool)GetValue(TakeFocusOnClickProperty); }
			set { SetValue(TakeFocusOnClickProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookCheckBox), new UIPropertyMetadata(null));
		public ICommand ChangeCommand
		{
			get { return (ICommand)GetValue(ChangeCommandProperty); }
			set { SetValue(ChangeCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookCheckBox), new UIPropertyMetadata(null));
		public ICommand ClickCommand
		{
			get { return (ICommand)GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookCheckBox), new UIPropertyMetadata(null));
		public ICommand GotFocusCommand
		{
			get { return (ICommand)GetValue(GotFocusCommandProperty); }
			set { SetValue(GotFocusCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookCheckBox), new UIPropertyMetadata(null));
		public ICommand LostFocusCommand
		{
			get { return (ICommand)GetValue(LostFocusCommandProperty); }
			set { SetValue(LostFocusCommandProperty, value); }
		}
		//----------------------------------
		public LookCheckBox()
		{
			// Makes the theme style keyed on this type supply the template that holds the PART_
			// elements.
			DefaultStyleKey = typeof(LookCheckBox);
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
			TextInput += OnTextInput;
		}
		//----------------------------------
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A missing part yields null, and the event wiring below is then skipped.
			m_CheckBox = (System.Windows.Controls.CheckBox)GetTemplateChild("PART_CheckBox");
			m_TextBlock = (LookTextBlock)GetTemplateChild("PART_TextBlock");

			if (m_CheckBox != null)
			{
				m_CheckBox.Checked += OnChange;
				m_CheckBox.Unchecked += OnChange;
				m_CheckBox.Indeterminate += OnChange;
				m_CheckBox.Click += OnClick;

				// Set on press and cleared on Click or MouseLeave, so the flag only spans a click
				// in progress on this checkbox.
				m_CheckBox.PreviewMouseLeftButtonDown += (s, e) =>
				{
					EventHelper.IgnoreFocusEvents = !TakeFocusOnClick;
				};
				m_CheckBox.MouseLeave += (s, e) =>
				{
					EventHelper.IgnoreFocusEvents = false;
				};
			}

			// set focus on the newly-generated child if it should have focus
			if (IsFocused)
				Keyboard.Focus(m_CheckBox);
		}
		private void OnChange(object sender, RoutedEventArgs e)
		{
			// The command runs only when EventHelper.IsEventFrom accepts the event as belonging to
			// this control.
			if (EventHelper.IsEventFrom(this, e))
				EventHelper.TriggerEventCommand(this, ChangeCommand);
		}
		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// While a non-focusing click is in progress, focus changes raise neither
			// GotFocusCommand nor LostFocusCommand.
			if (EventHelper.IgnoreFocusEvents)
				return;

			if ((bool)e.NewValue)
			{
				// When applying accessibility settings the checkbox (PART_CheckBox) can lose its parent
				if (m_CheckBox != null && !m_CheckBox.IsKeyboardFocusWithin)
					Keyboard.Focus(m_CheckBox);

				EventHelper.TriggerEventCommand(this, GotFocusCommand);
			}
			else
				EventHelper.TriggerEventCommand(this, LostFocusCommand);
		}
		private void OnClick(object sender, RoutedEventArgs e)
		{
			// Cleared before the source check, so the flag set on mouse down is released even when
			// the command is not triggered.
			EventHelper.IgnoreFocusEvents = false;
			if (EventHelper.IsEventFrom(this, e))
				EventHelper.TriggerEventCommand(this, ClickCommand);
		}
		private void OnTextInput(object sender, TextCompositionEventArgs e)
		{
			if (!string.IsNullOrEmpty(Choices))
			{
				// For example, with Choices "Y;N;?" typing "n" matches index 1 and sets IsChecked
				// to false. The whole typed text is compared ordinally, ignoring case, and the
				// first matching entry wins.
				string[] choices = Choices.Split(new Char[] { ';' });

				for (int ii = 0; ii < Math.Min(3, choices.Length); ii++)
				{
					if (string.Compare(e.Text, choices[ii], StringComparison.OrdinalIgnoreCase) == 0)
					{
						switch (ii)
						{
							case 0:
								IsChecked = true;
								break;
							case 1:
								IsChecked = false;
								break;
							case 2:
								IsChecked = null;
								break;
						}

						// After a match the focus moves to the next element, and the input is
						// marked handled so the character goes no further.
						if (Keyboard.FocusedElement is UIElement element)
							element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						e.Handled = true;
						break;
					}
				}
			}
		}
	}
}
