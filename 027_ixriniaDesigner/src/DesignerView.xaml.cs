using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;
using Orientation = System.Windows.Controls.Orientation;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for DesignerView.xaml
	/// </summary>
	public partial class DesignerView : UserControl
	{
		/// <summary>
		/// Overlay stacking from bottom to top: form selection 1, ruler guides 2, selection
		/// previews 3, smart guides 4, selections 5, group selection 6, in-place text box 7.
		/// Constants may refer to SelectionZIndex declared below them because constant values do
		/// not depend on declaration order.
		/// </summary>
		public const int FormSelectionZIndex = 1;
		public const int RulerGuideZIndex = FormSelectionZIndex + 1;
		public const int SelectionPreviewZIndex = SelectionZIndex - 2;
		public const int SmartGuideZIndex = SelectionZIndex - 1;
		public const int SelectionZIndex = 5;
		public const int GroupSelectionZIndex = SelectionZIndex + 1;
		public const int InPlaceEditingZIndex = GroupSelectionZIndex + 1;
		/// <summary>
		/// When inserting, lasso drags no larger than this in both directions are treated as a
		/// click.
		/// </summary>
		public const int MinLassoMovement = 2;

		#region Commands

		/// <summary>
		/// Occurs when the user chooses a control from the picker.
		/// </summary>
		public event RoutedEventHandler PickControl
		{
			add { AddHandler(PickControlEvent, value); }
			remove { RemoveHandler(PickControlEvent, value); }
		}

		/// <summary>
		/// Identifies the PickControl event.
		/// </summary>
		public static readonly RoutedEvent PickControlEvent = EventManager.RegisterRoutedEvent("PickControl", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DesignerView));

		#endregion

		#region Private Members

		#region Selection

		private readonly ObservableCollection<SelectionControl> m_SelectionControls;
		private FormSelectionControl m_FormSelectionControl;
		private GroupSelectionControl m_GroupSelectionControl;
		private readonly List<SmartGuideControl> m_SmartGuideControls;
		private readonly List<RulerGuideControl> m_RulerGuideControls;
		private bool m_IsLoaded;

		#endregion

		#region Lasso

		private bool m_IsHitTestingForDrop;
		private Point m_LassoAnchor;
		private Rectangle m_LassoVisual;
		private ControlViewModelBase m_LassoParent;
		private readonly Dictionary<ControlViewModelBase, Rectangle> m_PreviewVisuals;
		private ControlViewModelBase m_HitTestParent;
		private Point m_DropPoint;

		#endregion

		// Control designer
		private Control m_CapturingControl;
		private ControlDesigner m_CapturingControlDesigner;

		// Keyboard
		private Key m_LastKey = Key.None;
		private int m_LastKeyCount;

		// In-place editing
		private InPlaceEditing m_InPlaceEditing;
		private IField m_InPlaceField;
		private TextBox m_InPlaceTextBox;
		private string m_InPlaceOriginalText;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DesignerView"/> class.
		/// </summary>
		public DesignerView()
		{
			// The commands the view model registers reach its sink (CommandSinkBinding.CommandSink where the view is placed)
			// through these; Undo and Redo reach it through the preview handlers below.
			CommandBindings.AddRange(typeof(DesignerCommands).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => field.GetValue(null)).OfType<ICommand>()
				.Concat(new ICommand[] { ApplicationCommands.Cut, ApplicationCommands.Copy, ApplicationCommands.Paste, ApplicationCommands.SelectAll, ApplicationCommands.Delete })
				.Select(command => new CommandSinkBinding { Command = command }).ToArray());
			InitializeComponent();

			IsHitTestVisible = true;
			m_SelectionControls = new ObservableCollection<SelectionControl>();
			m_SmartGuideControls = new List<SmartGuideControl>();
			m_RulerGuideControls = new List<RulerGuideControl>();
			m_PreviewVisuals = new Dictionary<ControlViewModelBase, Rectangle>();

			DataContextChanged += OnDataContextChanged;
			SizeChanged += OnSizeChanged;
			Loaded += OnLoaded;
			// Unloading removes every selection control from the overlay.
			Unloaded += (sender, args) =>
			{
				RemoveAllSelections();
			};
			// The view listens to its own bubbling PickControl event, so any child that raises it
			// switches the designer into picking mode.
			AddHandler(PickControlEvent, new RoutedEventHandler(OnPickControl));

			// Plug command bindings into global command manager
			CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecuteHandler);
			CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecutedEvent);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a reference to the Designer view model.
		/// </summary>
		/// <value>An instance of Designer view model, or null if no view model has been bound.</value>
		public DesignerViewModel ViewModel
		{
			[DebuggerStepThrough]
			get { return DataContext as DesignerViewModel; }
		}

		private DesignerSettings DesignerSettings
		{
			get { return DesignerSettings.Current; }
		}

		private HintAssistant HintAssistant
		{
			get { return HintAssistant.Current; }
		}

		/// <summary>
		/// The drop parent lives on the view model as ControlCreationParent, so the container found
		/// by the last hit test is also where new controls are created.
		/// </summary>
		private ControlViewModelBase DropParent
		{
			get { return ViewModel.ControlCreationParent; }
			set { ViewModel.ControlCreationParent = value; }
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Provides the behavior for the Arrange pass of layout. Classes can override this method to define their own Arrange pass behavior.
		/// </summary>
		/// <param name="arrangeBounds">The final area within the parent that this obj should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			var size = base.ArrangeOverride(arrangeBounds);

			// HACK: Layout my rulers AFTER the layout pass has completed
			UpdateRulerOffsets();

			return size;
		}

		/// <summary>
		/// Implements hit-testing for the influenced subproperty group.
		/// </summary>
		/// <param name="hitTestParameters">Hit-testing parameters.</param>
		/// <returns>Hit-testing results.</returns>
		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
		{
			// The rulers and the property view are tested before the base implementation.
			if (ViewModel != null)
			{
				// Hit test the rulers and the property view first
				//
				// NOTE: The coordinates returned do not map properly, so I have to do tricky things
				//       here in order to ensure that we actually get the right element.
				if (ViewModel.ShowRulers)
				{
					var point = TranslatePoint(hitTestParameters.HitPoint, HorizontalRuler);
					var result = VisualTreeHelper.HitTest(HorizontalRuler, point);
					if (result != null)
						return result;

					point = TranslatePoint(hitTestParameters.HitPoint, VerticalRuler);
					result = VisualTreeHelper.HitTest(VerticalRuler, point);
					if (result != null)
						return result;
				}

				// A hit anywhere inside the property view reports the PropertyView itself at the
				// original point.
				var tempPoint = TranslatePoint(hitTestParameters.HitPoint, PropertyView);
				var tempResult = VisualTreeHelper.HitTest(PropertyView, tempPoint);
				if (tempResult != null)
					return new PointHitTestResult(PropertyView, hitTestParameters.HitPoint);
			}

			return base.HitTestCore(hitTestParameters);
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			HorizontalRuler.MouseLeftButtonDown += OnRulerMouseLeftButtonDown;
			VerticalRuler.MouseLeftButtonDown += OnRulerMouseLeftButtonDown;

			// Give the designer focus as early as possible
			Keyboard.Focus(this);
		}

		protected override void OnPreviewDrop(DragEventArgs e)
		{
			// OnDrop below never sets Effects, so the drag source gets None back from this view.
			e.Effects = DragDropEffects.None;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			// Check if the dragged item is a record format field
			if (e.Data.GetData("DragDropItemsControl") is RecordFormatFieldViewModel)
			{
				// Marking host database fields handled keeps the base drag-over handling from
				// running for them.
				e.Handled = true;
			}
			else
			{
				base.OnDragOver(e);
			}
		}

		protected override void OnDrop(DragEventArgs e)
		{
			// Check if the dragged item is a record format field
			if (e.Data.GetData("DragDropItemsControl") is RecordFormatFieldViewModel wrapper)
			{
				// When the host database view has no explorer view model, vm is null and nothing
				// is created.
				var vm = HostDatabaseView.DataContext as HostDatabaseExplorerViewModel;

				// Make sure the point is in hit testable range, they like to move around
				m_IsHitTestingForDrop = true;
				// The flag widens the drop-parent filter for this one call only: data grids become
				// valid targets and selected controls are no longer excluded.
				UpdateDropParent(e.GetPosition(OverlayCanvas));
				m_IsHitTestingForDrop = false;

				// Calculate the point where the user dropped the item being dragged, inside the designer canvas
				Control parent = FormContainer.Form.Client;
				if (DropParent.Control != null)
					parent = DropParent.Control;

				// Dropping onto a data grid adds a column to it instead of creating a control.
				var dataGrid = parent.DataContext as DataGridViewModel;
				if (dataGrid != null)
				{
					vm?.CreateOpenAccessDataGridColumn(dataGrid, wrapper);
				}
				else
				{
					// Create a control out of the form, initial size is 0 (until the user drags)
					var dropPoint = e.GetPosition(parent);
					ViewModel.ControlCreationRectangle = new Rect(dropPoint, dropPoint);
					vm?.CreateOpenAccessControl(wrapper);
				}

				e.Handled = true;
			}
			else
			{
				base.OnDrop(e);
			}
		}

		#endregion

		#region Event Handlers

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Stop listening to the previous view model
			var oldViewModel = e.OldValue as DesignerViewModel;
			if (oldViewModel != null)
			{
				oldViewModel.PropertyChanged -= OnDesignerViewModelPropertyChanged;
				oldViewModel.ControlsVisibilityChanged -= OnControlsVisibilityChanged;
				oldViewModel.ControlsLockStateChanged -= OnControlsLockStateChanged;
				((INotifyCollectionChanged)oldViewModel.Selections).CollectionChanged -= OnSelectionsCollectionChanged;
			}

			// Initialize
			Initialize();
		}

		/// <summary>
		/// Registered on the CommandManager in the constructor, so undo and redo are seen in the
		/// preview phase before any focused element handles them. While in-place editing, the text
		/// box keeps its own undo.
		/// </summary>
		private void OnPreviewCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
		{
			// Let in-place editing handle events such as undo and redo
			if (m_InPlaceEditing != null)
				return;

			// Undo and Redo are redirected to the ICommandSink attached through
			// CommandSinkBinding, which reports whether it handled them.
			if (eventArgs.Command == ApplicationCommands.Undo || eventArgs.Command == ApplicationCommands.Redo)
			{
				// Redirect to command sink
				var commandSink = this.GetValue(CommandSinkBinding.CommandSinkProperty) as ICommandSink;
				bool handled;
				eventArgs.CanExecute = commandSink.CanExecuteCommand(eventArgs.Command, eventArgs.Parameter, out handled);
				eventArgs.Handled = handled;
			}
		}

		private void OnPreviewExecutedEvent(object sender, ExecutedRoutedEventArgs eventArgs)
		{
			// Let in-place editing handle events such as undo and redo
			if (m_InPlaceEditing != null)
				return;

			if (eventArgs.Command == ApplicationCommands.Undo || eventArgs.Command == ApplicationCommands.Redo)
			{
				// Redirect to command sink
				ICommandSink commandSink = GetValue(CommandSinkBinding.CommandSinkProperty) as ICommandSink;
				bool handled;
				commandSink.ExecuteCommand(eventArgs.Command, eventArgs.Parameter, out handled);
				eventArgs.Handled = handled;
			}
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The property column may shrink to 50 and grow to half the designer width, e.g. 600
			// when the root grid is 1200 wide.
			RootGrid.ColumnDefinitions[4].MinWidth = 50;
			RootGrid.ColumnDefinitions[4].MaxWidth = RootGrid.ActualWidth / 2;
		}

		private void OnDesignerViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Mode" || e.PropertyName == "FormSelection")
				UpdateFormSelection();

			if (e.PropertyName == "GroupSelection")
				UpdateGroupSelection();

			if (e.PropertyName == "ZoomPercentage")
			{
				CanvasScrollViewer.InvalidateMeasure();
				OverlayCanvas.InvalidateMeasure();

				HorizontalRuler.InvalidateVisual();
				VerticalRuler.InvalidateVisual();

				// The resize is queued at Render priority rather than run now, so the selection
				// controls size themselves after the layout invalidated above has been processed.
				Dispatcher?.InvokeAsync(
					() =>
					{
						m_FormSelectionControl?.SizeToTarget();
						m_GroupSelectionControl?.SizeToTarget();

						foreach (var selectionControl in m_SelectionControls)
						{
							selectionControl.SizeToTarget();
						}
					},
					DispatcherPriority.Render);
			}
		}

		private void OnControlPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Display hint: Editing in-place is possible and preferrable
			if (m_InPlaceTextBox == null)
			{
				if (e.PropertyName == "Text" || e.PropertyName == "Caption")
					HintAssistant.Show("HintDesignerInPlaceEditing");
			}

			// Force the control to redraw if the locking state changed
			if (e.PropertyName == "Locked")
				CreateControlAdorners();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the view is re-added to a tree; panel widths and wiring
			// are applied only the first time.
			if (m_IsLoaded)
				return;

			m_IsLoaded = true;

			TabOrderView.Width = DesignerSettings.TabOrderWidth;
			HostDatabaseView.Width = DesignerSettings.HostDatabaseWidth;
			RootGrid.ColumnDefinitions[4].Width = new GridLength(DesignerSettings.PropertyGridSettings.PropertyGridWidth);

			Initialize();
		}

		private void OnFormChanged(object sender, PropertyChangedEventArgs e)
		{
			// Drop and lasso parents are reset to the display form whenever the form changes. Tab
			// inside the form is then handled by OnPreviewKeyDown through TabSelection.
			DropParent = ViewModel.Presentation.DisplayForm;
			m_LassoParent = ViewModel.Presentation.DisplayForm;

			// Hook all controls in the view mode and listen when they change
			foreach (ControlViewModel controlViewModel in ViewModel.Presentation.DisplayForm.ControlViewModels)
			{
				controlViewModel.PropertyChanged += OnControlPropertyChanged;
			}
			foreach (ControlViewModel controlViewModel in ViewModel.Presentation.FunctionKeyBar.Children)
			{
				controlViewModel.PropertyChanged += OnControlPropertyChanged;
			}

			// Turn tab navigation off since we are implementing the desired behavior
			KeyboardNavigation.SetTabNavigation(FormContainer, KeyboardNavigationMode.None);
		}

		#region Mouse Events

		public bool IgnorePreviewMouseLeftButtonDown { get; set; }

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var lasso = true;

			if (IgnorePreviewMouseLeftButtonDown)
				return;

			// Ignore clicks while designer is being closed and there is no formcontrol
			if (FormContainer == null)
				return;

			// If the control that we are capturing the mouse over handles this event, let it
			if (m_CapturingControlDesigner != null && m_CapturingControlDesigner.OnMouseLeftButtonDown(this, m_CapturingControl, e))
				return;

			// Ignore clicks that are not within the canvas scroll viewer
			if (!Equals(e.OriginalSource, CanvasScrollViewer) &&
			    (CanvasScrollViewer.Content as UIElement).IsAncestorOf(e.OriginalSource) == false)
				return;

			// Ignore clicks within our in-place editing text box
			if (m_InPlaceTextBox != null)
			{
				var hitTestResult1 = VisualTreeHelper.HitTest(m_InPlaceTextBox, e.GetPosition(m_InPlaceTextBox));
				if (hitTestResult1 != null)
					return;
			}

			// Give the designer focus
			Keyboard.Focus(this);

			// Remove all previous preview visuals
			RemoveSelectionPreviews();

			// Pick a control in our form/database and drag the lasso around it
			ControlViewModelBase controlViewModel = null;
			var hitTestResult = VisualTreeHelper.HitTest(OverlayCanvas, e.GetPosition(OverlayCanvas));
			if (hitTestResult == null)
				return;

			// Temporarily ignore any mouse clicks on our move glyph; that's a drag, not a selection
			var singleSelectionControl = hitTestResult.VisualHit as SingleSelectionControl;
			if (singleSelectionControl != null)
			{
				// This must be done first to avoid touching anything.
				if (singleSelectionControl.HitTest == SelectionHitTest.MoveGlyph)
					return;

				if (singleSelectionControl.HitTest == SelectionHitTest.CustomGlyph)
				{
					// This will do nothing if the template doesn't have an event handler registered.
					ViewModel.GetControlDesigner(singleSelectionControl.TargetViewModel).OnCustomGlyphClicked(singleSelectionControl.TargetViewModel);
					return;
				}
			}

			// Temporarily ignore any mouse clicks on our ruler guides; that's a drag, not a selection
			if (hitTestResult.VisualHit is RulerGuideControl)
				return;

			// Allow for extended selection using the Shift key
			bool shiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

			// Allow for extended selection using the Ctrl key
			bool ctrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

			// Using Alt key here...
			bool altKeyDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

			// Remove all selections unless we are holding Shift or Ctrl; the ctrlKeyDown may not be necessary here, as
			// the Ctrl key moves the control, it doesn't extend the selection
			if (shiftKeyDown || ctrlKeyDown)
				lasso = false;

			// Find control on form; stay in insert mode while creating a new control
			if (ViewModel.Mode != DesignerMode.InsertingControl)
			{
				var hits = FindControlsAtPoint(e.GetPosition(OverlayCanvas));
				// With no control under the pointer, the form view model stands in. It has no
				// Control, so its designer is given FormContainer.Form.
				controlViewModel = hits.Count > 0 ? hits[0] : ViewModel.Form;

				// If we are picking a control then close the picker, setting the selected control
				if (ViewModel.Mode == DesignerMode.PickingControl)
				{
					ViewModel.PickControl(controlViewModel);
					e.Handled = true;
					return;
				}

				// Check the special control painter mode
				if (ViewModel.Mode == DesignerMode.ControlPainter)
				{
					// A painter click on the form or on empty space leaves painter mode and
					// carries on as a normal selection click.
					if (hits.Count > 0)
					{
						if (hits[0] is ControlViewModel control)
						{
							ViewModel.PaintControl(control);
							return;
						}
					}

					// Pasting was not possible, revert to normal selection mode
					ViewModel.Mode = DesignerMode.SelectingControls;
				}

				// If the hit is on a control designer, see if the control handles the mouse down event itself
				var hitControl = controlViewModel.Control ?? FormContainer.Form;
				var controlDesigner = ViewModel.GetControlDesigner(controlViewModel);
				if (controlDesigner != null && controlDesigner.OnMouseLeftButtonDown(this, hitControl, e))
					return;

				// Ignore mouse down events unless there is one single click
				if (e.ClickCount > 1)
					return;

				// Alt key down found one control and normally selecting it, so look down tree for another one
				if (altKeyDown)
				{
					SelectionControl selectionControl = null;
					// Hits are walked topmost first. The first hit that is already selected is
					// deselected, and the hit after it becomes the control to select, so each
					// Alt-click steps one level down through overlapping controls. Clearing
					// hitTestResult skips the selection-control checks below.
					foreach (var viewModel in hits)
					{
						if (selectionControl == null)
						{
							// Normal selection, so just find the one that is there
							selectionControl = FindSelection(viewModel);
						}
						else
						{
							// The Alt key was down, so we want to find the last control selected and remove it
							var controlSelection = selectionControl.SelectionViewModel as ControlSelectionViewModel;
							if (controlSelection != null)
							{
								ViewModel.RemoveSelection(controlSelection);
								controlViewModel = viewModel;
								hitTestResult = null;
								break;
							}
						}
					}
				}

				// See if the user is selecting something on the form's selection control and ignore
				var selectionControl2 = hitTestResult?.VisualHit as SelectionControl;
				if (selectionControl2 != null)
				{
					var select = true;
					var controlSelectionControl = selectionControl2 as SingleSelectionControl;
					if (controlSelectionControl != null)
					{
						// When the topmost control differs from this selection's target, the
						// selection is kept only if the click lands on one of its glyphs.
						if (controlViewModel != controlSelectionControl.TargetViewModel)
						{
							// Do not keep the selection when the hit is not on a glyph of the selected control
							if (selectionControl2.HitTest == SelectionHitTest.None ||
							    selectionControl2.HitTest == SelectionHitTest.Control)
							{
								select = false;
							}
						}

						// NOTE: Lasso will be false when using RadioButtons, so test that as well
						if (selectionControl2.CanLasso)
						{
							if (selectionControl2.HitTest == SelectionHitTest.Control)
							{
								// This is needed for RadioGroup, otherwise their children will not be selected
								select = false;
							}
						}
					}

					// In this case the user wants to deselect an already selected control
					if (select && (shiftKeyDown || ctrlKeyDown))
					{
						// With Shift or Ctrl, clicking an already selected control removes it. For
						// a group selection, the clicked control's own selection is looked up
						// first; if it has none, the click continues as a normal selection.
						var ss = selectionControl2;
						if (ss is GroupSelectionControl)
							ss = FindSelection(controlViewModel);

						if (ss == null)
						{
							select = false;
						}
						else
						{
							var controlSelection = ss.SelectionViewModel as ControlSelectionViewModel;
							if (controlSelection != null)
							{
								ViewModel.RemoveSelection(controlSelection);
								e.Handled = true;
								return;
							}
						}
					}

					// Returning here leaves the existing selection control to handle the press as
					// a move or resize.
					if (select)
					{
						// Give the control a chance to move itself when the user changes its position on the designer
						UpdateDropParent(e.GetPosition(OverlayCanvas));
						return;
					}
				}

				// Select the control
				var controlViewModel2 = controlViewModel as ControlViewModel;
				if (controlViewModel2 != null && controlViewModel2.Field != null)
				{
					// The second argument is true when Shift or Ctrl is held.
					ViewModel.AddSelection(controlViewModel2, !lasso);

					// Look for the selection of the control
					selectionControl2 = FindSelection(controlViewModel);
					if (selectionControl2 != null)
					{
						// Make sure selection control is ready to handle mouse down event
						if (!selectionControl2.IsArrangeValid)
							selectionControl2.UpdateLayout();

						// Give the control a chance to move itself when the user changes its position on the designer
						UpdateDropParent(controlViewModel.Parent);

						// If control should have lasso, initiate; otherwise, we continue processing but don't initiate lasso
						if (selectionControl2.CanLasso)
						{
							// Clearing lasso keeps the selection just added from being cleared
							// below. The code below still captures the mouse with this control as
							// m_LassoParent, so dragging from inside it lasso-selects its own
							// children.
							lasso = false;
						}
						else
						{
							// For controls that cannot lasso, the same press is re-raised on their
							// selection control, so a move or resize starts with this click rather
							// than the next. The UpdateLayout above makes sure the selection
							// control is arranged before it hit-tests the press.
							var mouseButtonEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice);
							mouseButtonEvent.RoutedEvent = MouseLeftButtonDownEvent;
							mouseButtonEvent.Source = selectionControl2;
							selectionControl2.RaiseEvent(mouseButtonEvent);
							e.Handled = true;
							return;
						}
					}
				}
			}

			// Cancelled shift/ctrl selection, can be removed when multiple control selection working
			if (lasso)
				ViewModel.RemoveAllSelections();

			// No hits, let user draw a lasso
			UpdateDropParent(e.GetPosition(OverlayCanvas));
			// Only direct children of m_LassoParent can be lasso-selected. In insert mode no hit
			// test ran, so the display form is used.
			m_LassoParent = controlViewModel ?? ViewModel.Presentation.DisplayForm;
			m_LassoAnchor = e.GetPosition(OverlayCanvas);
			// m_LassoVisual stays null until the first captured MouseMove, which is how
			// OnMouseLeftButtonUp tells a drag from a plain click.
			m_LassoVisual = null;
			CaptureMouse();
		}

		private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// If the control that we are capturing the mouse over handles this event, let it
			if (m_CapturingControlDesigner != null && m_CapturingControlDesigner.OnMouseLeftButtonUp(this, m_CapturingControl, e))
				return;

			ControlViewModelBase controlViewModel = null;
			var hits = FindControlsAtPoint(e.GetPosition(OverlayCanvas));
			controlViewModel = hits.Count > 0 ? hits[0] : ViewModel.Form;
			var control = controlViewModel.Control ?? FormContainer.Form;
			// The release is always passed to the designer of the control under the pointer,
			// whatever it returns; the lasso itself ends in OnMouseLeftButtonUp.
			ViewModel.GetControlDesigner(controlViewModel).OnMouseLeftButtonUp(this, control, e);
		}

		/// <summary>
		/// Ends a lasso: in insert mode it creates a control from it, otherwise it selects the
		/// direct children of m_LassoParent that it touches. A press and release without movement
		/// leaves m_LassoVisual null, so nothing is created or selected here. When inserting, the
		/// (int) cast truncates, so a drag of up to 2.99 units in both directions counts as a
		/// click. In that case the control is created from a zero-size rect at the anchor.
		/// </summary>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// If the control that we are capturing the mouse over handles this event, let it
			if (m_CapturingControlDesigner != null && m_CapturingControlDesigner.OnMouseLeftButtonUp(this, m_CapturingControl, e))
				return;

			// We can only be capturing if we have previously handled a MouseLeftButtonDown
			if (m_LassoVisual != null)
			{
				ReleaseMouseCapture();

				// Determine rect of the lasso
				var rect = new Rect((double)m_LassoVisual.GetValue(Canvas.LeftProperty), (double)m_LassoVisual.GetValue(Canvas.TopProperty),
					m_LassoVisual.Width, m_LassoVisual.Height);

				// If we are in insert mode, create a new control and add it as a child to the current drop parent
				if (ViewModel.Mode == DesignerMode.InsertingControl)
				{
					Control parent = FormContainer.Form.Client;
					if (DropParent.Control != null)
						parent = DropParent.Control;

					// The value of 2 is chosen because it's the threshold for when a user wants to do a 'move' instead
					// of a 'size', and all controls have a 1 pixel border at their edge that is clickable; controls are at
					// least 3 pixels in width (1,1;1,1) this will result in a size of 1,1;1,1 to ensure tab strip gets
					// default size (other controls may need to do the same, but there's really no way to know
					if ((int)rect.Width <= MinLassoMovement && (int)rect.Height <= MinLassoMovement)
						rect = new Rect(m_LassoAnchor, new Size(0.0, 0.0));

					// The point, relative to the control canvas, but we have to subtract the margin since that was added
					// in CalculateDropPoint, and the size
					var point = OverlayCanvas.TranslatePoint(rect.TopLeft, parent);
					var point2 = OverlayCanvas.TranslatePoint(rect.BottomRight, parent);
					// Both corners are translated into the parent, which removes the zoom from the
					// size as well: at 200% a lasso of 80 by 40 overlay units becomes 40 by 20 in
					// the parent.
					ViewModel.ControlCreationRectangle = new Rect(point, point2);

					// Complete the add of the control
					ViewModel.AddControl(DropParent);
				}
				else
				{
					// Find all the controls that are in the rect
					var hits = FindControlsInRect(rect, m_LassoParent);
					RemoveSelectionPreviews();
					if (hits.Count > 0)
					{
						// Allow for extended selection using the Shift key
						bool extend = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
									  Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

						// Shift or Ctrl adds the lassoed controls to the existing selection
						// instead of replacing it.
						ViewModel.AddSelections(hits, extend);

						// In this case the user did a normal lasso selection, which means they don't know about the shift
						// key trick for extending the selection, so let them know
						if (!extend)
							HintAssistant.Show("HintDesignerShiftSelect");
					}
				}

				// Remove lasso and clear reference
				OverlayCanvas.Children.Remove(m_LassoVisual);
				m_LassoVisual = null;

				ViewModel.UpdateStatusBarLocation();
			}
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Ignore doubleclicks within the options panel; somehow this is returning true even though the source is
			// child of the panel, so for now force the result since the user can't do anything confusing in there anyway...
			if (TabOrderView.IsAncestorOf(e.OriginalSource) || HostDatabaseView.IsAncestorOf(e.OriginalSource) ||
				PropertyView.IsAncestorOf(e.OriginalSource) || VisualHelper.IsPopup(e.OriginalSource as DependencyObject))
				return;

			// Remove all previous preview visuals
			RemoveSelectionPreviews();

			// Handle doubleclick to begin in-place editing
			BeginInPlaceEditing();
		}

		private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Ignore clicks while designer is being closed and there is no formcontrol
			if (FormContainer == null)
				return;

			// Make sure we're not clicking on a property grid or combobox
			var hitTestResult = VisualTreeHelper.HitTest(PropertyView, e.GetPosition(PropertyView));
			if (hitTestResult != null)
			{
				// Clearing ContextMenu over the property view keeps the designer menu from opening
				// there.
				ContextMenu = null;
				return;
			}

			// Focus this view regardless
			Keyboard.Focus(this);

			// Check to see if right mouse button was clicked on rulers
			if (ViewModel.ShowRulers)
			{
				// A ruler hit is re-raised on the ruler's visual so the ruler handles the right
				// click itself.
				hitTestResult = VisualTreeHelper.HitTest(HorizontalRuler, e.GetPosition(HorizontalRuler));
				if (hitTestResult != null)
				{
					((FrameworkElement) hitTestResult.VisualHit).RaiseEvent(e);
					e.Handled = true;
					return;
				}
				hitTestResult = VisualTreeHelper.HitTest(VerticalRuler, e.GetPosition(VerticalRuler));
				if (hitTestResult != null)
				{
					((FrameworkElement) hitTestResult.VisualHit).RaiseEvent(e);
					e.Handled = true;
					return;
				}
			}

			// Find control on canvas and see if it has a context menu
			var hits = FindControlsAtPoint(e.GetPosition(OverlayCanvas));
			if (hits.Count > 0)
			{
				var controlViewModel = hits[0];
				// The menu is customized for the topmost control under the pointer, or for the
				// form when there is none.
				ViewModel.CustomizeContextMenu(controlViewModel);
			}
			else
			{
				var formViewModel1 = ViewModel.Form;
				ViewModel.CustomizeContextMenu(formViewModel1);
			}

			// Retrieve and change context menu
			var menu = (ContextMenu) this.TryFindResource("designerContextMenu");
			menu.DataContext = ViewModel;
			foreach (var m in ViewModel.ContextMenuItems)
			{
				if (m.CommandBinding != null)
					menu.CommandBindings.Add(m.CommandBinding);
			}

			ContextMenu = menu;
			menu.IsOpen = true;
			e.Handled = true;
		}

		/// <summary>
		/// Cursor is cleared on every move so that OnQueryCursor picks the cursor again.
		/// </summary>
		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (FormContainer != null)
			{
				// Cordinates are expressed relative to drop parent
				UIElement dropParent = FormContainer.Form.Client;
				if (DropParent?.Control != null)
					dropParent = DropParent.Control;
				// MousePosition is relative to the current drop parent, so it is unzoomed and
				// matches the ruler offsets.
				ViewModel.MousePosition = e.GetPosition(dropParent);
			}

			// Controls may not capture any mouse move events while drag lasso is in progress
			var handle = true;
			// A control designer that holds capture during a left-button drag gets no preview
			// outlines.
			if (IsMouseCaptured && m_CapturingControlDesigner != null && e.LeftButton == MouseButtonState.Pressed)
				handle = false;

			var hits = FindControlsAtPoint(e.GetPosition(OverlayCanvas));
			if (hits.Count > 0)
			{
				var controlViewModel = hits[0];

				// Don't highlight controls being designed, or form if lasso is in progress
				var controlDesigner = ViewModel.GetControlDesigner(controlViewModel);
				if (controlDesigner != null && controlDesigner.OnMouseMove(this, controlViewModel.Control, e))
					return;

				// If a control is not returned, this is a field without a host control representation (files, tags,
				// indexes, relations, etc.); if the form was returned, the user didn't mouse over a control
				if (controlViewModel.Control == null || controlViewModel == ViewModel.Form)
					handle = false;

				// Drag handle is found, form resize in progress
				if (m_FormSelectionControl != null && m_FormSelectionControl.Mode.IsSizing)
					handle = false;

				// Find control and see if it already has a selection preview (bug fix)
				foreach (var selectionControl in m_SelectionControls.OfType<SingleSelectionControl>())
				{
					// Do not allow preview if the user has already selected this control
					if (selectionControl.TargetViewModel == controlViewModel)
					{
						handle = false;
						break;
					}
				}

				// If the control is not the drop parent, then set the controlview model equal to the drop parent; we may need to
				// change or tweak this when nested containers are actually supported, but for now we have handled all cases
				if (DropParent != null && controlViewModel.Parent != DropParent && !(DropParent is FormViewModel))
				{
					// This runs after all the checks above and overrides them. When the drop
					// parent is a container other than the form and the pointer is over a control
					// that is not its direct child, the container is outlined instead.
					handle = true;
					controlViewModel = DropParent;
				}

				if (handle)
				{
					// The preview is rebuilt only when the target changes, so moving within one
					// control keeps the same rectangle.
					if (!m_PreviewVisuals.ContainsKey(controlViewModel))
					{
						RemoveSelectionPreviews();
						CreateSelectionPreview(controlViewModel);
					}
				}
				else
				{
					RemoveSelectionPreviews();
				}
			}
			else
			{
				// This is needed when the user mouses around in the empty canvas space
				RemoveSelectionPreviews();
			}

			// Set to default cursor
			Cursor = null;
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// If we are moving the mouse around over a control designer, let it take care of things
			if (m_CapturingControlDesigner != null)
				return;

			// We can only be capturing if we have previously handled a MouseLeftButtonDown
			if (IsMouseCaptured)
			{
				// Create a lasso
				if (m_LassoVisual == null)
				{
					m_LassoVisual = new Rectangle
					{
						Stroke = new SolidColorBrush(Color.FromArgb(255, 105, 161, 191)),
						Fill = new SolidColorBrush(Color.FromArgb(128, 210, 230, 250))
					};

					OverlayCanvas.Children.Add(m_LassoVisual);
				}

				// Update the lasso bounds
				var point = e.GetPosition(OverlayCanvas);
				// Example: anchor (50, 40) and pointer (30, 60) give left 30, top 40, width 20 and
				// height 20, so dragging in any direction yields a positive rect.
				var left = Math.Min(point.X, m_LassoAnchor.X);
				var top = Math.Min(point.Y, m_LassoAnchor.Y);
				var width = Math.Abs(point.X - m_LassoAnchor.X);
				var height = Math.Abs(point.Y - m_LassoAnchor.Y);

				// Lasso width can never be zero
				width = Math.Max(width, 1);
				height = Math.Max(height, 1);

				// Set values and show
				m_LassoVisual.SetValue(Canvas.LeftProperty, left);
				m_LassoVisual.SetValue(Canvas.TopProperty, top);
				m_LassoVisual.Width = width;
				m_LassoVisual.Height = height;

				// Create previews inside selection
				CreateSelectionPreviewsWithinLasso();

				// Provide feedback on position and size in the design window
				var topLeft = OverlayCanvas.TranslatePoint(new Point(left, top), FormContainer.Form.Client);
				var bottomRight = OverlayCanvas.TranslatePoint(new Point(left + width, top + height), FormContainer.Form.Client);
				// The status bar gets the lasso in form client coordinates, with the zoom removed.
				ViewModel.UpdateStatusBarLocation(new Rect(topLeft, bottomRight));
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			RemoveSelectionPreviews();
		}

		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				if (e.Delta < 0)
					ViewModel.DoZoomOut();
				else
					ViewModel.DoZoomIn();

				e.Handled = true;
			}
		}

		#endregion

		#region Keyboard Events

		private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
		{
			// Leave keys to the property view while it has focus
			if (PropertyView.IsKeyboardFocusWithin || PropertyGrid.LinkedPropertyPopup.IsKeyboardFocusWithin)
				return;

			// In-place editing handles its own keys
			if (m_InPlaceTextBox != null)
				return;

			bool ctrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
			bool shiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			bool altKeyDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

			var key = keyEventArgs.Key;
			if (key == Key.System)
				key = keyEventArgs.SystemKey;

			// Navigation keys belong to the side panels and text boxes while they have focus
			if (key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down || key == Key.Tab)
			{
				if (TabOrderView.IsKeyboardFocusWithin || HostDatabaseView.IsKeyboardFocusWithin)
					return;

				if (keyEventArgs.OriginalSource is TextBox)
					return;
			}

			// Count how often the same key is pressed in a row
			if (key == m_LastKey)
			{
				// The count starts at zero on the first press, so the hint below first appears on
				// the twelfth consecutive press of the same arrow key (count 11).
				m_LastKeyCount++;
			}
			else
			{
				m_LastKey = key;
				m_LastKeyCount = 0;
			}

			// Ctrl moves and sizes in bigger steps, Shift sizes instead of moving
			var step = ctrlKeyDown ? 10 : 1;
			// Plain arrows move by 1 and Ctrl arrows by 10. With Shift the same step changes width
			// or height instead, e.g. Ctrl+Shift+Right widens every selected control by 10.
			switch (key)
			{
				case Key.Left:
					if (shiftKeyDown)
						MoveSelections(0, 0, -step, 0);
					else
						MoveSelections(-step, 0, 0, 0);
					break;

				case Key.Right:
					if (shiftKeyDown)
						MoveSelections(0, 0, step, 0);
					else
						MoveSelections(step, 0, 0, 0);
					break;

				case Key.Up:
					if (shiftKeyDown)
						MoveSelections(0, 0, 0, -step);
					else
						MoveSelections(0, -step, 0, 0);
					break;

				case Key.Down:
					if (shiftKeyDown)
						MoveSelections(0, 0, 0, step);
					else
						MoveSelections(0, step, 0, 0);
					break;

				// Alt returns without setting Handled, so the key still reaches the window after
				// the captured selection control gets a synthetic mouse move.
				case Key.LeftAlt:
				case Key.RightAlt:
					SimulateMouseMove();
					return;

				case Key.LeftShift:
				case Key.RightShift:
					SimulateMouseMove();
					break;

				case Key.Tab:
					ViewModel.TabSelection(shiftKeyDown);
					break;

				// These keys are left unhandled for command bindings and menus further up the
				// tree.
				case Key.Escape:
				case Key.Delete:
				case Key.LeftCtrl:
				case Key.RightCtrl:
					return;

				default:
					// Keys that match a command gesture are left to the command bindings
					foreach (CommandBinding commandBinding in CommandBindings)
					{
						var command = commandBinding.Command as RoutedUICommand;
						if (command == null)
							continue;

						foreach (KeyGesture gesture in command.InputGestures)
						{
							// A gesture matches when its key is pressed and every modifier it
							// requires is held; extra held modifiers do not prevent a match.
							if (gesture.Key == key &&
							    (!gesture.Modifiers.HasFlag(ModifierKeys.Shift) || shiftKeyDown) &&
							    (!gesture.Modifiers.HasFlag(ModifierKeys.Control) || ctrlKeyDown) &&
							    (!gesture.Modifiers.HasFlag(ModifierKeys.Alt) || altKeyDown))
								return;
						}
					}

					// Any other key starts typing into the selected property
					PropertyGrid.GiveFocusToSelectedProperty();
					return;
			}

			// Let the user know about the bigger steps when the arrow keys are pressed repeatedly
			if (m_LastKeyCount > 10 && (key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down))
				HintAssistant.Show("HintDesignerCtrlArrow");

			keyEventArgs.Handled = true;
		}

		private void OnPreviewKeyUp(object sender, KeyEventArgs keyEventArgs)
		{
			// Undo and redo are handled by the command sink
			if (Keyboard.IsKeyUp(Key.LeftCtrl) || Keyboard.IsKeyUp(Key.RightCtrl))
			{
				if (keyEventArgs.Key == Key.Z || keyEventArgs.Key == Key.Y)
				{
					keyEventArgs.Handled = true;
					return;
				}
			}

			// In-place editing handles its own keys
			if (m_InPlaceTextBox != null)
				return;

			var key = keyEventArgs.Key;
			if (key == Key.System)
				key = keyEventArgs.SystemKey;

			switch (key)
			{
				case Key.LeftShift:
				case Key.RightShift:
					SimulateMouseMove();
					keyEventArgs.Handled = true;
					break;

				case Key.LeftAlt:
				case Key.RightAlt:
					SimulateMouseMove();
					// Releasing Alt also stays unhandled, as on key down.
					keyEventArgs.Handled = false;
					break;
			}
		}

		#endregion

		#region Mouse Cursor Events

		private void OnQueryCursor(object sender, QueryCursorEventArgs e)
		{
			// This mimics the behavior when adding a new control: icon enabled when over ruler to wait for drag
			if (ViewModel.ShowRulers)
			{
				var hit = VisualTreeHelper.HitTest(HorizontalRuler, e.GetPosition(HorizontalRuler));
				if (hit == null)
					hit = VisualTreeHelper.HitTest(VerticalRuler, e.GetPosition(VerticalRuler));

				if (hit != null)
				{
					// Over a ruler, the add cursor is shown while selecting and the remove cursor
					// while a guide is being dragged.
					if (ViewModel.Mode == DesignerMode.SelectingControls)
					{
						e.Cursor = ((RulerControl) hit.VisualHit).AddCursor;
						e.Handled = true;
						return;
					}

					if (ViewModel.Mode == DesignerMode.DraggingRuler)
					{
						e.Cursor = ((RulerControl) hit.VisualHit).RemoveCursor;
						e.Handled = true;
						return;
					}
				}
			}

			if (ViewModel.Mode == DesignerMode.InsertingControl)
			{
				// Don't do this when over the property view
				var hit = VisualTreeHelper.HitTest(PropertyView, e.GetPosition(PropertyView));
				if (hit != null)
					return;

				e.Cursor = ViewModel.ControlCursor;
				e.Handled = true;
			}
			else if (ViewModel.Mode == DesignerMode.PickingControl)
			{
				e.Cursor = ViewModel.ControlCursor;
				e.Handled = true;
			}
		}

		#endregion

		#region Ruler Events

		private void OnRulerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// This will cause a ruler guide to show up (even if not dragged)
			ViewModel.Mode = DesignerMode.DraggingRuler;
			// The mode is set before the guide is created, and the press is re-raised on the new
			// guide so the same button press drags it.
			var guide = CreateRulerGuide(sender as RulerControl);

			// This controls the dragging behavior; then set designer into ruler dragging mode and cause a remove cursor
			var mouseButtonEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice);
			mouseButtonEvent.RoutedEvent = MouseLeftButtonDownEvent;
			mouseButtonEvent.Source = guide;
			guide.RaiseEvent(mouseButtonEvent);
			e.Handled = true;
		}

		#endregion

		#region Selection Events

		/// <summary>
		/// Handles the CollectionChanged event of the selections collection.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnSelectionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Handle change to the underlying collection; we only support add and remove
			switch (e.Action)
			{
				// Only Add, Remove and Reset are handled; Replace and Move are ignored.
				case NotifyCollectionChangedAction.Add:
					foreach (ControlSelectionViewModel selection in e.NewItems)
						CreateSelectionControl(selection);
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (ControlSelectionViewModel selection in e.OldItems)
						RemoveSelectionControl(selection);
					break;


				case NotifyCollectionChangedAction.Reset:
					while (m_SelectionControls.Count > 0)
					{
						var selection = m_SelectionControls[0].DataContext as ControlSelectionViewModel;
						RemoveSelectionControl(selection);
					}

					break;
			}

			// Control designers may not change the control at all, so make sure the adorners are updated
			CreateControlAdorners();

			// Force a resize if we have changed the number of selections
			if (m_SelectionControls.Count > 1)
				m_GroupSelectionControl?.SizeToTarget();
		}

		private void OnSelectionBeginPositioning(object sender, SelectionEventArgs e)
		{
			// The positioning mode
			ViewModel.Mode = e.Mode.IsMoving ? DesignerMode.MovingControls : DesignerMode.SizingControls;

			// Save off the original size so we can remember our position
			foreach (var selectionControl in m_SelectionControls)
				selectionControl.SaveOriginalRect();

			// Give visual feedback to the user by displaying smart guides
			if (m_SelectionControls.Count == 1)
			{
				// Smart guides are calculated only when exactly one control is selected;
				// multi-selection moves get none.
				var controlSelection = m_SelectionControls[0] as SingleSelectionControl;
				if (controlSelection != null)
				{
					var controlViewModel = controlSelection.TargetViewModel;

					// Calculate and create guides such as ruler and control
					ViewModel.SmartGuides = ViewModel.CalculateSmartGuides(controlViewModel);
					foreach (var smartGuide in ViewModel.SmartGuides)
					{
						CreateSmartGuide(smartGuide, controlViewModel);
					}
				}
			}
		}

		/// <summary>
		/// Handles the EndPositioning event of the SelectionControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SelectionEventArgs"/> instance containing the event data.</param>
		private void OnSelectionEndPositioning(object sender, SelectionEventArgs e)
		{
			var selectionControl = (SelectionControl)sender;
			var selectionViewModel = selectionControl?.SelectionViewModel;
			if (selectionViewModel == null)
				return;

			if (selectionViewModel.CanMove)
			{
				var addUndo = false;
				var controlSelection = selectionViewModel as SingleSelectionViewModel;
				// A move that ends over a different drop parent reparents every selected control;
				// addUndo marks that case.
				if (controlSelection != null && DropParent != controlSelection.TargetViewModel.Parent && e.Mode.IsMoving)
					addUndo = true;

				var groupSelection = selectionViewModel as GroupSelectionViewModel;
				if (groupSelection != null && DropParent != groupSelection.ParentTargetViewModel.Parent && e.Mode.IsMoving)
					addUndo = true;

				// Iterates a copy, so the loop is not disturbed if ChangeParent changes the
				// selection collection.
				foreach (var controlSelectionControl in m_SelectionControls.ToArray().OfType<ControlSelectionControl>())
				{
					var controlViewModel = controlSelectionControl.TargetViewModel;
					// The overlay position is taken before ChangeParent and then translated into
					// the new parent, so a reparented control stays where it was dropped.
					var point = controlViewModel.Control.TranslatePoint(new Point(0.0, 0.0), OverlayCanvas);

					// Change parents as necessary
					Rect rect;
					if (addUndo)
					{
						ViewModel.ChangeParent(controlViewModel, DropParent);

						// Force it to re-render
						var parent = ViewModel.GetControlDesigner(controlViewModel).GetParent(controlViewModel.Control);
						point = OverlayCanvas.TranslatePoint(point, parent);
						rect = new Rect(point.X, point.Y, controlViewModel.ActualSize.Width, controlViewModel.ActualSize.Height);

						// Tell selection control and show adorners again
						selectionControl.UpdateTargetParent();
						Dispatcher?.BeginInvoke(DispatcherPriority.Input, new Action(CreateControlAdorners));
					}
					else
					{
						// Without reparenting, the view model already holds the dragged position
						// from PositionChanged. The undo records the change from OriginalRect to
						// that position.
						rect = new Rect(controlViewModel.Left, controlViewModel.Top, controlViewModel.ActualSize.Width, controlViewModel.ActualSize.Height);
					}

					// Add an undo with the new value
					ViewModel.CreateUndoForPositionChange(controlViewModel.Field, controlSelectionControl.OriginalRect, rect);

					// Reposition control
					RepositionControl(controlViewModel.Control, rect);
				}
				selectionControl.IsChangingParents = false;

				// Commit below runs only when the sender's top-left moved; the undo entries above
				// are recorded either way.
				var deltaLeft = Math.Abs(e.Rect.Left - selectionControl.OriginalRect.Left);
				var deltaTop = Math.Abs(e.Rect.Top - selectionControl.OriginalRect.Top);

				// Notify of position change, which enables the 'Commit' option in the undo manager
				if (deltaLeft != 0 || deltaTop != 0)
				{
					if (ViewModel.UndoManager.IsCommitRequired)
						ViewModel.UndoManager.Commit("Position Change");
				}

				// Reset cursor back to proper state after we are done
				selectionControl.ForceCursor = true;
				selectionControl.ForceCursor = false;

				// Show various hints depending on finishing position
				if (!addUndo)
				{
					if (e.Mode.IsMoving)
					{
						// Shows the Shift-move hint when the move was nearly along one axis, e.g.
						// a change of (1, 35).
						if ((deltaLeft <= 2 && deltaTop > 20) || (deltaLeft > 20 && deltaTop <= 2))
							HintAssistant.Show("HintDesignerShiftMove");
					}
					else
					{
						HintAssistant.Show(m_SelectionControls.Count > 1 ? "HintDesignerResizeMultiple" : "HintDesignerResizeSingle");
					}
				}
			}

			// Update form selection as well
			var formSelection = selectionViewModel as FormSelectionViewModel;
			// The screen size undo goes from the original rect to a rect at the origin with the
			// form's current actual size.
			if (formSelection != null && formSelection.CanSize)
			{
				// Save undo information when screen size changes
				ViewModel.CreateUndoForScreenSizeChange(formSelection.Screen, selectionControl.OriginalRect,
					new Rect(0, 0, formSelection.TargetViewModel.ActualSize.Width, formSelection.TargetViewModel.ActualSize.Height));
			}

			// Remove any smart guides
			while (m_SmartGuideControls.Count > 0)
				RemoveSmartGuide(m_SmartGuideControls[0]);

			// Back to normal mode
			ViewModel.Mode = DesignerMode.SelectingControls;

			if (sender is FormSelectionControl)
				ViewModel.UpdateStatusBarLocation();
		}

		/// <summary>
		/// Handles the PositionChanging event of the SelectionControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SelectionEventArgs"/> instance containing the event data.</param>
		private void OnSelectionPositionChanging(object sender, SelectionEventArgs e)
		{
			var selectionControl = sender as SelectionControl;
			if (selectionControl == null)
				return;

			// Change parents and show smart guides
			var controlSelection = selectionControl as ControlSelectionControl;
			if (controlSelection != null)
				UpdateDropParentAndSmartGuides(selectionControl, controlSelection.TargetViewModel, e);

			var groupSelection = selectionControl.DataContext as GroupSelectionViewModel;
			if (groupSelection != null)
				UpdateDropParentAndSmartGuides(selectionControl, groupSelection.ParentTargetViewModel, e);
		}

		/// <summary>
		/// Every guide is hidden first. OnSelectionPositionChanged then re-shows the guides that
		/// CreateSmartGuide still matches and removes those left hidden.
		/// </summary>
		private void UpdateDropParentAndSmartGuides(SelectionControl selectionControl, ControlViewModelBase parentTargetViewModel, SelectionEventArgs e)
		{
			// Always hide the guide when the user continues positioning the control; if the control
			// is outside the hit test range, later the parent guide gets displayed
			foreach (var smartGuideControl in m_SmartGuideControls)
				smartGuideControl.Visibility = Visibility.Hidden;

			// Only possible when moving around, otherwise we are resizing
			if (e.Mode.IsMoving)
			{
				// Find out where we are positioning the dragglet
				UpdateDropParent(e.CursorPosition);

				// Flag that the drop parent has been changed; this toggles the media colors on the selection handle
				selectionControl.IsChangingParents = DropParent != parentTargetViewModel.Parent;
			}

			// If the control key is held down at any point, we disable shiny smart guides
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				while (m_SmartGuideControls.Count > 0)
					RemoveSmartGuide(m_SmartGuideControls[0]);

				// Clearing the view model's list keeps guides off for the rest of this drag, even
				// after Ctrl is released, until the next BeginPositioning recalculates them.
				ViewModel.SmartGuides.Clear();
			}
			else
			{
				// NOTE: We call OnSelectionPositionChanging in SelectionControl *before* actually changing the rect, and
				// then we use smart guides to adjust it now
				e.Rect = ViewModel.SnapToSmartGuides(parentTargetViewModel, e.Mode, e.Rect);
			}
		}

		/// <summary>
		/// Handles the PositionChanged event of the SelectionControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SelectionEventArgs"/> instance containing the event data.</param>
		private void OnSelectionPositionChanged(object sender, SelectionEventArgs e)
		{
			var selectionControl = sender as SelectionControl;
			if (selectionControl == null)
				return;

			var controlSelection = selectionControl as ControlSelectionControl;
			if (controlSelection != null)
			{
				// Set the control to the rect directly
				var selectionViewModel = controlSelection.SelectionViewModel;
				var control = selectionViewModel.TargetViewModel.Control;
				RepositionControl(control, e.Rect);

				// Recreate smart guides on each position change
				foreach (var smartGuideViewModel in ViewModel.SmartGuides)
				{
					CreateSmartGuide(smartGuideViewModel, selectionViewModel.TargetViewModel);
				}

				// Remove any smart guide that isn't visible anymore; we do this in case we
				// went from a two guide situation to a one guide situation
				for (var i = m_SmartGuideControls.Count - 1; i >= 0; i--)
				{
					var smartGuideControl = m_SmartGuideControls[i];
					if (smartGuideControl.Visibility == Visibility.Hidden)
						RemoveSmartGuide(smartGuideControl);
				}
			}

			// Force the size to update again, since we have physically changed the bounds
			selectionControl.SizeToTarget();

			// Update the status bar, but only if its the form or group selection; otherwise, multiple selections
			// and single selections will steal the updates from each other
			if (selectionControl is FormSelectionControl || selectionControl is GroupSelectionControl)
				ViewModel.UpdateStatusBarLocation(e.Rect);
		}

		private void OnRulerGuideMoved(object sender, EventArgs e)
		{
			// Never show anymore
			var control = sender as RulerGuideControl;
			var guide = control?.DataContext as RulerGuide;
			if (guide == null)
				return;

			// A guide dropped back on a ruler or outside the workspace is removed together with
			// its RulerGuide.
			if (guide.Orientation == Orientation.Horizontal)
			{
				if (control.IsOnRuler || control.IsOutsideWorkspace)
					RemoveRulerGuide(control);
			}
			else
			{
				if (control.IsOnRuler || control.IsOutsideWorkspace)
					RemoveRulerGuide(control);
			}

			// Back to normal mode
			ViewModel.Mode = DesignerMode.SelectingControls;

			// Update status bar
			ViewModel.UpdateStatusBarLocation();
		}

		#endregion

		#region Splitter Events

		private void OnSplitterDragStarted(object sender, DragStartedEventArgs e)
		{
			// Must change the column definition to fixed before drag, otherwise resize is not propagated
			if (Equals(sender, TabOrderSplitter))
			{
				// The column is pinned to the panel width plus its margins (e.g. 250 + 5 = 255)
				// and the panel is set to auto, so the splitter resizes the column and the panel
				// follows.
				RootGrid.ColumnDefinitions[0].Width = new GridLength(TabOrderView.ActualWidth + TabOrderView.Margin.Left + TabOrderView.Margin.Right);
				TabOrderView.Width = double.NaN; // NaN is "Auto"
			}
			if (Equals(sender, HostDatabaseSplitter))
			{
				RootGrid.ColumnDefinitions[1].Width = new GridLength(HostDatabaseView.ActualWidth + HostDatabaseView.Margin.Left + HostDatabaseView.Margin.Right);
				HostDatabaseView.Width = double.NaN; // NaN is "Auto"
			}
		}

		private void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
		{
			// Save the new width to the designer view panel definition and rebind to the column definition to resume auto
			if (Equals(sender, TabOrderSplitter))
			{
				// After the drag, the panel keeps its new width, the setting stores it truncated
				// to whole units, and the column returns to Auto to size from the panel.
				TabOrderView.Width = TabOrderView.ActualWidth;
				DesignerSettings.TabOrderWidth = (int)TabOrderView.ActualWidth;
				DesignerSettings.Save();
				RootGrid.ColumnDefinitions[0].Width = GridLength.Auto;
			}
			if (Equals(sender, HostDatabaseSplitter))
			{
				HostDatabaseView.Width = HostDatabaseView.ActualWidth;
				DesignerSettings.HostDatabaseWidth = (int)HostDatabaseView.ActualWidth;
				DesignerSettings.Save();
				RootGrid.ColumnDefinitions[1].Width = GridLength.Auto;
			}
			if (Equals(sender, PropertyGridSplitter))
			{
				// The property column's width is stored truncated to whole units.
				DesignerSettings.PropertyGridSettings.PropertyGridWidth = (int)RootGrid.ColumnDefinitions[4].Width.Value;
				DesignerSettings.Save();
			}
		}

		#endregion

		#region Control View Model Event Handlers

		private void OnControlsVisibilityChanged(object sender, EventArgs e)
		{
			CreateControlAdorners();

			// This might change when clicking the option to show hidden fields; only control selection can sense this
			foreach (var control in m_SelectionControls.OfType<ControlSelectionControl>())
			{
				var controlViewModel = control.TargetViewModel;
				// Selection outlines of hidden fields are hidden unless hidden fields are being
				// shown.
				if (!ViewModel.ShowHiddenFields && !controlViewModel.Field.Visible)
					control.Visibility = Visibility.Hidden;
				else
					control.Visibility = Visibility.Visible;
			}
		}

		private void OnControlsLockStateChanged(object sender, EventArgs e)
		{
			foreach (var control in m_SelectionControls)
				control.InvalidateVisual();

			CreateControlAdorners();
		}

		#endregion

		#region ComboBox Events

		/// <summary>
		/// Handles the SelectionChanged event of the ComboBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (HintAssistant.IsHintsEnabled)
			{
				// Ignore changing properties inside hostdatabase data grids, not relevant
				var inputElement = Keyboard.FocusedElement as DependencyObject;
				if (inputElement != null && (VisualHelper.IsAncestorOf(TabOrderView, inputElement) || VisualHelper.IsAncestorOf(HostDatabaseView, inputElement)))
					return;

				var formControl = ViewModel.SelectedInstance;
				if (formControl != null && !(formControl is FormViewModel))
				{
					// Calculate a rect for the form control
					var formControlRect = new Rect(formControl.Left, formControl.Top, formControl.ActualSize.Width, formControl.ActualSize.Height);

					// Look for controls of the same size, but the actual instance being set is not the same as the full control
					foreach (var controlViewModel in formControl.Parent.Children)
					{
						// Exclude tab pages and smart groups, as they can masquerade as the same size and position
						if (controlViewModel != formControl && !(formControl is TabPageViewModel) && 
						    !(formControl is SmartNavGroupViewModel) && !(formControl is FunctionKeyViewModel))
						{
							// Calculate a rect for the control
							var controlRect = new Rect(controlViewModel.Left, controlViewModel.Top, controlViewModel.ActualSize.Width, controlViewModel.ActualSize.Height);

							// Controls may not be in the designer yet, so it would be a 0x0 rect
							if (!controlRect.IsEmpty)
							{
								// Intersect the rects; if the controls have the same address now, then one of them is fully on top of the other one
								controlRect.Intersect(formControlRect);
								// The intersection equals the selected control's rect only when
								// the other control covers it completely, e.g. (10,10,50,20) lying
								// inside (0,0,100,100).
								if (controlRect.Equals(formControlRect))
								{
									HintAssistant.Show("HintDesignerAltSelect");
									break;
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region MenuItem Events

		private void OnPickControl(object sender, RoutedEventArgs e)
		{
			// The cursor is set directly and focus taken so the next click reaches the designer in
			// picking mode.
			ViewModel.Mode = DesignerMode.PickingControl;
			Cursor = ViewModel.ControlCursor;
			Focus();
		}

		#endregion

		#region Command Event Handlers

		/// <summary>
		/// Handles the CanSetRulerUnits event of the CommandBinding control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void CanSetRulerUnits(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Handles the DoSetRulerUnits event of the CommandBinding control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void DoSetRulerUnits(object sender, ExecutedRoutedEventArgs e)
		{
			double interval = 0;
			double minorInterval = 0;
			double majorInterval = 0;

			// e.Parameter must be a RulerUnits or the cast throws. Pixels and Percentage set
			// their intervals; any other unit leaves all three at zero.
			var units = (RulerUnits) e.Parameter;
			if (units == RulerUnits.Pixels)
			{
				interval = 10;
				minorInterval = 50;
				majorInterval = 100;
			}
			else if (units == RulerUnits.Percentage)
			{
				interval = 1;
				minorInterval = 5;
				majorInterval = 10;
			}

			HorizontalRuler.Units = (RulerUnits) e.Parameter;
			HorizontalRuler.Interval = interval;
			HorizontalRuler.MinorInterval = minorInterval;
			HorizontalRuler.MajorInterval = majorInterval;

			VerticalRuler.Units = (RulerUnits) e.Parameter;
			VerticalRuler.Interval = interval;
			VerticalRuler.MinorInterval = minorInterval;
			VerticalRuler.MajorInterval = majorInterval;

			e.Handled = true;
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Looks for a control belonging to the specified field
		/// </summary>
		/// <param name="field">The field to match against.</param>
		/// <returns></returns>
		public ControlViewModelBase FindControl(IField field)
		{
			// Form the column reference
			var container = FormContainer.DataContext as PresentationContainerViewModel;
			if (container != null && container.DisplayForm != null)
			{
				// Only the display form is searched, not the function key bar; the first control
				// bound to the field is returned.
				foreach (ControlViewModel controlViewModel in container.DisplayForm.ControlViewModels)
				{
					if (controlViewModel.Field == field)
						return controlViewModel;
				}
			}

			return null;
		}

		private List<ControlViewModelBase> FindControlsAtPoint(Point point)
		{
			var container = FormContainer.DataContext as PresentationContainerViewModel;
			var form = (container != null) ? container.DisplayForm : null;
			var functionKeyBar = (container != null) ? container.FunctionKeyBar : null;

			// Loop through all controls to see if we hit one; form background means the user is still drawing a lasso
			var controlViewModels = new List<ControlViewModelBase>();
			if (form != null)
				controlViewModels.AddRange(form.ControlViewModels);
			if (functionKeyBar != null)
				controlViewModels.AddRange(functionKeyBar.Children);
			var result = new List<ControlViewModelBase>();
			foreach (var controlViewModel in controlViewModels)
			{
				var childControl = controlViewModel.Control;
				if (childControl != null && childControl.IsVisible)
				{
					var childPoint = OverlayCanvas.TranslatePoint(point, childControl);
					// The designer's hit test may report a different view model than the one
					// tested; each one is added only once.
					var hitTestResult = ViewModel.GetControlDesigner(controlViewModel).HitTest(childControl, childPoint);
					if (hitTestResult != null && !result.Contains(hitTestResult))
						result.Add(hitTestResult);
				}
			}
			// The comparer puts a control ahead of its direct parent, and otherwise puts the
			// higher ZOrder first. hits[0] is therefore the innermost, topmost control, and every
			// caller treats it as the control under the pointer.
			result.Sort((c1, c2) =>
			{
				if (c1.Parent == c2)
					return -1;
				if (c2.Parent == c1)
					return 1;
				return c1.ZOrder > c2.ZOrder ? -1 : 1;
			});
			return result;
		}

		private List<ControlViewModel> FindControlsInRect(Rect rect, ControlViewModelBase parent)
		{
			// Find all the controls that have an actual size, and create selection controls if they are
			// within the lasso rect; Ignore all controls not belonging to the correct parent (tabpages)
			var controlViewModels = new List<ControlViewModel>();
			var container = FormContainer.DataContext as PresentationContainerViewModel;
			if (container != null)
			{
				foreach (ControlViewModel controlViewModel in container.DisplayForm.ControlViewModels)
				{
					var childControl = controlViewModel.Control;
					if (childControl != null && controlViewModel.Parent == parent && childControl.IsVisible)
					{
						var childPoint0 = childControl.TranslatePoint(new Point(0.0, 0.0), OverlayCanvas);
						// TranslatePoint already gives zoomed overlay coordinates, but ActualWidth
						// and ActualHeight are unzoomed, so the size is scaled by the zoom. For
						// example, a control 100 wide at a ScaleX of 1.5 spans 150 overlay units.
						var childPoint1 = new Point(childPoint0.X + (childControl.ActualWidth * ViewModel.ZoomTransform.ScaleX), childPoint0.Y + (childControl.ActualHeight * ViewModel.ZoomTransform.ScaleY));
						var childRect = new Rect(childPoint0, childPoint1);
						if (rect.IntersectsWith(childRect))
							controlViewModels.Add(controlViewModel);
					}
				}
			}
			return controlViewModels;
		}

		#endregion

		/// <summary>
		/// Makes the innermost container under the point (in overlay coordinates) the drop parent,
		/// falling back to the display form. The result callback stops at the first visual hit, but
		/// the filter runs on each visual before its children. By then it has already weighed the
		/// containers above that hit, and ContinueSkipSelf still descends into children.
		/// </summary>
		public void UpdateDropParent(Point point)
		{
			// Reset hit test and drop points
			m_HitTestParent = ViewModel.Presentation.DisplayForm;
			m_DropPoint = OverlayCanvas.TranslatePoint(point, FormContainer);

			// Find the target of the drop, making sure not hit-testable for drop is true so that you can drag copy multiple
			// fields that all have DropParent = null
			VisualTreeHelper.HitTest(FormContainer, FindDropParentHitTestFilter, FindDropParentHitTestResult, new PointHitTestParameters(m_DropPoint));

			// Use best hits
			UpdateDropParent(m_HitTestParent);
		}

		/// <summary>
		/// Ruler offsets are recomputed only when the drop parent actually changes.
		/// </summary>
		private void UpdateDropParent(ControlViewModelBase controlViewModel)
		{
			if (DropParent != controlViewModel)
			{
				DropParent = controlViewModel;
				UpdateRulerOffsets();
			}
		}

		private HitTestResultBehavior FindDropParentHitTestResult(HitTestResult result)
		{
			// The filter does all the work, so stop at the first result
			return HitTestResultBehavior.Stop;
		}

		/// <summary>
		/// Hit-test filter that chooses the drop parent. Every accepted container whose bounds
		/// contain m_DropPoint is compared, and the one with the highest ZOrder is kept in
		/// m_HitTestParent. The form itself is never chosen, but it remains the starting value.
		/// </summary>
		private HitTestFilterBehavior FindDropParentHitTestFilter(DependencyObject obj)
		{
			// Check if control
			var control = obj as Control;
			if (control == null)
				return HitTestFilterBehavior.ContinueSkipSelf;

			// Ignore controls that are not visible
			if (!control.IsVisible)
				return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

			// Check if visual object is a control
			if (!(control.DataContext is ControlViewModel))
				return HitTestFilterBehavior.ContinueSkipSelf;

			// We never want to have the form as a drop parent, otherwise we wouldn't be changing anything
			if (control.DataContext is FormViewModel)
				return HitTestFilterBehavior.ContinueSkipSelf;

			// Now that we have found a control, make sure it is a control that we can use as a drop target, starting with
			// any controls that we encounter that we don't want to be able to drop into directly...
			var controlViewModel = (ControlViewModel) control.DataContext;
			// Outside an external drop, selected controls and everything inside them are skipped,
			// so a control being dragged can never become its own drop parent.
			if (!m_IsHitTestingForDrop)
			{
				foreach (var selection in ViewModel.Selections)
				{
					if (selection.TargetViewModel == controlViewModel)
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
				}
			}

			// Since all these controls are block alignment, we can search backwards, and not change the drop parent until
			// we encounter a higher z order as we go downwards find each visual in the tree
			// NOTE: OnDragOver sets a flag for this so that even full controls that are not containers can be a drop parent
			if (controlViewModel.Field == null)
				return HitTestFilterBehavior.ContinueSkipSelf;

			// Only containers can be a drop parent
			var metaInfo = ObjectMetaInfoRegistry.Get(controlViewModel.Field.GetType());
			if (metaInfo == null)
				return HitTestFilterBehavior.ContinueSkipSelf;
			if (!metaInfo.IsControlContainer)
			{
				// Controls that are not containers are skipped, but their children are still
				// searched. A data grid is accepted only while m_IsHitTestingForDrop is set, which
				// lets OnDrop add a column to it.
				if (!m_IsHitTestingForDrop || metaInfo.ControlType != ControlType.DataGridView)
					return HitTestFilterBehavior.ContinueSkipSelf;
			}

			// The control must contain the drop point within its bounds in form client coordinates (lots of offsets)
			var rect = new Rect(control.TranslatePoint(new Point(0.0, 0.0), FormContainer), control.TranslatePoint(new Point(control.ActualWidth, control.ActualHeight), FormContainer));
			if (!rect.Contains(m_DropPoint))
				return HitTestFilterBehavior.ContinueSkipSelf;

			// Store control if it is the first match, or it is a higher z-order
			if (m_HitTestParent == ViewModel.Presentation.DisplayForm)
				m_HitTestParent = controlViewModel;
			else if (m_HitTestParent.ZOrder < controlViewModel.ZOrder)
				m_HitTestParent = controlViewModel;

			// Keep searching down the hit tree for better matches, but also take other controls in case no tab page is present
			return HitTestFilterBehavior.Continue;
		}

		/// <summary>
		/// Routes the event, by its routed event type, to the designer of the topmost control under
		/// the pointer. Any event other than left down, left up or move returns false.
		/// </summary>
		public bool IsHandledByControlDesigner(MouseEventArgs e)
		{
			// Loop through all controls to see if we hit one; form background means the user is still drawing a lasso
			var point = e.GetPosition(OverlayCanvas);
			var hits = FindControlsAtPoint(point);
			if (hits.Count == 0)
				return false;

			var controlViewModel = hits[0];
			var childControl = controlViewModel.Control ?? FormContainer.Form;
			var controlDesigner = ViewModel.GetControlDesigner(controlViewModel);
			if (controlDesigner == null)
				return false;

			if (e.RoutedEvent == MouseLeftButtonDownEvent)
				return controlDesigner.OnMouseLeftButtonDown(this, childControl, e as MouseButtonEventArgs);
			if (e.RoutedEvent == MouseLeftButtonUpEvent)
				return controlDesigner.OnMouseLeftButtonUp(this, childControl, e as MouseButtonEventArgs);
			if (e.RoutedEvent == MouseMoveEvent)
			{
				var handled = controlDesigner.OnMouseMove(this, childControl, e);

				// Think we need to set the cursor back to default if we caught this event, but its
				// really not over the control we are passing it off to (MasterDetail)...
				if (!handled)
					Cursor = null;

				return handled;
			}
			return false;
		}

		/// <summary>
		/// While a designer holds capture, the mouse handlers offer it each press and release
		/// first, and OnMouseMove leaves the lasso alone.
		/// </summary>
		internal void ControlDesignerCaptureMouse(ControlDesigner controlDesigner, Control control, bool capture)
		{
			if (capture)
			{
				m_CapturingControlDesigner = controlDesigner;
				m_CapturingControl = control;
				CaptureMouse();
				RemoveSelectionPreviews();
			}
			else
			{
				m_CapturingControlDesigner = null;
				m_CapturingControl = null;
				if (IsMouseCaptured)
					ReleaseMouseCapture();
			}
		}

		#region Private Members

		/// <summary>
		/// Wires the view to the current view model. It is called from DataContextChanged and from
		/// the first Loaded, but does nothing until a DesignerViewModel is set and the view has
		/// loaded. It ends by calling OnFormChanged directly to reset the drop and lasso parents to
		/// the display form.
		/// </summary>
		private void Initialize()
		{
			if (ViewModel == null)
				return;

			// Ignore if loaded event not fired yet; this is needed so that the data context is updated properly
			//
			// NOTE: We shouldn't have to do this, but this is a known issue with CommandBindings picking up the current data
			// context properly when they are used as static resources; see:
			// https://stackoverflow.com/questions/3653806/wpf-via-mef-keepinng-a-commandbindings-datacontext-up-to-date
			if (!m_IsLoaded)
				return;

			// Create any adorners that are needed
			CreateControlAdorners();

			// Check form selection
			UpdateFormSelection();

			// Hook mouse events
			PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
			PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
			PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
			PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
			MouseLeftButtonUp -= OnMouseLeftButtonUp;
			MouseLeftButtonUp += OnMouseLeftButtonUp;
			MouseDoubleClick -= OnMouseDoubleClick;
			MouseDoubleClick += OnMouseDoubleClick;
			MouseRightButtonDown -= OnMouseRightButtonDown;
			MouseRightButtonDown += OnMouseRightButtonDown;
			PreviewMouseMove -= OnPreviewMouseMove;
			PreviewMouseMove += OnPreviewMouseMove;
			MouseMove -= OnMouseMove;
			MouseMove += OnMouseMove;
			MouseLeave -= OnMouseLeave;
			MouseLeave += OnMouseLeave;
			PreviewMouseWheel -= OnPreviewMouseWheel;
			PreviewMouseWheel += OnPreviewMouseWheel;

			// Hook cursor events
			QueryCursor -= OnQueryCursor;
			QueryCursor += OnQueryCursor;

			// Hook preview keyboard/mouse events
			PreviewKeyDown -= OnPreviewKeyDown;
			PreviewKeyDown += OnPreviewKeyDown;
			PreviewKeyUp -= OnPreviewKeyUp;
			PreviewKeyUp += OnPreviewKeyUp;

			// Hook splitter events
			TabOrderSplitter.DragStarted -= OnSplitterDragStarted;
			TabOrderSplitter.DragStarted += OnSplitterDragStarted;
			TabOrderSplitter.DragCompleted -= OnSplitterDragCompleted;
			TabOrderSplitter.DragCompleted += OnSplitterDragCompleted;
			HostDatabaseSplitter.DragStarted -= OnSplitterDragStarted;
			HostDatabaseSplitter.DragStarted += OnSplitterDragStarted;
			HostDatabaseSplitter.DragCompleted -= OnSplitterDragCompleted;
			HostDatabaseSplitter.DragCompleted += OnSplitterDragCompleted;
			PropertyGridSplitter.DragCompleted -= OnSplitterDragCompleted;
			PropertyGridSplitter.DragCompleted += OnSplitterDragCompleted;

			// Monitor changes to view model
			ViewModel.PropertyChanged += OnDesignerViewModelPropertyChanged;
			ViewModel.ControlsVisibilityChanged += OnControlsVisibilityChanged;
			ViewModel.ControlsLockStateChanged += OnControlsLockStateChanged;

			((INotifyCollectionChanged)ViewModel.Selections).CollectionChanged += OnSelectionsCollectionChanged;

			// BUG: Added this workaround to get selection controls to come up for fileread properties
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				foreach (var selection in ViewModel.Selections)
					CreateSelectionControl(selection);
			}));

			// Set up listen to form change
			OnFormChanged(this, new PropertyChangedEventArgs("Form"));
		}

		/// <summary>
		/// Creates the selection control.
		/// </summary>
		/// <param name="selection">The selection.</param>
		private SelectionControl CreateSelectionControl(ControlSelectionViewModel selection)
		{
			// Returns null when the target has no Control yet; that selection then gets no
			// selection control.
			var control = selection.TargetViewModel.Control;
			if (control == null)
				return null;

			// Make sure this control does not show up as a snapshot anymore
			var hwndHostContainer = control as LookHwndHostContainer;
			// While selected, the hosted window is shown live rather than as a snapshot.
			// RemoveSelectionControl and ControlLoadedHandler turn snapshots back on.
			if (hwndHostContainer != null)
				hwndHostContainer.IsSnapshotEnabled = false;

			// Make sure the arrange pass gets executed first
			if (!control.IsArrangeValid)
				control.UpdateLayout();

			// Create control and attach it to the parent
			var controlSelection = new ControlSelectionControl(selection);
			controlSelection.Attach(OverlayCanvas);

			// Wire up events
			controlSelection.BeginPositioning += OnSelectionBeginPositioning;
			controlSelection.EndPositioning += OnSelectionEndPositioning;
			controlSelection.PositionChanging += OnSelectionPositionChanging;
			controlSelection.PositionChanged += OnSelectionPositionChanged;

			// Add to our collection
			m_SelectionControls.Add(controlSelection);

			return controlSelection;
		}

		/// <summary>
		/// Removes the selection control.
		/// </summary>
		/// <param name="selection">The selection.</param>
		private void RemoveSelectionControl(ControlSelectionViewModel selection)
		{
			// Look for the control
			foreach (var selectionControl in m_SelectionControls)
			{
				if (selectionControl.SelectionViewModel == selection)
				{
					RemoveSelectionControl(selectionControl);
					break;
				}
			}
		}

		/// <summary>
		/// Removes the selection control.
		/// </summary>
		/// <param name="selectionControl">The selection control.</param>
		private void RemoveSelectionControl(SelectionControl selectionControl)
		{
			// Make sure this control shows up as snapshot again
			var singleSelectionControl = selectionControl as SingleSelectionControl;
			if (singleSelectionControl != null)
			{
				var hwndHostContainer = singleSelectionControl.TargetControl as LookHwndHostContainer;
				if (hwndHostContainer != null)
					hwndHostContainer.IsSnapshotEnabled = true;
			}

			// Unhook events
			selectionControl.BeginPositioning -= OnSelectionEndPositioning;
			selectionControl.EndPositioning -= OnSelectionEndPositioning;
			selectionControl.PositionChanging -= OnSelectionPositionChanging;
			selectionControl.PositionChanged -= OnSelectionPositionChanged;

			// Remove from our collection and designer surface
			m_SelectionControls.Remove(selectionControl);
			selectionControl.Detach();
		}

		private void RemoveAllSelections()
		{
			// Copied because RemoveSelectionControl removes entries from m_SelectionControls.
			var controls = m_SelectionControls.ToArray();
			foreach (var selectionControl in controls)
			{
				RemoveSelectionControl(selectionControl);
			}
		}

		private void UpdateFormSelection()
		{
			if (ViewModel.FormSelection != null)
			{
				if (m_FormSelectionControl == null)
				{
					m_FormSelectionControl = new FormSelectionControl(ViewModel.FormSelection, FormContainer);
					m_FormSelectionControl.Attach(OverlayCanvas);

					// Wire up events
					m_FormSelectionControl.BeginPositioning += OnSelectionBeginPositioning;
					m_FormSelectionControl.EndPositioning += OnSelectionEndPositioning;
					m_FormSelectionControl.PositionChanging += OnSelectionPositionChanging;
					m_FormSelectionControl.PositionChanged += OnSelectionPositionChanged;
				}
			}
			else
			{
				if (m_FormSelectionControl != null)
				{
					// Unhook events
					m_FormSelectionControl.BeginPositioning -= OnSelectionBeginPositioning;
					m_FormSelectionControl.EndPositioning -= OnSelectionEndPositioning;
					m_FormSelectionControl.PositionChanging -= OnSelectionPositionChanging;
					m_FormSelectionControl.PositionChanged -= OnSelectionPositionChanged;

					// Remove from our collection and designer surface
					m_FormSelectionControl.Detach();
					m_FormSelectionControl = null;
				}
			}
		}

		private void UpdateGroupSelection()
		{
			if (ViewModel.GroupSelection != null)
			{
				if (m_GroupSelectionControl == null)
				{
					m_GroupSelectionControl = new GroupSelectionControl(ViewModel.GroupSelection, m_SelectionControls);
					m_GroupSelectionControl.Attach(OverlayCanvas);

					// Wire up events
					m_GroupSelectionControl.BeginPositioning += OnSelectionBeginPositioning;
					m_GroupSelectionControl.EndPositioning += OnSelectionEndPositioning;
					m_GroupSelectionControl.PositionChanging += OnSelectionPositionChanging;
					m_GroupSelectionControl.PositionChanged += OnSelectionPositionChanged;
				}
			}
			else
			{
				if (m_GroupSelectionControl != null)
				{
					// Unhook events
					m_GroupSelectionControl.BeginPositioning -= OnSelectionBeginPositioning;
					m_GroupSelectionControl.EndPositioning -= OnSelectionEndPositioning;
					m_GroupSelectionControl.PositionChanging -= OnSelectionPositionChanging;
					m_GroupSelectionControl.PositionChanged -= OnSelectionPositionChanged;

					// Remove from our collection and designer surface
					m_GroupSelectionControl.Detach();
					m_GroupSelectionControl = null;
				}
			}
		}

		private void MoveSelections(int deltaLeft, int deltaTop, int deltaWidth, int deltaHeight)
		{
			// Move all selections
			foreach (var controlSelectionControl in m_SelectionControls.OfType<ControlSelectionControl>())
			{
				var selectionViewModel = controlSelectionControl.SelectionViewModel;
				var controlViewModel = selectionViewModel.TargetViewModel;
				var control = selectionViewModel.TargetViewModel.Control;

				// Set control left/top directly, not through rect
				var left = controlViewModel.Left + deltaLeft;
				var top = controlViewModel.Top + deltaTop;
				// Width and height never drop below zero: a control 5 wide shrunk by
				// Ctrl+Shift+Left (10) ends at 0.
				var width = Math.Max(controlViewModel.ActualSize.Width + deltaWidth, 0);
				var height = Math.Max(controlViewModel.ActualSize.Height + deltaHeight, 0);
				var newRect = new Rect(left, top, width, height);

				// Add an undo with the new value
				var oldRect = new Rect(controlViewModel.Left, controlViewModel.Top, controlViewModel.ActualSize.Width, controlViewModel.ActualSize.Height);
				// The undo entry is recorded before the control is repositioned, using the
				// position the view model holds before the key press.
				ViewModel.CreateUndoForPositionChange(controlViewModel.Field, oldRect, newRect);
				RepositionControl(control, newRect);

				// Move the actual selection
				controlSelectionControl.SizeToTarget();
				controlSelectionControl.InvalidateVisual();
				controlSelectionControl.UpdateLayout();
			}

			// Don't forget group handle
			m_GroupSelectionControl?.SizeToTarget();
		}

		/// <summary>
		/// Walks up from the visual hit to the nearest SelectionControl and stops at OverlayCanvas;
		/// anything else yields null.
		/// </summary>
		private SelectionControl FindSelection(Point point)
		{
			var hitTestResult = VisualTreeHelper.HitTest(OverlayCanvas, point);
			if (hitTestResult == null)
				return null;

			var dependencyObject = hitTestResult.VisualHit;
			while (dependencyObject != null)
			{
				if (dependencyObject is SelectionControl)
					break;

				// If we reach the top of the tree, start over
				if (dependencyObject == OverlayCanvas)
				{
					dependencyObject = null;
					break;
				}

				dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
			}
			return dependencyObject as SelectionControl;
		}

		private SingleSelectionControl FindSelection(ControlViewModelBase controlViewModel)
		{
			// Look for the control
			foreach (var selectionControl in m_SelectionControls.OfType<SingleSelectionControl>())
			{
				if (selectionControl.TargetViewModel == controlViewModel)
					return selectionControl;
			}

			return null;
		}

		private void CreateSmartGuide(SmartGuide guide, ControlViewModelBase target)
		{
			// Do not show smart guides to rulers
			if (guide.Type == SmartGuideType.Ruler)
				return;

			// Look for a smart guide that corresponds to this one; if there is one, re-use it and don't create a new one
			SmartGuideControl smartGuideControl = null;
			foreach (var control in m_SmartGuideControls)
			{
				var smartGuide = control.DataContext as SmartGuide;
				// A guide control is reused only when type, edge, snap target and both coordinates
				// all match; otherwise a new one is attached.
				if (smartGuide != null && guide.Type == smartGuide.Type && guide.Edge == smartGuide.Edge &&
				    guide.SnapTo == smartGuide.SnapTo && guide.Coord1 == smartGuide.Coord1 && guide.Coord2 == smartGuide.Coord2)
				{
					smartGuideControl = control;
					smartGuideControl.Visibility = Visibility.Visible;
					break;
				}
			}

			// Create the smart guide first
			if (smartGuideControl == null)
			{
				smartGuideControl = new SmartGuideControl
				{
					DataContext = guide
				};
				smartGuideControl.Attach(OverlayCanvas, guide, target);

				// Track adorners in collection
				m_SmartGuideControls.Add(smartGuideControl);
			}
		}

		private void RemoveSmartGuide(SmartGuideControl smartGuideControl)
		{
			smartGuideControl.Detach();
			m_SmartGuideControls.Remove(smartGuideControl);
		}

		private RulerGuideControl CreateRulerGuide(RulerControl rulerControl)
		{
			var viewModel = new RulerGuide(rulerControl.Orientation);
			ViewModel.RulerGuides.Add(viewModel);

			// Create the guide control
			var control = new RulerGuideControl
			{
				DataContext = viewModel
			};
			m_RulerGuideControls.Add(control);
			control.Attach(OverlayCanvas, FormContainer.Form, rulerControl, rulerControl == HorizontalRuler ? VerticalRuler : HorizontalRuler);
			control.Moved += OnRulerGuideMoved;

			// Good to go now
			return control;
		}

		private void RemoveRulerGuide(RulerGuideControl rulerGuideControl)
		{
			m_RulerGuideControls.Remove(rulerGuideControl);
			rulerGuideControl.Detach();
			rulerGuideControl.Moved -= OnRulerGuideMoved;

			ViewModel.RulerGuides.Remove(rulerGuideControl.DataContext as RulerGuide);
		}

		private void CreateSelectionPreview(ControlViewModelBase control)
		{
			if (control?.Control == null)
				return;

			// Calculate position in canvas
			var topLeft = control.Control.TranslatePoint(new Point(0.0, 0.0), OverlayCanvas);
			var bottomRight = control.Control.TranslatePoint(new Point(control.Control.ActualWidth, control.Control.ActualHeight), OverlayCanvas);

			// Do not add if already being previewd
			if (m_PreviewVisuals.ContainsKey(control))
				return;

			// Create and show
			var visual = new Rectangle
			{
				Stroke = new SolidColorBrush(Color.FromArgb(255, 116, 142, 170)),
				StrokeThickness = 2,
				StrokeDashCap = PenLineCap.Round,
				StrokeDashArray = new DoubleCollection(new[] {0.5, 1.5})
			};
			// Z-index 3 keeps previews below smart guides (4) and selection controls (5).
			visual.SetValue(Panel.ZIndexProperty, SelectionPreviewZIndex);
			// Min and Abs keep the rectangle positive even if a transform flips the translated
			// corners.
			visual.SetValue(Canvas.LeftProperty, Math.Min(topLeft.X, bottomRight.X));
			visual.SetValue(Canvas.TopProperty, Math.Min(topLeft.Y, bottomRight.Y));
			visual.Width = Math.Abs(bottomRight.X - topLeft.X);
			visual.Height = Math.Abs(bottomRight.Y - topLeft.Y);
			OverlayCanvas.Children.Add(visual);

			// Save off
			m_PreviewVisuals.Add(control, visual);
		}

		/// <summary>
		/// The previews are rebuilt from scratch on every lasso move.
		/// </summary>
		private void CreateSelectionPreviewsWithinLasso()
		{
			// Determine rect of the lasso
			var rect = new Rect((double)m_LassoVisual.GetValue(Canvas.LeftProperty), (double)m_LassoVisual.GetValue(Canvas.TopProperty),
				m_LassoVisual.Width, m_LassoVisual.Height);

			// Find all the controls that are in the rect
			var hits = FindControlsInRect(rect, m_LassoParent);

			// Remove all previous visuals
			RemoveSelectionPreviews();

			foreach (var controlViewModel in hits)
			{
				CreateSelectionPreview(controlViewModel);
			}
		}

		private void RemoveSelectionPreviews()
		{
			foreach (var visual in m_PreviewVisuals.Values)
			{
				OverlayCanvas.Children.Remove(visual);
			}
			m_PreviewVisuals.Clear();
		}

		private void RepositionControl(Control control, Rect rect)
		{
			// Only controls bound to a ControlViewModel with a field, and not locked, change; any
			// other call leaves the control as it is.
			var controlViewModel = control.DataContext as ControlViewModel;
			if (controlViewModel?.Field != null)
			{
				if (controlViewModel.IsLocked)
					return;

				controlViewModel.Left = rect.Left;
				controlViewModel.Top = rect.Top;
				controlViewModel.Width = rect.Width;
				controlViewModel.Height = rect.Height;
			}
		}

		/// <summary>
		/// Raises a synthetic MouseMove on the selection control holding the capture, so a drag
		/// reacts to Shift or Alt changing while the pointer stays still. It does nothing when no
		/// selection control has capture.
		/// </summary>
		private void SimulateMouseMove()
		{
			var selectionControl = Mouse.Captured as SelectionControl;
			if (selectionControl != null)
			{
				var e = new MouseEventArgs(Mouse.PrimaryDevice, 0);
				e.RoutedEvent = MouseMoveEvent;
				e.Source = selectionControl;
				selectionControl.RaiseEvent(e);
			}
		}

		private void ShowDebugInfo(string message)
		{
			var builder = new StringBuilder();
			builder.Append($"Mode={ViewModel.Mode} ");

			if (ViewModel.Selections.Count > 0)
			{
				if (ViewModel.Selections.Count > 1)
				{
					builder.Append($"{ViewModel.Selections.Count} selections: ");
				}
				else
				{
					var controlSelection = ViewModel.Selections[0];
					builder.Append($"{controlSelection.TargetViewModel.Field.Type}: ");
				}
			}

			var captured = Mouse.Captured;
			if (captured != null)
				builder.Append("CapturedBy(" + captured + ") ");
			if (IsMouseCaptured)
				builder.Append("IsMouseCaptured=True ");

			if (m_CapturingControlDesigner != null)
				builder.Append("CapturingControlDesigner(" + m_CapturingControlDesigner + ") ");

			builder.Append(message);
			DebugMessage.Text = builder.ToString();
		}

		/// <summary>
		/// Sets the ruler origins to the drop parent's position inside the form client, so the
		/// rulers read in drop-parent coordinates. It runs after every arrange and whenever the
		/// drop parent changes. The form's Width and Height must be set explicitly; NaN (auto)
		/// leaves the offsets unchanged. Arranging with that explicit size lets TranslatePoint see
		/// current positions.
		/// </summary>
		private void UpdateRulerOffsets()
		{
			// Check for nulls (tests)
			if (FormContainer == null)
				return;

			// We must have applied a template for the visual tree to be fully set up; this is especially important for the
			// presentation container
			if (FormContainer.Form == null)
				FormContainer.ApplyTemplate();
			if (FormContainer.Form.Client == null)
				FormContainer.Form.ApplyTemplate();

			// Must have computed a size
			if (FormContainer.Form?.Client == null || double.IsNaN(FormContainer.Form.Width) || double.IsNaN(FormContainer.Form.Height))
				return;

			// This is not great, but if the drop parent is set and has an arrange pass, be sure it gets done
			if (!FormContainer.Form.IsArrangeValid)
				FormContainer.Form.Arrange(new Rect(new Size(FormContainer.Form.Width, FormContainer.Form.Height)));

			// Find the point of translation for the ruler guides
			Control dropParent = FormContainer.Form.Client;
			if (DropParent?.Control != null)
				dropParent = DropParent.Control;

			// Now find X/Y offset and settings so we can reflect the change in the ruler
			var offset = new Point(0.0, 0.0);
			if (dropParent != FormContainer.Form.Client)
			{
				offset = dropParent.TranslatePoint(new Point(0.0, 0.0), FormContainer.Form.Client);
			}

			// Offsets are rounded to whole units, e.g. (12.6, 30.2) gives 13 and 30.
			HorizontalRuler.Offset = Math.Round(offset.X);
			VerticalRuler.Offset = Math.Round(offset.Y);
		}

		/// <summary>
		/// Creates the control adorners.
		/// </summary>
		private void CreateControlAdorners()
		{
			var controlViewModels = new List<ControlViewModel>();
			controlViewModels.AddRange(ViewModel.Form.ControlViewModels);
			controlViewModels.AddRange(ViewModel.FunctionKeyBar.Children);
			foreach (var controlViewModel in controlViewModels)
			{
				var control = controlViewModel.Control;
				if (control == null)
				{
					// A view model whose Control does not exist yet gets a one-shot handler.
					// ControlViewModelPropertyChangedHandler applies its adorners once "Control"
					// is reported and then unsubscribes.
					controlViewModel.PropertyChanged += ControlViewModelPropertyChangedHandler;
				}
				else
				{
					ShowOrHideAdornerOf(controlViewModel);
				}
			}
		}

		private void ControlViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Control")
			{
				var controlViewModel = sender as ControlViewModel;
				if (controlViewModel != null)
				{
					ShowOrHideAdornerOf(controlViewModel);
					controlViewModel.PropertyChanged -= ControlViewModelPropertyChangedHandler;
				}
			}
		}

		private void ShowOrHideAdornerOf(ControlViewModel controlViewModel)
		{
			var control = controlViewModel.Control;

			// Some control designer implementations provide a visual child that should be decorated
			var controlDesigner = ViewModel.GetControlDesigner(controlViewModel);
			if (controlDesigner != null)
			{
				control = controlDesigner.GetAdornerControl(control);
				if (control == null)
					return;
			}

			// Show or hide adorners as necessary
			var adornerLayer = AdornerLayer.GetAdornerLayer(control);
			if (adornerLayer != null)
			{
				if (!controlViewModel.Field.Visible && ViewModel.ShowHiddenFields)
					AddAdorner(control, adornerLayer, new HiddenControlAdorner(controlViewModel.Control));
				else
					RemoveAdorner(control, adornerLayer, typeof(HiddenControlAdorner));

				// The locked adorner is shown only while a locked control is also selected, which
				// is why both selection changes and lock changes rebuild adorners.
				if (controlViewModel.IsLocked && FindSelection(controlViewModel) != null)
					AddAdorner(control, adornerLayer, new LockedControlAdorner(controlViewModel.Control));
				else
					RemoveAdorner(control, adornerLayer, typeof(LockedControlAdorner));
			}
			else
			{
				// No AdornerLayer is found above the element yet, so the adorners are applied
				// again from the control's Loaded event.
				control.Loaded += ControlLoadedHandler;
			}
		}

		private void AddAdorner(Control control, AdornerLayer adornerLayer, Adorner newAdorner)
		{
			// GetAdorners returns null when the element has no adorners. At most one adorner of
			// each type is kept per element.
			var adorner = adornerLayer.GetAdorners(control)?.FirstOrDefault(a => a.GetType() == newAdorner.GetType());
			if (adorner == null)
				adornerLayer.Add(newAdorner);
		}

		private void RemoveAdorner(Control control, AdornerLayer adornerLayer, Type adornerType)
		{
			var adorner = adornerLayer.GetAdorners(control)?.FirstOrDefault(a => a.GetType() == adornerType);
			if (adorner != null)
				adornerLayer.Remove(adorner);
		}

		private void ControlLoadedHandler(object sender, RoutedEventArgs e)
		{
			var control = sender as Control;
			var controlViewModel = control?.DataContext as ControlViewModel;
			if (controlViewModel != null)
			{
				ShowOrHideAdornerOf(controlViewModel);

				// Redirect back to hwnd host
				var hwndHostContainer = control as LookHwndHostContainer;
				if (hwndHostContainer != null)
					hwndHostContainer.IsSnapshotEnabled = true;

				control.Loaded -= ControlLoadedHandler;
			}
		}

		#endregion

		#region In-Place Editing

		public static readonly DependencyProperty InPlaceEditingActiveProperty = DependencyProperty.Register("InPlaceEditingActive",
			typeof(bool), typeof(DesignerView), new PropertyMetadata(false));

		public bool InPlaceEditingActive
		{
			get { return (bool)GetValue(InPlaceEditingActiveProperty); }
			set { SetValue(InPlaceEditingActiveProperty, value); }
		}

		/// <summary>
		/// Starts editing, over the single selected control, the text property named by the
		/// designer's InPlaceEditing. It returns false without showing a text box when there is not
		/// exactly one selection, or when the designer, editing info, field or text element is
		/// missing.
		/// </summary>
		private bool BeginInPlaceEditing()
		{
			// Only allow in-place editing with a single selection
			if (ViewModel.Selections.Count != 1)
				return false;
			var controlSelection = ViewModel.Selections[0];
			var controlDesigner = ViewModel.GetControlDesigner(controlSelection.TargetViewModel);

			// Some controls do not support in-place editing at all
			if (controlDesigner == null)
				return false;

			// If there is a previous editing session active, end it first
			if (m_InPlaceTextBox != null)
				EndInPlaceEditing();

			// Store editing session information, and check that the text element itself is available
			m_InPlaceEditing = controlDesigner.GetInPlaceEditing(controlSelection.TargetViewModel);
			if (m_InPlaceEditing == null)
				return false;

			// Remember the original text of the edited property
			m_InPlaceOriginalText = null;
			m_InPlaceField = controlSelection.TargetViewModel.Field;
			if (m_InPlaceField == null)
			{
				m_InPlaceEditing = null;
				return false;
			}
			var property = m_InPlaceField.GetType().GetProperty(m_InPlaceEditing.PropertyName);
			// The property is read as a string; a property of another type fails this cast.
			if (null != property) m_InPlaceOriginalText = (string)property.GetValue(m_InPlaceField, null);
			var textElement = m_InPlaceEditing.TextElement;
			if (textElement == null)
			{
				m_InPlaceEditing = null;
				return false;
			}

			// Position and prepare a text box where we will put the new text; if the text element is a text box, make
			// sure we mirror the border appearance and prevent that the text box hides itself behind the border
			m_InPlaceTextBox = new TextBox();

			// Change the style to make it inline
			m_InPlaceTextBox.BorderThickness = new Thickness(0.0);
			m_InPlaceTextBox.Margin = new Thickness(0.0);
			m_InPlaceTextBox.Padding = new Thickness(0.0);
			m_InPlaceTextBox.VerticalContentAlignment = VerticalAlignment.Center;
			m_InPlaceTextBox.SnapsToDevicePixels = true;

			// Use the same font as the text element
			m_InPlaceTextBox.FontFamily = (FontFamily)textElement.GetValue(TextBlock.FontFamilyProperty);
			m_InPlaceTextBox.FontSize = (double)textElement.GetValue(TextBlock.FontSizeProperty);
			m_InPlaceTextBox.FontWeight = (FontWeight)textElement.GetValue(TextBlock.FontWeightProperty);
			m_InPlaceTextBox.FontStyle = (FontStyle)textElement.GetValue(TextBlock.FontStyleProperty);
			if (m_InPlaceOriginalText != null)
				m_InPlaceTextBox.Text = m_InPlaceOriginalText;

			// We need to apply the same scaling that the control is displayed with; since this should be far higher in
			// the stack pointing down; we cannot just get a lookup up to the presentation container itself
			var parent = FormContainer.Parent as FrameworkElement;
			// FormContainer's parent is FormCanvas, which carries the zoom transform, so the text
			// box is scaled like the control it covers.
			m_InPlaceTextBox.LayoutTransform = parent.LayoutTransform;

			// Hook the text box to give us control as the user edits the text
			m_InPlaceTextBox.PreviewKeyDown += OnInPlaceTextBoxPreviewKeyDown;
			m_InPlaceTextBox.TextChanged += OnInPlaceTextBoxTextChanged;
			m_InPlaceTextBox.LostFocus += OnInPlaceTextBoxLostFocus;

			// Add the textbox overlaying the original text, and move it into position
			OverlayCanvas.Children.Add(m_InPlaceTextBox);
			// The box is in the overlay before it is measured and positioned. Focus comes last, so
			// from then on losing focus ends the session.
			UpdateInPlaceEditingPosition();
			m_InPlaceTextBox.SelectAll();
			m_InPlaceTextBox.Focus();

			// Flag that we are editing and return success
			InPlaceEditingActive = true;
			return true;
		}

		/// <summary>
		/// An undo entry is recorded only when the text differs by ordinal comparison, so a change
		/// of case alone still counts as an edit. Handlers are removed before the box leaves the
		/// overlay, so losing focus on removal cannot end the session again.
		/// </summary>
		private void EndInPlaceEditing()
		{
			// This function can be called multiple times, guard against re-entrancy
			if (m_InPlaceTextBox == null)
				return;

			// Only add undo information when there is a change, avoid useless loops
			if (string.CompareOrdinal(m_InPlaceOriginalText, m_InPlaceTextBox.Text) != 0)
			{
				ViewModel.CreateUndoForPropertyChange(m_InPlaceField, m_InPlaceEditing.PropertyName, m_InPlaceOriginalText, m_InPlaceTextBox.Text);
				ViewModel.UndoManager.Commit("In-place Editing");
			}

			// Unhook events
			m_InPlaceTextBox.LostFocus -= OnInPlaceTextBoxLostFocus;
			m_InPlaceTextBox.TextChanged -= OnInPlaceTextBoxTextChanged;
			m_InPlaceTextBox.PreviewKeyDown -= OnInPlaceTextBoxPreviewKeyDown;

			// Remove in-place text box and forget about it
			OverlayCanvas.Children.Remove(m_InPlaceTextBox);
			m_InPlaceEditing = null;
			m_InPlaceTextBox = null;
			InPlaceEditingActive = false;

			// Give keyboard focus back to the surface for fast navigation
			Keyboard.Focus(this);
		}

		private void OnInPlaceTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Return:
				// On Escape, restoring the text raises TextChanged, which writes the original
				// value back to the field. EndInPlaceEditing then finds no difference and records
				// no undo.
				case Key.Escape:
					// Rollback everything
					if (e.Key == Key.Escape)
						m_InPlaceTextBox.Text = m_InPlaceOriginalText;

					// Close editing session
					EndInPlaceEditing();
					e.Handled = true;
					break;
			}
		}

		/// <summary>
		/// Selections[0] is the control being edited, since editing only starts with exactly one
		/// selection.
		/// </summary>
		private void OnInPlaceTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// Use the primary selection since that is the one that was double clicked on
			var field = ViewModel.Selections[0].TargetViewModel.Field;
			if (field != null)
			{
				var property = field.GetType().GetProperty(m_InPlaceEditing.PropertyName);
				if (null != property)
				{
					// The field is updated on every keystroke, while the undo for the whole edit
					// is recorded once in EndInPlaceEditing. Resetting Text after a failed set
					// raises TextChanged once more with the value the field still holds.
					try
					{
						// Set the new value everytime the user changes it; such as 'Main Visual' for a tab page control
						property.SetValue(field, m_InPlaceTextBox.Text, null);
					}
					catch (Exception)
					{
						// Textbox could contain non-numeric or otherwise unparseable characters
						m_InPlaceTextBox.Text = (string) property.GetValue(field, null);
					}

					// The size might change now
					UpdateInPlaceEditingPosition();
				}
			}
		}

		private void OnInPlaceTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			EndInPlaceEditing();
		}

		private void UpdateInPlaceEditingPosition()
		{
			m_InPlaceTextBox.UpdateLayout();
			var p = m_InPlaceEditing.TextElement.TranslatePoint(new Point(0.0, 0.0), OverlayCanvas);
			// The box starts 2 units left of the text and is 4 wider, 2 on each side: text at x
			// 100 and 60 wide gives left 98 and width 64. Width is in unscaled units because the
			// box carries the zoom LayoutTransform, while Left is in overlay units.
			m_InPlaceTextBox.SetValue(Canvas.LeftProperty, p.X - 2);
			m_InPlaceTextBox.SetValue(Canvas.TopProperty, p.Y);
			m_InPlaceTextBox.Width = m_InPlaceEditing.TextElement.ActualWidth + 4;
			m_InPlaceTextBox.Height = m_InPlaceEditing.TextElement.ActualHeight;
			// Z-index 7 keeps the box above every selection control.
			m_InPlaceTextBox.SetValue(Panel.ZIndexProperty, InPlaceEditingZIndex);
		}

		#endregion
	}
}
