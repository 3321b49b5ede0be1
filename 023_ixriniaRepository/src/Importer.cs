using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// Merges items read from an exported XML file into the repository, so that afterwards it
    /// holds what the file holds, and reports each change through the callback. Changes to the
    /// lists run through the dispatcher, because the lists are bound to the user interface.
    /// </summary>
    public static class Importer
    {
        /// <summary>
        /// For rule lists whose items have no name (borders, check values, subfile markers,
        /// connections): an imported item equal to a stored one keeps the stored one; the others are
        /// added after the stored items, in file order; stored items the file does not hold are
        /// deleted. Without areEqual the items' own equality is used.
        /// </summary>
        public static void Import<TItem>(IRepositoryView<TItem> repositoryView, IEnumerable<TItem> importedItems,
            ImportCallback callback, IDispatcher dispatcher, Func<TItem, TItem, bool> areEqual = null) where TItem : class
        {
            areEqual = areEqual ?? EqualityComparer<TItem>.Default.Equals;

            var storedItems = repositoryView.GetAll().ToList();
            var unmatchedItems = new List<TItem>(storedItems);
            var newItems = new List<TItem>();
            foreach (var importedItem in importedItems)
            {
                var storedItem = unmatchedItems.FirstOrDefault(item => areEqual(item, importedItem));
                if (storedItem != null)
                    unmatchedItems.Remove(storedItem);
                else
                    newItems.Add(importedItem);
            }

            dispatcher.Invoke(() =>
            {
                using (repositoryView.BeginGroup())
                {
                    foreach (var item in unmatchedItems)
                    {
                        repositoryView.Delete(item);
                        callback?.Invoke(ImportAction.Deleted, item);
                    }

                    var previousItem = storedItems.LastOrDefault(item => !unmatchedItems.Contains(item));
                    foreach (var item in newItems)
                    {
                        repositoryView.AddOrUpdate(item, previousItem);
                        previousItem = item;
                        callback?.Invoke(ImportAction.Added, item);
                    }
                }
            });
        }

        /// <summary>
        /// For named items kept in an item collection: an item is matched by name (ignoring case)
        /// and counts as unchanged when it equals the stored one.
        /// </summary>
        public static void Import<TDbItem>(IDbItemCollection<TDbItem> collection, IEnumerable<TDbItem> importedItems,
            ImportCallback callback, IDispatcher dispatcher) where TDbItem : class, IDbItem
        {
            Import(collection, importedItems, EqualityComparer<TDbItem>.Default.Equals, callback, dispatcher);
        }

        /// <summary>
        /// For named items kept in an item collection: an item the collection holds under the same
        /// name (ignoring case) is updated in place unless isUnchanged says it is the same; a new
        /// name is added; a stored shared item the file does not name is marked deleted. Local
        /// items are never exported, so they are left alone. Nothing is written here: the caller
        /// saves the collection afterwards.
        /// </summary>
        public static void Import<TDbItem>(IDbItemCollection<TDbItem> collection, IEnumerable<TDbItem> importedItems,
            Func<TDbItem, TDbItem, bool> isUnchanged, ImportCallback callback, IDispatcher dispatcher) where TDbItem : class, IDbItem
        {
            var unmatchedItems = collection.Where(item => !item.IsDeleted && !((item as IPairedDbItem)?.IsLocal ?? false)).ToList();

            foreach (var importedItem in importedItems)
            {
                var storedItem = unmatchedItems.FirstOrDefault(item => string.Compare(NameOf(item), NameOf(importedItem), StringComparison.OrdinalIgnoreCase) == 0);
                if (storedItem == null)
                {
                    dispatcher.Invoke(() =>
                    {
                        importedItem.IsChanged = true;
                        collection.AddItem(importedItem);
                    });
                    callback?.Invoke(ImportAction.Added, importedItem);
                    continue;
                }

                unmatchedItems.Remove(storedItem);
                if (isUnchanged(storedItem, importedItem))
                    continue;

                dispatcher.Invoke(() =>
                {
                    ((ICopyable)storedItem).CopyFrom((ICopyable)importedItem);
                    storedItem.IsChanged = true;
                });
                callback?.Invoke(ImportAction.Updated, storedItem);
            }

            foreach (var item in unmatchedItems)
            {
                dispatcher.Invoke(() => item.IsDeleted = true);
                callback?.Invoke(ImportAction.Deleted, item);
            }
        }

        private static string NameOf(object item)
        {
            switch (item)
            {
                case IPairedDbItem pairedItem:
                    return pairedItem.Name;
                case IWebService webService:
                    return webService.Name;
                case ITransaction transaction:
                    return transaction.Name;
                default:
                    return item?.ToString();
            }
        }
    }
}
