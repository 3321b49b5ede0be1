using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Attached behaviour that fills a TabControl with one TabItem per item of ItemsSource and keeps
    /// those tab items, so the content of a tab is not rebuilt each time it is selected. The
    /// SelectedItem attached property (two-way) follows the selected tab's item.
    /// </summary>
    public static class PersistTabBehavior
    {
        private static readonly ConditionalWeakTable<TabControl, PersistTabSelectedItemHandler> s_Handlers = new ConditionalWeakTable<TabControl, PersistTabSelectedItemHandler>();
        private static readonly ConditionalWeakTable<TabControl, EventHandler<NotifyCollectionChangedEventArgs>> s_CollectionHandlers = new ConditionalWeakTable<TabControl, EventHandler<NotifyCollectionChangedEventArgs>>();

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached(
            "ItemsSource", typeof(IEnumerable), typeof(PersistTabBehavior), new UIPropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached(
            "SelectedItem", typeof(object), typeof(PersistTabBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static IEnumerable GetItemsSource(DependencyObject element)
        {
            return (IEnumerable)element.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject element, IEnumerable value)
        {
            element.SetValue(ItemsSourceProperty, value);
        }

        public static object GetSelectedItem(DependencyObject element)
        {
            return element.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject element, object value)
        {
            element.SetValue(SelectedItemProperty, value);
        }

        private static PersistTabSelectedItemHandler GetHandler(TabControl tab)
        {
            return s_Handlers.GetValue(tab, t => new PersistTabSelectedItemHandler(t));
        }

        private static void OnItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TabControl tab))
            {
                return;
            }

            // One handler per tab, kept as long as the tab lives, so it can be removed again.
            EventHandler<NotifyCollectionChangedEventArgs> handler = s_CollectionHandlers.GetValue(tab, t => (s, args) => RebuildTabs(t));

            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                CollectionChangedEventManager.RemoveHandler(oldCollection, handler);
            }

            RebuildTabs(tab);

            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                CollectionChangedEventManager.AddHandler(newCollection, handler);
            }
        }

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TabControl tab)
            {
                GetHandler(tab).ChangeSelectionFromProperty();
            }
        }

        /// <summary>
        /// Keeps the TabItem of each item still in the source, adds one for each new item and
        /// drops the others; the order follows the source.
        /// </summary>
        private static void RebuildTabs(TabControl tab)
        {
            GetHandler(tab);

            var existing = new Hashtable();
            foreach (object tabItem in tab.Items)
            {
                if (tabItem is TabItem item && item.DataContext != null && !existing.ContainsKey(item.DataContext))
                {
                    existing[item.DataContext] = item;
                }
            }

            tab.Items.Clear();

            IEnumerable items = GetItemsSource(tab);
            if (items != null)
            {
                foreach (object item in items)
                {
                    TabItem tabItem = existing[item] as TabItem ?? new TabItem
                    {
                        DataContext = item,
                        Header = item,
                        Content = item,
                        HeaderTemplate = tab.ItemTemplate,
                        ContentTemplate = tab.ContentTemplate,
                    };
                    tab.Items.Add(tabItem);
                }
            }

            GetHandler(tab).ChangeSelectionFromProperty();
        }
    }
}
