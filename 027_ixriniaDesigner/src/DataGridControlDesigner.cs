/*
 * Adds data grid column editing to the form designer. Context menu items route through two static
 * DesignerCommands, one to add a column and one to open the columns collection editor. Add,
 * remove, reorder and resize each register an Undoable with the designer's undo manager. The
 * delegates of each Undoable look the grid up again by its saved ID instead of reusing the
 * captured view model. Mouse handling hit-tests the grid's visual tree, forwards clicks on the
 * horizontal scroll bar, and drives column-splitter drags through the native header grippers.
 * Hit-test fields carry state from button down, through moves, to button up.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.ApplicationContext;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;
using System.Linq;
using Orientation = System.Windows.Controls.Orientation;

namespace ixrinia.Designer
{
	public class DataGridControlDesigner : ControlDesigner
	{
		public DataGridControlDesigner(IDesignerViewModel designer)
			: base(designer)
		{
		}
		
		#region Commands

		/// <summary>
		/// This is a static command shared by every instance; its handlers are attached per menu
		/// item through the CommandBinding built in GetContextMenu.
		/// </summary>
		public static readonly DesignerCommand AddColumnCommand =
			new DesignerCommand("Add Column", "AddColumn");

		public override void GetContextMenu(
			ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			// A separator divides these grid entries from the menu items added before this call.
			menuItems.Add(new SeparatorViewModel());
			menuItems.Add(new MenuItemViewModel()
			{
				Text = UIStrings.MenuAddColumn,
				Command = AddColumnCommand,
				CommandParameter = controlViewModel,
				CommandBinding = new CommandBinding(
					AddColumnCommand, DoAddColumn, CanAddColumn),
				IconSource = "{lookDataGridColumnImage}"
			});

			menuItems.Add(new MenuItemViewModel()
			{
				Text = UIStrings.MenuShowColumnsEditor,
				Command = ShowColumnsEditorCommand,
				CommandParameter = controlViewModel,
				CommandBinding = new CommandBinding(
					ShowColumnsEditorCommand, DoShowColumnsEditor, CanShowColumnsEditor),
				IconSource = "{lookDataGridImage}"
			});

		}

		#region AddColumnCommand event handlers

		/// <summary>
		/// Adding a column is always enabled.
		/// </summary>
		public void CanAddColumn(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		public void DoAddColumn(object sender, ExecutedRoutedEventArgs e)
		{
			// The menu item passes the grid's view model as CommandParameter, which arrives here
			// as e.Parameter.
			DataGridViewModel dataGridViewModel = e.Parameter as DataGridViewModel;
			AddColumn(dataGridViewModel);
		}
		#endregion

		#region ShowColumnsEditorCommand event handlers

		public static readonly DesignerCommand ShowColumnsEditorCommand =
			new DesignerCommand("Show Columns Editor", "ShowColumnsEditor");

		public void CanShowColumnsEditor(object sender, CanExecuteRoutedEventArgs e)
		{
			DataGridViewModel dataGridViewModel = e.Parameter as DataGridViewModel;
			// The editor is disabled only when the parameter is a grid with ShowColumns off; a
			// missing or non-grid parameter leaves it enabled.
			if (dataGridViewModel != null && !dataGridViewModel.ShowColumns)
			{
				e.CanExecute = false;
			}
			else
			{
				e.CanExecute = true;
			}
		}

		public void DoShowColumnsEditor(object sender, ExecutedRoutedEventArgs e)
		{
			DataGridViewModel dataGridViewModel = e.Parameter as DataGridViewModel;
			ShowColumnsEditor(dataGridViewModel);
		}
		#endregion

		#endregion
		#region Methods

		/// <summary>
		/// Shows the Control's Columns collection editor.
		/// </summary>
		internal void ShowColumnsEditor(DataGridViewModel dataGridViewModel)
		{
			// The grid is added to the selection before the property grid is searched for a
			// property named "Columns"; First throws if no such property exists.
			Designer.AddSelection(dataGridViewModel, false);
			PropertyItem dataGridColumnsProperty = this.Designer.PropertyGrid.PropertyCollection.Properties
				.First(x => x.Name == "Columns");
			DataGridColumnCollectionPropertyEditor columnsEditor =
				new DataGridColumnCollectionPropertyEditor(dataGridColumnsProperty)
				{
					Designer = this.Designer
				};
			columnsEditor.ShowCollectionEditor();
		}

		/// <summary>
		/// Adds a Column to the Control's Columns collection and returns the CustomCellViewModel object.
		/// </summary>
		internal DataGridColumnViewModel AddColumn(DataGridViewModel dataGridViewModel)
		{
            // Only a DataGridColumns collection is handled; any other collection type makes this
            // return null with nothing changed.
            var columns = dataGridViewModel.Field.Columns as DataGridColumns;
            if (columns == null)
				return null;

			// The callback receives a unique ID and returns "Column" plus that ID, e.g. 3 yields
			// "Column3".
			var column = columns.Add(uniqueID => "Column" + uniqueID);
			// The new column's view model is taken as the last entry of the view model list, which
			// relies on that list having appended it when the model column was added.
			DataGridColumnViewModel columnViewModel = dataGridViewModel.Columns.Last();
			// Name and designer text both copy the column's Text.
			column.Name = column.Text;
			column.DesignerText = column.Name;

		    var screen = dataGridViewModel.Field.Screen as Screen;
		    // For a screen whose OA is generated, the name is upper-cased and the length is set to
		    // 10.
		    if (screen != null && screen.OA.IsGenerated)
		    {
		        column.Name = column.Name.ToUpper();
		        column.Length = 10;
		    }

		    // Undo removes this exact column object and redo adds the same object back; both
		    // report success.
		    Undoable undo = new Undoable(delegate
		    {
		        columns.Remove(column);
		        return true;
		    }, delegate
		    {
		        columns.Add(column);
		        return true;
		    });
            // The undo step is registered and committed as "Insert Column" after the column is
            // already in place.
            Designer.UndoManager.Add(undo);
		    Designer.UndoManager.Commit("Insert Column");

			return columnViewModel;    
		}

		internal void RemoveColumn(DataGridViewModel dataGridViewModel, DataGridColumnViewModel columnViewModel)
		{
			// Save the ID for use in the anonymous delegates
			int savedParentID = dataGridViewModel.ID;
			// The column's position is kept so undo can put the recreated column back where it
			// was.
			int savedIndex = columnViewModel.Index;

			Undoable undoable = new Undoable(
				delegate
				{
					// The grid is found again by ID; if it no longer exists, undo reports failure.
					dataGridViewModel = Designer.Form.FindControl(savedParentID) as DataGridViewModel;
					if (dataGridViewModel == null)
						return false;

					// savedColumn is the removed column's model, whose settings are copied onto a
					// fresh column. AddColumn and ReorderColumn each add their own Undoable too.
					// E.g. removing index 1 of 4, undo adds at index 3 and moves it to 1.
					IDataGridColumn savedColumn = columnViewModel.Model;

					// Add a column (This just calls AddColumn)
					DataGridColumnViewModel restoredColumn = AddColumn(dataGridViewModel);
					// Copy over the settings
					restoredColumn.Model.Copy(savedColumn);
					// Move it to the right place. This will always be at the end and need to be moved to the savedIndex.
					ReorderColumn(dataGridViewModel, dataGridViewModel.Columns.Count - 1, savedIndex);
					return true;
				},
				delegate
				{
					dataGridViewModel = Designer.Form.FindControl(savedParentID) as DataGridViewModel;
					if (dataGridViewModel == null)
						return false;

					// Redo removes whatever column now sits at savedIndex by running RemoveColumn
					// again, which registers a new Undoable.
					DataGridColumnViewModel columnViewModel2 = dataGridViewModel.Columns[savedIndex];
					RemoveColumn(dataGridViewModel, columnViewModel2);
					return true;
				});
            // The undo step is added before the model change and committed as "Remove Column"
            // after it.
            Designer.UndoManager.Add(undoable);
			// View Model has a listener to deregister the method
			dataGridViewModel.Field.Columns.Remove(columnViewModel.Model);
		    Designer.UndoManager.Commit("Remove Column");
		}
        

		/// <summary>
		/// Moves a column model from oldIndex to newIndex and registers an Undoable whose undo
		/// performs the inverse move; e.g. a move from 0 to 2 is undone by moving 2 to 0.
		/// </summary>
		internal void ReorderColumn(DataGridViewModel dataGridViewModel, int oldIndex, int newIndex)
		{
			// no need to do anything at all.
			if (oldIndex == newIndex)
				return;

			// Save the ID for use in the anonymous delegates
			int savedParentID = dataGridViewModel.ID;

			Undoable undoable = new Undoable(
				delegate
				{
					// Both delegates look up the grid by the saved ID and fail when it is gone;
					// each delegate calls ReorderColumn, which adds another Undoable.
					dataGridViewModel = Designer.Form.FindControl(savedParentID) as DataGridViewModel;
					if (dataGridViewModel == null)
						return false;

					// Use reverse of Redo, as far as coordinates go.
					ReorderColumn(dataGridViewModel, newIndex, oldIndex);
					return true;
				},
				delegate
				{
					dataGridViewModel = Designer.Form.FindControl(savedParentID) as DataGridViewModel;
					if (dataGridViewModel == null)
						return false;

					ReorderColumn(dataGridViewModel, oldIndex, newIndex);
					return true;
				});
            Designer.UndoManager.Add(undoable);
			// Need to use the Field version to update the model.
			dataGridViewModel.Field.Columns.Move(oldIndex, newIndex);
		}

		/// <summary>
		/// The column index and the grid's AutoFitColumns value are captured so undo can find the
		/// column again and restore that setting.
		/// </summary>
		internal void ResizeColumn(DataGridViewModel dataGridViewModel, DataGridColumnViewModel columnViewModel, int oldWidth, int newWidth)
		{
			// Save the ID for use in the anonymous delegates
			int savedParentID = dataGridViewModel.ID;
			int savedColumnIndex = columnViewModel.Index;
			bool savedAutoFitColumns = dataGridViewModel.AutoFitColumns;

			Undoable undoable = new Undoable(
				delegate
				{
					// Use reverse of Redo, as far as coordinates go.
					dataGridViewModel = Designer.Form.FindControl(savedParentID) as DataGridViewModel;
					if (dataGridViewModel == null)
						return false;
						
					// Undo fails if the grid now has too few columns for the saved index.
					if (savedColumnIndex >= dataGridViewModel.Columns.Count)
						return false;

					columnViewModel = dataGridViewModel.Columns[savedColumnIndex];
					if (columnViewModel == null)
						return false;

					// Undo applies the resize with the widths swapped, then restores the
					// AutoFitColumns value saved before the resize.
					ResizeColumn(dataGridViewModel, columnViewModel, newWidth, oldWidth);
					dataGridViewModel.AutoFitColumns = savedAutoFitColumns;
					return true;
				},
				delegate
				{
					dataGridViewModel = Designer.Form.FindControl(savedParentID) as DataGridViewModel;
					if (dataGridViewModel == null)
						return false;
						
					if (savedColumnIndex >= dataGridViewModel.Columns.Count)
						return false;

					columnViewModel = dataGridViewModel.Columns[savedColumnIndex];
					if (columnViewModel == null)
						return false;

					// Redo repeats the resize without touching AutoFitColumns.
					ResizeColumn(dataGridViewModel, columnViewModel, oldWidth, newWidth);
					return true;
				});
            Designer.UndoManager.Add(undoable);
			// The new width is applied through the column view model, then the step is committed
			// as "Resize Column".
			columnViewModel.ColumnManuallyResized(newWidth);
		    Designer.UndoManager.Commit("Resize Column");
		}

		#endregion
		#region Nested Types

		/// <summary>
		/// These are the regions of the grid that the mouse handlers treat differently.
		/// </summary>
		enum HitTestPart
		{
			OutsideControl,
			InsideControl,
			HorizontalScrollBar,
			ColumnSplitter,
		}

		/// <summary>
		/// Classifies the mouse position by walking up from the visual hit. A horizontal scroll bar
		/// is checked first, then a Thumb inside a column header; anything else that is hit counts
		/// as InsideControl. The three m_HitTest fields are cleared on every call and set only for
		/// the part found.
		/// </summary>
		HitTestPart HitTestControl(Control control, MouseEventArgs e)
		{
			m_HitTestScrollBar = null;
			m_HitTestColumn = null;
			m_HitTestColumnHeader = null;

			HitTestResult hitTestResult = VisualTreeHelper.HitTest(control, e.GetPosition(control));
			if (hitTestResult == null)
				return HitTestPart.OutsideControl;

			// A vertical scroll bar falls through and is treated as ordinary grid content.
			ScrollBar scrollBar = hitTestResult.VisualHit.FindParent<ScrollBar>(control);
			if (scrollBar != null)
			{
				if (scrollBar.Orientation == Orientation.Horizontal)
				{
					m_HitTestScrollBar = scrollBar;
					return HitTestPart.HorizontalScrollBar;
				}
			}

			DataGridColumnHeadersPresenter columnHeadersPresenter =
				hitTestResult.VisualHit.FindParent<DataGridColumnHeadersPresenter>(control);
			if (columnHeadersPresenter != null)
			{
				m_HitTestColumnHeader = hitTestResult.VisualHit.FindParent<DataGridColumnHeader>(control);
				if (m_HitTestColumnHeader != null)
				{
					// The header's Header object is the column view model; a column without one
					// leaves m_HitTestColumn null.
					m_HitTestColumn = m_HitTestColumnHeader.Column?.Header as DataGridColumnViewModel;

					Thumb columnSplitter = hitTestResult.VisualHit.FindParent<Thumb>(control);
					if (columnSplitter != null)
					{
						// The left gripper of a header resizes the column before it, so the target
						// moves to the nearest visible column header on the left.
						if (columnSplitter.Name == "PART_LeftHeaderGripper")
						{
							m_HitTestColumnHeader = PreviousVisibleColumnHeader(m_HitTestColumnHeader, out m_HitTestColumn);
						}
						return HitTestPart.ColumnSplitter;
					}
				}
			}

			return HitTestPart.InsideControl;
		}

		/// <summary>
		/// Scans display indexes leftward from just before the header, skipping columns whose model
		/// is not Visible. E.g. from display index 3 with column 2 hidden, it returns column 1's
		/// header. If no column qualifies, both results are null.
		/// </summary>
		DataGridColumnHeader PreviousVisibleColumnHeader(
			DataGridColumnHeader header, out DataGridColumnViewModel columnViewModel)
		{
			int displayIndex = header.DisplayIndex;
			System.Windows.Controls.DataGrid dataGrid = header.FindParent<System.Windows.Controls.DataGrid>();
			DataGridColumnHeadersPresenter presenter = header.FindParent<DataGridColumnHeadersPresenter>();
			for (int i = displayIndex - 1; i >= 0; i--)
			{
				System.Windows.Controls.DataGridColumn dataGridColumn = dataGrid.ColumnFromDisplayIndex(i);
				columnViewModel = dataGridColumn.Header as DataGridColumnViewModel;
				if (columnViewModel != null && columnViewModel.Model.Visible)
					return presenter.ItemContainerGenerator.ContainerFromItem(
						columnViewModel) as DataGridColumnHeader;
			}
			columnViewModel = null;
			return null;
		}
		#endregion
		#region Events

		public override bool OnMouseLeftButtonDown(DesignerView designerView, Control control, MouseButtonEventArgs e)
		{
			// Double clicks are left to the default handling.
			if (e.ClickCount > 1)
				return false;

			HitTestPart hitTestPart = HitTestControl(control, e);
			switch (hitTestPart)
			{
				case HitTestPart.HorizontalScrollBar:
					// The overlay stops hit testing while a synthetic mouse-down is raised on the
					// captured scroll bar, then hit testing is restored.
					designerView.OverlayCanvas.IsHitTestVisible = false;

					m_HitTestScrollBar.CaptureMouse();
					MouseButtonEventArgs mouseEventArgs = new MouseButtonEventArgs(
						Mouse.PrimaryDevice, 0, MouseButton.Left)
					{
						RoutedEvent = Mouse.MouseDownEvent,
						Source = m_HitTestScrollBar
					};
					m_HitTestScrollBar.RaiseEvent(mouseEventArgs);
					m_HitTestScrollBar.ReleaseMouseCapture();

					designerView.OverlayCanvas.IsHitTestVisible = true;
					return true;
				case HitTestPart.ColumnSplitter:
					// This flag keeps the following mouse moves and the button-up on the splitter
					// path.
					m_IsResizingColumn = true;
					// We are using native adorners. We need to set control back on top, so that they can be hittested.
					designerView.OverlayCanvas.IsHitTestVisible = false;
					designerView.ControlDesignerCaptureMouse(this, control, true);
					designerView.ReleaseMouseCapture();

					// The drag always starts from the right gripper of the target header. After a
					// left-gripper hit, the target is already the previous column, so both cases
					// drag that column's right edge.
					Thumb columnSplitter = m_HitTestColumnHeader?.Template?.FindName(
						"PART_RightHeaderGripper", m_HitTestColumnHeader) as Thumb;
					if (columnSplitter != null)
					{
						MouseButtonEventArgs eventArgs = new MouseButtonEventArgs(
							Mouse.PrimaryDevice, 0, MouseButton.Left)
						{
							RoutedEvent = Mouse.MouseDownEvent,
							Source = this
						};
						columnSplitter.RaiseEvent(eventArgs);
					}
					return true;
			}
			return false;
		}

		public override bool OnMouseLeftButtonUp(DesignerView designerView, Control control, MouseButtonEventArgs e)
		{
			if (m_IsResizingColumn)
			{
				// The old width comes from the model and the new width from the header's rendered
				// width, truncated; e.g. 80.7 becomes 80. A resize is recorded only when a column
				// was hit and the widths differ.
				int oldWidth = m_HitTestColumn?.Model.Width ?? 0;
				int newWidth = (int)(m_HitTestColumnHeader?.ActualWidth ?? 0);

				if (m_HitTestColumn != null && oldWidth != newWidth)
				{
					DataGridViewModel dataGridViewModel = (DataGridViewModel)control.DataContext;
					// AutoFitColumns is read before ResizeColumn, so the note appears only when
					// the setting was on beforehand.
					bool autoFitColumnsSetting = dataGridViewModel?.AutoFitColumns ?? false;

					ResizeColumn(dataGridViewModel, m_HitTestColumn, oldWidth, newWidth);
					m_HitTestColumn.Model.IsConfirmed = true;

					if (autoFitColumnsSetting)
						HintAssistant.Current.ShowNote(UIStrings.AutoFitColumnsTurnedOff);
				}

				// Whether or not a resize was recorded, the cursor, the mouse capture and overlay
				// hit testing are restored, and the flag is cleared.
				designerView.Cursor = null;
				designerView.ControlDesignerCaptureMouse(this, control, false);
				designerView.OverlayCanvas.IsHitTestVisible = true;
				m_IsResizingColumn = false;
			}
			// Button-up always reports the event as handled.
			return true;
		}

		public override bool OnMouseMove(DesignerView designerView, Control control, MouseEventArgs e)
		{
			// While resizing, hit testing is skipped so the resize cursor stays even after the
			// pointer leaves the gripper.
			HitTestPart hitTestPart = m_IsResizingColumn ? HitTestPart.ColumnSplitter : HitTestControl(control, e);
			switch (hitTestPart)
			{
				case HitTestPart.HorizontalScrollBar:
					designerView.Cursor = Cursors.Arrow;
					// When the left button is not pressed, the move over the scroll bar is marked
					// handled.
					if (e.LeftButton != MouseButtonState.Pressed)
					{
						e.Handled = true;
					}
					return true;
				case HitTestPart.ColumnSplitter:
					designerView.Cursor = Cursors.SizeWE;
					return true;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Hit-test state shared by the mouse handlers: it is set in HitTestControl and read when
		/// the button goes up.
		/// </summary>
		bool m_IsResizingColumn = false;
		DataGridColumnViewModel m_HitTestColumn;
		DataGridColumnHeader m_HitTestColumnHeader;
		ScrollBar m_HitTestScrollBar;
	}
}
