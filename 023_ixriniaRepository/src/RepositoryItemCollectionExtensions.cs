/*
 * Adds or inserts a newly constructed item into a RepositoryItemCollection and refuses when the
 * collection's view is read-only. The item is built with its parameterless constructor and passed
 * to the optional initializer before it enters the list, so list observers see it already
 * initialized. It reaches the view only on a later Save.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public static class RepositoryItemCollectionExtensions
    {
        #region IRepositoryItemCollection<TModel> Methods

        public static TDbItem AddNewItem<TDbItem>(this RepositoryItemCollection<TDbItem> collection) where TDbItem : class, new()
        {
            // The cast selects the overload that takes an initializer, passing null.
            return AddNewItem(collection, (Action<TDbItem>) null);
        }

        public static TDbItem AddNewItem<TDbItem>(this RepositoryItemCollection<TDbItem> collection,
                                                  Action<TDbItem> initialiseItem) where TDbItem : class, new()
        {
            if (collection.RepositoryView.IsReadOnly)
            {
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            }

            var newItem = new TDbItem();

            // Call initialise delegate
            if (initialiseItem != null)
            {
                initialiseItem(newItem);
            }

            collection.Add(newItem);

            return newItem;
        }

        public static TDbItem InsertNewItemAt<TDbItem>(this RepositoryItemCollection<TDbItem> collection,
                                                       int position, Action<TDbItem> initialize = null) where TDbItem : class, new()
        {
            if (collection.RepositoryView.IsReadOnly)
            {
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            }

            var newItem = new TDbItem();

            // Call initialise delegate
            if (initialize != null)
            {
                initialize(newItem);
            }

            // position is an index into the local list; the order the view stores is settled when
            // Save looks back for the nearest earlier item that has a key.
            collection.Insert(position, newItem);

            return newItem;
        }

        #endregion
    }
}
