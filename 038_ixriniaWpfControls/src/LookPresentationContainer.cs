using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls.Controls;

namespace ixrinia.WpfControls
{
	[TemplatePart(Name = "PART_Form", Type = typeof(LookForm))]
	[TemplatePart(Name = "PART_KeyBar", Type = typeof(LookFunctionKeyBar))]
	[TemplatePart(Name = "PART_ScaleGrid", Type = typeof(Grid))]
	[TemplatePart(Name = "PART_ScaleTransform", Type = typeof(ScaleTransform))]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	public class LookPresentationContainer : Control, ITabBoundry
	{
		public LookPresentationContainer()
		{
			DefaultStyleKey = typeof(LookPresentationContainer);
			Loaded += OnLoaded;

			MouseEnter += OnMouseEnter;
			MouseLeave += OnMouseLeave;
		}

		#region Dependency Properties

		public static readonly DependencyProperty FormProperty =
			DependencyProperty.Register("Form", typeof(LookForm), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata((LookForm)null, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

		/// <summary>
		/// Gets or sets the Form to use in this LookPresentationContainer.
		/// </summary>
		public LookForm Form
		{
			get => (LookForm)GetValue(FormProperty);
			set => SetValue(FormProperty, value);
		}

		public static readonly DependencyProperty FunctionKeyBarVisibilityProperty =
			DependencyProperty.Register("FunctionKeyBarVisibility", typeof(Visibility), typeof(LookPresentationContainer));

		/// <summary>
		/// Gets or sets the visibility of the function key bar in this LookPresentationContainer.
		/// </summary>
		public Visibility FunctionKeyBarVisibility
		{
			get => (Visibility)GetValue(FunctionKeyBarVisibilityProperty);
			set => SetValue(FunctionKeyBarVisibilityProperty, value);
		}

		public static readonly DependencyProperty DisplayFormProperty =
			DependencyProperty.Register("DisplayForm", typeof(FormViewModel), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata((FormViewModel)null, FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnDisplayFormChanged)
			);

		public FormViewModel DisplayForm
		{
			get => (FormViewModel)GetValue(DisplayFormProperty);
			set => SetValue(DisplayFormProperty, value);
		}

		private static void OnDisplayFormChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			if (sender is LookPresentationContainer container)
			{
				// Loaded priority runs once layout and render work for the new form is done, so
				// rendering is timed as finished there; the Input job below runs later still.
				container.Dispatcher?.InvokeAsync(() => { PerformanceHelper.FinishedRendering(); }, DispatcherPriority.Loaded);
				container.Dispatcher?.InvokeAsync(() =>
				{
					// Focus goes to the form itself only when there is no active control, so a
					// focus set by OnActiveControlChanged is not overridden.
					if (container.ActiveControl == null)
					{
						FocusHelper.GiveFocusIfActive(container.Form);
					}

					PerformanceHelper.InputReady();

				}, DispatcherPriority.Input);
			}
		}

		public static readonly DependencyProperty KeyBarProperty =
			DependencyProperty.Register("KeyBar", typeof(LookFunctionKeyBar), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata((LookFunctionKeyBar)null, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
			);

		/// <summary>
		/// Gets or sets the Key Bar to use in this LookPresentationContainer.
		/// </summary>
		public LookFunctionKeyBar KeyBar
		{
			get => (LookFunctionKeyBar)GetValue(KeyBarProperty);
			set => SetValue(KeyBarProperty, value);
		}

		public static readonly DependencyProperty ScalingTypeProperty =
			DependencyProperty.Register("ScalingType", typeof(DisplayScalingType), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(DisplayScalingType.FixedPercentage, FrameworkPropertyMetadataOptions.AffectsArrange, OnScalingTypeChanged));

		private static void OnScalingTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (dependencyObject is LookPresentationContainer lookPresentationContainer && lookPresentationContainer.Form != null)
			{
				lookPresentationContainer.ApplyScalingType((DisplayScalingType)args.NewValue);
			}
		}

		/// <summary>
		/// Gets or sets the scaling type to use in this LookPresentationContainer.
		/// </summary>
		public DisplayScalingType ScalingType
		{
			get => (DisplayScalingType)GetValue(ScalingTypeProperty);
			set => SetValue(ScalingTypeProperty, value);
		}

		public static readonly DependencyProperty ScalingPercentageProperty =
			DependencyProperty.Register("ScalingPercentage", typeof(int), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(100, FrameworkPropertyMetadataOptions.AffectsArrange));

		public int ScalingPercentage
		{
			get => (int)GetValue(ScalingPercentageProperty);
			set => SetValue(ScalingPercentageProperty, value);
		}

		public static readonly DependencyProperty ScaleRatioProperty =
			DependencyProperty.Register("ScaleRatio", typeof(Size), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(new Size(1, 1), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
			);

		/// <summary>
		/// Gets the scale ratio for the control.
		/// </summary>
		public Size ScaleRatio
		{
			get => (Size)GetValue(ScaleRatioProperty);
			set => SetValue(ScaleRatioProperty, value);
		}

		public static readonly DependencyProperty PopupScaleRatioProperty =
			DependencyProperty.Register("PopupScaleRatio", typeof(Size), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(new Size(1, 1), FrameworkPropertyMetadataOptions.AffectsArrange));

		public Size PopupScaleRatio
		{
			get => (Size)GetValue(PopupScaleRatioProperty);
			set => SetValue(PopupScaleRatioProperty, value);
		}

		public static readonly DependencyProperty FormWidthProperty =
			DependencyProperty.Register("FormWidth", typeof(int), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsArrange)
			);

		public int FormWidth
		{
			get => (int)GetValue(FormWidthProperty);
			set => SetValue(FormWidthProperty, value);
		}

		public static readonly DependencyProperty FormHeightProperty =
			DependencyProperty.Register("FormHeight", typeof(int), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsArrange)
			);

		public int FormHeight
		{
			get => (int)GetValue(FormHeightProperty);
			set => SetValue(FormHeightProperty, value);
		}

		public static readonly DependencyProperty MaintainAspectRatioProperty =
			DependencyProperty.Register("MaintainAspectRatio", typeof(bool), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange)
			);

