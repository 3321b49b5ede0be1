/*
 * Design-time behaviour for a single smart nav group, which defers most work to its parent smart
 * nav. Its context menu is the parent designer's menu. Deleting a group goes through
 * SmartNavControlDesigner.RemoveSmartNavGroup, so the removal is undoable. Selecting a group makes
 * it the parent's active group, and groups get no adorner control.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class SmartNavGroupControlDesigner : ControlDesigner
	{
		public SmartNavGroupControlDesigner(DesignerViewModel designer)
		: base(designer)
		{ }

		#region Public methods

		public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			if (controlViewModel is SmartNavGroupViewModel smartNavGroupViewModel)
			{
				if (smartNavGroupViewModel.Parent is SmartNavViewModel nodeViewModel)
				{
					// The parent's designer adds its own entries to the same list, so the group
					// menu shows the parent's commands.
					Designer.GetControlDesigner(nodeViewModel).GetContextMenu(nodeViewModel, menuItems);
				}
			}
		}

		#endregion //Public Methods

		#region Implementation of IControlDesigner

		public override bool OnControlDeleted(ControlViewModelBase controlViewModel)
		{
			SmartNavGroupViewModel? smartNavGroupViewModel = controlViewModel as SmartNavGroupViewModel;
			// Removal is delegated to the parent's designer only when it is a
			// SmartNavControlDesigner; otherwise the call is skipped.
			SmartNavViewModel? smartNavViewModel = controlViewModel.Parent as SmartNavViewModel;
			(Designer.GetControlDesigner(smartNavViewModel!) as SmartNavControlDesigner)?.RemoveSmartNavGroup(smartNavViewModel!, smartNavGroupViewModel!);
			return true;
		}
		public override void OnControlSelected(ControlViewModelBase controlViewModel)
		{
			//Update layout immediately so that it is wired up properly for tab order changes immediately
			SmartNavGroupViewModel? smartNavGroupViewModel = controlViewModel as SmartNavGroupViewModel;
			SmartNavViewModel? smartNavViewModel = controlViewModel.Parent as SmartNavViewModel;
			if (smartNavViewModel != null)
			{
				// The group's position in Groups becomes the active index, so the third group
				// gives 2. Layout is then forced only when the control is not loaded or its
				// arrange is not valid.
				int index = smartNavViewModel.Groups.IndexOf(smartNavGroupViewModel!);
				smartNavViewModel.ActiveGroupIndex = index;
				if (controlViewModel.Control != null)
				{
					if (!controlViewModel.Control.IsLoaded || !controlViewModel.Control.IsArrangeValid)
					{
						controlViewModel.Control.UpdateLayout();
					}
				}
			}
		}
		public override Control? GetAdornerControl(Control? control)
		{
			return null;
		}
		#endregion //IControlDesigner Implementation
	}
}
