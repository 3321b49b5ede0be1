/*
 * Handles design-time interaction for tab controls: context-menu entries that add a page or open
 * the pages editor, hit testing that resolves a point to a tab control or page view model, and
 * mouse-driven reordering of tab headers. A drag starts in OnMouseLeftButtonDown, which stores the
 * dragged page, its start index, the active page index and the click point in fields and captures
 * the mouse. OnMouseMove reorders live once the pointer has moved far enough, and
 * OnMouseLeftButtonUp releases capture, records the whole drag as one undo commit and clears the
 * drag state. Adding and removing pages go through Undoable objects that look the tab control up
 * again by its saved ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer;

public class TabControlDesigner : ControlDesigner {
	#region Commands

	/// <summary>
	/// Static, so every designer instance shares these commands; the CommandBinding built in
	/// GetContextMenu routes each one to this instance's handlers.
	/// </summary>
	public static readonly DesignerCommand ShowTabPagesEditorCommand = new DesignerCommand("Show Tab Pages Editor", "ShowTabPagesEditor");
	public static DesignerCommand AddTabPageCommand = new DesignerCommand("Add Tab Page", "AddTabPage");

	/// <summary>
	/// The WPF TabControl found when a drag starts; it is not cleared when the drag ends, and it
	/// also bounds the parent search in OnMouseLeftButtonDown.
	/// </summary>
	private TabControl m_TabControl;
	private TabPageViewModel m_DraggedTabPage;
	/// <summary>
	/// Start index of the dragged page and index of the page active at press time (-1 when none);
	/// OnMouseLeftButtonUp uses both as the old values in its undo records.
	/// </summary>
	private int m_InitialDragIndex;
	private int m_InitialActiveIndex;
	/// <summary>
	/// Press position relative to m_TabControl, compared against later positions to decide when a
	/// drag becomes a reorder.
	/// </summary>
	private Point m_ClickPoint;
	/// <summary>
	/// Set once the drag threshold is crossed; while set, releasing the button over the new-page
	/// tab adds no page.
	/// </summary>
	private bool m_Reordering;
	private Cursor m_ReorderHorizontalCursor;

	/// <summary>
	/// Loads the cursor lazily from the resource pack; when no stream comes back the field stays
	/// null, so the load is tried again on the next access and null is returned.
	/// </summary>
	private Cursor ReorderHorizontalCursor {
		get {
			if (m_ReorderHorizontalCursor == null) {
				Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/MoveH.cur"))?.Stream;
				if (stream != null) {
					m_ReorderHorizontalCursor = new Cursor(stream);
				}
			}

			return m_ReorderHorizontalCursor;
		}
	}

	#endregion

	#region Constructors and Destructors

	public TabControlDesigner(DesignerViewModel designer) : base(designer) {
	}

	#endregion

	#region Methods

	#region Public Methods

	/// <summary>
	/// Appends a separator and two items; each item carries the clicked view model as its command
	/// parameter and its own binding, so the command reaches this designer's handlers.
	/// </summary>
	public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems) {
		menuItems.Add(new SeparatorViewModel());

		menuItems.Add(new MenuItemViewModel {
			Text = UIStrings.MenuAddTabPage,
			Command = AddTabPageCommand,
			CommandParameter = controlViewModel,
			CommandBinding = new CommandBinding(AddTabPageCommand, DoAddTabPage, CanAddTabPage),
			IconSource = "{lookTabPageImage}"
		});

		menuItems.Add(new MenuItemViewModel {
			Text = UIStrings.MenuShowTabPagesEditor,
			Command = ShowTabPagesEditorCommand,
			CommandParameter = controlViewModel,
			CommandBinding = new CommandBinding(ShowTabPagesEditorCommand, DoShowTabPagesEditor),
			IconSource = "{lookTabControlImage}"
		});
	}

	/// <summary>
	/// Takes the first visible UIElement reported at the point, then walks up the visual tree to
	/// the nearest LookTabControl or LookTabPage and returns its DataContext; null when nothing
	/// visible is hit, no such ancestor exists, or the DataContext is not a control view model.
	/// </summary>
	public override ControlViewModelBase HitTest(Control control, Point point) {
		DependencyObject hit = null;
		VisualTreeHelper.HitTest(control, null, delegate (HitTestResult resultTarget) {
			// Invisible visuals return Continue, so hidden elements under the point are passed
			// over rather than ending the search.
			if (resultTarget.VisualHit is UIElement element && element.IsVisible) {
				hit = element;
				return HitTestResultBehavior.Stop;
			}

			return HitTestResultBehavior.Continue;
		}, new PointHitTestParameters(point));

		if (hit != null) {
			for (DependencyObject parent = hit; parent != null; parent = VisualTreeHelper.GetParent(parent)) {
				if (parent is UIElement ui && ui is LookTabControl or LookTabPage) {
					return ((FrameworkElement)parent).DataContext as ControlViewModelBase;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// While the undo manager is in progress no page is added, so a newly placed tab control gets
	/// one unselected page and one restored by the undo manager gets none here.
	/// </summary>
	public override void OnControlAdded(ControlViewModelBase controlViewModel) {
		TabControlViewModel tabControlViewModel = controlViewModel as TabControlViewModel;
		if (!Designer.UndoManager.IsInProgress) {
			AddTabPage(tabControlViewModel, false);
		}
	}

	/// <summary>
	/// Returns true when the designer consumes the press: a press on the new-page tab, the start of
	/// a page drag, or a press on the header scroll bar.
	/// </summary>
	public override bool OnMouseLeftButtonDown(DesignerView designerView, Control control, MouseButtonEventArgs e) {
		if (e.ClickCount > 1) {
			return false; // Pass double-clicks to underlying control.
		}

		if (control?.DataContext is TabControlViewModel tabControlViewModel) {
			HitTestResult result = VisualTreeHelper.HitTest(control, e.GetPosition(control));
			if (result != null) {
				if (result.VisualHit.FindParent<TabItem>(m_TabControl) is TabItem tabItem) {
					// Did we click on the NewTabPageViewModel?
					if (tabItem.DataContext is NewTabPageViewModel) {
						e.Handled = true;
						return true;
					}

					// Start reordering pages.
					if (tabItem.DataContext is TabPageViewModel tabPage) {
						// These values become the old side of the undo records written when the
						// button is released.
						m_DraggedTabPage = tabPage;
						m_InitialDragIndex = tabPage.Index;

						if (tabControlViewModel.ActivePage != null) {
							m_InitialActiveIndex = tabControlViewModel.ActivePage.Index;
						} else {
							m_InitialActiveIndex = -1;
						}

						m_TabControl = tabItem.FindParent<TabControl>();
						m_ClickPoint = e.GetPosition(m_TabControl);
						// Selecting the header and the page at press time makes the dragged page
						// the active one, which OnMouseMove relies on when it compares against
						// SelectedIndex.
						m_TabControl.SelectedItem = tabItem;
						Designer.AddSelection(tabPage, false);
						// Capture keeps move and release events coming to this designer even when
						// the pointer leaves the control.
						designerView.ControlDesignerCaptureMouse(this, control, true);

						return true;
					}
				}

				// Only single-line tab controls have the header scroll bar this branch looks for.
				if (!tabControlViewModel.MultiLine) {
					// Check for scroll buttons.
					if (result.VisualHit.FindParent<ScrollBar>(m_TabControl) is ScrollBar { Name: "PART_TabScrollBar" } scrollBar) {
						e.Handled = true;

						// A synthesized press is raised on the RepeatButton under the pointer so
						// it scrolls the headers even though the original event is marked handled;
						// true is returned even if no button contains the point.
						foreach (RepeatButton repeatButton in scrollBar.FindVisualChildren<RepeatButton>()) {
							Point p = e.GetPosition(repeatButton);
							Rect r = new Rect(0, 0, repeatButton.ActualWidth, repeatButton.ActualHeight);

							if (r.Contains(p)) {
								MouseButtonEventArgs a = new MouseButtonEventArgs(e.MouseDevice, 0, e.ChangedButton) {
									RoutedEvent = UIElement.MouseLeftButtonDownEvent
								};

								repeatButton.RaiseEvent(a);
								break;
							}
						}

						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Cursor and capture are reset first, so they are restored whichever branch follows.
	/// </summary>
	public override bool OnMouseLeftButtonUp(DesignerView designerView, Control control, MouseButtonEventArgs e) {
		designerView.Cursor = Cursors.Arrow;
		designerView.ControlDesignerCaptureMouse(this, control, false);

		HitTestResult result = VisualTreeHelper.HitTest(control, e.GetPosition(control));
		if (result != null) {
			// If we clicked on the NewTabPageViewModel add a new TabPageViewModel and select it.
			if (!m_Reordering && result.VisualHit.FindParent<TabItem>() is TabItem tabItem && tabItem.DataContext is NewTabPageViewModel) {
				TabControlViewModel tabControlViewModel = control.DataContext as TabControlViewModel;
				AddTabPage(tabControlViewModel, true);
				e.Handled = true;

				return true;
			}
		}

		// The steps in OnMouseMove record no undo; the whole drag is recorded here under one
		// "Tab Order" commit.
		if (m_Reordering) {
			// End reordering
			if (m_DraggedTabPage.Parent is TabControlViewModel tabControlViewModel) {
				if (tabControlViewModel.ActivePage != null) {
					// Example: page 0 dragged to index 2 while page 1 was active gives
					// ActivePageIndex 1 to 2 and tab order 0 to 2, both undone together under the
					// one commit.
					Designer.CreateUndoForPropertyChange(tabControlViewModel.Field, "ActivePageIndex", m_InitialActiveIndex, tabControlViewModel.ActivePage.Index);
				}

				Designer.CreateUndoForTabOrderChange(tabControlViewModel.Field, m_InitialDragIndex, m_DraggedTabPage.Index);
				Designer.UndoManager.Commit("Tab Order");
				e.Handled = true;
			}
		}

		m_Reordering = false;
		m_DraggedTabPage = null;

		return true;
	}

	/// <summary>
	/// Always returns true; it does nothing until a press on a page header has set m_TabControl and
	/// m_DraggedTabPage.
	/// </summary>
	public override bool OnMouseMove(DesignerView designerView, Control control, MouseEventArgs e) {
		if (m_TabControl == null) {
			return true;
		}

		// We're dragging a tab page?
		if (m_DraggedTabPage == null) {
			return true;
		}

		// Is the left mouse button down?
		if (e.LeftButton == MouseButtonState.Released) {
			return true;
		}

		// Not currently reordering?
		Point point = e.GetPosition(m_TabControl);
		if (m_Reordering == false) {
			// Test if the mouse has moved enough to count as a reorder.
			if (Math.Abs(point.X - m_ClickPoint.X) < 2) {
				return true;
			}

			m_Reordering = true;
		}

		// Is the mouse over the TabControl?
		Rect rect = new Rect(0, 0, m_TabControl.ActualWidth, m_TabControl.ActualHeight);
		// Outside the control the cursor shows No, but the reorder stays active and resumes when
		// the pointer returns.
		if (!rect.Contains(point)) {
			designerView.Cursor = Cursors.No;
			return true;
		}

		// Find the TabItem the mouse is over.
		int i = 0;
		foreach (object item in m_TabControl.Items) {
			TabItem tabItem = (TabItem)m_TabControl.ItemContainerGenerator.ContainerFromItem(item);
			Point topLeft = new Point(0, 0);
			Point bottomRight = new Point(tabItem.ActualWidth, tabItem.ActualHeight);
			// Both corners are translated into m_TabControl coordinates so the header rectangle
			// can be compared with the pointer position.
			Rect r = new Rect(tabItem.TranslatePoint(topLeft, m_TabControl), tabItem.TranslatePoint(bottomRight, m_TabControl));
			if (r.Contains(point)) {
				break;
			}

			i++;
		}

		// Make sure there is a valid TabItem under the cursor.
		if (i >= m_TabControl.Items.Count) {
			designerView.Cursor = Cursors.No;
			return true;
		}

		// The dragged page is the selected one, so a different index means the pointer is over
		// another header. Example: dragged page at 1 and pointer over header 3 moves it to 3 and
		// keeps it active.
		if (m_TabControl.SelectedIndex != i) {
			TabControlViewModel tabControlViewModel = m_DraggedTabPage.Parent as TabControlViewModel;
			tabControlViewModel.ReorderTabPage(m_DraggedTabPage, i);
			tabControlViewModel.ActivePage = m_DraggedTabPage;
		}

		designerView.Cursor = ReorderHorizontalCursor;
		return true;
	}

	#endregion

	#region Events

	/// <summary>
	/// Parameters that are not a TabControlViewModel are ignored.
	/// </summary>
	public void DoShowTabPagesEditor(object sender, ExecutedRoutedEventArgs e) {
		if (e.Parameter is TabControlViewModel tabControlViewModel) {
			ShowGroupsEditor(tabControlViewModel);
		}
	}

	/// <summary>
	/// The control is selected first so the property grid lists its properties; First throws if no
	/// TabPages property is present.
	/// </summary>
	internal void ShowGroupsEditor(TabControlViewModel tabControlViewModel) {
		Designer.AddSelection(tabControlViewModel, false);

		TabPageCollectionPropertyEditor propertyEditor = new TabPageCollectionPropertyEditor(Designer.PropertyGrid.PropertyCollection.Properties.First(x => x.Name == "TabPages")) { Designer = Designer };
		propertyEditor.ShowCollectionEditor();
	}

	public void CanAddTabPage(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}

	public void DoAddTabPage(object sender, ExecutedRoutedEventArgs e) {
		TabControlViewModel tabControlViewModel = e.Parameter as TabControlViewModel;
		AddTabPage(tabControlViewModel, true);
	}

	#endregion

	#region Utilities

	/// <summary>
	/// The add runs through the Undoable's redo delegate once, then the Undoable is registered and
	/// committed as its own "Insert TabPage" step.
	/// </summary>
	internal TabPageViewModel AddTabPage(TabControlViewModel tabControlViewModel, bool select) {
		// Null on the first redo, so the tab control assigns the ID; that ID is kept and passed
		// back on later redos so undo can find the same page again.
		int? savedID = null;
		int savedParentID = tabControlViewModel.ID;

		Undoable undoable = new Undoable(delegate {
			// The tab control is looked up by saved ID instead of reusing the captured instance;
			// false is returned when it no longer exists.
			tabControlViewModel = Designer.Form.FindControl(savedParentID) as TabControlViewModel;
			if (tabControlViewModel == null) {
				return false;
			}

			TabPageViewModel tabPageViewModel = tabControlViewModel.TabPages.FirstOrDefault(tabPageViewModel => tabPageViewModel.ID == savedID);
			tabControlViewModel.RemoveTabPage(tabPageViewModel);
			return true;
		}, delegate {
			tabControlViewModel = Designer.Form.FindControl(savedParentID) as TabControlViewModel;
			if (tabControlViewModel == null) {
				return false;
			}

			// The name is made unique against every control field name on the form, using
			// "TabPage" as the base.
			string name = UniqueNameGenerator.NextUniqueControlName(Designer.Form.ControlViewModels.Select(controlViewModel => controlViewModel.Field.Name), "TabPage");

			ITabPageField tabPageField = tabControlViewModel.AddTabPage(name, name, savedID);
			savedID = tabPageField.ID;

			// The page just added is taken to be the last in TabPages.
			TabPageViewModel tabPageViewModel = tabControlViewModel.TabPages.Last();
			tabControlViewModel.ActivePage = tabPageViewModel;

			tabControlViewModel = Designer.Form.FindControl(savedParentID) as TabControlViewModel;
			if (tabControlViewModel == null) {
				return false;
			}

			if (select) {
				Designer.AddSelection(tabPageViewModel, false);
			}

			return true;
		}, "", false);

		undoable.Redo();

		Designer.UndoManager.Add(undoable);
		Designer.UndoManager.Commit("Insert TabPage");

		// Returns the last page of the tab control found by the most recent lookup inside redo.
		return tabControlViewModel.TabPages.Last();
	}

	/// <summary>
	/// When the undo manager already requires a commit, this removal joins the caller's pending
	/// commit instead of committing on its own.
	/// </summary>
	internal void RemoveTabPage(TabControlViewModel tabControlViewModel, TabPageViewModel tabPageViewModel) {
		bool isCommitRequired = !Designer.UndoManager.IsCommitRequired;

		// Selects the page before the removed one, clamped at 0; removing index 2 selects index 1.
		int newSelectIndex = Math.Max(0, tabPageViewModel.Index - 1);
		foreach (TabPageViewModel tabPageViewModel2 in tabControlViewModel.TabPages) {
			if (tabPageViewModel2.Index == newSelectIndex) {
				Designer.AddSelection(tabPageViewModel2, false);
				break;
			}
		}

		int savedParentID = tabControlViewModel.ID;
		int savedFieldID = tabPageViewModel.ID;
		int savedIndex = tabPageViewModel.Index;

		// Undo re-adds a page under the original name, re-parents the original field onto the tab
		// control and copies it into the new field, then moves the page back to savedIndex.
		Undoable undoable = new Undoable(delegate {
			tabControlViewModel = Designer.Form.FindControl(savedParentID) as TabControlViewModel;
			if (tabControlViewModel == null) {
				return false;
			}

			ITabPageField originalField = tabPageViewModel.Field;
			ITabPageField newField = tabControlViewModel.AddTabPage(originalField.Name, originalField.Name, null);
			originalField.Screen = tabControlViewModel.Field.Screen;
			originalField.Parent = tabControlViewModel.Field;
			// The original field's index is set to the appended page's index before copying;
			// ReorderTabPage below then restores the saved position.
			originalField.Index = newField.Index;

			newField.Copy(originalField);

			TabPageViewModel newTabPageViewModel = tabControlViewModel.FindControl(newField) as TabPageViewModel;
			if (newTabPageViewModel != null) {
				ReorderTabPage(tabControlViewModel, newTabPageViewModel.Index, savedIndex);
			}

			return true;
		}, delegate {
			// Redo removes the page again by its saved field ID.
			Designer.ApplyUndoForAddControl(savedFieldID);
			return true;
		}, "", false);

		// The Undoable is registered first and the removal is done directly here, not by calling
		// redo.
		Designer.UndoManager.Add(undoable);
		tabControlViewModel.RemoveTabPage(tabPageViewModel);

		if (isCommitRequired) {
			Designer.UndoManager.Commit("Remove TabPage");
		}
	}

	/// <summary>
	/// Writes undo records for the active page index and the tab order without committing, then
	/// moves the page and makes it active; equal indexes do nothing.
	/// </summary>
	internal void ReorderTabPage(TabControlViewModel tabControlViewModel, int oldIndex, int newIndex) {
		if (oldIndex == newIndex) {
			return;
		}

		TabPageViewModel tabPageViewModel = tabControlViewModel.TabPages[oldIndex];
		if (tabControlViewModel.ActivePage != null) {
			Designer.CreateUndoForPropertyChange(tabControlViewModel.Field, "ActivePageIndex", tabControlViewModel.ActivePage.Index, newIndex);
		}

		Designer.CreateUndoForTabOrderChange(tabControlViewModel.Field, oldIndex, newIndex);
		tabControlViewModel.ReorderTabPage(tabPageViewModel, newIndex);
		tabControlViewModel.ActivePage = tabPageViewModel;
	}

	#endregion

	#endregion
}
