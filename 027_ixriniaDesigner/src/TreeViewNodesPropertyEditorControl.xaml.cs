/*
 * Code-behind for the tree-view nodes editor view that only loads its XAML; behaviour comes from
 * the markup.
 */
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for TreeViewNodesPropertyEditorControl.xaml
	/// </summary>
	public partial class TreeViewNodesPropertyEditorControl : UserControl
	{
		#region Constructors

		public TreeViewNodesPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