		public bool MaintainAspectRatio
		{
			get => (bool)GetValue(MaintainAspectRatioProperty);
			set => SetValue(MaintainAspectRatioProperty, value);
		}

		public static readonly DependencyProperty ActiveControlProperty =
			DependencyProperty.Register("ActiveControl", typeof(ControlViewModelBase), typeof(LookPresentationContainer),
				new FrameworkPropertyMetadata((ControlViewModelBase)null, FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnActiveControlChanged)
			);

		/// <summary>
		/// Gets or sets the active control in this LookPresentationContainer.
		/// </summary>
		public ControlViewModelBase ActiveControl
		{
			get => (ControlViewModelBase)GetValue(ActiveControlProperty);
			set => SetValue(ActiveControlProperty, value);
		}

		private static void OnActiveControlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			if (sender is LookPresentationContainer container)
			{
				container.FocusActiveControl(args.NewValue as ControlViewModelBase, container);
			}
		}

		private void FocusActiveControl(ControlViewModelBase controlViewModel, LookPresentationContainer presentationContainer = null)
		{
			// A disabled container cannot take focus; OnIsEnabledChanged calls this again once the
			// container is enabled.
			if (!IsEnabled) return;

			// Deferred to Input priority so the visual tree for the new active control exists
			// before a focus element is looked up.
			Dispatcher?.InvokeAsync(() =>
			{
				//Panic-stop fallback in case the controlViewModel that's passed in isn't really the active one.
				var activeFormVm = presentationContainer?.Form?.DataContext as FormViewModel;
				// The form's own ActiveControl wins over the value passed in, so a stale change
				// notification cannot move focus to a control that is no longer active.
				if (activeFormVm != null)
				{
					controlViewModel = activeFormVm.ActiveControl;
				}

				if (controlViewModel == null)
				{
					// Clearing ActiveElement keeps it from pointing at an element that is no
					// longer active.
					SetCurrentValue(ActiveElementProperty, null);
					return;
				}

				// A form view model is focused through its form, never through the control lookup
				// in the else branch.
				if (Form != null && controlViewModel is FormViewModel formViewModel )
				{
					if (controlViewModel == Form.DataContext)
					{
						FocusHelper.GiveFocusIfActive(Form);
						SetCurrentValue(ActiveElementProperty, Form);
						return;
					}

					// If not this presentation's parent form, then look for the form placeholder of the given viewmodel.
					// This allows popup forms to be closed when this (a modal parent) form has focus.
					var placeholder = VisualHelper.FindVisualChild<LookContentPlaceholder>(Form);
					// Only the first placeholder found in the visual tree is checked; a form in
					// any other placeholder is not focused here.
					if (placeholder?.Form != null && placeholder.Form.DataContext == controlViewModel)
					{
						FocusHelper.GiveFocusIfActive(placeholder.Form);
						SetCurrentValue(ActiveElementProperty, placeholder.Form);
						return;
					}
				}
				else
				{
					var controlElement = controlViewModel.Control;

					// Control element can be a TabItem when being controlled by it's parent LookTabControl.
					if (Keyboard.FocusedElement is TabItem tabItem && tabItem.DataContext == controlViewModel)
					{
						controlElement = tabItem;
					}

					// Focus is only moved when it is not already inside the control, so the caret
					// or selection inside it is not reset.
					if (controlElement is { IsKeyboardFocusWithin: false })
					{
						// Without a Form there is no focus element to look up, so focus stays where it is.
						var newFocusElement = Form?.FindFocusElement(controlViewModel.Control);
						if (newFocusElement != null)
						{
							FocusHelper.GiveFocusIfActive(newFocusElement);
							SetCurrentValue(ActiveElementProperty, newFocusElement);
						}
					}
				}
			}, DispatcherPriority.Input);
		}

		public static readonly DependencyProperty ActiveElementProperty =
			DependencyProperty.Register("ActiveElement", typeof(UIElement), typeof(LookPresentationContainer), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets or sets the active element in this LookPresentationContainer.
		/// </summary>
		public UIElement ActiveElement
		{
			get => (UIElement)GetValue(ActiveElementProperty);
			set => SetValue(ActiveElementProperty, value);
		}

		#endregion

		#region Members

		Grid m_ScaleGrid;
		ScaleTransform m_ScaleTransform;

		/// <summary>
		/// Keeps Loaded, which fires again after every re-parent, from refocusing more than once.
		/// </summary>
		bool m_Initialised = false;

		#endregion

		#region Methods

		/// <summary>
		/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template's form is written into the Form property, so any Form value set before
			// the template is applied is replaced.
			Form = (LookForm)GetTemplateChild("PART_Form");
			if (Form != null)
			{
				// Alignment depends on Form, so it can only be applied once the template part is
				// found; OnScalingTypeChanged skips it for the same reason.
				ApplyScalingType(ScalingType);
			}

			KeyBar = (LookFunctionKeyBar)GetTemplateChild("PART_KeyBar");

			m_ScaleGrid = (Grid)GetTemplateChild("PART_ScaleGrid");
			m_ScaleTransform = (ScaleTransform)GetTemplateChild("PART_ScaleTransform");
		}

		/// <summary>
		/// Raises the System.Windows.FrameworkElement.Initialized event. This method is
		/// invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set
		/// to true internally.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that
		/// contains the event data.</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			Loaded += (sender, args) =>
			{
				// The handler is attached on Loaded and removed on Unloaded so the static property
				// descriptor does not keep an unloaded container alive.
				DependencyPropertyDescriptor.FromProperty(IsEnabledProperty, typeof(Control))
					.AddValueChanged(this, OnIsEnabledChanged);
			};

			Unloaded += (sender, args) =>
			{
				DependencyPropertyDescriptor.FromProperty(IsEnabledProperty, typeof(Control))
					.RemoveValueChanged(this, OnIsEnabledChanged);
			};

			IsVisibleChanged += (sender, args) =>
			{
				if (IsVisible)
				{
					FocusActiveControl(ActiveControl);
				}
			};
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// Scaling reads the scale grid's ActualWidth and ActualHeight, which are valid only
			// after the base arrange.
			var result = base.ArrangeOverride(arrangeBounds);

			// Set the scale ratio that children may want.
			ScaleContent();

			// Now that we have a size, call to adjust any control that needs to know.
			SizeWindowedControls();
			return result;
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region Event Handling

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (!m_Initialised)
			{
				m_Initialised = true;
				FocusActiveControl(ActiveControl);
			}
		}

		private void OnMouseEnter(object sender, MouseEventArgs e)
		{
			// A template without a MouseOver state ignores this call.
			VisualStateManager.GoToState(this, "MouseOver", true);
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			VisualStateManager.GoToState(this, "Normal", true);
		}

		#endregion

		#region Private Methods

		private void ApplyScalingType(DisplayScalingType displayScaling)
		{
			// A fixed percentage can leave the form smaller or larger than the window, so it is
			// pinned left; the fitted modes center it.
			if (displayScaling == DisplayScalingType.FixedPercentage)
			{
				Form.HorizontalAlignment = HorizontalAlignment.Left;
			}
			else
			{
				Form.HorizontalAlignment = HorizontalAlignment.Center;
			}
		}

		private void ScaleContent()
		{
			// The -1 defaults mean no design size is known yet, and ScaleRatio keeps its last
			// value.
			if (FormWidth < 0 || FormHeight < 0)
				return;

			if (m_ScaleGrid == null)
				return;

			double scaleX = 1;
			double scaleY = 1;

			Size formSize;

			// A popup is limited to 80% of the screen work area. For example, a 1920-wide work
			// area and a 1000-wide form give 0.8*1920/1000 = 1.536, so a requested 2.0 width ratio
			// becomes 1.536.
			if (GetBindingExpression(PopupScaleRatioProperty) != null)
			{
				// Let through only if binding expression is set
				var index = 0.8 * SystemParameters.WorkArea.Width / FormWidth;
				var column = 0.8 * SystemParameters.WorkArea.Height / FormHeight;

				ScaleRatio = new Size(
					Math.Min(PopupScaleRatio.Width, index), Math.Min(PopupScaleRatio.Height, column)
						) ;
					return;
			}

			formSize = new Size(FormWidth, FormHeight);

			switch (ScalingType)
			{
				case DisplayScalingType.Auto:
					// Compute the Horizontal and Vertical Scales
					scaleX = m_ScaleGrid.ActualWidth / formSize.Width;
					scaleY = m_ScaleGrid.ActualHeight / formSize.Height;

					// Maintain aspect ratio flag set?
					if (MaintainAspectRatio)
					{
						// Which one is the minimum?
						if (scaleX > scaleY)
						{
							scaleX = scaleY;
						}
						else
						{
							scaleY = scaleX;
						}
					}
					break;

				case DisplayScalingType.Window:
				{
					var actualSize = new Size(m_ScaleGrid.ActualWidth, m_ScaleGrid.ActualHeight);
					double useScale = 0.0;

					// try to fit the height and width
					var calculatedHeight = formSize.Height * actualSize.Width / formSize.Width;
					var calculatedWidth = formSize.Width * actualSize.Height / formSize.Height;

					// allow for rounding errors
					if (Math.Abs(calculatedHeight - actualSize.Height) < 0.5 && Math.Abs(calculatedWidth - actualSize.Width) < 0.5)
					{
						// Yes...it fits the grid
						useScale = 1.0;
					}
					else if (calculatedHeight < actualSize.Height)
					{
						useScale = actualSize.Width / formSize.Width;
					}
					else
					{
						useScale = actualSize.Height / formSize.Height;
					}

					scaleX = scaleY = useScale;
					break;
				}
				case DisplayScalingType.FixedPercentage:
					// Format scaling factor
					scaleX = ScalingPercentage / (double)100;
					scaleY = scaleX;
					break;

				// Any other scaling type falls back to the fixed percentage.
				default:
					// Format scaling factor
					scaleX = ScalingPercentage / (double)100;
					scaleY = scaleX;
					break;
			}

			// Apply any calculated scaling factor
			ScaleRatio = new Size(scaleX, scaleY);
		}

		/// <summary>
		/// Give any child controls that need to know, the size we chose to fit the screen with.  This is specifically for
		/// complex controls filled with absolute items that can't flow after we scale them up or down.
		/// </summary>
		private void SizeWindowedControls()
		{
			// Only direct children of the client canvas are visited; windowed controls nested
			// deeper are not adjusted.
			var canvasChildren = Form?.Client?.m_Canvas?.Children;
			if (canvasChildren != null)
			{
				foreach (var child in canvasChildren)
				{
					var childDataContext = child as IWindowedControl;
					childDataContext?.AdjustSize();
				}
			}
		}

		private void OnIsEnabledChanged(object sender, EventArgs args)
		{
			if (IsEnabled)
			{
				FocusActiveControl(ActiveControl);
			}
		}

		#endregion
	}
}
