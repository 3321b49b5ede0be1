/*
 * Design-time handling for function keys in a key bar: a context-menu entry adds a key, in-place
 * editing edits each key's Text, and left mouse down, move and up together implement drag
 * reordering. Mouse down selects the pressed key and captures the mouse. Once the pointer has
 * moved more than 2 pixels, each move computes an insert index along the bar or, for an
 * overflowing bar, inside the overflow popup, which is lifted onto the designer's overlay canvas
 * while the drag lasts. Mouse up applies the move as one undoable step. KeyBar, m_FunctionKey,
 * m_InsertIndex and m_OverflowPopupChild carry state from one call to the next, so the calls must
 * arrive in that order.
 */
namespace ixrinia.Designer
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Windows.Resources;

	using ixrinia.ApplicationContext;
	using ixrinia.Recognition;
	using ixrinia.WpfControls;
	using ixrinia.Utilities;
	using ixrinia.Utilities.UI;
	using Resources = ixrinia.Resources;

	public class FunctionKeyControlDesigner : ControlDesigner
	{
		/// <summary>
		/// A single static command shared by every instance; each menu item binds it to that
		/// instance's handlers through its own CommandBinding.
		/// </summary>
		public static readonly DesignerCommand AddFunctionKeyCommand = new DesignerCommand("Add Function Key", "AddFunctionKey");

		// --- Properties

		public LookFunctionKeyBar KeyBar { get; set; }
		/// <summary>
		/// True exactly while the popup's content is held on the overlay canvas; only
		/// SimulateOverflowPopup sets or clears that field.
		/// </summary>
		public bool IsOverflowSimulated	{ get { return m_OverflowPopupChild != null; } }

		// --- Constructor and Destructor

		public FunctionKeyControlDesigner(DesignerViewModel designer)
		:	base(designer)
		{
		}

		// --- Methods

		public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			// The separator and entry are appended to whatever items are already in the list; the
			// form designer also forwards its right-clicks here, so the entry appears there too.
			menuItems.Add(new SeparatorViewModel());

			var item = new MenuItemViewModel()
			{
				Text = Resources.UIStrings.MenuAddFunctionKey,
				Command = AddFunctionKeyCommand,
				CommandParameter = controlViewModel,
				CommandBinding = new CommandBinding(AddFunctionKeyCommand, DoAddFunctionKey, CanAddFunctionKey),
				IconSource = "{lookFunctionKeyImage}",
			};
			menuItems.Add(item);
		}

		public void CanAddFunctionKey(object sender, CanExecuteRoutedEventArgs e)
		{
			// CanExecute starts out false and is set to true only when the command is routed from
			// a ContextMenu, so the command is enabled only from the menu.
			if (sender is ContextMenu)
				e.CanExecute = true;
		}

		public void DoAddFunctionKey(object sender, ExecutedRoutedEventArgs e)
		{
			// If the popup is currently simulated, its content is first handed back to the real
			// popup, and only then does the designer add the key.
			if (this.IsOverflowSimulated)
			{
				var designerView = VisualHelper.FindParent<DesignerView>(KeyBar, null);
				SimulateOverflowPopup(designerView, false);
			}

			this.Designer.AddFunctionKey();
		}

		public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
		{
			// The cast throws if the control is not a LookFunctionKey.
			var functionKey = (LookFunctionKey)controlViewModel.Control;
			return new InPlaceEditing("Text", functionKey.TextBlockElement);
		}

		// --- Events

		private LookFunctionKey m_FunctionKey;
		/// <summary>
		/// Becomes true only once the drag threshold in OnMouseMove is crossed; a plain click
		/// leaves it false.
		/// </summary>
		private bool m_IsReordering;
		/// <summary>
		/// Position of the press in KeyBar coordinates, the same space that OnMouseMove measures
		/// in.
		/// </summary>
		private Point m_ClickPoint;
		/// <summary>
		/// The popup content while it sits on the overlay canvas; null at all other times.
		/// </summary>
		private FrameworkElement m_OverflowPopupChild;
		/// <summary>
		/// At most one insert marker exists at a time, because each Create method removes both
		/// markers before adding its own.
		/// </summary>
		private UIElement m_HorizontalInsertVisual;
		private UIElement m_VerticalInsertVisual;
		private Cursor m_ReorderHorizontalCursor;
		private Cursor m_ReorderVerticalCursor;

		private Cursor ReorderHorizontalCursor
		{
			get
			{
				// The cursor is loaded on first use and then cached. If the resource stream is
				// missing, the field stays null, the getter returns null, and the load is tried
				// again on the next call.
				if (m_ReorderHorizontalCursor == null)
				{
					Stream cursorStream = Application.GetResourceStream(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/ReorderH.cur"))?.Stream;
					if (cursorStream != null)
						m_ReorderHorizontalCursor = new Cursor(cursorStream);
				}

				return m_ReorderHorizontalCursor;
			}
		}
		private Cursor ReorderVerticalCursor
		{
			get
			{
				if (m_ReorderVerticalCursor == null)
				{
					Stream cursorStream = Application.GetResourceStream(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/ReorderV.cur"))?.Stream;
					if (cursorStream != null)
						m_ReorderVerticalCursor = new Cursor(cursorStream);
				}

				return m_ReorderVerticalCursor;
			}
		}
		/// <summary>
		/// -1 means that no insert position has been computed yet; ReorderFunctionKey ignores
		/// values outside 0..count.
		/// </summary>
		private int m_InsertIndex = -1;

		public override bool OnMouseLeftButtonDown(DesignerView designerView, Control control, MouseButtonEventArgs e)
		{
			// Double clicks are not handled here and pass on to other handlers.
			if (e.ClickCount > 1)
				return false;

			// NOTE: This enables reorder dragging for LookFunctionKey.
			m_FunctionKey = control as LookFunctionKey;
			// A press that is not on a key only matters while the overflow popup is simulated.
			if (m_FunctionKey == null)
			{
				if (!this.IsOverflowSimulated)
					return false;

				// NOTE: This handles when the LookFunctionKey overflow button is pressed
				//       down when the designer has the popup simulation active.
				var hitResult = VisualTreeHelper.HitTest(this.KeyBar.OverflowButton, e.GetPosition(this.KeyBar.OverflowButton));
				// A press on the overflow button while the popup is simulated closes the
				// simulation; this pairs with the form designer, which opens it.
				if (hitResult != null)
				{
					this.SimulateOverflowPopup(designerView, false);

					e.Handled = true;
					return true;
				}

				// NOTE: This checks to see if the last OnMouseLeftButtonDown event
				//       came across from the simulated Overflow popup when it is displayed.
				hitResult = VisualTreeHelper.HitTest(m_OverflowPopupChild, e.GetPosition(m_OverflowPopupChild));
				// A press outside the lifted popup closes the simulation and returns false, so the
				// event goes on to other handlers.
				if (hitResult == null)
				{
					this.SimulateOverflowPopup(designerView, false);
					return false;
				}

				// The press landed inside the popup, so the code walks up from the hit visual to
				// find the key that owns it.
				m_FunctionKey = VisualHelper.FindParent<LookFunctionKey>((UIElement)hitResult.VisualHit, null);
				if (m_FunctionKey == null)
					return false;
			}
			else
			{
				// NOTE: There is not straightforward way to get the LookFunctionKeyBar
				//       that m_FunctionKey belongs to so we have to search for it.
				this.KeyBar = VisualHelper.FindParent<LookFunctionKeyBar>(m_FunctionKey, null);
			}

			// Holding either Ctrl key sets the multi-selection flag that is passed to
			// AddSelection.
			bool hasMultiSelection = false;
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				hasMultiSelection = true;

			var viewModel = m_FunctionKey.DataContext as FunctionKeyViewModel;
			this.Designer.AddSelection(viewModel, hasMultiSelection);

			// Each press resets the drag state, so a stale insert index from an earlier drag
			// cannot be applied.
			m_ClickPoint = e.GetPosition(this.KeyBar);
			m_IsReordering = false;
			m_InsertIndex = -1;

			// Capturing the mouse keeps the move and up events coming to this designer even after
			// the pointer leaves the key.
			designerView.ControlDesignerCaptureMouse(this, control, true);

			return true;
		}

		public override bool OnMouseLeftButtonUp(DesignerView designerView, Control control, MouseButtonEventArgs e)
		{
			// With no pressed key, the event is reported as handled without any action.
			if (m_FunctionKey == null)
				return true;

			if (m_IsReordering)
			{
				// The markers are removed, the move is committed, the popup content is returned
				// and the cursor is reset, in that order.
				RemoveInsertVisuals(designerView.OverlayCanvas);
				ReorderFunctionKey();

				this.SimulateOverflowPopup(designerView, false);
				designerView.Cursor = null;

				m_IsReordering = false;
			}

			// While the simulation is still active (a click with no drag), the capture that
			// SimulateOverflowPopup took stays in place; it is released when the popup closes.
			if (!this.IsOverflowSimulated)
				designerView.ControlDesignerCaptureMouse(this, control, false);

			m_FunctionKey = null;

			e.Handled = true;

			return true;
		}

		public override bool OnMouseMove(DesignerView designerView, Control control, MouseEventArgs e)
		{
			if (m_FunctionKey == null)
				return true;

			// A move that arrives without the left button held does nothing.
			if (e.LeftButton != MouseButtonState.Pressed)
				return true;

			var point = e.GetPosition(this.KeyBar);

			if (!m_IsReordering)
			{
				// NOTE: This verifies that the mouse has moved at least [2, 2] pixels
				//       before initiating reordering.
				if (Math.Abs(point.X - m_ClickPoint.X) > 2.0 ||
					Math.Abs(point.Y - m_ClickPoint.Y) > 2.0)
				{
					m_IsReordering = true;

					// On an overflowing bar, the popup is shown when the drag starts so that keys
					// hidden in it can be drop targets.
					if (this.KeyBar.IsOverflowUsed)
						this.SimulateOverflowPopup(designerView, true);
				}
				else
				{
					return true;
				}
			}

			var keyBarRect = new Rect(0.0, 0.0, this.KeyBar.ActualWidth, this.KeyBar.ActualHeight);
			// A pointer inside the bar's own bounds means a horizontal insert.
			if (keyBarRect.Contains(point))
			{
				var keyPoint = new Point(0.0, 0.0);
				var keyBarVM = (FunctionKeyBarViewModel)this.KeyBar.DataContext;

				// The scan stops at the first visible key whose right edge minus 20 is right of
				// the pointer; the index is that key's index and the marker goes at its left edge.
				// Hidden keys are skipped but still counted. Example: with right edges at 80 and
				// 160 and the pointer at X 100, the first key fails (100 < 60 is false) and the
				// second matches (100 < 140), so the index is 1. If no key matches, the index
				// equals Count and the marker stays at the last visible key's right edge.
				m_InsertIndex = 0;
				while (m_InsertIndex < keyBarVM.Children.Count)
				{
					var keyDesigner = (LookFunctionKey)keyBarVM.Children[m_InsertIndex].Control;
					if (keyDesigner.IsVisible)
					{
						// Keys inside the lifted popup are not on the bar, so the scan stops
						// before the first of them and the marker sits after the last key on the
						// bar.
						if (m_OverflowPopupChild != null && m_OverflowPopupChild.IsAncestorOf(keyDesigner))
							break;

						keyPoint = keyDesigner.TranslatePoint(new Point(keyDesigner.ActualWidth, 0.0), this.KeyBar);
						if (point.X < keyPoint.X - 20.0) // could cause a problem if resized at a bad time, but 20.0 is very generous!
						{
							keyPoint = keyDesigner.TranslatePoint(new Point(0.0, 0.0), this.KeyBar);
							break;
						}
					}
					m_InsertIndex++;
				}

				// The marker is created once per drag and then only repositioned on later moves.
				if (m_HorizontalInsertVisual == null)
					CreateHorizontalInsertVisual(designerView.OverlayCanvas);

				var canvasPoint = this.KeyBar.TranslatePoint(new Point(keyPoint.X, 0.0), designerView.OverlayCanvas);
				canvasPoint.X = Math.Round(canvasPoint.X);
				// The marker is 17 wide with its stem at x 7.5 to 9.5, so Left = X - 9 centres the
				// stem on the insert position; the -2 starts it just above the bar.
				m_HorizontalInsertVisual.SetValue(Canvas.LeftProperty, canvasPoint.X - 9);
				m_HorizontalInsertVisual.SetValue(Canvas.TopProperty, canvasPoint.Y - 2);

				designerView.Cursor = ReorderHorizontalCursor;

				return true;
			}

			// When the pointer is outside the bar, the lifted popup is tried as a vertical drop
			// target.
			if (m_OverflowPopupChild != null)
			{
				point = e.GetPosition(m_OverflowPopupChild);
				var popupChildRect = new Rect(0.0, 0.0, m_OverflowPopupChild.ActualWidth, m_OverflowPopupChild.ActualHeight);
				if (popupChildRect.Contains(point))
				{
					var keyPoint = new Point(0.0, 0.0);
					var keyBarVM = (FunctionKeyBarViewModel)this.KeyBar.DataContext;

					m_InsertIndex = 0;
					// The same scan, run vertically: only visible keys inside the popup are
					// tested, against their bottom edge minus 5, and the marker goes at the top of
					// the matching key.
					while (m_InsertIndex < keyBarVM.Children.Count)
					{
						var keyDesigner = (LookFunctionKey)keyBarVM.Children[m_InsertIndex].Control;
						if (keyDesigner.IsVisible && m_OverflowPopupChild.IsAncestorOf(keyDesigner))
						{
							keyPoint = keyDesigner.TranslatePoint(new Point(0.0, keyDesigner.ActualHeight), m_OverflowPopupChild);
							if (point.Y < keyPoint.Y - 5.0)
							{
								keyPoint = keyDesigner.TranslatePoint(new Point(0.0, 0.0), m_OverflowPopupChild);
								break;
							}
						}
						m_InsertIndex++;
					}

					if (m_VerticalInsertVisual == null)
						CreateVerticalInsertVisual(designerView.OverlayCanvas);

					var canvasPoint = m_OverflowPopupChild.TranslatePoint(new Point(0.0, keyPoint.Y), designerView.OverlayCanvas);
					canvasPoint.Y = Math.Round(canvasPoint.Y);
					// The marker is 17 tall with its stem at y 7 to 9, so Top = Y - 8 centres the
					// stem on the position. Its width is the popup width plus 15, so Left = X - 7
					// makes the stem span the popup.
					m_VerticalInsertVisual.SetValue(Canvas.LeftProperty, canvasPoint.X - 7);
					m_VerticalInsertVisual.SetValue(Canvas.TopProperty, canvasPoint.Y - 8);

					designerView.Cursor = ReorderVerticalCursor;

					return true;
				}
			}

			// Outside both the bar and the popup, the cursor shows that there is no drop target
			// here.
			designerView.Cursor = Cursors.No;

			return true;
		}

		private void ReorderFunctionKey()
		{
			var keyBarVM = this.KeyBar.DataContext as FunctionKeyBarViewModel;
			var keyVM = m_FunctionKey.DataContext as FunctionKeyViewModel;

			var screen = keyBarVM.Screen;
			int currentIndex = keyBarVM.Children.IndexOf(keyVM);
			int count = keyBarVM.Children.Count;
			// An index of -1 (no position was computed) or one past the end produces no move and
			// no undo entry.
			if (m_InsertIndex < 0 || m_InsertIndex > count)
				return;

			// The undo indices are derived from the insert position relative to the key's current
			// index; redo repeats the same Move as the forward step.
			int undoFromIndex = m_InsertIndex > currentIndex ? m_InsertIndex - 1 : m_InsertIndex;
			int undoToIndex = m_InsertIndex < currentIndex ? currentIndex + 1 : currentIndex;
			if (undoFromIndex >= count)
				undoFromIndex = count - 1;

			// The field is copied into a local so the redo lambda keeps this value; later drags
			// overwrite m_InsertIndex.
			int insertIndex = m_InsertIndex;

			// Add Undoable to handle two-way undoing
			var reorderUndo = new Undoable(
				() => { screen.FunctionKeys.Move(undoFromIndex, undoToIndex); return true; },
				() => { screen.FunctionKeys.Move(currentIndex, insertIndex); return true; },
				"", false);
			// The undoable is added before the forward Move, and Commit then records both as a
			// single step labelled with the key order.
			this.Designer.UndoManager.Add(reorderUndo);

			screen.FunctionKeys.Move(currentIndex, m_InsertIndex);

			// Commit the single undoable
			this.Designer.UndoManager.Commit("Function Key Order");
		}

		public void SimulateOverflowPopup(DesignerView designerView, bool show)
		{
			if (show)
			{
				// A second show while the popup is already simulated does nothing; a hide with
				// nothing lifted also does nothing.
				if (m_OverflowPopupChild == null)
				{
					// NOTE: This generates the Overflow popup to be the logical child of the LookFormField.
					this.KeyBar.OverflowPopup.IsOpen = true;
					// Opening the popup and forcing layout makes its content exist at a valid
					// position before that position is translated onto the overlay.
					this.KeyBar.OverflowPopup.UpdateLayout();

					// NOTE: This captures where the Overflow popup is currently located and then
					//       moves it into the Form designer overlay canvas above all other controls.
					m_OverflowPopupChild = (FrameworkElement)this.KeyBar.OverflowPopup.Child;
					var point = m_OverflowPopupChild.TranslatePoint(new Point(0.0, 0.0), designerView.OverlayCanvas);
					// The content is detached from the popup before being added to the canvas,
					// because a WPF element can have only one parent.
					this.KeyBar.OverflowPopup.Child = null;
					designerView.OverlayCanvas.Children.Add(m_OverflowPopupChild);
					m_OverflowPopupChild.SetValue(Canvas.LeftProperty, point.X);
					m_OverflowPopupChild.SetValue(Canvas.TopProperty, point.Y);

					// The real popup is closed once its content has moved, so only the overlay
					// copy is visible.
					this.KeyBar.OverflowPopup.IsOpen = false;

					designerView.ControlDesignerCaptureMouse(this, null, true);
				}
			}
			else if (m_OverflowPopupChild != null)
			{
				// NOTE: This removes the Overflow popup that is in the Form designer overlay canvas.
				designerView.OverlayCanvas.Children.Remove(m_OverflowPopupChild);

				// NOTE: This returns the Overflow popup so that it again is the LookFormField logical child.
				this.KeyBar.OverflowPopup.Child = m_OverflowPopupChild;
				m_OverflowPopupChild = null;

				designerView.ControlDesignerCaptureMouse(this, null, false);
			}
		}

		private void CreateHorizontalInsertVisual(Canvas canvas)
		{
			var point = this.KeyBar.TranslatePoint(new Point(0.0, 0.0), canvas);
			var pointH = this.KeyBar.TranslatePoint(new Point(0.0, this.KeyBar.ActualHeight), canvas);
			const double canaryMargin = 5;
			// The marker is 5 pixels taller than the bar; for example, a bar 30 tall gives diffY
			// 35, with arrowheads in the top and bottom 7 pixels joined by a 2-pixel stem.
			var diffY = pointH.Y - point.Y + canaryMargin; // add Y canary margin

			// This renders an insertion guide for where a new key will be inserted.
			var visual = new Polygon();
			visual.Width = 17;                           // all these width and point values are hard-coded.
			visual.Height = diffY;
			visual.Fill = new SolidColorBrush(Colors.CornflowerBlue);
			visual.Stroke = Brushes.White;
			visual.StrokeThickness = 1;
			visual.Stretch = Stretch.None;
			visual.Points.Add(new Point(7.5, 7));
			visual.Points.Add(new Point(1.5, 1));
			visual.Points.Add(new Point(15.5, 1));
			visual.Points.Add(new Point(9.5, 7));
			visual.Points.Add(new Point(9.5, diffY - 7));
			visual.Points.Add(new Point(15.5, diffY - 1));
			visual.Points.Add(new Point(1.5, diffY - 1));
			visual.Points.Add(new Point(7.5, diffY - 7));
			visual.Points.Add(new Point(7.5, 7));
			visual.SetValue(Panel.ZIndexProperty, 7);
			visual.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

			// Any existing marker is removed first, so only the new marker is on the canvas.
			RemoveInsertVisuals(canvas);
			m_HorizontalInsertVisual = visual;
			canvas.Children.Add(m_HorizontalInsertVisual);
		}

		private void CreateVerticalInsertVisual(Canvas canvas)
		{
			// The marker is 15 wider than the popup, leaving room for the arrowheads on each side.
			var diffX = m_OverflowPopupChild.ActualWidth + 15;

			// This renders an insertion guide for where a new key will be inserted in the Overflow popup.
			var visual = new Polygon();
			visual.Width = diffX;
			visual.Height = 17;                          // all these height and point values are hard-coded.
			visual.Fill = new SolidColorBrush(Colors.CornflowerBlue);
			visual.Stroke = Brushes.White;
			visual.StrokeThickness = 1;
			visual.Stretch = Stretch.None;
			visual.Points.Add(new Point(7, 7));
			visual.Points.Add(new Point(1, 1));
			visual.Points.Add(new Point(1, 15));
			visual.Points.Add(new Point(7, 9));
			visual.Points.Add(new Point(diffX - 7, 9));
			visual.Points.Add(new Point(diffX - 1, 15));
			visual.Points.Add(new Point(diffX - 1, 1));
			visual.Points.Add(new Point(diffX - 7, 7));
			visual.Points.Add(new Point(7, 7));
			visual.SetValue(Panel.ZIndexProperty, 7);
			visual.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

			RemoveInsertVisuals(canvas);
			m_VerticalInsertVisual = visual;
			canvas.Children.Add(m_VerticalInsertVisual);
		}

		private void RemoveInsertVisuals(Canvas canvas)
		{
			if (m_HorizontalInsertVisual != null)
			{
				canvas.Children.Remove(m_HorizontalInsertVisual);
				m_HorizontalInsertVisual = null;
			}

			if (m_VerticalInsertVisual != null)
			{
				canvas.Children.Remove(m_VerticalInsertVisual);
				m_VerticalInsertVisual = null;
			}
		}
	}
}
