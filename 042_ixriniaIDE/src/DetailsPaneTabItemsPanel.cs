/*
 * Lays out detail panes left to right in one row and hides the panes that do not fit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
	/// <summary>
	/// This class arranges detail panes in one row
	/// and hides the items that don't fit in that row.
	/// </summary>
	class DetailsPaneTabItemsPanel: StackPanel
	{
		#region Layout

		protected override Size MeasureOverride(Size availableSize)
		{
			Size desiredSize = new Size(0, 0);
			foreach(UIElement child in InternalChildren)
			{
				Size parentSize = availableSize;
				child.Measure(availableSize);
				// The strict less-than test skips a child that would overflow, but later narrower
				// children are still counted. For example, with width 100 and children 60, 50 and
				// 30, the result is 90, because the 50 is skipped.
				if(desiredSize.Width + child.DesiredSize.Width < availableSize.Width)
				{
					desiredSize.Width = desiredSize.Width + child.DesiredSize.Width;
					desiredSize.Height = Math.Max(desiredSize.Height, child.DesiredSize.Height);
				}
			}
			return desiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			Point location = new Point();
			bool oneRow = true;
			foreach(UIElement child in InternalChildren)
			{
				Size size = child.DesiredSize;
				// Once one child reaches the edge, that child and every child after it are
				// collapsed. They are still arranged and still advance X. With width 100 and
				// children 60, 50 and 30, only the 60 stays visible.
				if(location.X + size.Width >= finalSize.Width)
				{
					oneRow = false;
				}
				if(oneRow)
				{
					child.Visibility = Visibility.Visible;
				}
				else
				{
					child.Visibility = Visibility.Collapsed;
				}
				child.Arrange(new Rect(location, size));
				location.X += size.Width;
			}
			return finalSize;
		}

		#endregion
	}
}
