/*
 * Wires the designer's WPF commands to their enable checks and actions, and keeps menus, the
 * context menu, the status bar and the property grid in step with the current selection and
 * designer mode. RegisterCommands hands CommandSink one pair per command: a CanX getter for
 * enablement and a DoX method for execution. SetupMenuItems copies toggle flags and the screen
 * size into menu checkmarks. The context menu, status bar, property grid and alignment code all
 * read the shared Selections collection. Alignment records an undo entry for each property change
 * before applying it, then commits them under one label.
 */
namespace ixrinia.Designer
{
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using ixrinia.Fields;
	using ixrinia.Objects;
	using ixrinia.Resources;
	using ixrinia.Utilities;
	using ixrinia.Utilities.UI;
	using ixrinia.WpfControls;

	/// <summary>
	///  the view model to the document designer window,
	///  handles registering and responding to commands
	/// </summary>
	partial class DesignerViewModel
	{
		// RegisterCommands - this method registers all the commands supported by the viewmodel into a reusable collection.
		private void RegisterCommands()
		{
			#region Standard Editing Commands to DesignSurface - Cut, Copy, Paste, Undo, Redo, Select All, Delete

			// Each registration pairs a command with a getter that decides enablement and a
			// delegate run on execution; the anonymous delegates without parameter lists fit
			// whatever delegate signature the sink expects and ignore its arguments.
			CommandSink.RegisterCommand(ApplicationCommands.Cut,
				delegate { return CanCut; },
				delegate { DoCut(); });
			CommandSink.RegisterCommand(ApplicationCommands.Copy,
				delegate { return CanCopy; },
				delegate { DoCopy(); });
			CommandSink.RegisterCommand(ApplicationCommands.Paste,
				delegate { return CanPaste; },
				delegate { DoPaste(); });
			CommandSink.RegisterCommand(ApplicationCommands.Undo,
				delegate { return CanUndo; },
				delegate { DoUndo(); });
			CommandSink.RegisterCommand(ApplicationCommands.Redo,
				delegate { return CanRedo; },
				delegate { DoRedo(); });
			CommandSink.RegisterCommand(ApplicationCommands.SelectAll,
				delegate { return CanSelectAll; },
				delegate { DoSelectAll(); });
			// Delete is the only standard editing command whose action takes an argument, the
			// fixed string "Delete" passed to DoDeleteControl.
			CommandSink.RegisterCommand(ApplicationCommands.Delete,
				delegate { return CanDeleteControl; },
				delegate { DoDeleteControl("Delete"); });

			#endregion

			#region Designer Commands

			CommandSink.RegisterCommand(DesignerCommands.ControlPainter,
				delegate { return CanControlPainter; },
				delegate { DoControlPainter(); });

			// ConvertControl is the only registration here whose action reads the command
			// parameter, unboxing it straight to ControlType, so the UI must bind a boxed
			// ControlType value; null or any other type throws at execution.
			CommandSink.RegisterCommand(DesignerCommands.ConvertControl,
				delegate { return CanConvertControl; },
				delegate (object p) { DoConvertControl((ControlType)p); });

			CommandSink.RegisterCommand(DesignerCommands.ShowHiddenFields,
				delegate { return CanShowHiddenFields; },
				delegate { DoShowHiddenFields(); });

			CommandSink.RegisterCommand(DesignerCommands.ShowRulers,
				delegate { return CanShowRulers; },
				delegate { DoShowRulers(); });

			CommandSink.RegisterCommand(DesignerCommands.ShowTabOrder,
				delegate { return CanShowTabOrder; },
				delegate { DoShowTabOrder(); });

			CommandSink.RegisterCommand(DesignerCommands.ShowToolBox,
				delegate { return CanShowToolBox; },
				delegate { DoShowToolBox(); });

			CommandSink.RegisterCommand(DesignerCommands.ShowHostDatabase,
				delegate { return CanShowHostDatabase; },
				delegate { DoShowHostDatabase(); });

			CommandSink.RegisterCommand(DesignerCommands.CancelInsert,
				delegate { return CanCancelInsertControl; },
				delegate { DoCancelInsertControl(); });

			// Every insert command shares the single CanInsertControl check and differs only in
			// the ControlType handed to DoInsertControl; several command names map to differently
			// named enum members, e.g. InsertPushButton to CommandButton, InsertStaticText to
			// Label, InsertRadioButton to OptionButton, InsertImage to Picture, InsertEntryField
			// to TextField and InsertSpinButton to Updown.
			CommandSink.RegisterCommand(DesignerCommands.InsertActiveX,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ActiveXControl); });

