/*
 * Makes the tree list generate InspectorTreeViewItem rows, each given this list, while items
 * already of that type serve as their own rows.
 */
using System.Windows;
using ixrinia.Controls;

namespace ixrinia.RuntimeClient.Inspector
{
	public class InspectorTreeListView : TreeListView
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new InspectorTreeViewItem(this);
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return (item is InspectorTreeViewItem);
		}
	}
}
