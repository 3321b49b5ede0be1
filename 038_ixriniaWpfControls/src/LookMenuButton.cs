/*
 * A templated button that mirrors its focus and mouse-hover changes into visual states and reports
 * each of them, plus clicks, to a MenuButtonViewModel found in its DataContext. The constructor
 * wires the handlers, and OnApplyTemplate looks up the PART_TextBlock element exposed by
 * TextBlockElement. When the DataContext is not a MenuButtonViewModel, the visual states still
 * change but nothing is reported. The left-button press is handled here rather than left to
 * default routing: the button captures the mouse and sets IsPressed itself.
 */
namespace ixrinia.WpfControls
{
	[System.Windows.TemplatePart(Name = "PART_TextBlock", Type = typeof(LookTextBlock))]
	[System.Windows.TemplatePart(Name = "FocusVisualElement", Type = typeof(System.Windows.Shapes.Rectangle))]
	[System.Windows.TemplatePart(Name = "DisabledVisualElement", Type = typeof(System.Windows.Shapes.Rectangle))]
	[System.Windows.TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[System.Windows.TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[System.Windows.TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
	[System.Windows.TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	public class LookMenuButton : System.Windows.Controls.Primitives.ButtonBase
	{
		static LookMenuButton()
		{
			// Registered in the static constructor with a default of false, so a press moves focus
			// only when a host opts in.
			TakeFocusOnClickProperty = System.Windows.DependencyProperty.Register("TakeFocusOnClick",
				typeof(bool), typeof(LookMenuButton), new System.Windows.PropertyMetadata(false));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(LookMenuButton), new System.Windows.FrameworkPropertyMetadata(typeof(LookMenuButton)));
		}
		
		#region Public Properties
		/// <summary>
		/// Null until OnApplyTemplate has run, and also null when the template has no
		/// PART_TextBlock.
		/// </summary>
		public LookTextBlock TextBlockElement
		{
			get { return m_TextBlock; }
		}

		/// <summary>
		/// Identifies the TakeFocusOnClick dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty TakeFocusOnClickProperty;

        /// <summary>
        /// Gets or sets a value indicating if the button will take focus when clicked.
        /// </summary>
        public bool TakeFocusOnClick
        {
            get { return (bool)GetValue(TakeFocusOnClickProperty); }
            set { SetValue(TakeFocusOnClickProperty, value); }
        }
        #endregion // Public Properties

		#region Public Methods
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			m_TextBlock = (LookTextBlock)GetTemplateChild("PART_TextBlock");
		}
		#endregion // Public Methods

		#region Construction
		public LookMenuButton()
		{
			DefaultStyleKey = typeof(LookMenuButton);

			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
			Click += OnClick;
			MouseEnter += OnMouseEnter;
			MouseLeave += OnMouseLeave;
			PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
		}
		#endregion // Construction

		#region Event Handling
		private void OnIsKeyboardFocusWithinChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			MenuButtonViewModel button = DataContext as MenuButtonViewModel;
			// e.NewValue is true when focus enters the button or any element inside it, and false
			// when focus leaves them all.
			if ( (bool)e.NewValue )
			{
				System.Windows.VisualStateManager.GoToState(this, "Focused", true);
				if ( button != null )
				{
					button.FireOnGotFocus();
				}
			}
			else
			{
				System.Windows.VisualStateManager.GoToState(this, "Unfocused", true);
				button?.FireOnLostFocus();
			}
		}

		private void OnClick(object sender, System.Windows.RoutedEventArgs e)
		{
			MenuButtonViewModel button = DataContext as MenuButtonViewModel;
			// A view model without a Field makes the click a no-op.
			if ( (button != null) && (button.Field != null) )
			{
				button.Field.Click();
			}
		}

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// Return is swallowed here and never reaches ButtonBase's key handling; every other
			// key does.
			if ( e.Key == System.Windows.Input.Key.Return )
			{
				return;
			}
			base.OnKeyDown(e);
		}

		private void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Set before anything else, so the paired bubbling mouse-down arrives already handled.
			e.Handled = true;

			if ( TakeFocusOnClick )
			{
				// Without TakeFocusOnClick, focus stays wherever it was before the press.
				Focus();
			}

			if ( e.ButtonState == System.Windows.Input.MouseButtonState.Pressed )
			{
				CaptureMouse();

				if ( IsMouseCaptured )
				{
					if ( e.ButtonState == System.Windows.Input.MouseButtonState.Pressed )
					{
						if ( !IsPressed )
						{
							// IsPressed is set only once while the mouse stays captured, so a
							// repeated press does not reset it.
							IsPressed = true;
							e.Handled = true;
						}
					}
					else
					{
						ReleaseMouseCapture();
					}
				}
			}
		}

		private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The Hand cursor and the MouseOver state set here are undone by OnMouseLeave, which
			// restores Arrow and Normal.
			Cursor = System.Windows.Input.Cursors.Hand;
			System.Windows.VisualStateManager.GoToState(this, "MouseOver", true);

			MenuButtonViewModel button = DataContext as MenuButtonViewModel;
            button?.FireOnMouseEnter();
		}

		private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Cursor = System.Windows.Input.Cursors.Arrow;
			System.Windows.VisualStateManager.GoToState(this, "Normal", true);

			MenuButtonViewModel button = DataContext as MenuButtonViewModel;
            button?.FireOnMouseExit();
		}
		#endregion // Event Handling

		#region Members
		private LookTextBlock m_TextBlock;
		#endregion // Members
	}
}
