/*
 * Adds a context-menu item that opens the nodes collection editor for a tree view, passing the
 * clicked view model as the command parameter and binding the command to this designer's handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using ixrinia.Resources;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer;

public class TreeViewControlDesigner : ControlDesigner {
	#region Commands

	public static readonly DesignerCommand ShowNodesEditorCommand = new DesignerCommand("Show Nodes Editor", "ShowNodesEditor");

	#endregion

	#region Constructors and Destructors

	public TreeViewControlDesigner(DesignerViewModel designer) : base(designer) {
	}

	#endregion

	#region Methods

	#region Public Methods

	public override void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuNodes) {
		menuNodes.Add(new SeparatorViewModel());

		menuNodes.Add(new MenuItemViewModel {
			Text = UIStrings.MenuShowNodesEditor,
			Command = ShowNodesEditorCommand,
			CommandParameter = controlViewModel,
			CommandBinding = new CommandBinding(ShowNodesEditorCommand, DoShowNodesEditor),
			IconSource = "{lookTreeViewImage}"
		});
	}

	#endregion

	#region Events

	/// <summary>
	/// Parameters that are not a TreeViewViewModel are ignored.
	/// </summary>
	public void DoShowNodesEditor(object sender, ExecutedRoutedEventArgs e) {
		if (e.Parameter is TreeViewViewModel treeViewViewModel) {
			ShowNodesEditor(treeViewViewModel);
		}
	}

	#endregion

	#region Utilities

	/// <summary>
	/// The tree view is selected first so the property grid lists its properties; First throws if
	/// no Nodes property is present.
	/// </summary>
	internal void ShowNodesEditor(TreeViewViewModel treeViewViewModel) {
		Designer.AddSelection(treeViewViewModel, false);

		TreeViewNodesPropertyEditor propertyEditor = new TreeViewNodesPropertyEditor(Designer.PropertyGrid.PropertyCollection.Properties.First(x => x.Name == "Nodes")) { Designer = Designer };
		propertyEditor.ShowCollectionEditor();
	}

	#endregion

	#endregion
}
