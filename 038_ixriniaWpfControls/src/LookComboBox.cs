using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	//--------------------------------------------------------------
	/// <summary>
	/// Helper class to ensure the display of item in the ComboBoxItem has the chosen format in LookComboBox.
	/// </summary>
	public class LookComboBoxItemTemplateSelector : DataTemplateSelector
	{
		//----------------------------------
		public DataTemplate SelectionBoxItemTemplate { get; set; }
		public DataTemplate NormalItemTemplate { get; set; }
		//----------------------------------
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// A container with no ComboBoxItem ancestor is the selection box of the closed combo,
			// so it gets the selection template.
			var comboBoxItem = container.FindParent<ComboBoxItem>();
			if (comboBoxItem == null)
				return SelectionBoxItemTemplate;

			return NormalItemTemplate;
		}
	}

	//--------------------------------------------------------------
	[TemplatePart(Name = "ContentPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "Popup", Type = typeof(Popup))]
	[TemplatePart(Name = "ContentPresenterBorder", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "DropDownToggle", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "PART_EditableTextBox", Type = typeof(TextBox))]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "FocusedDropDown", GroupName = "FocusStates")]
	public class LookComboBox : ComboBox
	{
		//----------------------------------
		private TextBox m_TextBox;
		private ToggleButton m_Button;
		private Popup m_Popup;
		/// <summary>
		/// Selection saved while PreserveTextBoxSelection is true. A length of -1 means the whole
		/// text was selected.
		/// </summary>
		private int m_PreservedTextBoxSelectionStart;
		private int m_PreservedTextBoxSelectionLength;
		//----------------------------------
		public LookComboBox()
		{
			DefaultStyleKey = typeof(ComboBox);
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
			SelectionChanged += OnSelectionChanged;
			DropDownOpened += OnDropDownOpened;
			DropDownClosed += OnDropDownClosed;
		}
		//----------------------------------
		public static readonly DependencyProperty BindableIsKeyboardFocusWithinProperty = DependencyProperty.Register("BindableIsKeyboardFocusWithin", typeof(bool), typeof(LookComboBox), new PropertyMetadata(false));
		public bool BindableIsKeyboardFocusWithin
		{
			get { return (bool)GetValue(BindableIsKeyboardFocusWithinProperty); }
			set { SetValue(BindableIsKeyboardFocusWithinProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty IsFieldExitRequiredProperty = DependencyProperty.Register("IsFieldExitRequired", typeof(bool), typeof(LookComboBox), new PropertyMetadata(false));
		public bool IsFieldExitRequired
		{
			get { return (bool)GetValue(IsFieldExitRequiredProperty); }
			set { SetValue(IsFieldExitRequiredProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty PreserveTextBoxSelectionProperty = DependencyProperty.Register("PreserveTextBoxSelection", typeof(bool), typeof(LookComboBox), new PropertyMetadata(false, OnPreserveTextBoxSelectionPropertyChanged));
		public bool PreserveTextBoxSelection
		{
			get { return (bool)GetValue(PreserveTextBoxSelectionProperty); }
			set { SetValue(PreserveTextBoxSelectionProperty, value); }
		}
		//----------------------------------
		private static void OnPreserveTextBoxSelectionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// Setting the property to true records the current selection. Setting it back to false
			// restores that selection. Nothing happens without a text box or without keyboard
			// focus.
			if (sender is LookComboBox c)
			{
				if (c.m_TextBox != null)
				{
					// If the field does not have focus there is no preservation
					if (!c.IsKeyboardFocusWithin)
						return;

					// When the preservation is set, record the selection of the TextBox
					if ((bool)args.NewValue == true)
					{
						c.m_PreservedTextBoxSelectionStart = c.m_TextBox.SelectionStart;
						c.m_PreservedTextBoxSelectionLength = c.m_TextBox.SelectionLength;

						// When the selection equals the entire Text, flag for preserving SelectAll()
						if (c.m_PreservedTextBoxSelectionStart == 0 && c.m_PreservedTextBoxSelectionLength == c.Text.Length)
							c.m_PreservedTextBoxSelectionLength = -1;
					}
					else
					{
						// Restoring uses the recorded -1 flag to call SelectAll, so a full
						// selection still covers the whole text even if the text length has
						// changed meanwhile.
						c.m_TextBox.SelectionStart = c.m_PreservedTextBoxSelectionStart;

						// When SelectAll is flagged, preserve the SelectAll
						if (c.m_PreservedTextBoxSelectionLength < 0)
							c.m_TextBox.SelectAll();
						else
							c.m_TextBox.SelectionLength = c.m_PreservedTextBoxSelectionLength;
					}
				}
			}
		}
		//----------------------------------
		public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand ChangeCommand
		{
			get { return (ICommand)GetValue(ChangeCommandProperty); }
			set { SetValue(ChangeCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand ClickCommand
		{
			get { return (ICommand)GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand DblClickCommand
		{
			get { return (ICommand)GetValue(DblClickCommandProperty); }
			set { SetValue(DblClickCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty DropDownCommandProperty = DependencyProperty.Register("DropDownCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand DropDownCommand
		{
			get { return (ICommand)GetValue(DropDownCommandProperty); }
			set { SetValue(DropDownCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand GotFocusCommand
		{
			get { return (ICommand)GetValue(GotFocusCommandProperty); }
			set { SetValue(GotFocusCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand LostFocusCommand
		{
			get { return (ICommand)GetValue(LostFocusCommandProperty); }
			set { SetValue(LostFocusCommandProperty, value); }
		}
		//----------------------------------
		public static readonly DependencyProperty ItemSelectedCommandProperty = DependencyProperty.Register("ItemSelectedCommand", typeof(ICommand), typeof(LookComboBox), new UIPropertyMetadata(null));
		public ICommand ItemSelectedCommand
		{
			get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
			set { SetValue(ItemSelectedCommandProperty, value); }
		}
		//----------------------------------
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Missing parts leave these fields null; every later use checks for null.
			m_Button = GetTemplateChild("PART_Button") as ToggleButton;

			m_TextBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
			if (m_TextBox != null)
			{
				m_TextBox.TextChanged += OnTextChanged;

				// set focus on the newly-generated child if it should have focus
				if (IsFocused)
					Keyboard.Focus(m_TextBox);
			}
			m_Popup = GetTemplateChild("PART_Popup") as Popup;
			// The custom placement is used only under the Material skin; other skins keep the
			// default popup placement.
			if (m_Popup != null && SkinHelper.IsMaterial)
				m_Popup.CustomPopupPlacementCallback = CustomPopupPlacementCallback;
		}
		/// <summary>
		/// Empty override, so the base ItemsControl handling of item changes does not run.
		/// </summary>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
		}
		//----------------------------------
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			// The press is recorded here so that HandleMouseUp can decide whether the matching
			// release should be ignored.
			EventHelper.HandleMouseDown(e);
		}
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);
			if (EventHelper.IsEventFrom(this, e))
			{
				// Is the control supposed to ignore the Click event because of a certain reason?
				if (EventHelper.HandleMouseUp(e))
					return;

				// In case of editable we need to ignore Click event only if the user clicks on the arrow down button (because it has already got proper event)
				if (IsEditable && m_Button != null && m_Button.IsAncestorOf((DependencyObject)e.OriginalSource))
					return;

				EventHelper.TriggerEventCommand(this, ClickCommand);
			}
		}
		protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDoubleClick(e);
			if (EventHelper.IsEventFrom(this, e))
					EventHelper.TriggerEventCommand(this, DblClickCommand);
		}
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// We prevent base behavior for PageUp and PageDown because it changes the selected item of the combobox (OnKeyDown does the same but we don't want to change the VS behavior). We need to change it to make the dropdown work in cards.
			// On the other hand, we don't prevent the F4 to open the dropdown of the ComboBox
			if (e.Key == Key.F4)
				return;

			InputHelper.OnPreviewPageUpPageDown(this, e);
			base.OnPreviewKeyDown(e);
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// F4 is kept away from the base key handling.
			if (e.Key == Key.F4)
				return;

			base.OnKeyDown(e);
		}
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			// Only editable combos have a textbox inside, read only ones does not have textbox and they don't handle it
			// Clear the text to ensure the proper behavior when the ComboBox is focused, the key is pressed and the ComboBox drops down showing more items with PartialMatch
			InputHelper.OnPreviewTextInput(m_TextBox);
			base.OnPreviewTextInput(e);
		}
		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Full focus reset because the field is going to be reactivated by currentcellactivating command coming from the backend
			if (EventHelper.IgnoreFocusEvents)
				return;

			// Mirrors the focus state into a bindable property, because IsKeyboardFocusWithin
			// itself is read-only.
			BindableIsKeyboardFocusWithin = (bool)e.NewValue;
			if ((bool)e.NewValue)
			{
				// Select all only for keyboard focus. When a mouse button is down the click places
				// the caret itself.
				if (Mouse.LeftButton != MouseButtonState.Pressed && Mouse.RightButton != MouseButtonState.Pressed)
					m_TextBox?.SelectAll();

				EventHelper.TriggerEventCommand(this, GotFocusCommand);
			}
			else
				EventHelper.TriggerEventCommand(this, LostFocusCommand);
		}
		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Prevent initialization events because they are not valid commands
			if (!IsLoaded)
				return;

			// For readonly comboboxes
			if (EventHelper.IsEventFrom(this, e) && e.AddedItems.Count > 0 && !IsEditable)
				EventHelper.TriggerEventCommand(this, ChangeCommand);
		}
		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Prevent initialization events because they are not valid commands
			if (!IsLoaded)
				return;

			// For editable comboboxes
			if (EventHelper.IsEventFrom(this, e))
				EventHelper.TriggerEventCommand(this, ChangeCommand);

			// In cell, automatic exit field changes the field for editable comboboxes
			if (IsFieldExitRequired)
				return;

			InputHelper.AutoTabTextBox(m_TextBox);
		}
		private void OnDropDownOpened(object sender, System.EventArgs e)
		{
			// Opening the drop-down pulls focus into the combo first, so focus commands run before
			// DropDownCommand.
			if (!IsKeyboardFocusWithin)
				Keyboard.Focus(this);

			EventHelper.TriggerEventCommand(this, DropDownCommand);
		}
		private void OnDropDownClosed(object sender, System.EventArgs e)
		{
			// ItemSelected (3850) is called only when the closing of the dropdown is not triggered by the user from the client
			// Filter the Esc key to prevent call the event if the user closes the popup pressing Esc
			if (m_Button?.IsPressed == true)
				return;

			if (Keyboard.IsKeyDown(Key.Escape))
				return;

			// It happens when the user closes the popup pressing ENTER (we don't want the event because we have cancelled changes)
			if (SelectedIndex < 0)
				return;

			EventHelper.TriggerEventCommand(this, ItemSelectedCommand);
		}
		private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
		{
			// Set up initial position dropping down below the target
			var toButton = new CustomPopupPlacement(new Point(0, targetSize.Height), PopupPrimaryAxis.Vertical);

			// Set up an alternative position popping up above the target with the popup's bottom corner at the target's top corner
			var borderMargin = Math.Abs(m_Popup.Margin.Bottom) * 2;
			var toContentPresenter = new CustomPopupPlacement(new Point(0, -popupSize.Height + borderMargin), PopupPrimaryAxis.Vertical);

			// Return an array with available positions in order of preference
			return new CustomPopupPlacement[] { toButton, toContentPresenter };
		}
	}
}
