namespace ixrinia.Designer
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	using ixrinia.WpfControls;
	using ixrinia.Utilities.UI;
	using ixrinia.ApplicationContext;

	/// <summary>
	/// Designer for the form itself; it forwards the context menu and overflow-button clicks to the
	/// function key designer so the key bar keeps working when the form is the control under the
	/// mouse.
	/// </summary>
	public class FormControlDesigner : ControlDesigner
	{
		public FormControlDesigner(DesignerViewModel designer)
		:	base(designer)
		{
		}

		public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			// NOTE: This allows LookFunctionKeyBar to handle its context menu when right clicking over the Form.
			//       If we were to handle context menus properly, then the FunctionKey ContextMenu would never be invoked.
			var fkDesigner = this.Designer.GetControlDesigner(typeof(FunctionKeyField));
			// Entries are appended only when a function key designer is registered; otherwise the
			// form contributes no menu items.
			if (fkDesigner != null)
				fkDesigner.GetContextMenu(controlViewModel, menuItems);
		}

		public override bool OnMouseLeftButtonDown(DesignerView designerView, Control control, MouseButtonEventArgs e)
		{
			// NOTE: This enables double clicking on a LookForm to open a Screen editor.
			if (e.ClickCount > 1)
				return false;

			// NOTE: This checks to see if the left mouse button was clicked over the LookForm overflow
			//       button.  If so, it toggles the Function Key overflow simulated popup.
			var keyBar = VisualHelper.FindParent<LookPresentationContainer>(control as LookForm, null)?.KeyBar;
			if (keyBar?.OverflowButton != null)
			{
				// A non-null hit means the click landed on the overflow button, given in the
				// button's own coordinates.
				var hitResult = VisualTreeHelper.HitTest(keyBar.OverflowButton, e.GetPosition(keyBar.OverflowButton));
				if (hitResult != null)
				{
					var fkDesigner = this.Designer.GetControlDesigner(typeof(FunctionKeyField)) as FunctionKeyControlDesigner;
					if (fkDesigner != null)
					{
						// The key bar is handed over first, because SimulateOverflowPopup reads
						// KeyBar to find the popup.
						fkDesigner.KeyBar = keyBar;
						fkDesigner.SimulateOverflowPopup(designerView, !fkDesigner.IsOverflowSimulated);
					}

					// The click is consumed so the form does not also treat it as a selection
					// click.
					e.Handled = true;
					return true;
				}
			}

			return false;
		}
	}
}
