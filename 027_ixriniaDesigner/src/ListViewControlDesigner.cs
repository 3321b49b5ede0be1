/*
 * Context-menu support for list views. A columns-editor entry is always offered, and an
 * items-editor entry is offered only when the list view has column headers. Each menu command
 * receives the clicked view model as its parameter, adds that list view to the selection, finds
 * the matching property entry in the property grid by name, and opens a collection editor for it.
 */
namespace ixrinia.Designer
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;

	using ixrinia.WpfControls;
	using ixrinia.Utilities.UI;

	using Resources = ixrinia.Resources;

	public class ListViewControlDesigner : ControlDesigner
	{
		public static readonly DesignerCommand ShowColumnsEditorCommand = new DesignerCommand("Show Columns Editor", "ShowColumnsEditor");
		public static readonly DesignerCommand ShowItemsEditorCommand = new DesignerCommand("Show Items Editor", "ShowItemsEditor");

		public ListViewControlDesigner(DesignerViewModel designer)
		:	base(designer)
		{
		}

		public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
		{
			menuItems.Add(new SeparatorViewModel());

			var item = new MenuItemViewModel()
			{
				Text = Resources.UIStrings.MenuShowColumnsEditor,
				Command = ShowColumnsEditorCommand,
				CommandParameter = controlViewModel,
				CommandBinding = new CommandBinding(ShowColumnsEditorCommand, DoShowColumnsEditor),
			};
			menuItems.Add(item);

			var listViewViewModel = controlViewModel as ListViewViewModel;
			// Items depend on columns, so the items entry is added only when at least one column
			// header exists.
			if (listViewViewModel != null && listViewViewModel.ColumnHeaders.Count > 0)
			{
				item = new MenuItemViewModel()
				{
					Text = Resources.UIStrings.MenuShowItemsEditor,
					Command = ShowItemsEditorCommand,
					CommandParameter = controlViewModel,
					CommandBinding = new CommandBinding(ShowItemsEditorCommand, DoShowItemsEditor),
					IconSource = "{lookListViewImage}",
				};
				menuItems.Add(item);
			}
		}

		public void DoShowColumnsEditor(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter is the CommandParameter set on the menu item; anything other than a
			// list view view model is ignored.
			ListViewViewModel listViewViewModel = e.Parameter as ListViewViewModel;
			if (listViewViewModel != null)
				ShowColumnsEditor(listViewViewModel);
		}
		internal void ShowColumnsEditor(ListViewViewModel listViewViewModel)
		{
			// The list view is added to the selection without the multi-selection flag before the
			// property-grid lookup; First throws if no entry named ColumnHeaders exists.
			this.Designer.AddSelection(listViewViewModel, false);

			var propertyItem = this.Designer.PropertyGrid.PropertyCollection.Properties.First(x => x.Name == "ColumnHeaders");

			var editor = new ListViewColumnCollectionPropertyEditor(propertyItem);
			editor.Designer = this.Designer;
			editor.ShowCollectionEditor();
		}

		public void DoShowItemsEditor(object sender, ExecutedRoutedEventArgs e)
		{
			ListViewViewModel listViewViewModel = e.Parameter as ListViewViewModel;
			if (listViewViewModel != null)
				ShowItemsEditor(listViewViewModel);
		}
		internal void ShowItemsEditor(ListViewViewModel listViewViewModel)
		{
			this.Designer.AddSelection(listViewViewModel, false);

			// Like the columns editor, this uses the ListItems entry, and First throws if that
			// entry is not present.
			var propertyItem = this.Designer.PropertyGrid.PropertyCollection.Properties.First(x => x.Name == "ListItems");

			var editor = new ListViewItemCollectionPropertyEditor(propertyItem);
			editor.Designer = this.Designer;
			editor.ShowCollectionEditor();
		}
	}
}
