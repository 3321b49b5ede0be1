/*
 * Gives single tab pages design-time behaviour that mostly defers to the parent tab control. The
 * context menu is the parent designer's menu, deleting a page is routed to
 * TabControlDesigner.RemoveTabPage, and selecting a page makes it the active one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer;

public class TabPageControlDesigner : ControlDesigner {
	#region Constructors and Destructors

	public TabPageControlDesigner(DesignerViewModel designer) : base(designer) {
	}

	#endregion

	#region Methods

	#region Public Methods

	public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems) {
		if (controlViewModel is TabPageViewModel tabPageViewModel) {
			// Show same context menu as TabControl
			if (tabPageViewModel.Parent is TabControlViewModel tabControlViewModel) {
				Designer.GetControlDesigner(tabControlViewModel).GetContextMenu(tabControlViewModel, menuItems);
			}
		}
	}

	/// <summary>
	/// Edits the header caption, taken from the control itself when it is a LookTabPage, otherwise
	/// from its first LookTabPage descendant; null when neither exists.
	/// </summary>
	public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel) {
		if (controlViewModel.Control is LookTabPage tabPage) {
			return new InPlaceEditing("Caption", tabPage.HeaderTextBlockElement);
		}

		tabPage = VisualHelper.FindVisualChild<LookTabPage>(controlViewModel.Control);
		if (tabPage != null) {
			return new InPlaceEditing("Caption", tabPage.HeaderTextBlockElement);
		}

		return null;
	}

	public override FrameworkElement GetParent(Control control) => control.FindParent<LookTabControl>();

	/// <summary>
	/// Returns true even when the parent's designer is not a TabControlDesigner and nothing is
	/// removed.
	/// </summary>
	public override bool OnControlDeleted(ControlViewModelBase controlViewModel) {
		TabPageViewModel tabPageViewModel = controlViewModel as TabPageViewModel;
		TabControlViewModel tabControlViewModel = controlViewModel.Parent as TabControlViewModel;
		(Designer.GetControlDesigner(tabControlViewModel) as TabControlDesigner)?.RemoveTabPage(tabControlViewModel, tabPageViewModel);

		return true;
	}

	public override void OnControlSelected(ControlViewModelBase controlViewModel) {
		TabPageViewModel tabPageViewModel = controlViewModel as TabPageViewModel;
		// A direct cast, so a page whose parent is not a TabControlViewModel throws here.
		TabControlViewModel tabControlViewModel = (TabControlViewModel)controlViewModel.Parent;
		tabControlViewModel.ActivePage = tabPageViewModel;

		if (controlViewModel.Control != null) {
			// Forces layout when the newly activated page is not loaded or arranged, so its size
			// and position are up to date.
			if (!controlViewModel.Control.IsLoaded || !controlViewModel.Control.IsArrangeValid) {
				controlViewModel.Control.UpdateLayout();
			}
		}
	}

	#endregion

	#endregion
}
