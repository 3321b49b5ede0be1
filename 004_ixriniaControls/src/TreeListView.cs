/*
 * A TreeView that lays out rows by a shared GridViewColumnCollection, plus a converter that turns
 * an item's Level into an indent. TreeListView and TreeListViewItem both create TreeListViewItem
 * containers, so every nested level uses the same type. Level is found by walking parent
 * containers. GetSelectedItemContainer searches the generated containers depth-first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace ixrinia.Controls
{
	public class LevelToIndentConverter : System.Windows.Data.IValueConverter
    {
		public object Convert(object obj, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
			Double indent = 0;
			// A missing or unparsable parameter leaves indent at 0. Level 2 with parameter "19"
			// gives 38. The bound value must be a boxed int.
			if (parameter != null)
				Double.TryParse(parameter.ToString(), out indent);
			return (int)obj * indent;
		}

		public object ConvertBack(object obj, Type type, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
    }

	public class TreeListView : TreeView
	{
		private GridViewColumnCollection m_Columns;

		static TreeListView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
		}

		public GridViewColumnCollection Columns
		{
			get
			{
				// Created on first read, and the same instance is returned from then on.
				if (m_Columns == null)
				{
					m_Columns = new GridViewColumnCollection();
				}
				return m_Columns;
			}

		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			// Items are wrapped in TreeListViewItem so that Level and the right-click selection
			// apply at every depth.
			return new TreeListViewItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is TreeListViewItem;
		}

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

		public TreeListViewItem GetSelectedItemContainer()
		{
			foreach (object item in Items)
			{
				// ContainerFromItem returns null for items with no generated container, such as
				// children of a never-expanded node. A selection inside such a branch is not
				// found.
				if (ItemContainerGenerator.ContainerFromItem(item) is TreeListViewItem treelistItem)
				{
					if (treelistItem.IsSelected)
						return treelistItem;

					TreeListViewItem selectedContainer = GetSelectedItemContainer(treelistItem);
					if (selectedContainer != null)
						return selectedContainer;
				}
			}
			return null;
		}

		public TreeListViewItem GetSelectedItemContainer(TreeListViewItem parent)
		{
			foreach (object item in parent.Items)
			{
				if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeListViewItem treelistItem)
				{
					if (treelistItem.IsSelected)
						return treelistItem;

					TreeListViewItem selectedContainer = GetSelectedItemContainer(treelistItem);
					if (selectedContainer != null)
						return selectedContainer;
				}
			}
			return null;
		}
	}

	public class TreeListViewItem : TreeViewItem
	{
		private int m_Level = -1;

		static TreeListViewItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
		}

		public int Level
		{
			get
			{
				// -1 means not yet computed. A top-level item's ItemsControl is the TreeListView,
				// so it gets 0, its children get 1, and so on. The result is cached and never
				// recomputed.
				if (m_Level == -1)
				{
					TreeListViewItem parent =
						ItemsControl.ItemsControlFromItemContainer(this) as
						TreeListViewItem;
					m_Level = (parent != null) ? parent.Level + 1 : 0;
				}
				return m_Level;
			}
		}


		protected override DependencyObject GetContainerForItemOverride()
		{
			return new TreeListViewItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is TreeListViewItem;
		}

		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseRightButtonDown(e);
			// Selects the item under a right-click, so whatever acts on the selection sees this
			// item. Preview events tunnel from outer to inner items, so the innermost item is
			// selected last.
			IsSelected = true;
		}
	}
}