			CommandSink.RegisterCommand(DesignerCommands.InsertCheckBox,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.CheckBox); });

			CommandSink.RegisterCommand(DesignerCommands.InsertComboBox,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ComboBox); });

			CommandSink.RegisterCommand(DesignerCommands.InsertPushButton,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.CommandButton); });

			CommandSink.RegisterCommand(DesignerCommands.InsertData,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Data); });

			CommandSink.RegisterCommand(DesignerCommands.InsertDataGrid,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.DataGrid); });

			CommandSink.RegisterCommand(DesignerCommands.InsertDateField,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.DateField); });

			CommandSink.RegisterCommand(DesignerCommands.InsertGoogleMap,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.GoogleMap); });

			CommandSink.RegisterCommand(DesignerCommands.InsertGoogleBarChart,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.GoogleBarChart); });

			CommandSink.RegisterCommand(DesignerCommands.InsertGooglePieChart,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.GooglePieChart); });
				
			CommandSink.RegisterCommand(DesignerCommands.InsertGroupBox,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.GroupBox); });

			CommandSink.RegisterCommand(DesignerCommands.InsertHtml,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Html); });

			CommandSink.RegisterCommand(DesignerCommands.InsertIFrame,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.IFrame); });

			CommandSink.RegisterCommand(DesignerCommands.InsertImageList,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ImageList); });

			CommandSink.RegisterCommand(DesignerCommands.InsertStaticText,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Label); });

			CommandSink.RegisterCommand(DesignerCommands.InsertListBox,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ListBox); });

			CommandSink.RegisterCommand(DesignerCommands.InsertListView,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ListView); });

			CommandSink.RegisterCommand(DesignerCommands.InsertMenuItem,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.MenuItem); });

			CommandSink.RegisterCommand(DesignerCommands.InsertNavigation,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Navigation); });

			CommandSink.RegisterCommand(DesignerCommands.InsertNumericCombo,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.NumericCombo); });

			CommandSink.RegisterCommand(DesignerCommands.InsertRadioButton,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.OptionButton); });

			CommandSink.RegisterCommand(DesignerCommands.InsertPanel,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Panel); });

			CommandSink.RegisterCommand(DesignerCommands.InsertImage,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Picture); });

			CommandSink.RegisterCommand(DesignerCommands.InsertProgressBar,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ProgressBar); });

			CommandSink.RegisterCommand(DesignerCommands.InsertScrollBar,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.ScrollBar); });

			CommandSink.RegisterCommand(DesignerCommands.InsertTabControl,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.TabControl); });

			CommandSink.RegisterCommand(DesignerCommands.InsertEntryField,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.TextField); });

			CommandSink.RegisterCommand(DesignerCommands.InsertTrackBar,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.TrackBar); });

			CommandSink.RegisterCommand(DesignerCommands.InsertTreeView,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.TreeView); });

			CommandSink.RegisterCommand(DesignerCommands.InsertSpinButton,
				delegate { return CanInsertControl; },
				delegate { DoInsertControl(ControlType.Updown); });

			// Alignment, sizing, spacing, centering, ordering, snapping, locking and zoom commands
			// each get a dedicated Can/Do pair rather than a shared check; CanAlignLeft,
			// DoAlignLeft and CanAlignCenter are defined below.
			CommandSink.RegisterCommand(DesignerCommands.AlignLeft,
				delegate { return CanAlignLeft; },
				delegate { DoAlignLeft(); });

			CommandSink.RegisterCommand(DesignerCommands.AlignCenter,
				delegate { return CanAlignCenter; },
				delegate { DoAlignCenter(); });

			CommandSink.RegisterCommand(DesignerCommands.AlignRight,
				delegate { return CanAlignRight; },
				delegate { DoAlignRight(); });

			CommandSink.RegisterCommand(DesignerCommands.AlignTop,
				delegate { return CanAlignTop; },
				delegate { DoAlignTop(); });

			CommandSink.RegisterCommand(DesignerCommands.AlignMiddle,
				delegate { return CanAlignMiddle; },
				delegate { DoAlignMiddle(); });

			CommandSink.RegisterCommand(DesignerCommands.AlignBottom,
				delegate { return CanAlignBottom; },
				delegate { DoAlignBottom(); });

			CommandSink.RegisterCommand(DesignerCommands.SizeSameWidth,
				delegate { return CanSizeSameWidth; },
				delegate { DoSizeSameWidth(); });

			CommandSink.RegisterCommand(DesignerCommands.SizeSameHeight,
				delegate { return CanSizeSameHeight; },
				delegate { DoSizeSameHeight(); });

			CommandSink.RegisterCommand(DesignerCommands.SizeSameBoth,
				delegate { return CanSizeSameBoth; },
				delegate { DoSizeSameBoth(); });

			CommandSink.RegisterCommand(DesignerCommands.HorizontalSpacingMakeEqual,
				delegate { return CanHorizontalSpacingMakeEqual; },
				delegate { DoHorizontalSpacingMakeEqual(); });

			CommandSink.RegisterCommand(DesignerCommands.HorizontalSpacingIncrease,
				delegate { return CanHorizontalSpacingIncrease; },
				delegate { DoHorizontalSpacingIncrease(); });

			CommandSink.RegisterCommand(DesignerCommands.HorizontalSpacingDecrease,
				delegate { return CanHorizontalSpacingDecrease; },
				delegate { DoHorizontalSpacingDecrease(); });

			CommandSink.RegisterCommand(DesignerCommands.HorizontalSpacingRemove,
				delegate { return CanHorizontalSpacingRemove; },
				delegate { DoHorizontalSpacingRemove(); });

			CommandSink.RegisterCommand(DesignerCommands.VerticalSpacingMakeEqual,
				delegate { return CanVerticalSpacingMakeEqual; },
				delegate { DoVerticalSpacingMakeEqual(); });

			CommandSink.RegisterCommand(DesignerCommands.VerticalSpacingIncrease,
				delegate { return CanVerticalSpacingIncrease; },
				delegate { DoVerticalSpacingIncrease(); });

			CommandSink.RegisterCommand(DesignerCommands.VerticalSpacingDecrease,
				delegate { return CanVerticalSpacingDecrease; },
				delegate { DoVerticalSpacingDecrease(); });

			CommandSink.RegisterCommand(DesignerCommands.VerticalSpacingRemove,
				delegate { return CanVerticalSpacingRemove; },
				delegate { DoVerticalSpacingRemove(); });

			CommandSink.RegisterCommand(DesignerCommands.CenterHorizontally,
				delegate { return CanCenterHorizontally; },
				delegate { DoCenterHorizontally(); });

			CommandSink.RegisterCommand(DesignerCommands.CenterVertically,
				delegate { return CanCenterVertically; },
				delegate { DoCenterVertically(); });

			CommandSink.RegisterCommand(DesignerCommands.OrderToFront,
				delegate { return CanOrderToFront; },
				delegate { DoOrderToFront(); });

			CommandSink.RegisterCommand(DesignerCommands.OrderToBack,
				delegate { return CanOrderToBack; },
				delegate { DoOrderToBack(); });

			CommandSink.RegisterCommand(DesignerCommands.OrderForwards,
				delegate { return CanOrderForwards; },
				delegate { DoOrderForwards(); });

			CommandSink.RegisterCommand(DesignerCommands.OrderBackwards,
				delegate { return CanOrderBackwards; },
				delegate { DoOrderBackwards(); });

			CommandSink.RegisterCommand(DesignerCommands.OrderBasedOnLayout,
				delegate { return CanOrderBasedOnLayout; },
				delegate { DoOrderBasedOnLayout(); });

			// The snap toggles and the Show toggles above have matching boolean properties whose
			// values SetupMenuItems copies into the IsChecked state of their menu items.
			CommandSink.RegisterCommand(DesignerCommands.SnapToEdges,
				delegate { return CanSnapToEdges; },
				delegate { DoSnapToEdges(); });

			CommandSink.RegisterCommand(DesignerCommands.SnapToCenter,
				delegate { return CanSnapToCenter; },
				delegate { DoSnapToCenter(); });

			CommandSink.RegisterCommand(DesignerCommands.SnapToBaseline,
				delegate { return CanSnapToBaseline; },
				delegate { DoSnapToBaseline(); });

			CommandSink.RegisterCommand(DesignerCommands.SnapToEvenSpacing,
				delegate { return CanSnapToEvenSpacing; },
				delegate { DoSnapToEvenSpacing(); });

			CommandSink.RegisterCommand(DesignerCommands.SnapToRulerGuides,
				delegate { return CanSnapToRulerGuides; },
				delegate { DoSnapToRulerGuides(); });

			CommandSink.RegisterCommand(DesignerCommands.LockControls,
				delegate { return CanLockControls; },
				delegate { DoLockControls(); });

			CommandSink.RegisterCommand(DesignerCommands.ZoomIn,
				delegate { return CanZoomIn; },
				delegate { DoZoomIn(); });

			CommandSink.RegisterCommand(DesignerCommands.ZoomOut,
				delegate { return CanZoomOut; },
				delegate { DoZoomOut(); });

			#endregion
		}

		#region SetupMenuItems

		/// <summary>
		/// Copies the current flag values into the checkable menu items once; a later change to any
		/// of these properties is only reflected here if this method is called again.
		/// </summary>
		private void SetupMenuItems()
		{
			// checkbox menu items
			ShowHiddenFieldsMenuItem.IsChecked = ShowHiddenFields;
			ShowRulersMenuItem.IsChecked = ShowRulers;
			ShowTabOrderMenuItem.IsChecked = ShowTabOrder;
			ShowToolBoxMenuItem.IsChecked = ShowToolBox;
			ShowHostDatabaseMenuItem.IsChecked = ShowHostDatabase;
			SnapToEdgesMenuItem.IsChecked = SnapToEdges;
			SnapToCenterMenuItem.IsChecked = SnapToCenter;
			SnapToBaselineMenuItem.IsChecked = SnapToBaseline;
			SnapToEvenSpacingMenuItem.IsChecked = SnapToEvenSpacing;
			SnapToRulerGuidesMenuItem.IsChecked = SnapToRulerGuides;

			// device menu items
			EnableDeviceMenu();
		}

		/// <summary>
		/// Unchecks every device entry, then checks the first entry whose Device has the same width
		/// and height as the screen, so at most one device entry ends up checked; e.g. a 1024 x 768
		/// screen checks a 1024 x 768 entry and stops. If nothing matches, it checks "miCustomSize"
		/// for a resizable screen or "miDefaultSize" otherwise.
		/// </summary>
		private void EnableDeviceMenu()
		{
			// clear all
			ResetDeviceMenu();

			// enable
			foreach(IMenuItemViewModel menuItemViewModel in m_DevicesSubMenu.Children)
			{
				// check size and look for a match
				Device device = menuItemViewModel.CommandParameter as Device;
				// Entries without a Device parameter make device?.Width null, and a null compared
				// with Screen.Width is false, so && short-circuits before device.Height is read.
				if(device?.Width == Screen.Width && device.Height == Screen.Height)
				{
					// Returning here skips the fallback below, so a matched device never also gets
					// the custom or default size entry checked.
					menuItemViewModel.IsChecked = true;
					return;
				}
			}

			// no match found, use default custom size checkbox
			DeviceSubMenu.Find(Screen.Resizable ? "miCustomSize" : "miDefaultSize").IsChecked = true;
		}

		private void ResetDeviceMenu()
		{
			// because all items are in groups with an always enabled separator, it's safer to uncheck all than to guess which one was checked
			foreach(MenuItemViewModel menuItemViewModel in DeviceSubMenu.Children)
			{
				// Headers, separators and non-checkable entries are skipped, so only real choices
				// are cleared.
				if(!menuItemViewModel.IsHeader && !menuItemViewModel.IsSeparator && menuItemViewModel.IsCheckable)
					menuItemViewModel.IsChecked = false;
			}
		}
		#endregion

		#region CustomizeContextMenu

		// CustomizeContextMenu - this method configures the context menu based on selection state
		public void CustomizeContextMenu(ControlViewModelBase controlViewModel)
		{
			// reset to defaults
			var items = new System.Collections.Generic.List<MenuItemViewModel>(DefaultContextMenuItems);

			// lock control items
			MenuItemViewModel lockMenuItem = items.Find(m => m.Name == "miLockControls");
			// The lock entry is only handled when the defaults contain an item named
			// "miLockControls"; working on a copied list lets it be removed without changing
			// DefaultContextMenuItems itself.
			if(lockMenuItem != null)
			{
				// only display for valid selections, if any selection can be locked
				if(Selections.Any(s => s.Field != null && s.Field.ObjectMetaInfo?.ControlSizing != ControlSizingMode.Absolute))
				{
					// if any selection isn't locked, it can be, so display the lock menu item
					bool lockItem = Selections.Any(s => s.Field != null && !s.Field.Locked);

					// update display text and icon
					lockMenuItem.Text = lockItem ? UIStrings.MenuLockControls : UIStrings.MenuUnlockControls;
					// A selection counts as lockable when it has a field whose sizing mode is not
					// Absolute; a field with null ObjectMetaInfo also passes, since null differs
					// from Absolute. The text and icon then follow one flag: if any selection with
					// a field is unlocked the entry offers to lock, and only when all are locked
					// does it offer to unlock. Two selections, one locked and one not, give the
					// lock text.
					lockMenuItem.IconSource = lockItem ? "{lookLockImage}" : "{lookUnlockImage}";
				}
				else
				{
					// An empty selection, or one where every field is Absolute-sized, drops the
					// lock entry entirely.
					items.Remove(lockMenuItem);
				}
			}

			// control specific
			if(controlViewModel != null)
			{
				// The control's designer receives the working list only after the lock entry has
				// been settled, and it is the last to touch the list before it is published as
				// ContextMenuItems.
				ControlDesigner controlDesigner = GetControlDesigner(controlViewModel);
				controlDesigner.GetContextMenu(controlViewModel, items);
			}

			// update context menu based on context
			ContextMenuItems = items;
		}
		#endregion

		#region UpdateMenuItems

		// UpdateMenuItems - this method updates the visual display of a menu items or toolbar button based on an invoked command
		private void UpdateMenuItems(DesignerMode oldMode, DesignerMode newMode)
		{
			// control painter
			if(oldMode == DesignerMode.ControlPainter)
			{
				// Seven is the length of "Cancel ", the prefix added below, so leaving the painter
				// mode turns "Cancel X" back into "X"; this depends on entering the mode having
				// gone through this method so that the prefix is present.
				ControlPainterMenuItem.Text = ControlPainterMenuItem.Text.Remove(0, 7);		// remove "Cancel "
				ControlPainterToolBarItem.IsChecked = false;
			}
			// The old mode is handled before the new one, so a ControlPainter to ControlPainter
			// call strips the prefix and adds it back, leaving exactly one copy.
			if(newMode == DesignerMode.ControlPainter)
			{
				ControlPainterMenuItem.Text = ControlPainterMenuItem.Text.Insert(0, "Cancel ");
				ControlPainterToolBarItem.IsChecked = true;
			}
		}
		#endregion

		#region UpdateStatusBar
		/// <summary>
		/// With nothing selected, the status bar shows the mouse position and its size text is
		/// cleared to null; otherwise it shows the group selection rectangle when there is one,
		/// else the first selection's rectangle.
		/// </summary>
		public void UpdateStatusBarLocation()
		{
			// Assigned only in the branch that has selections; the empty branch never reads it.
			Rect rect;

			if(Selections.Count == 0)
			{
				// no available selections, only update position
				UpdateStatusBarPosition(MousePosition);
				StatusBarSize = null;
			}
			else
			{
				// if a group selection is available, display data for group selection rectangle, otherwise data for first selection
				rect = GroupSelection?.GetPosition() ?? Selections[0].GetPosition();

				// find left and top positions
				UpdateStatusBarLocation(rect);
			}
		}

		public void UpdateStatusBarLocation(Rect rect)
		{
			// Position and size come from the same rectangle, so the two status texts always
			// describe one area.
			UpdateStatusBarPosition(rect.TopLeft);
			UpdateStatusBarSize(rect.Size);
		}

		public void UpdateStatusBarPosition(Point point)
		{
			// Casting to int truncates toward zero: a point at (12.7, -3.4) shows as "12, -3".
			StatusBarPosition = ((int)point.X).ToString() + ", " + ((int)point.Y).ToString();
		}

		public void UpdateStatusBarSize(Size size)
		{
			// Same truncation for sizes: 100.9 by 20.2 shows as "100 x 20".
			StatusBarSize = ((int)size.Width).ToString() + " x " + ((int)size.Height).ToString();
		}
		#endregion

		#region UpdateProperties

		/// <summary>
		/// The property grid target follows the selection count: one selection edits its field,
		/// several are edited together as a list of their fields, and none falls back to the Screen
		/// object.
		/// </summary>
		private void UpdateProperties()
		{
			if(Selections.Count == 1)
			{
				PropertyGrid.SetInstance(Selections[0].TargetViewModel.Field);
			}
			else if(Selections.Count > 1)
			{
				var fields = new System.Collections.Generic.List<IField>();
				foreach(ControlSelectionViewModel selection in Selections)
				{
					fields.Add(selection.TargetViewModel.Field);
				}
				PropertyGrid.SetInstances(fields);
			}
			else
			{
				PropertyGrid.SetInstance(Screen);
			}

			// update existing category expansion states
			PropertyGrid.IgnoreCategoryExpansions = true;
			// Saved category expansion states are reapplied to the newly loaded property
			// collection while IgnoreCategoryExpansions is true, and the flag is lowered straight
			// afterwards.
			DesignerSettings.PropertyGridSettings.ApplyExpansionStates(PropertyGrid.PropertyCollection);
			PropertyGrid.IgnoreCategoryExpansions = false;
		}
		#endregion

		#region FindNewParent
		/// <summary>
		/// Starts from the parent of controlViewModel, not the control itself, and climbs while the
		/// parent is a ControlViewModel with a field whose type is not registered as a control
		/// container. It stops at the first container, at a parent that is not a ControlViewModel,
		/// at one with a null Field, or at null when the chain runs out, and the child is moved
		/// under whatever parent it stopped on.
		/// </summary>
		private void FindNewParent(ControlViewModel controlViewModel, ControlViewModel child)
		{
			// walk up the control hierarchy from the selected format control until a control container is found OR no parent is available
			ControlViewModelBase parent = controlViewModel.Parent;
			while(parent is ControlViewModel parentControlViewModel && parentControlViewModel.Field != null && !ObjectMetaInfoRegistry.Get(parentControlViewModel.Field.Type).IsControlContainer)
			{
				parent = parent.Parent;
			}

			// update parent
			ChangeParent(child, parent);
		}
		#endregion

		#region Align Commands
		/// <summary>
		/// Enablement is delegated to AreSelectionsMoveable with an argument of 2; CanAlignCenter
		/// below uses the same test.
		/// </summary>
		public bool CanAlignLeft { get { return AreSelectionsMoveable(2); } }
		/// <summary>
		/// The first pass picks as anchor the selection with the smallest Left; because the
		/// comparison is strict, a tie keeps whichever came first in Selections. The second pass
		/// moves every other unlocked selection to that Left, so Lefts of 40, 10 and 25 all become
		/// 10. The anchor is never moved, and it still sets the target even if it is locked.
		/// </summary>
		public void DoAlignLeft()
		{
			// local variables
			ControlViewModelBase alignControlViewModel = null;

			// find the control to align to
			foreach(ControlSelectionViewModel selection in Selections)
			{
				ControlViewModel viewModel = selection.TargetViewModel;
				if(alignControlViewModel == null)
					alignControlViewModel = viewModel;
				else if(viewModel.Left < alignControlViewModel.Left)		// if < this selection is more to the left
					alignControlViewModel = viewModel;
			}

			// nothing to align to
			if(alignControlViewModel == null)
				return;

			// align all other selected controls and create undos for each align
			foreach(ControlSelectionViewModel selection in Selections)
			{
				ControlViewModel viewModel = selection.TargetViewModel;
				// Locked controls keep their position and get no undo entry, though they still
				// count when the anchor is chosen.
				if(viewModel != alignControlViewModel && !viewModel.IsLocked)
				{
					// The undo entry is recorded before the assignment so that it captures the old
					// Left as the old value; swapping the two lines would record the new value
					// twice.
					CreateUndoForPropertyChange(viewModel.Field, nameof(viewModel.Left), viewModel.Left, alignControlViewModel.Left);
					viewModel.Left = alignControlViewModel.Left;
				}
			}
			// Commit runs even when every other selection was locked and no undo entry was
			// created.
			UndoManager.Commit("Align Left");
		}

		public bool CanAlignCenter { get { return AreSelectionsMoveable(2); } }
		#endregion
	}
}
