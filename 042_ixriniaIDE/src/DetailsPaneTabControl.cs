/*
 * Makes the tab control wrap each item in a DetailsPaneTabItem, unless the item already is one.
 */
using System;
using System.Windows.Controls;

namespace ixrinia.IDE
{
    public class DetailsPaneTabControl : TabControlPreserveTabItemState
    {
        protected override bool IsItemItsOwnContainerOverride(Object item)
        {
            return item is DetailsPaneTabItem;
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // WPF calls this only for items that fail the check above.
            return new DetailsPaneTabItem();
        }
    }
}
