/*
 * A text entry control whose template can supply a TextBox, a PasswordBox, or both.
 * OnApplyTemplate finds them and attaches handlers that turn focus, clicks, double clicks and
 * edits into the bound ICommand properties through EventHelper. When DataContext is a
 * TextBoxViewModel, the PasswordBox and the view model's Text are copied into each other in both
 * directions. Handlers are detached while a value is written, so a write does not echo back. Focus
 * gained without a mouse press selects all the content. Navigation keys go to InputHelper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// A general text entry control whose template supplies either a TextBox or a PasswordBox.
	/// Focus, click, double-click and change events are forwarded to the bound commands.
	/// </summary>
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	public class LookTextBox : Control
	{
		#region Control Parts and Variables
		/// <summary>
		/// Either part may be null, depending on the template.
		/// </summary>
		TextBox m_TextBox;
		PasswordBox m_PasswordBox;
		#endregion

		#region Construction and initialize
		public LookTextBox()
		{
			DefaultStyleKey = typeof(LookTextBox);
			DataContextChanged += OnDataContextChanged;
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
		}
		#endregion

		#region dependency properties
		/// <summary>
		/// Mirrors IsKeyboardFocusWithin in a property that can be bound, and is set in
		/// OnIsKeyboardFocusWithinChanged.
		/// </summary>
		public static readonly DependencyProperty BindableIsKeyboardFocusWithinProperty = DependencyProperty.Register("BindableIsKeyboardFocusWithin", typeof(Boolean), typeof(LookTextBox), new PropertyMetadata(false));
		public static readonly DependencyProperty IsMultiLineProperty = DependencyProperty.Register("IsMultiLine", typeof(bool), typeof(LookTextBox), new PropertyMetadata(false));
		public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(LookTextBox), new PropertyMetadata(TextAlignment.Left));
		/// <summary>
		/// When true, text edits fire no ChangeCommand and skip auto-tab.
		/// </summary>
		public static readonly DependencyProperty IsFieldExitRequiredProperty = DependencyProperty.Register("IsFieldExitRequired", typeof(bool), typeof(LookTextBox), new PropertyMetadata(false));
		#endregion

		#region Properties
		/// <summary>
		/// Returns the PasswordBox when present, otherwise the TextBox, which may be null.
		/// </summary>
		public System.Windows.Controls.Control TextBox
		{
			get
			{
				if (m_PasswordBox == null)
					return m_TextBox;
				else
					return m_PasswordBox;
			}
		}

		public bool BindableIsKeyboardFocusWithin
		{
			get { return (bool)GetValue(BindableIsKeyboardFocusWithinProperty); }
			set { SetValue(BindableIsKeyboardFocusWithinProperty, value); }
		}

		public bool IsMultiLine
		{
			get { return (bool)GetValue(IsMultiLineProperty); }
			set { SetValue(IsMultiLineProperty, value); }
		}

		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		public bool IsFieldExitRequired
		{
			get { return (bool)GetValue(IsFieldExitRequiredProperty); }
			set { SetValue(IsFieldExitRequiredProperty, value); }
		}


		public System.Windows.Input.ICommand ChangeCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(ChangeCommandProperty); }
			set { SetValue(ChangeCommandProperty, value); }
		}
		public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(System.Windows.Input.ICommand), typeof(LookTextBox), new UIPropertyMetadata(null));

		public System.Windows.Input.ICommand ClickCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
		}
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(System.Windows.Input.ICommand), typeof(LookTextBox), new UIPropertyMetadata(null));

		public System.Windows.Input.ICommand DblClickCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(DblClickCommandProperty); }
			set { SetValue(DblClickCommandProperty, value); }
		}
		public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(System.Windows.Input.ICommand), typeof(LookTextBox), new UIPropertyMetadata(null));

		public System.Windows.Input.ICommand GotFocusCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(GotFocusCommandProperty); }
			set { SetValue(GotFocusCommandProperty, value); }
		}
		public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(System.Windows.Input.ICommand), typeof(LookTextBox), new UIPropertyMetadata(null));

		public System.Windows.Input.ICommand LostFocusCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(LostFocusCommandProperty); }
			set { SetValue(LostFocusCommandProperty, value); }
		}
		public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(System.Windows.Input.ICommand), typeof(LookTextBox), new UIPropertyMetadata(null));
		#endregion

		#region Methods
		/// <summary>
		/// Apply the ControlTemplate and get TextBox from the Template
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			m_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
			if (m_TextBox != null)
			{
				m_TextBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
				m_TextBox.MouseDoubleClick += OnMouseDoubleClick;
				m_TextBox.PreviewKeyDown += OnPreviewKeyDown;
				m_TextBox.PreviewTextInput += OnPreviewTextInput;
				m_TextBox.TextChanged += OnTextChanged;
				m_TextBox.KeyUp += OnKeyUp;
			}

			m_PasswordBox = GetTemplateChild("PART_PasswordBox") as PasswordBox;
			if (m_PasswordBox != null)
			{
				m_PasswordBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
				m_PasswordBox.MouseDoubleClick += OnMouseDoubleClick;
				m_PasswordBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(
					delegate(object sender, System.Windows.Input.KeyEventArgs args)
					{
						// The PasswordBox gets only page-key handling, not up/down.
						InputHelper.OnPreviewPageUpPageDown(this, args);
					});

				var viewModel = this.DataContext as TextBoxViewModel;
				if (viewModel != null)
				{
					// PasswordBox.Password is not a dependency property, so the starting value is
					// copied by hand.
					m_PasswordBox.Password = viewModel.Text;
				}
				// Subscribing after the first copy keeps it from writing back or firing
				// ChangeCommand.
				m_PasswordBox.PasswordChanged += OnPasswordChanged;
			}

			if (this.IsFocused)
				GiveFocus();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldViewModel = e.OldValue as TextBoxViewModel;
			if (oldViewModel != null)
			{
				// Detaching from the old view model stops its Text changes from reaching this box.
				oldViewModel.PropertyChanged -= OnViewModelTextPropertyChanged;
			}

			var newViewModel = e.NewValue as TextBoxViewModel;
			if (newViewModel != null)
			{
				newViewModel.PropertyChanged += OnViewModelTextPropertyChanged;
				if (m_PasswordBox != null && m_PasswordBox.Password != newViewModel.Text)
				{
					// Detached during the write so the view model is not updated again and no
					// ChangeCommand fires.
					m_PasswordBox.PasswordChanged -= OnPasswordChanged;
					m_PasswordBox.Password = newViewModel.Text;
					m_PasswordBox.PasswordChanged += OnPasswordChanged;
				}
			}
		}

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A shared flag in EventHelper can switch off all focus handling, including the
			// bindable flag.
			if (EventHelper.IgnoreFocusEvents)
				return;
			BindableIsKeyboardFocusWithin = (bool)e.NewValue;
			if ((bool)e.NewValue)
			{
				// Select all only for focus that does not come from a mouse press, so a click
				// keeps its caret position.
				if (Mouse.LeftButton != MouseButtonState.Pressed && Mouse.RightButton != MouseButtonState.Pressed)
				{
					if (m_PasswordBox != null)
					{
						SetSelection(m_PasswordBox, 0, m_PasswordBox.Password.Length);
					}
					if (m_TextBox != null && !m_TextBox.IsSelectionActive)
					{
						m_TextBox.SelectAll();
					}
				}

				EventHelper.TriggerEventCommand(this, GotFocusCommand);
			}
			else
				EventHelper.TriggerEventCommand(this, LostFocusCommand);
		}

		private void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			GiveFocus();
			// ClickCount 1 keeps the second press of a double click from also firing ClickCommand.
			if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
				EventHelper.TriggerEventCommand(this, ClickCommand);
		}

		private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (EventHelper.IsEventFrom(this, e))
				EventHelper.TriggerEventCommand(this, DblClickCommand);
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			var viewModel = this.DataContext as TextBoxViewModel;
			// Password view models are skipped here; their changes go through OnPasswordChanged.
			if (viewModel != null && viewModel.IsPassword)
				return;

			if (IsFieldExitRequired)
				return;

			if (EventHelper.IsEventFrom(this, e))
				EventHelper.TriggerEventCommand(this, ChangeCommand);

			// Auto-tab runs after the command, and only when the edit was not skipped above.
			InputHelper.AutoTabTextBox(m_TextBox);
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			var viewModel = this.DataContext as TextBoxViewModel;
			if (viewModel != null)
			{
				// Writing Text may raise PropertyChanged, but the equality check in
				// OnViewModelTextPropertyChanged then stops a second write.
				viewModel.Text = m_PasswordBox?.Password;
				EventHelper.TriggerEventCommand(this, ChangeCommand);
			}
		}

		private void OnViewModelTextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Text" && m_PasswordBox != null)
			{
				var viewModel = this.DataContext as TextBoxViewModel;
				if (viewModel != null && m_PasswordBox.Password != viewModel.Text)
				{
					m_PasswordBox.Password = viewModel.Text;
					// After replacing the password, selection starts at the end of the new value.
					SetSelection(m_PasswordBox, m_PasswordBox.Password.Length, m_PasswordBox.Password.Length);
				}
			}
		}

		private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Resetting on key up limits newlines to the single Shift+Return press that enabled
			// them.
			m_TextBox.AcceptsReturn = false;
			base.OnKeyUp(e);
		}

		private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (IsMultiLine)
			{
				// Gets around the issue where the carriage return toggles the "AcceptsReturn" property and requires another press
				// because the event handler is on PreviewKeyDown and apparently picks up the old value if we set this to True
				if (e.Key == System.Windows.Input.Key.Return && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0)
				{
					m_TextBox.AcceptsReturn = true;
				}
			}
			else
				InputHelper.OnPreviewUpDown(this, e);
			InputHelper.OnPreviewPageUpPageDown(this, e);
			base.OnPreviewKeyDown(e);
		}

		private void OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			InputHelper.OnPreviewTextInput(m_TextBox);
		}

		private void GiveFocus()
		{
			// When both parts exist, the PasswordBox is focused last and ends up with focus.
			if (m_TextBox != null)
				Keyboard.Focus(m_TextBox);
			if (m_PasswordBox != null)
				Keyboard.Focus(m_PasswordBox);
		}

		private void SetSelection(PasswordBox passwordBox, int start, int length)
		{
			// PasswordBox has no public selection method, so its non-public Select is called
			// through reflection; if the method is not found, the null-conditional call does
			// nothing. For example, (0, 8) selects a whole 8-character password.
			passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.Invoke(passwordBox, new object[] { start, length });
		}

		#endregion
	}
}
