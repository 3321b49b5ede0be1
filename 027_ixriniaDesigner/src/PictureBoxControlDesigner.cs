/*
 * Lets a picture box's image be chosen at design time, either from a context-menu entry or by
 * double-clicking the control. Both paths end in SelectPicture. It selects the picture box, looks
 * up the grid's "Picture" property, and opens that property's file dialog over the main window.
 * The command is static and shared by every instance. The CommandBinding built with each menu
 * entry wires it to this designer's handlers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using ixrinia.Resources;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class PictureBoxControlDesigner : ControlDesigner
	{
		public PictureBoxControlDesigner(IDesignerViewModel designer)
		: base(designer)
		{ }

		#region Public methods

		public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			menuItems.Add(new SeparatorViewModel());
			// The view model goes in as CommandParameter, and DoSelectPicture reads it back with
			// an `as` cast.
			menuItems.Add(new MenuItemViewModel { Text = UIStrings.MenuSelectPicture, Command = SelectPictureCommand, CommandParameter = controlViewModel, CommandBinding = new CommandBinding(SelectPictureCommand, DoSelectPicture, CanSelectPicture), IconSource = @"{lookImageBrowserImage}" });
		}
		public void CanSelectPicture(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		public void DoSelectPicture(object sender, ExecutedRoutedEventArgs e)
		{
			SelectPicture(e.Parameter as PictureBoxViewModel);
		}
		#endregion //Public Methods

		#region Private Methods

		private void SelectPicture(PictureBoxViewModel? pictureBoxViewModel)
		{
			// Selection comes first because the property lookup below reads the grid's properties.
			// If no property is named Picture, the method returns without opening a dialog.
			Designer.AddSelection(pictureBoxViewModel, false);
			PropertyItem? propertyItem = Designer.PropertyGrid.PropertyCollection.Properties.FirstOrDefault(x => x.Name == "Picture");
			if (propertyItem == null)
			{
				return;
			}
			new FileNamePropertyEditor(propertyItem).ShowFileDialog(System.Windows.Application.Current.MainWindow);
		}

		#endregion //Private Methods

		#region Implementation of IControlDesigner

		public override bool OnMouseLeftButtonDown(DesignerView designerView, System.Windows.Controls.Control control, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Only a second click on the left-button-down event itself counts. It returns true
			// only when the control's DataContext is a picture box and a picture selection was
			// started.
			if (e.ClickCount == 2 && e.RoutedEvent == System.Windows.Controls.Control.MouseLeftButtonDownEvent)
			{
				if (control?.DataContext is PictureBoxViewModel pictureBoxViewModel)
				{
					SelectPicture(pictureBoxViewModel);
					return true;
				}
			}
			return false;
		}

		#endregion //IControlDesigner Implementation

		#region Commands

		private static readonly DesignerCommand SelectPictureCommand = new DesignerCommand(@"Select Picture", @"SelectPicture");

		#endregion //Commands
	}
}
