/*
 * Adds design-time support for the smart nav control. It provides context-menu commands to add a
 * group or open the groups editor, and undoable adding, removing and reordering of groups. It also
 * adds a default group when a control is added outside undo or redo, and mouse handling that
 * selects groups. Add and remove each wrap their change in an Undoable whose delegates find the
 * parent again by its saved ID through Designer.Form.FindControl, instead of reusing the captured
 * instance. SmartNavGroupControlDesigner calls RemoveSmartNavGroup when a group is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class SmartNavControlDesigner : ControlDesigner
	{
		/// <summary>
		/// Set to the LookSmartNav found above the hit visual during a mouse press.
		/// </summary>
		private LookSmartNav? m_SmartNav;

		public SmartNavControlDesigner(DesignerViewModel designer)
		: base(designer)
		{ }

		#region Public methods

		public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			menuItems.Add(new SeparatorViewModel());
			menuItems.Add(new MenuItemViewModel { Text = UIStrings.MenuAddSmartNavGroup, Command = AddSmartNavGroupCommand, CommandParameter = controlViewModel, CommandBinding = new CommandBinding(AddSmartNavGroupCommand, DoAddSmartNavGroup, CanAddSmartNavGroup), IconSource = @"{lookSmartNavGroupImage}" });
			menuItems.Add(new MenuItemViewModel { Text = UIStrings.MenuShowGroupsEditor, Command = ShowGroupsEditorCommand, CommandParameter = controlViewModel, CommandBinding = new CommandBinding(ShowGroupsEditorCommand, DoShowGroupsEditor), IconSource = @"{lookSmartNavImage}" });

		}
		public static readonly DesignerCommand ShowGroupsEditorCommand = new DesignerCommand(@"Show Groups Editor", @"ShowGroupsEditor");
		public void DoShowGroupsEditor(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is SmartNavViewModel smartNavViewModel)
			{
				ShowGroupsEditor(smartNavViewModel);
			}
		}
		internal void ShowGroupsEditor(SmartNavViewModel smartNavViewModel)
		{
			Designer.AddSelection(smartNavViewModel, false);
			// First throws if no property is named Groups, so this relies on the selection above
			// having switched the property grid to this smart nav.
			new SmartNavGroupCollectionPropertyEditor(Designer.PropertyGrid.PropertyCollection.Properties.First(x => x.Name == "Groups")) { Designer = Designer }.ShowCollectionEditor();
		}

		public static readonly DesignerCommand AddSmartNavGroupCommand = new DesignerCommand(@"Add SmartNav Group", @"AddSmartNavGroup");
		public void CanAddSmartNavGroup(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		public void DoAddSmartNavGroup(object sender, ExecutedRoutedEventArgs e)
		{
			SmartNavViewModel? smartNavViewModel = e.Parameter as SmartNavViewModel;
			AddSmartNavGroup(smartNavViewModel, true);
		}
		internal SmartNavGroupViewModel? AddSmartNavGroup(SmartNavViewModel? smartNavViewModel, bool select)
		{
			// Precondition: the view model must not be null, because its ID is dereferenced at
			// once.
			int savedParentID = smartNavViewModel!.ID;
			// Starts null so the first redo lets AddGroup pick the ID. Redo then stores that ID,
			// so the undo can find this group and later redos recreate it with the same ID.
			int? savedID = null;
			// The first delegate undoes by removing the group with the saved ID, and the second
			// redoes by adding it. Each returns false when no smart nav with the saved parent ID
			// exists.
			Undoable undoable = new Undoable(
				() =>
				{
					smartNavViewModel = Designer.Form.FindControl(savedParentID) as SmartNavViewModel;
					if (smartNavViewModel == null)
					{
						return false;
					}
					SmartNavGroupViewModel? smartNavGroupViewModel = smartNavViewModel.Groups.FirstOrDefault(smartNavGroupViewModel => smartNavGroupViewModel.ID == savedID);
					smartNavViewModel.RemoveGroup(smartNavGroupViewModel);
					return true;
				},
				() => 
				{
					// The name is made unique against every control field name on the form, using
					// Group as the base.
					string name = UniqueNameGenerator.NextUniqueControlName(Designer.Form.ControlViewModels.Select(controlViewModel => controlViewModel.Field.Name), @"Group");
					smartNavViewModel = Designer.Form.FindControl(savedParentID) as SmartNavViewModel;
					if (smartNavViewModel == null)
					{
						return false;
					}
					SmartNavGroupViewModel? group = smartNavViewModel.AddGroup(name, name, savedID);
					savedID = group!.ID;
					smartNavViewModel.ActiveGroupIndex = group.Index;
					if (select)
					{
						Designer.AddSelection(group, false);
					}
					return true;
				});
			// Redo runs once here to perform the add. The undoable is then registered and
			// committed as one step.
			undoable.Redo();
			Designer.UndoManager.Add(undoable);
			Designer.UndoManager.Commit("Insert SmartNavGroup");
			// Reads the last group of the view model the redo delegate looked up, not of the
			// instance passed in.
			return smartNavViewModel!.Groups.Last();
		}
		internal void RemoveSmartNavGroup(SmartNavViewModel smartNavViewModel, SmartNavGroupViewModel smartNavGroupViewModel)
		{
			// Captured before anything is added, so the commit happens only when IsCommitRequired
			// was false on entry. A removal made while a commit is already required leaves
			// committing to the pending operation.
			bool commit = !Designer.UndoManager.IsCommitRequired;
			//Select Previous Group
			int groupIndex = Math.Max(0, smartNavGroupViewModel.Index - 1);
			foreach (SmartNavGroupViewModel group in smartNavViewModel.Groups)
			{
				if (group.Index == groupIndex)
				{
					Designer.AddSelection(group, false);
					break;
				}
			}

			int savedParentID = smartNavViewModel.ID;
			int savedFieldID = smartNavGroupViewModel.ID;
			int savedIndex = smartNavGroupViewModel.Index;
			// The first delegate restores the removed group from its captured field. The second
			// removes it again through ApplyUndoForAddControl with the saved field ID.
			Undoable undoable = new Undoable(
				() =>
				{
					smartNavViewModel = (Designer.Form.FindControl(savedParentID) as SmartNavViewModel)!;
					if (smartNavViewModel == null)
					{
						return false;
					}
					ISmartNavGroupField field = smartNavGroupViewModel.Field;
					// Restore adds a new group and reattaches the old field to this smart nav's
					// screen, parent and the new index. It then copies that field into the new
					// group and moves the group back to its saved index if the positions differ.
					SmartNavGroupViewModel? group = smartNavViewModel.AddGroup(field.Name, field.Name);
					if (group != null)
					{
						field.Screen = smartNavViewModel.Field.Screen;
						field.Parent = smartNavViewModel.Field;
						field.Index = group.Index;
						group.Field.Copy(field);
						SmartNavGroupViewModel? group2 = smartNavViewModel.FindControl(group.Field) as SmartNavGroupViewModel;
						if (group2 != null && savedIndex != group.Index)
						{
							ReorderSmartNavGroup(smartNavViewModel, group2.Index, savedIndex);
						}
					}
					return true;
				},
				() =>
				{
					Designer.ApplyUndoForAddControl(savedFieldID);
					return true;
				}
			);
			// Registered before the removal below. Unlike the add path, no Redo call is made
			// because the removal is applied directly.
			Designer.UndoManager.Add(undoable);

			smartNavViewModel.RemoveGroup(smartNavGroupViewModel);
			if (commit)
			{
				Designer.UndoManager.Commit("Remove Group");
			}
		}
		internal void ReorderSmartNavGroup(SmartNavViewModel smartNavViewModel, int oldIndex, int newIndex)
		{
			// Equal indexes return early, so no undo records are created.
			if (oldIndex == newIndex)
			{
				return;
			}
			SmartNavGroupViewModel layoutGroupViewModel = smartNavViewModel.Groups[oldIndex];

			// Both undo records are created before the reorder, so they capture the prior values.
			// For example, moving index 3 to 1 records the active index changing to 1 and the
			// order moving from 3 to 1.
			Designer.CreateUndoForPropertyChange(smartNavViewModel.Field, nameof(SmartNavViewModel.ActiveGroupIndex), smartNavViewModel.ActiveGroupIndex, newIndex);
			Designer.CreateUndoForTabOrderChange(smartNavViewModel.Field, oldIndex, newIndex);
			smartNavViewModel.ReorderGroup(layoutGroupViewModel, newIndex);
			smartNavViewModel.ActiveGroupIndex = newIndex;
		}
		#endregion //Public Methods

		#region Implementation of IControlDesigner

		public override void OnControlAdded(ControlViewModelBase controlViewModel)
		{
			SmartNavViewModel? smartNavViewModel = controlViewModel as SmartNavViewModel;
			// Only a control added outside undo or redo gets a default group, and that group is
			// not selected.
			if (!Designer.UndoManager.IsInProgress)
			{
				AddSmartNavGroup(smartNavViewModel, false);
			}
		}

		public override bool OnMouseLeftButtonDown(DesignerView designerView, Control control, MouseButtonEventArgs e)
		{
			if (e.ClickCount > 1)
			{
				//ignore
				return false;
			}

			if (control != null)
			{
				// A hit inside a group's list item selects that item and the parent smart nav. Any
				// other hit inside a smart nav selects its active group. Both cases return true;
				// every other case returns false.
				HitTestResult? hitTestResult = VisualTreeHelper.HitTest(control, e.GetPosition(control));
				if (hitTestResult != null)
				{
					ListBoxItem listBoxItem = VisualHelper.FindParent<ListBoxItem>(hitTestResult.VisualHit);
					if (listBoxItem != null)
					{
						if (listBoxItem.DataContext is SmartNavGroupViewModel childViewModel)
						{
							m_SmartNav = VisualHelper.FindParent<LookSmartNav>(listBoxItem);
							listBoxItem.IsSelected = true;
							SmartNavViewModel? parentViewModel = childViewModel.Parent as SmartNavViewModel;
							Designer.AddSelection(parentViewModel, false);
							return true;
						}
					}
					else
					{
						m_SmartNav = VisualHelper.FindParent<LookSmartNav>(hitTestResult.VisualHit);
						if (m_SmartNav != null)
						{
							if (m_SmartNav.DataContext is SmartNavViewModel smartNavViewModel)
							{
								// A negative active index is skipped, so Groups is indexed only
								// with values of 0 or more.
								if (smartNavViewModel.ActiveGroupIndex >= 0)
								{
									SmartNavGroupViewModel childViewModel = smartNavViewModel.Groups[smartNavViewModel.ActiveGroupIndex];
									Designer.AddSelection(childViewModel, false);
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		#endregion //IControlDesigner Implementation
	}
}
