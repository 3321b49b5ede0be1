/*
 * Keeps a TabControl's selection and PersistTabBehavior's SelectedItem attached property in step
 * in both directions, matching tabs to items by each TabItem's DataContext. The constructor
 * subscribes to SelectionChanged, so selections made in the UI flow into the property.
 * ChangeSelectionFromProperty is called from outside to push the property into the tabs. Dispose
 * unsubscribes and clears Tab, after which neither path can be used.
 */
using System.Collections;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class PersistTabSelectedItemHandler
    {
        public TabControl Tab { get; private set; }

        public PersistTabSelectedItemHandler(TabControl tab)
        {
            Tab = tab;
            Tab.SelectionChanged += ChangeSelectionFromUi;
        }

        public void Dispose()
        {
            Tab.SelectionChanged -= ChangeSelectionFromUi;
            Tab = null;
        }

        public void ChangeSelectionFromProperty()
        {
            var item = Tab.GetValue(PersistTabBehavior.SelectedItemProperty);

            // if the SelectedItem is null, just clear the selection in the TabControl
            if (item == null)
            {
                Tab.SelectedItem = null;
                return;
            }

            // see if item is in tab control
            foreach (TabItem tabItem in Tab.Items)
            {
                // This is reference comparison, and an item with no matching TabItem changes
                // nothing. Setting IsSelected raises SelectionChanged, which leads
                // ChangeSelectionFromUi to set the same item again.
                if (tabItem.DataContext != item)
                {
                    continue;
                }

                if (tabItem.IsSelected)
                {
                    break;
                }
                tabItem.IsSelected = true;

                return;
            }
        }

        private void ChangeSelectionFromUi(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1)
            {
                return;
            }

            // Only the first added item is used, and only when it is a TabItem.
            var newTabItem = e.AddedItems[0] as TabItem;
            if (newTabItem != null)
            {
                SelectedItemProperty(newTabItem); //Update the behavior's SelectedItem
            }
        }

        private void SelectedItemProperty(TabItem selectedTabItem)
        {
            // The tab's data context must also appear in the behavior's ItemsSource; otherwise the
            // property keeps its old value.
            var items = Tab.GetValue(PersistTabBehavior.ItemsSourceProperty) as IEnumerable;
            if (items == null)
            {
                return;
            }

            // step through the tabCollection and see if the SelectedTabControl is in it...
            foreach (var item in items)
            {
                if (item != selectedTabItem.DataContext)
                {
                    continue;
                }

                PersistTabBehavior.SetSelectedItem(Tab, item);
                return;
            }
        }
    }
}
