/*
 * A details-pane tab item that adds no members to its base tab item.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE {
    public class DetailsPaneTabItem : TabControlPreserveTabItemState.TabItem {
    }
}
